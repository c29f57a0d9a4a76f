/*
 * Process entry point, plus static pass-throughs to AppLauncher for duplicate removal and
 * synchronization.
 */
using MimeNex.KalenderSync;
using MimeNex.Scheduling.ICalendar;
using System.Security.Principal;



namespace MimeNex.KalenderSync
{

static class Program
{

	[System.STAThread]
	static void Main(string[] args)
	{
		// The resolver is hooked before AppLauncher runs, so assemblies that normal probing misses
		// can be loaded from the module folder during startup.
		ModuleAssemblyLoader.Initialize();
		AppLauncher.Run(args);
	}

	public static void EraseDuplicates(InterfaceConfig interfaceConfig)
	{
		AppLauncher.EraseDuplicates(interfaceConfig);
	}

	public static void Synchronize()
	{
		AppLauncher.Synchronize();
	}

	public static void Synchronize(InterfaceConfig interfaceConfig, DateTimePeriod limitPeriod = null, bool withoutGlobalState = false)
	{
		AppLauncher.Synchronize(interfaceConfig, limitPeriod, withoutGlobalState);
	}
}

} // namespace
