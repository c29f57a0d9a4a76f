// Stand-in for the host practice program's executable: it does nothing; it exists for its file
// version (see HostStandIn.csproj).
static class HostStandIn
{
    static void Main()
    {
    }
}
