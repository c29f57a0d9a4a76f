/*
 * Holds the settings of one calendar interface: the therapist and interface type, the address and
 * credentials, the three text patterns, the time spans and the time zone. The password is kept
 * only in EncryptedPassword. GetPassword and SetPassword convert between plain text and that value
 * using Triple DES with the class's fixed password.
 */
using MimeNex.Security;

namespace MimeNex.KalenderSync
{
	using System;

	internal class InterfaceConfig : ICopyable<InterfaceConfig>
	{
		private const string CryptoPassword = "<crypto-password>";

		public InterfaceConfig()
		{
			// The default Id is the creation time as a 17-digit timestamp down to milliseconds.
			this.Id = DateTime.Now.ToString("yyyyMMddHHmmssfff");
			this.TherapistId = 0;
			this.Type = InterfaceType.None;
			this.Mode = InterfaceMode.FullSynchronization;
			this.Address = "";
			this.Username = "";
			this.EncryptedPassword = "";
			this.SummaryPattern = "";
			this.LocationPattern = "";
			this.DescriptionPattern = "";
			// By default the start span is minus seven days and the end span is ninety days.
			this.StartTimeSpan = TimeSpan.FromDays(-7);
			this.EndTimeSpan = TimeSpan.FromDays(90);
			this.Timezone = "UTC";
			this.Enabled = true;
		}

		public string Id { get; set; }
		public int TherapistId { get; set; }
		public InterfaceType Type { get; set; }
		public InterfaceMode Mode { get; set; }
		public string Address { get; set; }
		public string Username { get; set; }
		public string EncryptedPassword { get; set; }
		public string SummaryPattern { get; set; }
		public string LocationPattern { get; set; }
		public string DescriptionPattern { get; set; }
		public TimeSpan StartTimeSpan { get; set; }
		public TimeSpan EndTimeSpan { get; set; }
		public string Timezone { get; set; }
		public bool Enabled { get; set; }

		/// <summary>
		/// An empty EncryptedPassword maps to an empty password without using the cipher.
		/// </summary>
		public string GetPassword()
		{
			if (string.IsNullOrEmpty(this.EncryptedPassword))
				return "";
			using (var crypt = StringEncryption.CreateTripleDes())
				return crypt.Decrypt(this.EncryptedPassword, InterfaceConfig.CryptoPassword);
		}

		/// <summary>
		/// Null or empty input clears the stored value instead of encrypting it, so GetPassword
		/// then returns an empty string.
		/// </summary>
		public void SetPassword(string password)
		{
			if (string.IsNullOrEmpty(password))
			{
				this.EncryptedPassword = "";
			}
			else
			{
				using (var crypt = StringEncryption.CreateTripleDes())
					this.EncryptedPassword = crypt.Encrypt(password, InterfaceConfig.CryptoPassword);
			}
		}
	}
}
