/*
 * Keeps local appointments, read and written through an appointment loader and saver on a
 * database, in two-way step with the events of a remote calendar provider for one therapist and
 * interface. Each Synchronize call first runs Load, which sorts appointments and remote ids into
 * the per-run work lists held in the fields. A local phase then adds, updates and removes
 * appointments from remote events, and a remote phase adds, updates and removes remote events from
 * appointments. The interface mode decides which phases run, and Load may narrow it for one run
 * when the remote calendar reports the same state as saved last time. Afterwards the new remote
 * states are written into the touched appointments, the synced recurrence ids and remote state are
 * saved for the next run's comparison, and every work list is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MimeNex.Scheduling.ICalendar;

namespace MimeNex.KalenderSync
{
    /// <summary>
    /// Instances can be reused for several runs, since Synchronize restores the mode and clears
    /// every work list when it ends; all maps and the id list in Load compare remote ids ignoring
    /// case.
    /// </summary>
    class Synchronizer : IDisposable
    {
        private CalendarProvider calendarProvider;
        private InterfaceMode interfaceMode;
        private FieldManager fieldManager;
        private Database database;
        private AppointmentLoader appointmentLoader;
        private AppointmentSaver appointmentSaver;
        /// <summary>
        /// Remote state per remote id for events in the limit period, plus states Load adds for
        /// events found outside it; comparing it with an appointment's stored RemoteState is how
        /// remote changes are detected, and AddAppointment and UpdateAppointment index it directly,
        /// so every remote id they get must be present.
        /// </summary>
        private Dictionary<string, string> remoteStatesByRemoteId;
        /// <summary>
        /// Starts with every remote id in the limit period; Load strikes ids that have an
        /// appointment or were synced before, and AddAppointments turns the rest into new
        /// appointments.
        /// </summary>
        private List<string> remoteIdsWithoutAppointments;
        /// <summary>
        /// Appointments starting before the period's end that have no remote id; AddAppointment may
        /// claim one with the same start and end, and AddRemoteEvents creates a remote event for
        /// each one left.
        /// </summary>
        private List<Appointment> appointmentsWithoutRemoteIds;
        /// <summary>
        /// Starts as the recurrence ids saved at the last sync for remote ids still present; each
        /// recurrence that Load matches to an appointment is struck, so what is left points to
        /// recurrences whose appointment was deleted locally.
        /// </summary>
        private Dictionary<string, List<DateTimePeriod>> recurrenceIdsWithRemovedAppointmentByRemoteId;
        /// <summary>
        /// Appointments in the period whose remote id is missing from the period's states; Load
        /// moves those whose event still exists elsewhere into the local updates, and
        /// RemoveAppointments deletes the rest.
        /// </summary>
        private Dictionary<string, List<Appointment>> appointmentsWithRemovedRemoteIdByRemoteId;
        /// <summary>
        /// Appointments to overwrite from their remote event in UpdateAppointments.
        /// </summary>
        private Dictionary<string, List<Appointment>> appointmentsForLocalUpdatesByRemoteId;
        private Dictionary<string, List<Appointment>> appointmentsForRemoteUpdatesByRemoteId;
        private Dictionary<string, List<Appointment>> appointmentsWithoutUpdatesByRemoteId;
        /// <summary>
        /// Appointments whose stored RemoteState must be refreshed from the provider after remote
        /// writes; filled by the remote phase and read by UpdateStates.
        /// </summary>
        private Dictionary<string, List<Appointment>> appointmentsForStateUpdatesByRemoteId;

        public Synchronizer(CalendarProvider calendarProvider, InterfaceMode interfaceMode, FieldManager fieldManager,
            int therapistId, string interfaceId)
        {
            this.calendarProvider = calendarProvider;
            this.interfaceMode = interfaceMode;
            this.fieldManager = fieldManager;
            // The synchronizer creates and owns this database, shared by the loader and the saver,
            // and disposes it in Dispose.
            this.database = HeilpraxisLife.CreateDatabase();
            this.appointmentLoader = new AppointmentLoader(database, therapistId, interfaceId);
            this.appointmentSaver = new AppointmentSaver(database, therapistId, interfaceId);
            this.remoteStatesByRemoteId = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            this.remoteIdsWithoutAppointments = new List<string>();
            this.appointmentsWithoutRemoteIds = new List<Appointment>();
            this.recurrenceIdsWithRemovedAppointmentByRemoteId = new Dictionary<string, List<DateTimePeriod>>(StringComparer.OrdinalIgnoreCase);
            this.appointmentsWithRemovedRemoteIdByRemoteId = new Dictionary<string, List<Appointment>>(StringComparer.OrdinalIgnoreCase);
            this.appointmentsForLocalUpdatesByRemoteId = new Dictionary<string, List<Appointment>>(StringComparer.OrdinalIgnoreCase);
            this.appointmentsForRemoteUpdatesByRemoteId = new Dictionary<string, List<Appointment>>(StringComparer.OrdinalIgnoreCase);
            this.appointmentsWithoutUpdatesByRemoteId = new Dictionary<string, List<Appointment>>(StringComparer.OrdinalIgnoreCase);
            this.appointmentsForStateUpdatesByRemoteId = new Dictionary<string, List<Appointment>>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Disposes the calendar provider that was passed in as well as the owned database, so the
        /// caller must not use that provider afterwards.
        /// </summary>
        public void Dispose()
        {
            this.calendarProvider.Dispose();
            this.database.Dispose();
        }

        /// <summary>
        /// Errors in Load, in the local phase and while mapping fields are thrown, mostly wrapped
        /// in EventSyncException, and end the run; failed provider writes in the remote phase are
        /// logged and only turn success false. FullSynchronization runs both phases, RemoteUpdate
        /// only the remote one, LocalUpdate only the local one. withoutGlobalState skips reading
        /// and saving the synced ids and global state, so local deletions are not pushed to the
        /// remote calendar in that run.
        /// </summary>
        public void Synchronize(DateTimePeriod limitPeriod, bool withoutGlobalState = false)
        {
            bool success = true;
            // Load may narrow the mode for this run; the next run starts from the configured one.
            var configuredMode = this.interfaceMode;

            try
            {
                // When Load returns false neither phase runs, yet the finally block still
                // refreshes states and saves the synced ids.
                if (Load(limitPeriod, withoutGlobalState))
                {
                    if (this.interfaceMode != InterfaceMode.RemoteUpdate)
                    {
                        AddAppointments(limitPeriod);
                        UpdateAppointments(limitPeriod);
                        RemoveAppointments();
                    }

                    if (this.interfaceMode != InterfaceMode.LocalUpdate)
                    {
                        // Each step is called before the && so it runs even after an earlier step
                        // failed; written as success && Step() it would be skipped.
                        success = AddRemoteEvents() && success;
                        success = UpdateRemoteEvents(limitPeriod) && success;
                        success = RemoveRemoteEvents(limitPeriod) && success;
                    }
                }
            }
            catch
            {
                // Marking failure before rethrowing makes the finally block save "0" instead of
                // the remote state, so the next run cannot treat the calendar as unchanged.
                success = false;
                throw;
            }
            finally
            {
                // Runs even when an exception escaped, so remote events already created or updated
                // still get their state stored; AddRemoteEvents sets a new RemoteId only in
                // memory, and this is where those appointments are saved.
                UpdateStates();

                if (!withoutGlobalState)
                    UpdateSyncedRemoteIds(limitPeriod, success);

                // Clean-up, also after a failed run, so the next run starts from empty work lists
                this.interfaceMode = configuredMode;
                this.appointmentsForStateUpdatesByRemoteId.Clear();
                this.appointmentsWithoutUpdatesByRemoteId.Clear();
                this.appointmentsForRemoteUpdatesByRemoteId.Clear();
                this.appointmentsForLocalUpdatesByRemoteId.Clear();
                this.appointmentsWithRemovedRemoteIdByRemoteId.Clear();
                this.recurrenceIdsWithRemovedAppointmentByRemoteId.Clear();
                this.appointmentsWithoutRemoteIds.Clear();
                this.remoteIdsWithoutAppointments.Clear();
                this.remoteStatesByRemoteId.Clear();
            }
        }

        /// <summary>
        /// Returns false only in LocalUpdate mode when the remote calendar's state equals the saved
        /// one, leaving nothing to pull; otherwise it fills the work lists and returns true.
        /// </summary>
        private bool Load(DateTimePeriod limitPeriod, bool withoutGlobalState)
        {
            // Stays empty when withoutGlobalState is set, so no recurrence is treated as deleted
            // locally.
            var syncedRecurrenceIdsByRemoteId = new Dictionary<string, List<DateTimePeriod>>();

            if (!withoutGlobalState)
            {
                string currentFullState;
                // These are the recurrence ids per remote id, and the remote state, that
                // UpdateSyncedRemoteIds saved at the end of an earlier run.
                syncedRecurrenceIdsByRemoteId = this.appointmentLoader.LoadSyncedRemoteIds(out currentFullState);

                if (currentFullState == null)
                    this.appointmentSaver.ResetSyncedRemoteIds();

                // Check if global state is the same as locally saved state
                var globalState = this.calendarProvider.LoadState();

                // An equal, non-empty state means the remote calendar has not changed since that
                // save, so pulling is dropped: FullSynchronization only pushes local changes this
                // time.
                if (!string.IsNullOrEmpty(globalState) && globalState == currentFullState)
                {
                    if (this.interfaceMode == InterfaceMode.FullSynchronization)
                        this.interfaceMode = InterfaceMode.RemoteUpdate;
                    else if (this.interfaceMode == InterfaceMode.LocalUpdate)
                        return false;
                }
            }

            // Load cached remote state information
            foreach (var e in this.calendarProvider.LoadEventStates(limitPeriod))
            {
                // Dictionary.Add throws on a duplicate key and keys are compared ignoring case, so
                // two ids differing only in case would end the run with an exception.
                this.remoteStatesByRemoteId.Add(e.Key, e.Value);
                this.remoteIdsWithoutAppointments.Add(e.Key);
            }

            // Find all removed remote events to exclude them from new search
            if (!withoutGlobalState)
            {
                // Only ids still present remotely are kept; an id missing from the period's states
                // has nothing left to delete remotely.
                foreach (var kvp in syncedRecurrenceIdsByRemoteId)
                {
                    var remoteId = kvp.Key;
                    var removedRecurrenceIds = kvp.Value;

                    if (this.remoteStatesByRemoteId.ContainsKey(remoteId))
                        this.recurrenceIdsWithRemovedAppointmentByRemoteId.Add(remoteId, removedRecurrenceIds);
                }
            }

            // Find appointments with/without remote events
            foreach (var appointment in this.appointmentLoader.LoadAppointments(
                new DateTimePeriod(limitPeriod.Start, DateTime.MaxValue, true)))
            {
                // Appointments are loaded from the period start with no upper bound so later ones
                // can still be matched to their remote ids; only those starting before the end are
                // created remotely or deleted. For a period from the 1st to the 31st, an unsynced
                // appointment on the 5th of the next month is ignored, while a synced one is still
                // sorted.
                var isInLimitPeriod = appointment.StartTime < limitPeriod.End;

                if (string.IsNullOrEmpty(appointment.RemoteId))
                {
                    // Appointment creation in Kalender
                    if (isInLimitPeriod)
                        this.appointmentsWithoutRemoteIds.Add(appointment);

                    continue;
                }

                var remoteId = appointment.RemoteId;
                string remoteState;

                if (this.remoteStatesByRemoteId.TryGetValue(remoteId, out remoteState))
                {
                    // Several appointments of one recurring event share the remote id; the first
                    // one strikes the id, later ones find nothing to remove.
                    this.remoteIdsWithoutAppointments.RemoveFirst(x => string.Equals(x, remoteId, StringComparison.OrdinalIgnoreCase));
                    // Strikes the recurrence matched to this appointment by StartEquals, so the
                    // list keeps only recurrences synced last time that now lack an appointment.
                    this.recurrenceIdsWithRemovedAppointmentByRemoteId.RemoveFirstFromList(
                        remoteId, x => DateTimePeriod.StartEquals(x, appointment.RemoteRecurrenceId));

                    // A local change wins over a remote one when both happened, except in
                    // LocalUpdate mode, where local changes are not pushed and the appointment is
                    // checked for remote changes instead.
                    if (appointment.HasChanged && this.interfaceMode != InterfaceMode.LocalUpdate)
                        // Updates from Kalender
                        this.appointmentsForRemoteUpdatesByRemoteId.AddToList(remoteId, appointment);
                    else if (appointment.RemoteState != remoteState)
                        // Updates from remote
                        this.appointmentsForLocalUpdatesByRemoteId.AddToList(remoteId, appointment);
                    else
                        // No update since last synchronization
                        this.appointmentsWithoutUpdatesByRemoteId.AddToList(remoteId, appointment);
                }
                else if (isInLimitPeriod)
                {
                    // Appointments with removed remote events
                    this.appointmentsWithRemovedRemoteIdByRemoteId.AddToList(remoteId, appointment);
                }
            }

            // An id still keyed here was synced in an earlier run, so it must not be imported
            // again as a new appointment even if no appointment matched it.
            foreach (var remoteId in this.recurrenceIdsWithRemovedAppointmentByRemoteId.Keys)
            {
                // No longer delete remote events if there are no synchronized local appointments but overlapping ones
                this.remoteIdsWithoutAppointments.Remove(remoteId);
            }

            // An event missing from the period's states may still exist with a start outside the
            // period; loading states by id finds these, so their appointments are updated from the
            // event instead of deleted.
            if (this.appointmentsWithRemovedRemoteIdByRemoteId.Count != 0)
            {
                // Cancel removal of missing remote events and perform updates of connected appointments instead
                foreach (var remoteEventState in this.calendarProvider.LoadEventStates(this.appointmentsWithRemovedRemoteIdByRemoteId.Keys))
                {
                    var remoteId = remoteEventState.Key;
                    var state = remoteEventState.Value;
                    // Add cannot collide here, because these ids were absent from the period's
                    // states.
                    this.remoteStatesByRemoteId.Add(remoteId, state);
                    this.appointmentsForLocalUpdatesByRemoteId.AddRangeToList(remoteId, this.appointmentsWithRemovedRemoteIdByRemoteId[remoteId]);
                    // Whatever stays in the map has no remote event at all and is deleted by
                    // RemoveAppointments.
                    this.appointmentsWithRemovedRemoteIdByRemoteId.Remove(remoteId);
                }
            }

            return true;
        }

        /// <summary>
        /// Creates appointments for remote events that have none: one for a single event, one per
        /// recurrence from the period start on for a recurring one. Any error is wrapped with its
        /// event in an EventSyncException and ends the run.
        /// </summary>
        private void AddAppointments(DateTimePeriod limitPeriod)
        {
            if (this.remoteIdsWithoutAppointments.Count == 0)
                return;

            foreach (var e in this.calendarProvider.LoadEvents(this.remoteIdsWithoutAppointments))
            {
                var remoteId = e.Key;
                var remoteEvent = e.Value;

                try
                {
                    if (!remoteEvent.IsRecurring)
                    {
                        AddAppointment(remoteId, remoteEvent.Info);
                    }
                    else
                    {
                        foreach (var remoteEventInfo in remoteEvent.GetRecurrenceInfos(
                            new DateTimePeriod(limitPeriod.Start, DateTime.MaxValue, true)))
                        {
                            AddAppointment(remoteId, remoteEventInfo);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new EventSyncException(remoteEvent, ex);
                }
            }
        }

        /// <summary>
        /// Pulls remote changes into appointments whose stored remote state differs from the
        /// provider's. A single event overwrites the first appointment and deletes any others on
        /// the same id. For a recurring event each recurrence from the period start on updates the
        /// appointment with the same recurrence id, or creates one when neither an already synced
        /// appointment covers it nor its appointment was deleted locally.
        /// </summary>
        private void UpdateAppointments(DateTimePeriod limitPeriod)
        {
            if (this.appointmentsForLocalUpdatesByRemoteId.Count == 0)
                return;

            foreach (var e in this.calendarProvider.LoadEvents(this.appointmentsForLocalUpdatesByRemoteId.Keys))
            {
                var remoteId = e.Key;
                var remoteEvent = e.Value;
                // Copied so matched appointments can be struck without touching the work list.
                var appointments = new List<Appointment>(this.appointmentsForLocalUpdatesByRemoteId[remoteId]);

                try
                {
                    if (!remoteEvent.IsRecurring)
                    {
                        UpdateAppointment(appointments[0], remoteEvent.Info);
                        appointments.RemoveAt(0);
                    }
                    else
                    {
                        // Snapshot of the other appointments on this event, taken before the loop,
                        // so appointments AddAppointment queues during the loop are not part of
                        // it. Any that no recurrence from the period start on matches is deleted
                        // below; if the recurrence on the 10th was removed remotely, the unchanged
                        // appointment for the 10th stays here and is deleted.
                        var overlappingAppointments = this.appointmentsForRemoteUpdatesByRemoteId.GetValueOrNew(remoteId)
                            .Union(this.appointmentsWithoutUpdatesByRemoteId.GetValueOrNew(remoteId)).ToList();
                        // Recurrences whose local appointment was deleted are not recreated here;
                        // RemoveRemoteEvents removes them from the event instead.
                        var recurrenceIdsWithRemovedAppointment = this.recurrenceIdsWithRemovedAppointmentByRemoteId.GetValueOrNew(remoteId);

                        foreach (var remoteEventInfo in remoteEvent.GetRecurrenceInfos(
                            new DateTimePeriod(limitPeriod.Start, DateTime.MaxValue, true)))
                        {
                            var matchingAppointmentIndex = appointments.FindIndex(
                                x => DateTimePeriod.StartEquals(x.RemoteRecurrenceId, remoteEventInfo.RecurrenceId));

                            if (matchingAppointmentIndex != -1)
                            {
                                UpdateAppointment(appointments[matchingAppointmentIndex], remoteEventInfo);
                                appointments.RemoveAt(matchingAppointmentIndex);
                            }
                            else if (!overlappingAppointments.RemoveFirst(x =>
                                            DateTimePeriod.StartEquals(x.RemoteRecurrenceId, remoteEventInfo.RecurrenceId))
                                            && !recurrenceIdsWithRemovedAppointment.Any(x => DateTimePeriod.StartEquals(x, remoteEventInfo.RecurrenceId)))
                            {
                                // Create appointment
                                AddAppointment(remoteId, remoteEventInfo);
                            }
                        }

                        foreach (var overlappingAppointment in overlappingAppointments)
                        {
                            // Delete appointment
                            RemoveAppointment(overlappingAppointment);
                        }
                    }

                    // What is left matched no recurrence, or was an extra appointment on a single
                    // event.
                    foreach (var appointment in appointments)
                    {
                        // Delete appointment
                        RemoveAppointment(appointment);
                    }
                }
                catch (Exception ex)
                {
                    throw new EventSyncException(remoteEvent, ex);
                }
            }
        }

        /// <summary>
        /// Deletes the appointments whose remote event no longer exists, as left by Load.
        /// </summary>
        private void RemoveAppointments()
        {
            if (this.appointmentsWithRemovedRemoteIdByRemoteId.Count == 0)
                return;

            foreach (var appointments in this.appointmentsWithRemovedRemoteIdByRemoteId.Values)
            {
                // Delete appointments
                foreach (var appointment in appointments)
                    RemoveAppointment(appointment);
            }
        }

        /// <summary>
        /// Before creating an appointment, claims an unsynced one with exactly the same start and
        /// end, so a slot entered on both sides ends up as one linked pair. Either way the
        /// appointment is queued for a remote update, so the remote phase writes its fields back to
        /// the event and UpdateStates stores the resulting state.
        /// </summary>
        private void AddAppointment(string remoteId, RemoteEventInfo remoteEventInfo)
        {
            var appointment = FindCollidingAppointment(remoteEventInfo);

            if (appointment != null)
            {
                // Connect existing local appointment
                appointment.RemoteId = remoteId;
                appointment.RemoteRecurrenceId = remoteEventInfo.RecurrenceId;
                appointment.RemoteState = this.remoteStatesByRemoteId[remoteId];
                this.appointmentSaver.SaveExistingAppointment(appointment);
                // Striking it keeps AddRemoteEvents from creating a second remote event for the
                // same appointment.
                this.appointmentsWithoutRemoteIds.Remove(appointment);
                this.appointmentsForRemoteUpdatesByRemoteId.AddToList(remoteId, appointment);
                return;
            }

            // Add new local appointment
            appointment = new Appointment();
            appointment.RemoteId = remoteId;
            appointment.RemoteState = this.remoteStatesByRemoteId[remoteId];
            fieldManager.SetAppointment(appointment, this.appointmentLoader, remoteEventInfo);
            appointment.UpdateState();
            this.appointmentSaver.SaveNewAppointment(appointment);
            this.appointmentsForRemoteUpdatesByRemoteId.AddToList(remoteId, appointment);
        }

        /// <summary>
        /// Returns the first unsynced appointment whose start and end both equal the remote period,
        /// or null; overlapping but unequal times do not count.
        /// </summary>
        private Appointment FindCollidingAppointment(RemoteEventInfo remoteEventInfo)
        {
            foreach (var appointment in this.appointmentsWithoutRemoteIds)
            {
                if (appointment.StartTime == remoteEventInfo.Period.Start
                    && appointment.EndTime == remoteEventInfo.Period.End)
                {
                    return appointment;
                }
            }

            return null;
        }

        /// <summary>
        /// Overwrites the appointment's fields from the remote info, saves it and queues it for the
        /// remote phase, after which its stored state is refreshed.
        /// </summary>
        private void UpdateAppointment(Appointment appointment, RemoteEventInfo remoteEventInfo)
        {
            var remoteId = appointment.RemoteId;

            appointment.RemoteState = this.remoteStatesByRemoteId[remoteId];
            fieldManager.SetAppointment(appointment, this.appointmentLoader, remoteEventInfo);
            appointment.UpdateState();
            this.appointmentSaver.SaveExistingAppointment(appointment);
            this.appointmentsForRemoteUpdatesByRemoteId.AddToList(remoteId, appointment);
        }

        /// <summary>
        /// When DeleteAppointment returns false the appointment is kept but unlinked by clearing
        /// its state, remote id, remote state and recurrence id, so later runs see it as an
        /// appointment without a remote event.
        /// </summary>
        private void RemoveAppointment(Appointment appointment)
        {
            if (!this.appointmentSaver.DeleteAppointment(appointment.Id))
            {
                // Since the appointment is part of a recurrence, it cannot be physically deleted.
                appointment.State = "";
                appointment.RemoteId = "";
                appointment.RemoteState = "";
                appointment.RemoteRecurrenceId = null;
                this.appointmentSaver.SaveExistingAppointment(appointment);
            }
        }

        /// <summary>
        /// Creates a remote event for each appointment still without one. A failing provider call
        /// is logged and that appointment keeps no remote id, so a later run tries again; a failure
        /// while mapping fields is thrown as EventSyncException and ends the run.
        /// </summary>
        private bool AddRemoteEvents()
        {
            if (this.appointmentsWithoutRemoteIds.Count == 0)
                return true;

            bool success = true;

            foreach (var appointment in this.appointmentsWithoutRemoteIds)
            {
                var remoteEvent = new RemoteEvent();
                var remoteEventInfo = new RemoteEventInfo();

                try
                {
                    // Add remote event
                    this.fieldManager.SetRemoteEventInfo(remoteEventInfo, appointment);
                    remoteEvent.Info = remoteEventInfo;

                    try
                    {
                        // The new remote id is set only in memory; UpdateStates saves the
                        // appointment together with the event's state.
                        appointment.RemoteId = this.calendarProvider.AddEvent(remoteEvent);
                        appointment.RemoteRecurrenceId = null;
                        this.appointmentsForStateUpdatesByRemoteId.AddToList(appointment.RemoteId, appointment);
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        Log.Error(this, "Failed to create remote event.", ex);
                    }
                }
                catch (Exception ex)
                {
                    throw new EventSyncException(remoteEvent, ex);
                }
            }

            return success;
        }

        /// <summary>
        /// Pushes local changes, including appointments just linked or pulled by the local phase,
        /// into their remote events and sends each event once. A single event takes the first
        /// appointment's fields. A recurring event is changed only when at least one appointment
        /// carries a recurrence id; then each matching recurrence from the period start on takes
        /// its appointment's fields, and the loop stops once every appointment is placed.
        /// </summary>
        private bool UpdateRemoteEvents(DateTimePeriod limitPeriod)
        {
            if (this.appointmentsForRemoteUpdatesByRemoteId.Count == 0)
                return true;

            bool success = true;

            foreach (var e in this.calendarProvider.LoadEvents(this.appointmentsForRemoteUpdatesByRemoteId.Keys))
            {
                var remoteId = e.Key;
                var remoteEvent = e.Value;
                var appointments = new List<Appointment>(this.appointmentsForRemoteUpdatesByRemoteId[remoteId]);

                try
                {
                    if (!remoteEvent.IsRecurring)
                    {
                        // Update remote event
                        var appointment = appointments[0];
                        var remoteEventInfo = remoteEvent.Info;
                        this.fieldManager.SetRemoteEventInfo(remoteEventInfo, appointment);
                        remoteEvent.Info = remoteEventInfo;
                        appointment.RemoteRecurrenceId = null;
                        this.appointmentsForStateUpdatesByRemoteId.AddToList(remoteId, appointment);
                        appointments.RemoveAt(0);
                    }
                    else if (appointments.Count(x => x.RemoteRecurrenceId == null) != appointments.Count)
                    {
                        // Update existing remote recurrences
                        foreach (var remoteEventInfo in remoteEvent.GetRecurrenceInfos(
                            new DateTimePeriod(limitPeriod.Start, DateTime.MaxValue, true)))
                        {
                            if (appointments.Count == 0)
                                break;

                            var matchingAppointmentIndex = appointments.FindIndex(
                                x => DateTimePeriod.StartEquals(x.RemoteRecurrenceId, remoteEventInfo.RecurrenceId));

                            if (matchingAppointmentIndex != -1)
                            {
                                var appointment = appointments[matchingAppointmentIndex];
                                this.fieldManager.SetRemoteEventInfo(remoteEventInfo, appointment);
                                remoteEvent.SetRecurrenceInfo(remoteEventInfo);
                                this.appointmentsForStateUpdatesByRemoteId.AddToList(remoteId, appointment);
                                appointments.RemoveAt(matchingAppointmentIndex);
                            }
                        }

                        // Updating the event can give it a new state, so its unchanged
                        // appointments are refreshed too; otherwise their stored state would
                        // differ and the next Load would pull them as remote changes.
                        if (this.appointmentsWithoutUpdatesByRemoteId.TryGetValue(remoteId, out var unchangedAppointments))
                        {
                            foreach (var unchangedAppointment in unchangedAppointments)
                                this.appointmentsForStateUpdatesByRemoteId.AddToList(remoteId, unchangedAppointment);
                        }
                    }

                    try
                    {
                        this.calendarProvider.UpdateEvent(remoteId, remoteEvent);
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        // Removing the id keeps the old state on all of this event's appointments,
                        // including the unchanged ones queued above.
                        this.appointmentsForStateUpdatesByRemoteId.Remove(remoteId);
                        Log.Error(this, "Failed to update remote event.", ex);
                    }
                }
                catch (Exception ex)
                {
                    throw new EventSyncException(remoteEvent, ex);
                }
            }

            return success;
        }

        /// <summary>
        /// Pushes local deletions: a single event keyed here is removed whole, a recurring one
        /// loses the recurrences whose appointments are gone. Provider failures are logged and only
        /// make the result false.
        /// </summary>
        private bool RemoveRemoteEvents(DateTimePeriod limitPeriod)
        {
            if (this.recurrenceIdsWithRemovedAppointmentByRemoteId.Count == 0)
                return true;

            bool success = true;

            foreach (var e in this.calendarProvider.LoadEvents(this.recurrenceIdsWithRemovedAppointmentByRemoteId.Keys))
            {
                var remoteId = e.Key;
                var remoteEvent = e.Value;
                var removedRecurrenceIds = this.recurrenceIdsWithRemovedAppointmentByRemoteId[remoteId];

                try
                {
                    if (!remoteEvent.IsRecurring)
                    {
                        // Delete remote event
                        try
                        {
                            this.calendarProvider.RemoveEvent(remoteId);
                        }
                        catch (Exception ex)
                        {
                            success = false;
                            Log.Error(this, "Failed to delete remote event.", ex);
                        }

                        continue;
                    }

                    // Delete remote recurrences
                    remoteEvent.ExcludeRecurrences(removedRecurrenceIds);

                    try
                    {
                        this.calendarProvider.UpdateEvent(remoteId, remoteEvent);

                        // Only after a successful update are the event's unchanged appointments
                        // queued, for the same state reason as in UpdateRemoteEvents.
                        if (this.appointmentsWithoutUpdatesByRemoteId.TryGetValue(remoteId, out var unchangedAppointments))
                        {
                            foreach (var unchangedAppointment in unchangedAppointments)
                                this.appointmentsForStateUpdatesByRemoteId.AddToList(remoteId, unchangedAppointment);
                        }
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        Log.Error(this, "Failed to delete remote event recurrences.", ex);
                    }
                }
                catch (Exception ex)
                {
                    throw new EventSyncException(remoteEvent, ex);
                }
            }

            return success;
        }

        /// <summary>
        /// Reads the current state of every event written in this run and stores it, with
        /// UpdateState, on each queued appointment, so the stored remote state equals the
        /// provider's and the next Load finds no remote change for them.
        /// </summary>
        private void UpdateStates()
        {
            if (this.appointmentsForStateUpdatesByRemoteId.Count == 0)
                return;

            foreach (var e in this.calendarProvider.LoadEventStates(this.appointmentsForStateUpdatesByRemoteId.Keys))
            {
                var remoteId = e.Key;
                var remoteState = e.Value;

                foreach (var appointment in this.appointmentsForStateUpdatesByRemoteId[remoteId])
                {
                    appointment.RemoteState = remoteState;
                    appointment.UpdateState();
                    this.appointmentSaver.SaveExistingAppointment(appointment);
                }
            }
        }

        /// <summary>
        /// Saves the baseline for the next Load: every remote id with the recurrence ids of its
        /// appointments from the period start on, together with the provider's state.
        /// </summary>
        private void UpdateSyncedRemoteIds(DateTimePeriod limitPeriod, bool success)
        {
            var recurrenceIdsByRemoteId = new Dictionary<string, List<DateTimePeriod>>(StringComparer.OrdinalIgnoreCase);

            foreach (var appointment in this.appointmentLoader.LoadAppointments(new DateTimePeriod(limitPeriod.Start, DateTime.MaxValue, true)))
            {
                if (!string.IsNullOrEmpty(appointment.RemoteId))
                    recurrenceIdsByRemoteId.AddToList(appointment.RemoteId, appointment.RemoteRecurrenceId);
            }

            // After a failed run, or when the provider reports no state, "0" is saved, so the next
            // Load takes the unchanged shortcut only if the provider itself reports "0".
            string newFullState = success ? this.calendarProvider.LoadState() : null;
            this.appointmentSaver.SaveSyncedRemoteIds(recurrenceIdsByRemoteId, string.IsNullOrEmpty(newFullState) ? "0" : newFullState);
        }
    }
}
