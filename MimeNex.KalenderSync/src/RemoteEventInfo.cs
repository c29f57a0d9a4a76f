/*
 * Carries the period and texts of a series or of one occurrence. RecurrenceId stays null for the
 * series and is set for occurrences from GetRecurrenceInfos.
 */
using MimeNex.Scheduling.ICalendar;


namespace MimeNex.KalenderSync
{

class RemoteEventInfo
{

	public RemoteEventInfo()
	{
		Period = null;
		Summary = "";
		Description = "";
		Location = "";
		RecurrenceId = null;
	}

	public DateTimePeriod RecurrenceId { get; set; }
	public DateTimePeriod Period { get; set; }
	public string Summary { get; set; }
	public string Description { get; set; }
	public string Location { get; set; }
}

} // namespace
