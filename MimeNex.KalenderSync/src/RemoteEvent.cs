/*
 * Wraps one remote iCalendar series: a main event plus overridden occurrences. Callers read it
 * through Info and GetRecurrenceInfos and write back through the Info setter, SetRecurrenceInfo
 * and ExcludeRecurrences. NormalizeTime then brings every event in CalendarEvents to one time
 * basis, one tzid and a shared, raised sequence number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MimeNex.Scheduling.ICalendar;



namespace MimeNex.KalenderSync
{

class RemoteEvent
{

	private ICalendarEvent mainEvent;
	/// <summary>
	/// Keyed by the local start of each override's recurrence id; SetRecurrenceInfo,
	/// ExcludeRecurrences and GetRecurrenceInfos all match occurrences on that start.
	/// </summary>
	private Dictionary<DateTime, ICalendarEvent> recurrenceEvents;
	private string tzid;

	#region Constructors

	public RemoteEvent()
	{
		// A new series gets a random GUID as its UID, and overrides added later reuse it.
		mainEvent = new ICalendarEvent { Uid = Guid.NewGuid().ToString() };
		recurrenceEvents = new Dictionary<DateTime, ICalendarEvent>();
		tzid = null;
	}

	public RemoteEvent(ICalendarObject calendar)
		: this(calendar.GetEvents())
	{
		// This runs after the chained constructor, so the calendar's first tzid replaces the one
		// taken from the main event.
		tzid = calendar.GetFirstTzid();
	}

	public RemoteEvent(IEnumerable<ICalendarEvent> calendarEvents)
	{
		mainEvent = null;
		recurrenceEvents = new Dictionary<DateTime, ICalendarEvent>();
		tzid = null;
		foreach (ICalendarEvent calendarEvent in calendarEvents) {
			DateTimePeriod recurrenceId = calendarEvent.RecurrenceId;
			if (recurrenceId != null) {
				// Dictionary.Add throws if two overrides have the same local start.
				recurrenceEvents.Add(recurrenceId.Start.ToLocalTime(), calendarEvent);
			} else {
				// An event without a recurrence id is the main event. If several appear, the last
				// one wins; if none appears, mainEvent stays null.
				mainEvent = calendarEvent;
				tzid = calendarEvent.GetStartTzid();
			}
		}
	}

	#endregion

	#region Properties

	public ICalendarEvent MainEvent
	{
		get { return mainEvent; }
	}

	public IEnumerable<ICalendarEvent> CalendarEvents
	{
		get {
			yield return mainEvent;
			foreach (ICalendarEvent calendarEvent in recurrenceEvents.Values) {
				yield return calendarEvent;
			}
		}
	}

	public bool IsRecurring
	{
		get { return mainEvent.IsRecurring; }
	}

	public RemoteEventInfo Info
	{
		get {
			return new RemoteEventInfo {
				Period = mainEvent.GetPeriod().ToLocalPeriod(),
				Summary = mainEvent.Summary,
				Description = mainEvent.Description,
				Location = mainEvent.Location,
			};
		}
		set { SetInfo(mainEvent, value); }
	}

	public IEnumerable<RemoteEventInfo> GetRecurrenceInfos(DateTimePeriod limitPeriod)
	{
		limitPeriod = limitPeriod.ToLocalPeriod();
		OccurrenceFinder occurrenceFinder = new OccurrenceFinder(mainEvent);
		// As an iterator, nothing runs until the result is enumerated. Infinite rules, and rules
		// the finder does not report as IsMinimumDaily, yield nothing.
		if (!occurrenceFinder.IsInfinite && occurrenceFinder.IsMinimumDaily) {
			DateTimePeriod period = occurrenceFinder.GetFirstPeriod();
			while (period != null && period.Start < limitPeriod.End) {
				// Only occurrences that overlap the limit and stay within one calendar day are
				// yielded. Subtracting a minute lets an occurrence ending exactly at midnight
				// count, so 22:00–00:00 passes and 23:00–01:00 is skipped.
				if (period.End > limitPeriod.Start && period.Start.Date == (period.End - TimeSpan.FromMinutes(1)).Date) {
					DateTimePeriod recurrenceId = new DateTimePeriod(period.Start, true);
					DateTimePeriod eventPeriod = new DateTimePeriod(period.Start, period.End, true);
					ICalendarEvent calendarEvent;
					// An override at this start supplies its own period and texts; otherwise the
					// main event's texts are paired with the computed period.
					if (recurrenceEvents.TryGetValue(eventPeriod.Start, out calendarEvent)) {
						eventPeriod = calendarEvent.GetPeriod().ToLocalPeriod();
					} else {
						calendarEvent = mainEvent;
					}
					yield return new RemoteEventInfo {
						RecurrenceId = recurrenceId,
						Period = eventPeriod,
						Summary = calendarEvent.Summary,
						Description = calendarEvent.Description,
						Location = calendarEvent.Location,
					};
				}
				if (!occurrenceFinder.GetNextPeriod(ref period)) {
					break;
				}
			}
		}
	}

	public void SetRecurrenceInfo(RemoteEventInfo info)
	{
		ICalendarEvent calendarEvent;
		// Needs a non-null RecurrenceId. A new override shares the main UID and the series tzid.
		if (!recurrenceEvents.TryGetValue(info.RecurrenceId.Start, out calendarEvent)) {
			calendarEvent = new ICalendarEvent {
				Uid = mainEvent.Uid,
				RecurrenceId = info.RecurrenceId,
			};
			calendarEvent.SetStartTzid(tzid);
			recurrenceEvents.Add(info.RecurrenceId.Start, calendarEvent);
		}
		SetInfo(calendarEvent, info);
	}

	public void ExcludeRecurrences(IEnumerable<DateTimePeriod> recurrenceIds)
	{
		List<DateTimePeriod> exceptionDateTimes = new List<DateTimePeriod>(mainEvent.ExceptionDateTimes.Select(x => x.ToLocalPeriod()));
		foreach (DateTimePeriod recurrenceId in recurrenceIds) {
			recurrenceEvents.Remove(recurrenceId.Start);
			// A start that is already excluded is not added again, so ids that repeat leave only
			// one entry.
			if (!exceptionDateTimes.Any(x => x.Start == recurrenceId.Start)) {
				exceptionDateTimes.Add(recurrenceId);
			}
		}
		mainEvent.ExceptionDateTimes = exceptionDateTimes;
	}

	private void SetInfo(ICalendarEvent calendarEvent, RemoteEventInfo info)
	{
		// HasTime is carried over, so all-day periods stay dates.
		calendarEvent.Start = new DateTimePeriod(info.Period.Start, info.Period.HasTime);
		calendarEvent.End = new DateTimePeriod(info.Period.End, info.Period.HasTime);
		calendarEvent.Summary = info.Summary;
		calendarEvent.Description = info.Description;
		calendarEvent.Location = info.Location;
	}

	public void NormalizeTime(string timezone)
	{
		bool isLocal = (timezone != "UTC");
		int sequence = mainEvent.Sequence + 1;
		if (recurrenceEvents.Count != 0) {
			// Example: a main sequence of 2 with overrides at 3 and 5 gives 6 for every event.
			sequence = Math.Max(sequence, recurrenceEvents.Values.Select(x => x.Sequence).Max() + 1);
			if (isLocal && string.IsNullOrEmpty(tzid)) {
				// The fixed zone id is used only when overrides exist, local time is wanted and no
				// tzid is known.
				tzid = "Europe/Berlin";
			}
		}
		mainEvent.SetStartTzid(tzid);
		List<DateTimePeriod> recurrencePeriods = mainEvent.RecurrencePeriods;
		if (recurrencePeriods.Count != 0) {
			mainEvent.RecurrencePeriods = new List<DateTimePeriod>(recurrencePeriods.Select(x => isLocal ? x.ToLocalPeriod() : x.ToUniversalPeriod()));
		}
		List<DateTimePeriod> exceptionDateTimes = mainEvent.ExceptionDateTimes;
		if (exceptionDateTimes.Count != 0) {
			mainEvent.ExceptionDateTimes = new List<DateTimePeriod>(exceptionDateTimes.Select(x => isLocal ? x.ToLocalPeriod() : x.ToUniversalPeriod()));
		}
		mainEvent.Sequence = sequence;
		UpdateTimes(mainEvent, isLocal);
		foreach (ICalendarEvent calendarEvent in recurrenceEvents.Values) {
			DateTimePeriod recurrencePeriod = calendarEvent.RecurrenceId;
			calendarEvent.SetStartTzid(tzid);
			calendarEvent.RecurrenceId = isLocal ? recurrencePeriod.ToLocalPeriod() : recurrencePeriod.ToUniversalPeriod();
			calendarEvent.Sequence = sequence;
			UpdateTimes(calendarEvent, isLocal);
		}
	}

	private void UpdateTimes(ICalendarEvent calendarEvent, bool isLocal)
	{
		DateTimePeriod period = calendarEvent.GetPeriod();
		period = isLocal ? period.ToLocalPeriod() : period.ToUniversalPeriod();
		// Start and end are always written with time, so all-day values become timed ones. Both
		// stamps are set to now.
		calendarEvent.Start = new DateTimePeriod(period.Start, true);
		calendarEvent.End = new DateTimePeriod(period.End, true);
		calendarEvent.Timestamp = DateTime.Now;
		calendarEvent.LastModified = DateTime.Now;
	}

	#endregion
}

} // namespace
