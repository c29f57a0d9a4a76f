/*
 * Lists recurrence frequencies, ordered from the shortest period to the longest.
 */
namespace MimeNex.Scheduling.ICalendar {
	public enum RecurrenceFrequency {
		SECONDLY, MINUTELY, HOURLY, DAILY, WEEKLY, MONTHLY, YEARLY
	}
}
