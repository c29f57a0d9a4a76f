/*
 * Works with the heilpraxisLIFE installation in App.Directory. Its ini file supplies database
 * connection settings and default values, and its executable's file version is checked against a
 * minimum. CreateDatabase builds an OLE DB connection string from the ini, and LoadTherapists uses
 * that connection to read the therapist table. Each method opens the ini file anew rather than
 * sharing state.
 */
namespace MimeNex.KalenderSync
{
	using MimeNex.Windows;
	using System;
	using System.Collections.Generic;
	using System.Data.Common;
	using System.Diagnostics;
	using System.IO;

	internal static class HeilpraxisLife
	{
		private const string IniFileName = "heilpraxisLIFE.ini";
		private const string ExeFileName = "heilpraxisLIFE.exe";

		public static bool CheckFiles(Version minVersion)
		{
			string configDir = App.Directory;
			var iniFilePath = Path.Combine(configDir, IniFileName);
			var exeFilePath = Path.Combine(configDir, ExeFileName);
			if (!File.Exists(iniFilePath) || !File.Exists(exeFilePath))
				return false;
			return new Version(FileVersionInfo.GetVersionInfo(exeFilePath).FileVersion) >= minVersion;
		}

		public static Database CreateDatabase()
		{
			string configDir = App.Directory;
			var iniFilePath = Path.Combine(configDir, IniFileName);

			var ini = new IniFile(iniFilePath);
			// Missing keys fall back to a Jet provider and a database file named
			// heilpraxisLIFE.mdb.
			string provider = ini.GetString("Connection", "Provider", "Microsoft.Jet.OLEDB.4.0");
			string dataSource = ini.GetString("Connection", "DataSource", "heilpraxisLIFE.mdb");
			string systemDatabase = ini.GetString("Connection", "SystemDatabase", "");
			string userId = ini.GetString("Connection", "UserID", "");
			string password = ini.GetString("Connection", "Password", "");
			string databasePassword = "<database-password>";

			// A relative DataSource is resolved against the program directory, while
			// SystemDatabase is used exactly as written.
			if (!Path.IsPathRooted(dataSource))
				dataSource = Path.Combine(configDir, dataSource);

			string connectionString = "Provider=" + provider + ";Data Source=" + dataSource + ";";

			// Each optional part is appended only when its value is non-empty, and each ends with
			// a semicolon.
			if (systemDatabase.Length != 0)
				connectionString += "Jet OLEDB:System Database=" + systemDatabase + ";";

			if (userId.Length != 0)
				connectionString += "User ID=" + userId + ";";

			if (password.Length != 0)
				connectionString += "Password=" + password + ";";

			if (databasePassword.Length != 0)
				connectionString += "Jet OLEDB:Database Password=" + databasePassword + ";";

			// The caller must dispose the returned database.
			return Database.Create(connectionString);
		}

		public static string GetDatabaseDirectory()
		{
			string configDir = App.Directory;
			var iniFilePath = Path.Combine(configDir, IniFileName);

			var ini = new IniFile(iniFilePath);
			// DataSource is resolved the same way as in CreateDatabase, so both point at the same
			// folder.
			string dataSource = ini.GetString("Connection", "DataSource", "heilpraxisLIFE.mdb");
			if (!Path.IsPathRooted(dataSource))
				dataSource = Path.Combine(configDir, dataSource);
			return Path.GetDirectoryName(dataSource);
		}

		public static string GetDefaultValue(string keyName)
		{
			string configDir = App.Directory;
			var iniFilePath = Path.Combine(configDir, IniFileName);

			var ini = new IniFile(iniFilePath);
			// Reads from the Standardwerte section; a missing key gives an empty string.
			return ini.GetString("Standardwerte", keyName, "");
		}

		/// <summary>
		/// Maps each therapist id to "nachname, vorname", or to the last name alone when vorname is
		/// NULL. A duplicate id would make Add throw.
		/// </summary>
		public static Dictionary<int, string> LoadTherapists()
		{
			var therapistLookup = new Dictionary<int, string>();
			using (var database = HeilpraxisLife.CreateDatabase())
			{
				string sql = @"
SELECT id, vorname, nachname
FROM therapeut";
				using (var command = database.CreateCommand(sql))
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						string name = (string)reader["nachname"];
						if (reader["vorname"] != DBNull.Value)
							name += ", " + (string)reader["vorname"];
						therapistLookup.Add((int)reader["id"], name);
					}
				}
			}
			return therapistLookup;
		}
	}
}
