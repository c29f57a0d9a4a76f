/*
 * Stores the sync service settings: a polling interval defaulting to 30 minutes and one interface
 * configuration per therapist, kept in the database directory given by ConfigContext.
 * GetInterfaceConfig returns the existing entry or adds a blank one to the list.
 * ApplyOtherPassword and UpdateOtherPasswords share stored passwords between therapists whose
 * entries have the same interface type and username, always in encrypted form.
 */
using System.Collections.Generic;
using System.Linq;

namespace MimeNex.KalenderSync
{
	/// <summary>
	/// Contains configuration for the synchronization service.
	/// </summary>
	internal class ConfigContext : Configuration.DefaultConfigContext
	{
		public override string Directory
		{
			get
			{
				return HeilpraxisLife.GetDatabaseDirectory();
			}
		}
	}

	/// <summary>
	/// Contains configuration for the synchronization service.
	/// </summary>
	internal class Config : Configuration.ConfigBase<Config, ConfigContext>
	{
		public Config()
		{
			IntervalInMinutes = 30;
			InterfaceConfigs = new List<InterfaceConfig>();
		}

		public int IntervalInMinutes { get; set; }
		public List<InterfaceConfig> InterfaceConfigs { get; set; }

		/// <summary>
		/// Gets or creates an interface configuration for the given therapist ID.
		/// </summary>
		/// <param name="therapistId">A therapist ID.</param>
		public InterfaceConfig GetInterfaceConfig(int therapistId)
		{
			// Takes the first entry for the therapist. A new entry is added to the list, so a
			// later call returns the same object.
			var interfaceConfig = InterfaceConfigs.FirstOrDefault(x => x.TherapistId == therapistId);
			if (interfaceConfig == null)
			{
				interfaceConfig = new InterfaceConfig { TherapistId = therapistId };
				InterfaceConfigs.Add(interfaceConfig);
			}
			return interfaceConfig;
		}

		/// <summary>
		/// Apply the password for another therapist if usernames and interface are the same.
		/// </summary>
		/// <param name="interfaceConfig">New interface configuration.</param>
		public void ApplyOtherPassword(InterfaceConfig interfaceConfig)
		{
			foreach (var otherInterfaceConfig in this.InterfaceConfigs)
			{
				// Matches another therapist with the same type and username. The first match wins,
				// and if none exists the password is left unchanged.
				if (otherInterfaceConfig.TherapistId != interfaceConfig.TherapistId && otherInterfaceConfig.Type == interfaceConfig.Type && otherInterfaceConfig.Username == interfaceConfig.Username)
				{
					interfaceConfig.EncryptedPassword = otherInterfaceConfig.EncryptedPassword;
					break;
				}
			}
		}

		/// <summary>
		/// Update the password for all therapists if usernames and interface are the same.
		/// </summary>
		/// <param name="interfaceConfig">New interface configuration.</param>
		public void UpdateOtherPasswords(InterfaceConfig interfaceConfig)
		{
			foreach (var otherInterfaceConfig in this.InterfaceConfigs)
			{
				if (otherInterfaceConfig.TherapistId != interfaceConfig.TherapistId && otherInterfaceConfig.Type == interfaceConfig.Type && otherInterfaceConfig.Username == interfaceConfig.Username)
				{
					// Every matching entry is overwritten, unlike ApplyOtherPassword, which copies
					// from a single entry.
					otherInterfaceConfig.EncryptedPassword = interfaceConfig.EncryptedPassword;
				}
			}
		}
	}
}
