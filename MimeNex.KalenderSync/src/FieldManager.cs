/*
 * Maps between local appointments and remote calendar events using three configurable text
 * patterns, one each for summary, location and description. SetRemoteEventInfo fills placeholder
 * values from the appointment and its patient, formats the patterns and appends the remaining note
 * lines. SetAppointment runs the same patterns backwards to recover those values, looks up the
 * patient and keeps unmatched lines as the note. A patient who cannot be found is recorded as an
 * "Unbestimmter Patient" line at the top of the note. SetRemoteEventInfo parses that line back
 * into placeholder values on the next pass, so the information survives a round trip.
 */
using MimeNex.Scheduling.ICalendar;

namespace MimeNex.KalenderSync
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	internal class FieldManager
	{
		private readonly FieldPattern summaryFieldPattern;
		private readonly FieldPattern locationFieldPattern;
		/// <summary>
		/// One pattern per non-empty line of the description pattern text. Order matters, because
		/// SetAppointment tries them in this order and the first match claims a line.
		/// </summary>
		private readonly List<FieldPattern> descriptionFieldPatterns;

		public FieldManager(string summaryPattern, string locationPattern, string descriptionPattern)
		{
			this.summaryFieldPattern = new FieldPattern(summaryPattern.Trim());
			this.locationFieldPattern = new FieldPattern(locationPattern.Trim());
			this.descriptionFieldPatterns = new List<FieldPattern>();
			// Trim also removes a trailing \r, so pattern text with Windows line endings splits
			// cleanly.
			foreach (var pattern in descriptionPattern.Split('\n'))
			{
				string p = pattern.Trim();
				if (p != string.Empty)
				{
					this.descriptionFieldPatterns.Add(new FieldPattern(p));
				}
			}
		}

		/// <summary>
		/// Fills the remote event from the appointment. Values parsed from marker lines in the note
		/// are collected first and then overwritten by the linked patient's fields, so a linked
		/// patient takes precedence over a leftover marker.
		/// </summary>
		public void SetRemoteEventInfo(RemoteEventInfo remoteEventInfo, Appointment appointment)
		{
			var valuesByPlaceholder = new Dictionary<string, string>();

			valuesByPlaceholder["KURZBESCHREIBUNG"] = appointment.Summary;
			var descriptionLines = new List<string>();
			// appointment.Note must not be null, because StringReader rejects null.
			using (var reader = new StringReader(appointment.Note))
			{
				string line = null;
				while ((line = reader.ReadLine()) != null)
				{
					line = line.Trim();
					if (line == string.Empty)
						continue;
					// The name line is tried first, because the number pattern matches it too.
					else if (UnknownPatientNameFieldPattern.FindValues(line, valuesByPlaceholder))
						continue;
					else if (UnknownPatientIdFieldPattern.FindValues(line, valuesByPlaceholder))
						continue;
					else
						descriptionLines.Add(line);
				}
			}
			if (appointment.Patient != null)
			{
				valuesByPlaceholder["PATIENT_NR"] = appointment.Patient.Number;
				valuesByPlaceholder["PATIENT_VORNAME"] = appointment.Patient.FirstName;
				valuesByPlaceholder["PATIENT_NACHNAME"] = appointment.Patient.LastName;
				// Written as dd.MM.yyyy, the same format SetAppointment parses back. Without a
				// birth date the key stays absent, so any pattern that uses it formats to an empty
				// string.
				if (appointment.Patient.BirthDate.HasValue)
					valuesByPlaceholder["PATIENT_GEBURTSDATUM"] = appointment.Patient.BirthDate.Value.ToString("dd.MM.yyyy");
				valuesByPlaceholder["PATIENT_TELEFON"] = appointment.Patient.Telephone;
				valuesByPlaceholder["PATIENT_TELEFON2"] = appointment.Patient.Telephone2;
				valuesByPlaceholder["PATIENT_MOBIL"] = appointment.Patient.Mobile;
				valuesByPlaceholder["PATIENT_MAIL"] = appointment.Patient.Mail;
			}

			remoteEventInfo.Period = new DateTimePeriod(appointment.StartTime, appointment.EndTime, true);
			// Format yields an empty string when any placeholder it uses is missing or empty,
			// which triggers the fallback below.
			remoteEventInfo.Summary = this.summaryFieldPattern.Format(valuesByPlaceholder).Trim();
			if (remoteEventInfo.Summary == string.Empty)
			{
				remoteEventInfo.Summary = appointment.Summary.Trim();
				if (remoteEventInfo.Summary == string.Empty)
					remoteEventInfo.Summary = "Ohne Bezeichnung";
				// With the key removed, every location or description pattern that references it
				// formats to nothing, because the raw summary already stands in Summary.
				valuesByPlaceholder.Remove("KURZBESCHREIBUNG");
			}
			remoteEventInfo.Location = this.locationFieldPattern.Format(valuesByPlaceholder).Trim();
			// Example: with the patterns "Tel: {PATIENT_TELEFON}" and "Nr: {PATIENT_NR}" and only
			// a number of 42 known, the description is the single line "Nr: 42". The telephone
			// line is dropped as empty.
			remoteEventInfo.Description = string.Join("\n", this.descriptionFieldPatterns.Select(x => x.Format(valuesByPlaceholder).Trim()).Where(x => x != string.Empty).ToArray());
			// Leftover note lines follow after one blank line, or stand alone if no pattern
			// produced text.
			if (descriptionLines.Count > 0)
			{
				if (remoteEventInfo.Description != string.Empty)
					remoteEventInfo.Description += "\n\n";
				remoteEventInfo.Description += string.Join("\n", descriptionLines.ToArray());
			}
		}

		/// <summary>
		/// Fills the appointment from a remote event, the reverse of SetRemoteEventInfo. Summary
		/// and location are each matched against their single pattern, and a failed match simply
		/// adds no values.
		/// </summary>
		public void SetAppointment(Appointment appointment, AppointmentLoader appointmentLoader, RemoteEventInfo remoteEventInfo)
		{
			var valuesByPlaceholder = new Dictionary<string, string>();
			this.summaryFieldPattern.FindValues(remoteEventInfo.Summary, valuesByPlaceholder);
			this.locationFieldPattern.FindValues(remoteEventInfo.Location, valuesByPlaceholder);
			var descriptionLines = new List<string>();
			using (var reader = new StringReader(remoteEventInfo.Description))
			{
				string line = null;
				while ((line = reader.ReadLine()) != null)
				{
					line = line.Trim();
					if (line == string.Empty)
						continue;
					else
					{
						bool found = false;
						foreach (var descriptionFieldPattern in this.descriptionFieldPatterns)
						{
							// The first matching pattern takes the line, so a later pattern that
							// would also match never sees it.
							if (descriptionFieldPattern.FindValues(line, valuesByPlaceholder))
							{
								found = true;
								break;
							}
						}
						if (!found)
							descriptionLines.Add(line);
					}
				}
			}

			var period = remoteEventInfo.Period;
			// An event spanning more than one calendar day is cut to end at 23:59:59 on its start
			// day. For example, 22:00 to 01:00 the next morning becomes 22:00 to 23:59:59.
			if (period.Start.Date != period.End.Date)
				period = new DateTimePeriod(period.Start, period.Start.Date + new TimeSpan(23, 59, 59), true);
			appointment.RemoteRecurrenceId = remoteEventInfo.RecurrenceId;
			appointment.StartTime = period.Start;
			appointment.EndTime = period.End;
			// The summary comes from the KURZBESCHREIBUNG value if the summary pattern matched,
			// otherwise from the raw remote summary, otherwise "Ohne Bezeichnung".
			appointment.Summary = valuesByPlaceholder.GetValueOrDefault("KURZBESCHREIBUNG", "").Trim();
			if (appointment.Summary == string.Empty)
			{
				appointment.Summary = remoteEventInfo.Summary.Trim();
				if (appointment.Summary == string.Empty)
					appointment.Summary = "Ohne Bezeichnung";
			}
			// Notes are joined with \r\n here; the StringReader in SetRemoteEventInfo splits on
			// either line ending.
			appointment.Note = string.Join("\r\n", descriptionLines.ToArray());
			var patientNr = valuesByPlaceholder.GetValueOrDefault("PATIENT_NR");
			var patientFirstName = valuesByPlaceholder.GetValueOrDefault("PATIENT_VORNAME");
			var patientLastName = valuesByPlaceholder.GetValueOrDefault("PATIENT_NACHNAME");
			// The patient number takes precedence over the name. If neither is present, the
			// appointment's Patient is left unchanged.
			if (!string.IsNullOrEmpty(patientNr))
			{
				var patient = appointmentLoader.FindPatient(patientNr);
				if (patient != null)
				{
					appointment.Patient = patient;
				}
				else
				{
					// An unknown number is kept as a marker line at the top of the note, followed
					// by a blank line when other note text exists. SetRemoteEventInfo later reads
					// PATIENT_NR back out of this line.
					appointment.Note = FieldManager.UnknownPatientIdFieldPattern.Format(valuesByPlaceholder) + (appointment.Note != string.Empty ? "\r\n\r\n" + appointment.Note : "");
				}
			}
			else if (!string.IsNullOrEmpty(patientFirstName) && !string.IsNullOrEmpty(patientLastName))
			{
				DateTime? birthDate = null;
				DateTime tempBirthDate;
				// A missing or unparseable birth date leaves birthDate null, and null is what gets
				// passed to FindPatient.
				if (DateTime.TryParseExact(valuesByPlaceholder.GetValueOrDefault("PATIENT_GEBURTSDATUM"), "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out tempBirthDate))
					birthDate = tempBirthDate;
				var patient = appointmentLoader.FindPatient(patientFirstName, patientLastName, birthDate);
				if (patient != null)
				{
					appointment.Patient = patient;
				}
				else
				{
					appointment.Note = FieldManager.UnknownPatientNameFieldPattern.Format(valuesByPlaceholder) + (appointment.Note != string.Empty ? "\r\n\r\n" + appointment.Note : "");
				}
			}
		}

		/// <summary>
		/// These marker texts are parsed back out of existing notes, so changing them stops older
		/// markers from being recognised.
		/// </summary>
		private static readonly FieldPattern UnknownPatientIdFieldPattern = new FieldPattern("Unbestimmter Patient: {PATIENT_NR}");
		private static readonly FieldPattern UnknownPatientNameFieldPattern = new FieldPattern("Unbestimmter Patient: {PATIENT_NACHNAME}, {PATIENT_VORNAME}");
	}
}
