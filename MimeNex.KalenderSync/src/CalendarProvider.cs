using System;
using System.Collections.Generic;
using MimeNex.Scheduling.ICalendar;

namespace MimeNex.KalenderSync
{
	/// <summary>
	/// Base class for an online calendar provider.
	/// </summary>
	internal abstract class CalendarProvider : IDisposable
	{
		/// <summary>
		/// Gets or sets the timezone represented as an IANA timezone code.
		/// </summary>
		public string Timezone { get; set; } = "UTC";

		/// <summary>
		/// Test if the configured credentials and URL are valid and the calendar is accessible.
		/// </summary>
		/// <returns>True, if all settings are valid, false if if not.</returns>
		public abstract bool TestAccess();

		/// <summary>
		/// Load a global state that allows to detect changes in the target calendar.
		/// The string should be opaque to the consumer.
		/// </summary>
		/// <returns>A global state.</returns>
		public abstract string LoadState();

		/// <summary>
		/// Count the number of entries in the target calendar.
		/// </summary>
		/// <returns>A number.</returns>
		public abstract int CountEvents();

		/// <summary>
		/// Load all event identifiers and synchronization tokens for a period.
		/// </summary>
		/// <param name="period">A time period.</param>
		/// <returns>A mapping of event identifiers to synchronization tokens.</returns>
		public abstract Dictionary<string, string> LoadEventStates(DateTimePeriod period);

		/// <summary>
		/// Load all event identifiers and synchronization tokens for a set of event identifiers.
		/// </summary>
		/// <param name="ids">A list of identifiers.</param>
		/// <returns>A mapping of event identifiers to synchronization tokens.</returns>
		public abstract Dictionary<string, string> LoadEventStates(IEnumerable<string> ids);

		/// <summary>
		/// Loads all events for the given identifiers. Only VEVENT objects are loaded, not VTIMEZONE objects.
		/// </summary>
		/// <param name="ids">A list of identifiers.</param>
		/// <returns>A mapping of event identifiers to VEVENTs.</returns>
		public abstract Dictionary<string, RemoteEvent> LoadEvents(IEnumerable<string> ids);

		/// <summary>
		/// Adds a new event to the target calendar.
		/// This method should not set the RemoteId and RemoteState properties in the event.
		/// </summary>
		/// <param name="remoteEvent">A remote event.</param>
		/// <returns>The event's new identifier.</returns>
		public abstract string AddEvent(RemoteEvent remoteEvent);

		/// <summary>
		/// Updates an existing event in the target calendar.
		/// This method should not set the RemoteId and RemoteState properties in the event.
		/// </summary>
		/// <param name="id">An event identifier.</param>
		/// <param name="remoteEvent">A remote event.</param>
		public abstract void UpdateEvent(string id, RemoteEvent remoteEvent);

		/// <summary>
		/// Removes an event from the target calendar.
		/// </summary>
		/// <param name="id">An event identifier.</param>
		public abstract void RemoveEvent(string id);


		/// <summary>
		/// Cleanup resources used by the provider.
		/// </summary>
		public virtual void Dispose() { }
	}
}
