/*
 * Reads a therapist's appointments and patients from the database and restores per-interface sync
 * bookkeeping from a local file. The constructor checks once whether the database stores patient
 * fields encrypted, and every patient read or lookup then passes text through Decrypt or Encrypt
 * to match. LoadSyncedRemoteIds parses the file that AppointmentSaver.SaveSyncedRemoteIds writes.
 * CreateAppointment parses the sync column in the format AppointmentSaver builds, so both formats
 * must change together with that class.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MimeNex.Scheduling.ICalendar;

namespace MimeNex.KalenderSync
{
	/// <summary>
	/// Loads appointment from the database and keeps track of which appointment belongs to which remote entry.
	/// </summary>
	internal class AppointmentLoader
	{
		/// <summary>
		/// Rows are narrowed to whole days here, and LoadAppointments applies the exact time
		/// overlap afterwards. The LEFT JOIN keeps appointments without a patient, whose pid then
		/// reads as DBNull. Aliasing p.id as pid lets CreatePatient read this row and the
		/// patient-only queries alike.
		/// </summary>
		private const string SqlQuery = "SELECT bt.id, bt.datum, bt.uhrzeit, bt.uhrzeit2, bt.kurzbeschreibung, bt.bemerkung, bt.sync, p.id As pid, p.anrede, p.name, p.vorname, p.geburtsdatum, p.telefon, p.telefon2, p.handy, p.email, p.nummer FROM behandlungstermin bt LEFT JOIN patient p ON bt.patient = p.id WHERE bt.therapeut = @therapeut AND bt.datum >= @startdatum AND bt.datum <= @enddatum AND bt.uhrzeit IS NOT NULL";
		private const string PatientSqlQuery = "SELECT id AS pid, anrede, name, vorname, geburtsdatum, telefon, telefon2, handy, email, nummer FROM patient";
		private const string PatientByNameSqlQuery = "SELECT id AS pid, anrede, name, vorname, geburtsdatum, telefon, telefon2, handy, email, nummer FROM patient WHERE vorname = @vorname AND name = @name";
		private const string PatientByNumberSqlQuery = "SELECT id AS pid, anrede, name, vorname, geburtsdatum, telefon, telefon2, handy, email, nummer FROM patient WHERE nummer = @nummer OR nummer = @nummer2";

		private Database database;
		private int therapistId;
		private string interfaceId;
		private HeilpraxisLifeCrypt crypt;
		private bool encrypted;

		public AppointmentLoader(Database database, int therapistId, string interfaceId)
		{
			this.database = database;
			this.therapistId = therapistId;
			this.interfaceId = interfaceId;
			crypt = new HeilpraxisLifeCrypt();

			// Check if the database is encrypted.
			encrypted = false;
			// This runs once per instance, so a change to the Crypt parameter only affects loaders
			// created afterwards. A missing row or any value other than "Ja" leaves the flag
			// false.
			using (var command = database.CreateCommand("SELECT wert FROM parameter WHERE bezeichnung = 'Crypt'"))
			{
				using (var reader = command.ExecuteReader())
				{
					if (reader.Read() && (string)reader["wert"] == "Ja")
					{
						encrypted = true;
					}
				}
			}
		}

		/// <summary>
		/// Loads all data required to restore the synchronization state.
		/// </summary>
		/// <param name="globalState">An opaque string to load the global state from.</param>
		/// <returns>A dictionary that maps the remote ID of a synced appointment to a list of recurrence IDs (the original recurring event's start time).</returns>
		public Dictionary<string, List<DateTimePeriod>> LoadSyncedRemoteIds(out string globalState)
		{
			var recurrenceIdsByRemoteId = new Dictionary<string, List<DateTimePeriod>>();
			// The file name is keyed by therapist and interface ID, the same path AppointmentSaver
			// writes and truncates, so each pair keeps its own state.
			var path = Path.Combine(HeilpraxisLife.GetDatabaseDirectory(), string.Format("KalenderSync{0}-{1}.dat", therapistId, interfaceId));
			if (File.Exists(path))
			{
				using (var file = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					using (var reader = new StreamReader(file, Encoding.UTF8))
					{
						// The first line is the global state. An empty file yields "" rather than
						// null, so only a missing file reports null, and a null state saved by the
						// saver also comes back as "".
						globalState = reader.ReadLine() ?? "";

						string line;
						while ((line = reader.ReadLine()) != null)
						{
							if (line.Length == 0) continue;

							// Each further line is a remote ID followed by tab-separated
							// recurrence IDs, and a remote ID with none gets an empty list. The
							// same remote ID on two lines makes Add throw.
							var tokens = line.Split('\t');
							var remoteId = tokens[0];
							var recurrenceIds = new List<DateTimePeriod>();
							for (int i = 1; i < tokens.Length; i++)
							{
								recurrenceIds.Add(DeserializeRecurrenceId(tokens[i]));
							}

							recurrenceIdsByRemoteId.Add(remoteId, recurrenceIds);
						}
					}
				}
			}
			else
			{
				globalState = null;
			}
			return recurrenceIdsByRemoteId;
		}

		/// <summary>
		/// Loads all data required to detect changes in the load appointments and detect which appointment corresponds to which remote record.
		/// </summary>
		/// <returns>An enumerable of all appointments.</returns>
		public IEnumerable<Appointment> LoadAppointments(DateTimePeriod period)
		{
			// Only the dates go into the query, so whole days are fetched; for example, a period
			// from 10:00 to 11:00 loads every appointment of that day.
			var parameters = new Dictionary<string, object> {
				{ "startdatum", period.Start.Date },
				{ "enddatum", period.End.Date },
				{ "therapeut", therapistId }
			};
			// Because this is an iterator, the query runs only on the first MoveNext, and the
			// command and reader stay open until enumeration ends or the enumerator is disposed.
			using (var command = database.CreateCommand(AppointmentLoader.SqlQuery, parameters))
			using (var reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					var appointment = CreateAppointment(reader);
					// Strict comparisons keep only real overlaps. With a period of 10:00 to 11:00,
					// appointments from 11:00 to 12:00 or 09:00 to 10:00 are skipped, while one
					// from 10:30 to 11:30 is returned.
					if (appointment.StartTime < period.End && appointment.EndTime > period.Start)
					{
						yield return appointment;
					}
				}
			}
		}

		/// <summary>
		/// Creates an appointment from a database row.
		/// </summary>
		private Appointment CreateAppointment(DbDataReader reader)
		{
			var date = (DateTime)reader["datum"];
			// The sync column holds State, RemoteId, RemoteState and an optional recurrence ID,
			// separated by newlines. A NULL column becomes "", which gives an empty State, empty
			// remote fields and a null recurrence ID.
			var syncTokens = GetString(reader, "sync").Split('\n');
			// Start and end both use the row's datum plus the parsed times, marked Local, and a
			// patient is built only when the joined pid is present.
			return new Appointment {
				Id = (int)reader["id"],
				StartTime = DateTime.SpecifyKind(date + GetTimeSpan(reader, "uhrzeit"), DateTimeKind.Local),
				EndTime = DateTime.SpecifyKind(date + GetTimeSpan(reader, "uhrzeit2"), DateTimeKind.Local),
				Summary = GetString(reader, "kurzbeschreibung"),
				Note = GetString(reader, "bemerkung"),
				Patient = reader["pid"] != DBNull.Value ? CreatePatient(reader) : null,
				State = syncTokens[0],
				RemoteId = syncTokens.Length > 1 ? syncTokens[1] : "",
				RemoteState = syncTokens.Length > 2 ? syncTokens[2] : "",
				RemoteRecurrenceId = syncTokens.Length > 3 ? DeserializeRecurrenceId(syncTokens[3]) : null
			};
		}

		/// <summary>
		/// Finds a patient by its patient number.
		/// </summary>
		/// <param name="patientNumber">The patient's number.</param>
		/// <returns>A patient or null.</returns>
		public Patient FindPatient(string patientNumber)
		{
			// The number is tried as given and left-padded to four digits, for example "42" and
			// "0042". Both are encrypted first because the column is compared in its stored form.
			var parameters = new Dictionary<string, object> {
				{ "nummer", Encrypt(patientNumber) },
				{ "nummer2", Encrypt(patientNumber.PadLeft(4, '0')) }
			};
			using (var command = database.CreateCommand(AppointmentLoader.PatientByNumberSqlQuery, parameters))
			using (var reader = command.ExecuteReader())
			{
				// If several patients share the number, only the first row read is used.
				if (reader.Read())
				{
					return CreatePatient(reader);
				}
			}
			return null;
		}

		/// <summary>
		/// Finds a patient by its first name and last name. Additional choices are refined by comparing birth date.
		/// </summary>
		/// <param name="firstName">The patient's first name.</param>
		/// <param name="lastName">The patient's last name.</param>
		/// <param name="birthDate">The patient's birth date.</param>
		/// <returns>A patient or null.</returns>
		public Patient FindPatient(string firstName, string lastName, DateTime? birthDate)
		{
			var choices = new List<Patient>();

			var parameters = new Dictionary<string, object> {
				{ "vorname", Encrypt(firstName) },
				{ "name", Encrypt(lastName) }
			};
			using (var command = database.CreateCommand(AppointmentLoader.PatientByNameSqlQuery, parameters))
			using (var reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					choices.Add(CreatePatient(reader));
				}
			}

			// With a birth date given, only candidates with the same stored date remain, so
			// patients without a birth date drop out. Without one, all name matches stay.
			if (birthDate.HasValue)
			{
				choices = choices.Where(x => x.BirthDate.HasValue && x.BirthDate.Value == birthDate.Value).ToList();
			}

			// Ambiguity yields null, so two remaining candidates are treated like none.
			return choices.Count == 1 ? choices[0] : null;
		}

		/// <summary>
		/// Creates a patient from a database row.
		/// </summary>
		private Patient CreatePatient(DbDataReader reader)
		{
			var birthDate = (DateTime?)reader["geburtsdatum"];
			// A stored birth date equal to this fixed value is treated as no birth date.
			if (birthDate.Value == new DateTime(1900, 1, 1)) birthDate = null;
			return new Patient((int)reader["pid"],
				Decrypt(GetString(reader, "anrede")),
				Decrypt(GetString(reader, "vorname")),
				Decrypt(GetString(reader, "name")),
				birthDate,
				Decrypt(GetString(reader, "telefon")),
				Decrypt(GetString(reader, "telefon2")),
				Decrypt(GetString(reader, "handy")),
				Decrypt(GetString(reader, "email")),
				Decrypt(GetString(reader, "nummer")));
		}

		/// <summary>
		/// Gets the string value of a data reader at the specified key. If the value is DBNull, an empty string is returned.
		/// </summary>
		private string GetString(DbDataReader reader, string key)
		{
			var value = reader[key];
			return value != DBNull.Value ? (string)value : "";
		}

		/// <summary>
		/// Gets a time span from a data reader that contains a time of the day.
		/// </summary>
		private TimeSpan GetTimeSpan(DbDataReader reader, string key)
		{
			// Parses text such as "09:30" into 9 h 30 min, which CreateAppointment adds to the
			// row's date.
			return DateTime.ParseExact((string)reader[key], "HH:mm", CultureInfo.InvariantCulture).TimeOfDay;
		}

		/// <summary>
		/// Deserializes a recurrence ID from a string.
		/// </summary>
		private DateTimePeriod DeserializeRecurrenceId(string str)
		{
			// Reverses SerializeRecurrenceId: the Base64 text holds the 8-byte tick count of the
			// start, rebuilt as a Local time, and only the start survives the round trip.
			return new DateTimePeriod(new DateTime(BitConverter.ToInt64(Convert.FromBase64String(str), 0), DateTimeKind.Local), true);
		}

		/// <summary>
		/// Decrypts a string using the Heilpraxis Life crypt algorithm, if the database is encrypted.
		/// </summary>
		/// <param name="str">An encrypted string.</param>
		/// <returns>A decrypted string.</returns>
		private string Decrypt(string str)
		{
			return encrypted ? crypt.Decode(str) : str;
		}

		/// <summary>
		/// Encrypt a string using the Heilpraxis Life crypt algorithm, if the database is encrypted.
		/// </summary>
		/// <param name="str">A plaintext string.</param>
		/// <returns>An encrypted string.</returns>
		private string Encrypt(string str)
		{
			return encrypted ? crypt.Encode(str) : str;
		}
	}
}
