/*
 * Rewrites a path on a mapped network drive letter into its UNC form through the Windows
 * WNetGetConnection call, and returns every other path unchanged.
 */
using MimeNex.Core;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;



namespace MimeNex.KalenderSync
{

class PathResolver
{

	public static string Resolve(string path)
	{
		if (!string.IsNullOrEmpty(path) && path.Length >= 3) {
			string drive = path.Substring(0, 2).ToUpper();
			if (path[1] == ':' && drive[0] >= 'A' && drive[0] <= 'Z' && new DriveInfo(drive).DriveType == DriveType.Network) {
				StringBuilder uncPath = new StringBuilder(512);
				int length = uncPath.Capacity;
				// A zero return means success; on any failure the input is returned as is.
				// Example: "z:\data\a.txt" with Z: mapped to \\host\share gives
				// \\host\share\data\a.txt, since Substring(3) drops "z:\".
				if (WNetGetConnection(drive, uncPath, ref length) == 0) {
					return Path.Combine(uncPath.ToString(), path.Substring(3));
				}
			}
		}
		return path;
	}

#region WNetGetConnection

	[DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	private static extern int WNetGetConnection(
		[MarshalAs(UnmanagedType.LPTStr)] string localName,
		[MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
		ref int length);

#endregion

} // class PathResolver

} // namespace
