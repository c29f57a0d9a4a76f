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
			"TaskScheduler (Microsoft.Win32.TaskScheduler)\r\nhttps://github.com/dahall/TaskScheduler\r\nLizenz: MIT License",
		};
	}
}

} // namespace
