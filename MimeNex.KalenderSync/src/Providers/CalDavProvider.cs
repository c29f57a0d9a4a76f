using MimeNex.Scheduling.CalDav;
using MimeNex.Scheduling.ICalendar;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MimeNex.KalenderSync.Providers
{
	/// <summary>
	/// A calendar collection on a CalDAV server. Event ids are the resource paths on the server,
	/// event states their ETags, and the calendar's state its ctag.
	/// </summary>
	internal class CalDavProvider : CalendarProvider
	{
		protected CalDavClient client;

		public CalDavProvider(string address, string username, string password)
			: this(new CalDavClient(address))
		{
			client.SetBasicAuth(username, password);
		}

		protected CalDavProvider(CalDavClient client)
		{
			this.client = client;
		}

		public override bool TestAccess()
		{
			try
			{
				return client.CheckCalDavSupport() && client.GetCTag() != null;
			}
			catch (Exception) { }
			return false;
		}

		public override string LoadState()
		{
			return client.GetCTag() ?? "";
		}

		public override int CountEvents()
		{
			return client.GetCalendarPathes().Count;
		}

		public override Dictionary<string, string> LoadEventStates(DateTimePeriod period)
		{
			return client.GetCalendarETags(period.Start, period.End);
		}

		public override Dictionary<string, string> LoadEventStates(IEnumerable<string> ids)
		{
			// A multiget without any href is not a valid request.
			if (!ids.Any())
				return new Dictionary<string, string>();
			return client.GetCalendarETags(ids);
		}

		public override Dictionary<string, RemoteEvent> LoadEvents(IEnumerable<string> ids)
		{
			var events = new Dictionary<string, RemoteEvent>();
			if (!ids.Any())
				return events;
			foreach (var calendar in client.GetCalendars(ids))
				events.Add(calendar.Key, new RemoteEvent(calendar.Value));
			return events;
		}

		public override string AddEvent(RemoteEvent remoteEvent)
		{
			remoteEvent.NormalizeTime(Timezone);
			string path = null;
			if (!client.AddCalendar(ref path, CreateCalendar(remoteEvent)))
				throw new Exception(string.Format("The CalDAV server refused to create '{0}'.", path));
			return path;
		}

		public override void UpdateEvent(string id, RemoteEvent remoteEvent)
		{
			remoteEvent.NormalizeTime(Timezone);
			// The current ETag makes the update conditional; not every server takes "*".
			if (!client.UpdateCalendar(id, CreateCalendar(remoteEvent), client.GetETag(id) ?? "*"))
				throw new Exception(string.Format("The CalDAV server refused to update '{0}'.", id));
		}

		public override void RemoveEvent(string id)
		{
			// An event that is already gone (false) needs no removal.
			client.RemoveCalendar(id);
		}

		ICalendarObject CreateCalendar(RemoteEvent remoteEvent)
		{
			var calendar = new ICalendarObject();
			calendar.AddEvents(remoteEvent.CalendarEvents);
			return calendar;
		}
	}
}
