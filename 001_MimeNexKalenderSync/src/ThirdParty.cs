using System.Collections.Generic;


namespace MimeNex.KalenderSync
{

/// <summary>
/// Third-party parts that ship with the program itself.
/// </summary>
class ThirdParty: MimeNex.ThirdParty
{

	public override List<string> GetInfos()
	{
		return new List<string> {
			"Npgsql (PostgreSQL-Datenbankclient der Testumgebung)\r\nhttps://www.npgsql.org\r\nLizenz: PostgreSQL License",
		};
	}
}

} // namespace
