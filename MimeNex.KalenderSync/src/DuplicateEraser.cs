/*
 * Removes duplicate appointments from the local database and duplicate single events from the
 * remote calendar within a period, then deletes the per-interface sync file. Duplicates are
 * matched only by identical start and end times. The constructor opens its own database and
 * receives the calendar provider, and Dispose releases both.
 */
using MimeNex.Scheduling.ICalendar;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MimeNex.KalenderSync
{
    internal class DuplicateEraser : IDisposable
    {
        private CalendarProvider calendarProvider = null;
        private Database database = null;
        private AppointmentLoader appointmentLoader = null;
        private AppointmentSaver appointmentSaver = null;
        private String syncPath = null;


        public DuplicateEraser(CalendarProvider calendarProvider, Int32 therapistId, String interfaceId)
        {
            this.calendarProvider = calendarProvider;
            this.database = HeilpraxisLife.CreateDatabase();
            this.appointmentLoader = new AppointmentLoader(database, therapistId, interfaceId);
            this.appointmentSaver = new AppointmentSaver(database, therapistId, interfaceId);
            // The name combines therapist ID and interface ID, so therapist 3 with interface "a"
            // gives KalenderSync3-a.dat.
            this.syncPath = Path.Combine(HeilpraxisLife.GetDatabaseDirectory(), String.Format("KalenderSync{0}-{1}.dat", therapistId, interfaceId));
        }


        public void Dispose()
        {
            calendarProvider.Dispose();
            database.Dispose();
        }


        public void EraseDuplicates(DateTimePeriod limitPeriod)
        {
            // The period is widened by 30 days on each side, so a window from day D to D+60
            // becomes D-30 to D+90.
            limitPeriod = new DateTimePeriod(limitPeriod.Start - TimeSpan.FromDays(30), limitPeriod.End + TimeSpan.FromDays(30), true);

            EraseDuplicateAppointments(limitPeriod);
            EraseDuplicateRemoteEvents(limitPeriod);

            // File.Delete does not throw when the file is absent.
            File.Delete(syncPath);
        }


        private void EraseDuplicateAppointments(DateTimePeriod limitPeriod)
        {
            Dictionary<DateTime, List<Appointment>> appointments = new Dictionary<DateTime, List<Appointment>>();

            // Ordering by Id makes the lowest Id the kept copy for each start and end pair, and
            // later copies with the same pair are deleted.
            foreach (Appointment appointment in appointmentLoader.LoadAppointments(limitPeriod).OrderBy(x => x.Id))
            {
                if (appointments.AnyInList(appointment.StartTime, x => x.EndTime == appointment.EndTime))
                {
                    // If deleting the newer copy fails, the kept older one is deleted instead and
                    // the newer takes its place: for Ids 5 and 9, 9 is deleted, or on failure 5 is
                    // deleted and 9 stays; the second delete's result is not checked.
                    if (!appointmentSaver.DeleteAppointment(appointment.Id))
                    {
                        List<Appointment> list = appointments.GetValueOrDefault(appointment.StartTime);
                        Appointment otherAppointment = list.First(x => x.EndTime == appointment.EndTime);

                        appointmentSaver.DeleteAppointment(otherAppointment.Id);
                        list.Remove(otherAppointment);
                        list.Add(appointment);
                    }
                }
                else
                {
                    appointments.AddToList(appointment.StartTime, appointment);
                }
            }
        }


        private void EraseDuplicateRemoteEvents(DateTimePeriod limitPeriod)
        {
            Dictionary<DateTime, List<DateTime>> endTimesByStartTime = new Dictionary<DateTime, List<DateTime>>();
            List<String> remoteUids = new List<String>(calendarProvider.LoadEventStates(limitPeriod).Keys);

            foreach (KeyValuePair<String, RemoteEvent> item in calendarProvider.LoadEvents(remoteUids))
            {
                RemoteEvent remoteEvent = item.Value;

                // The first pass records every occurrence period of recurring events, so recurring
                // events are never removed and win over any single event with the same times.
                if (remoteEvent.IsRecurring)
                {
                    foreach (RemoteEventInfo remoteEventInfo in remoteEvent.GetRecurrenceInfos(limitPeriod))
                    {
                        endTimesByStartTime.AddToList(remoteEventInfo.Period.Start, remoteEventInfo.Period.End);
                    }
                }
            }

            foreach (KeyValuePair<String, RemoteEvent> item in calendarProvider.LoadEvents(remoteUids))
            {
                String remoteUid = item.Key;
                RemoteEvent remoteEvent = item.Value;

                if (!remoteEvent.IsRecurring)
                {
                    RemoteEventInfo remoteEventInfo = remoteEvent.Info;

                    // A single event matching an occurrence or an earlier single event is removed,
                    // with a failed removal logged and the loop continuing; otherwise its period
                    // is recorded, so the first such event in LoadEvents order is kept.
                    if (endTimesByStartTime.AnyInList(remoteEventInfo.Period.Start, x => x == remoteEventInfo.Period.End))
                    {
                        try
                        {
                            calendarProvider.RemoveEvent(remoteUid);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(this, "Failed to delete remote event.", ex);
                        }

                        continue;
                    }

                    endTimesByStartTime.AddToList(remoteEventInfo.Period.Start, remoteEventInfo.Period.End);
                }
            }
        }
    }
}
