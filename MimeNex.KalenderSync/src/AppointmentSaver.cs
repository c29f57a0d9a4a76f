/*
 * Writes synchronization results back to a therapist's appointments and keeps the per-interface
 * state file that AppointmentLoader reads. Remote linkage is packed into the sync column as
 * newline-separated State, RemoteId, RemoteState and an optional Base64 recurrence ID, and the
 * file uses the same tick encoding, so both formats must stay in step with AppointmentLoader. Text
 * parameters pass through SetString, which truncates to column limits and stores empty text as
 * NULL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MimeNex.Scheduling.ICalendar;

namespace MimeNex.KalenderSync
{
	/// <summary>
	/// Handles synchronization state and adds, updates and deletes appointments.
	/// </summary>
	internal class AppointmentSaver
	{
		private const string InsertSqlQuery = "INSERT INTO behandlungstermin (datum, uhrzeit, uhrzeit2, kurzbeschreibung, bemerkung, sync, vordergrund, hintergrund, patient, art, abgerechnet, therapeut) VALUES (@datum, @uhrzeit, @uhrzeit2, @kurzbeschreibung, @bemerkung, @sync, @vordergrund, @hintergrund, @patient, @art, 'Nein', @therapeut)";
		private const string UpdateSqlQuery = "UPDATE behandlungstermin SET datum = @datum, uhrzeit = @uhrzeit, uhrzeit2 = @uhrzeit2, kurzbeschreibung = @kurzbeschreibung, bemerkung = @bemerkung, sync = @sync, therapeut = @therapeut, patient = @patient, art = @art WHERE id = @id";
		/// <summary>
		/// Removes the row only while abgerechnet is 'Nein' and no behandlungsterminposition row
		/// refers to it. Otherwise no rows are affected and DeleteAppointment resets the sync
		/// column instead.
		/// </summary>
		private const string DeleteSqlQuery = "DELETE FROM behandlungstermin bt WHERE bt.id = @id AND bt.Abgerechnet = 'Nein' AND NOT EXISTS(SELECT 1 FROM behandlungsterminposition btp WHERE btp.behandlungstermin = bt.id)";
		private const string DeleteTherapiesSqlQuery = "DELETE FROM behandlungstermintherapie WHERE id = @id";
		private const string ResetSqlQuery = "UPDATE behandlungstermin SET sync = NULL WHERE id = @id";
		private const string ClearSqlQuery = "UPDATE behandlungstermin SET sync = NULL WHERE therapeut = @therapeut";

		private string defaultForeground, defaultBackground;

		private Database database;
		private int therapistId;
		private string interfaceId;

		public AppointmentSaver(Database database, int therapistId, string interfaceId)
		{
			// Color defaults are read once per saver and used only for new appointments.
			defaultForeground = HeilpraxisLife.GetDefaultValue("Vordergrund");
			defaultBackground = HeilpraxisLife.GetDefaultValue("Hintergrund");

			this.database = database;
			this.therapistId = therapistId;
			this.interfaceId = interfaceId;
		}

		/// <summary>
		/// Saves a dictionary of remote ID to recurrence ID associations and an opaque string for the globale state.
		/// </summary>
		/// <param name="recurrenceIdsByRemoteId">A dictionary that maps recurring event IDs to a list of recurrence IDs that were copied to the local database.</param>
		/// <param name="globalState">An opaque string that represents the global state, or null.</param>
		public void SaveSyncedRemoteIds(Dictionary<string, List<DateTimePeriod>> recurrenceIdsByRemoteId, string globalState)
		{
			// FileMode.Create truncates any existing file, so the file holds exactly this
			// dictionary.
			using (var file = File.Open(Path.Combine(HeilpraxisLife.GetDatabaseDirectory(), string.Format("KalenderSync{0}-{1}.dat", therapistId, interfaceId)), FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
			{
				using (var writer = new StreamWriter(file, Encoding.UTF8))
				{
					// A null global state writes an empty line, which the loader reads back as "".
					writer.WriteLine(globalState);
					foreach (var keyValue in recurrenceIdsByRemoteId)
					{
						var remoteId = keyValue.Key;
						var recurrenceIds = keyValue.Value;

						var line = remoteId;
						foreach (var recurrenceId in recurrenceIds)
						{
							// Null recurrence IDs are skipped, so a remote ID with only nulls is
							// written alone and reloads with an empty list.
							if (recurrenceId != null) line += "\t" + SerializeRecurrenceId(recurrenceId);
						}

						writer.WriteLine(line);
					}
				}
			}
		}

		/// <summary>
		/// Resets all data required to restore the synchronization state.
		/// </summary>
		public void ResetSyncedRemoteIds()
		{
			// An empty file makes the loader report an empty global state and no remote IDs,
			// unlike a missing file, which reports a null state.
			File.Create(Path.Combine(HeilpraxisLife.GetDatabaseDirectory(), string.Format("KalenderSync{0}-{1}.dat", therapistId, interfaceId))).Dispose();
			
			var parameters = new Dictionary<string, object> {
				{ "therapeut", therapistId }
			};
			// Clears the sync column for every appointment of the therapist, whatever its date,
			// which drops all links to remote events.
			using (var command = database.CreateCommand(AppointmentSaver.ClearSqlQuery, parameters))
			{
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Saves a new appointment to the database.
		/// </summary>
		/// <param name="appointment">An appointment.</param>
		public void SaveNewAppointment(Appointment appointment)
		{
			var sync = "";
			// Without a remote ID, sync stays empty and SetString stores it as NULL, which the
			// loader reads as an unlinked appointment.
			if (!string.IsNullOrEmpty(appointment.RemoteId))
			{
				sync = appointment.State + "\n" + appointment.RemoteId + "\n" + appointment.RemoteState;
				if (appointment.RemoteRecurrenceId != null)
				{
					sync += "\n" + SerializeRecurrenceId(appointment.RemoteRecurrenceId);
				}
			}

			// Patient 0 with art "T" marks an appointment without a patient, and "B" is used when
			// there is one. Only the start's date is stored, with both times as HH:mm text.
			var parameters = new Dictionary<string, object> {
				{ "datum", appointment.StartTime.Date },
				{ "uhrzeit", appointment.StartTime.ToString("HH:mm") },
				{ "uhrzeit2", appointment.EndTime.ToString("HH:mm") },
				{ "patient", appointment.Patient != null ? appointment.Patient.Id : 0 },
				{ "art", appointment.Patient != null ? "B" : "T" },
				{ "therapeut", therapistId }
			};
			// The summary is cut to 255 characters, so a 300-character summary keeps its first
			// 255; the note has no limit.
			SetString(parameters, "kurzbeschreibung", appointment.Summary, 255);
			SetString(parameters, "bemerkung", appointment.Note);
			SetString(parameters, "sync", sync);
			SetString(parameters, "vordergrund", defaultForeground, 15);
			SetString(parameters, "hintergrund", defaultBackground, 15);
			using (var command = database.CreateCommand(AppointmentSaver.InsertSqlQuery, parameters))
			{
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Updates an existing appointment.
		/// </summary>
		/// <param name="appointment">An appointment.</param>
		public void SaveExistingAppointment(Appointment appointment)
		{
			var sync = "";
			if (!string.IsNullOrEmpty(appointment.RemoteId))
			{
				sync = appointment.State + "\n" + appointment.RemoteId + "\n" + appointment.RemoteState;
				if (appointment.RemoteRecurrenceId != null)
				{
					sync += "\n" + SerializeRecurrenceId(appointment.RemoteRecurrenceId);
				}
			}

			// Uses the same columns as an insert except the color columns, which keep their stored
			// values.
			var parameters = new Dictionary<string, object> {
				{ "datum", appointment.StartTime.Date },
				{ "uhrzeit", appointment.StartTime.ToString("HH:mm") },
				{ "uhrzeit2", appointment.EndTime.ToString("HH:mm") },
				{ "therapeut", therapistId },
				{ "patient", appointment.Patient != null ? appointment.Patient.Id : 0 },
				{ "art", appointment.Patient != null ? "B" : "T" },
				{ "id", appointment.Id }
			};
			SetString(parameters, "kurzbeschreibung", appointment.Summary, 255);
			SetString(parameters, "bemerkung", appointment.Note);
			SetString(parameters, "sync", sync);
			using (var command = database.CreateCommand(AppointmentSaver.UpdateSqlQuery, parameters))
			{
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Sets a string parameter, replacing empty strings to DBNull.
		/// </summary>
		private void SetString(Dictionary<string, object> parameters, string name, string value, int maxLength = 0)
		{
			// A maxLength of 0 disables truncation. Empty text is stored as DBNull.
			if (maxLength > 0 && value.Length > maxLength) value = value.Remove(maxLength);
			if (value.Length != 0)
			{
				parameters[name] = value;
			}
			else
			{
				parameters[name] = DBNull.Value;
			}
		}

		/// <summary>
		/// Serializes a recurrence ID to a string.
		/// </summary>
		private string SerializeRecurrenceId(DateTimePeriod recurrenceId)
		{
			// Only Start.Ticks is kept: BitConverter's 8 bytes become a 12-character Base64
			// string.
			return Convert.ToBase64String(BitConverter.GetBytes(recurrenceId.Start.Ticks));
		}

		/// <summary>
		/// Deletes an appointment or resets its sync state, depending on the billing state.
		/// </summary>
		/// <param name="id">An appointment identifier.</param>
		/// <returns>True if the appointment was deleted, or false if its sync state was reset.</returns>
		public bool DeleteAppointment(int id)
		{
			var parameters = new Dictionary<string, object> {
				{ "id", id }
			};
			bool deleted;
			using (var command = database.CreateCommand(AppointmentSaver.DeleteSqlQuery, parameters))
			{
				// The affected row count decides the second step, so the delete must run first.
				deleted = command.ExecuteNonQuery() != 0;
			}
			// After a delete, behandlungstermintherapie rows with the same id are removed. If the
			// delete was refused, only the sync column is cleared, so the appointment is no longer
			// linked.
			using (var command = database.CreateCommand(deleted ? AppointmentSaver.DeleteTherapiesSqlQuery : AppointmentSaver.ResetSqlQuery, parameters))
			{
				command.ExecuteNonQuery();
			}
			return deleted;
		}
	}
}
