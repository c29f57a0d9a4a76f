/*
 * Holds one appointment with its local and remote identifiers, and detects edits by comparing a
 * stored hash of its synchronized fields with a freshly computed one.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

using DateTimePeriod = MimeNex.Scheduling.ICalendar.DateTimePeriod;


namespace MimeNex.KalenderSync
{
    internal class Appointment
    {
        public Appointment()
        {
            // Strings start empty rather than null because GenerateState encodes Summary and Note,
            // and Encoding.GetBytes throws on a null string.
            Id = 0;
            StartTime = DateTime.Now;
            EndTime = StartTime;
            Summary = "";
            Note = "";
            Patient = null;
            State = "";
            RemoteId = "";
            RemoteState = "";
            RemoteRecurrenceId = null;
        }


        public Int32 Id
        {
            get;
            set;
        }


        public DateTime StartTime
        {
            get;
            set;
        }


        public DateTime EndTime
        {
            get;
            set;
        }


        public String Summary
        {
            get;
            set;
        }


        public String Note
        {
            get;
            set;
        }


        public Patient Patient
        {
            get;
            set;
        }


        public String State
        {
            get;
            set;
        }


        public String RemoteId
        {
            get;
            set;
        }


        public String RemoteState
        {
            get;
            set;
        }


        public DateTimePeriod RemoteRecurrenceId
        {
            get;
            set;
        }


        public Boolean HasChanged
        {
            get
            {
                // An empty State means no hash was ever stored, so a new appointment counts as
                // changed; otherwise any difference in times, text or patient ID changes the hash.
                return State.Length == 0 || State != GenerateState();
            }
        }


        public void UpdateState()
        {
            State = GenerateState();
        }


        /// <summary>
        /// Only start and end after TruncateToMinutes, Summary, Note and the patient ID (0 when
        /// there is none) feed the MD5 hash, so changing Id or the remote fields leaves HasChanged
        /// unaffected; the 16-byte digest becomes a 24-character Base64 string.
        /// </summary>
        private String GenerateState()
        {
            List<Byte> bytes = new List<Byte>();

            bytes.AddRange(BitConverter.GetBytes(StartTime.TruncateToMinutes().Ticks));
            bytes.AddRange(BitConverter.GetBytes(EndTime.TruncateToMinutes().Ticks));
            bytes.AddRange(Encoding.Unicode.GetBytes(Summary));
            bytes.AddRange(Encoding.Unicode.GetBytes(Note));
            bytes.AddRange(BitConverter.GetBytes(Patient != null ? Patient.Id : 0));

            using (MD5 md5 = MD5.Create())
            {
                return Convert.ToBase64String(md5.ComputeHash(bytes.ToArray()));
            }
        }
    }
}
