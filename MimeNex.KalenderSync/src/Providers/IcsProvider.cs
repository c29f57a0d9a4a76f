/*
 * Treats a single ICS file as a calendar store. The first read parses the file, moves every event
 * out of the parsed calendar into a dictionary keyed by Uid, and keeps the emptied calendar. Add,
 * update and remove change only that dictionary. Dispose puts the grouped events back into the
 * calendar and overwrites the file, so edits reach disk only on disposal and only if a read has
 * loaded the calendar first.
 */
using MimeNex.Scheduling.ICalendar;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace MimeNex.KalenderSync.Providers
{
	internal class IcsProvider : CalendarProvider
	{
		string path;
		ICalendarObject cachedCalendar;
		/// <summary>
		/// Each list holds one master event plus any recurrence exceptions that share its Uid.
		/// </summary>
		Dictionary<string, List<ICalendarEvent>> cachedEvents;

		public IcsProvider(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			this.path = path;
			cachedCalendar = null;
			cachedEvents = new Dictionary<string, List<ICalendarEvent>>();
		}

		public override void Dispose()
		{
			if (cachedCalendar != null)
			{
				foreach(var events in cachedEvents.Values)
					cachedCalendar.AddEvents(events);
				// FileMode.Create truncates the existing file, so the write replaces its contents
				// completely.
				using (var fileStream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None))
					using (var writer = new ICalendarWriter(fileStream))
						writer.Write(cachedCalendar);
			}
			base.Dispose();
		}

		public override bool TestAccess()
		{
			try
			{
				// Creating an empty file here means a later LoadState hashes zero bytes, which
				// gives the same state as when the file is missing.
				if (!File.Exists(path))
					File.Create(path).Dispose();
				File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite).Dispose();
				return true;
			}
			catch (Exception) { }
			return false;
		}

		public override string LoadState()
		{
			// The state is a Base64 MD5 hash of the raw file bytes, so any byte change counts as a
			// change.
			using (var md5 = MD5.Create())
			{
				if (File.Exists(path))
					using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
						return Convert.ToBase64String(md5.ComputeHash(stream));
				else
					return Convert.ToBase64String(md5.ComputeHash(new byte[] { }));
			}
		}

		public override int CountEvents()
		{
			return ReadEvents().Count();
		}

		public override Dictionary<string, string> LoadEventStates(DateTimePeriod period)
		{
			var states = new Dictionary<string, string>();
			foreach(var calendarEvents in ReadEvents())
			{
				var masterEvent = GetMainEvent(calendarEvents);
				if (new OccurrenceFinder(masterEvent).Intersects(period))
					states.Add(masterEvent.Uid, GetState(calendarEvents));
			}
			return states;
		}

		public override Dictionary<string, string> LoadEventStates(IEnumerable<string> ids)
		{
			var states = new Dictionary<string, string>();
			foreach (var calendarEvents in ReadEvents())
			{
				var uid = GetMainEvent(calendarEvents).Uid;
				if (ids.Contains(uid))
					states.Add(uid, GetState(calendarEvents));
			}
			return states;
		}

		public override Dictionary<string, RemoteEvent> LoadEvents(IEnumerable<string> ids)
		{
			var events = new Dictionary<string, RemoteEvent>();
			foreach(var calendarEvents in ReadEvents())
			{
				var id = GetMainEvent(calendarEvents).Uid;
				if (ids.Contains(id))
					events.Add(id, new RemoteEvent(calendarEvents.Select(x => new ICalendarEvent(x))));
			}
			return events;
		}

		public override string AddEvent(RemoteEvent remoteEvent)
		{
			// The Uid is taken before normalization, and Add throws if that Uid is already cached.
			var uid = remoteEvent.CalendarEvents.First().Uid;
			remoteEvent.NormalizeTime(Timezone);
			cachedEvents.Add(uid, new List<ICalendarEvent>(remoteEvent.CalendarEvents));
			return uid;
		}

		public override void UpdateEvent(string id, RemoteEvent remoteEvent)
		{
			remoteEvent.NormalizeTime(Timezone);
			cachedEvents[id] = new List<ICalendarEvent>(remoteEvent.CalendarEvents);
		}

		public override void RemoveEvent(string id)
		{
			cachedEvents.Remove(id);
		}

		IEnumerable<List<ICalendarEvent>> ReadEvents()
		{
			if (cachedCalendar == null)
			{
				if (File.Exists(path))
				{
					using (var fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
						using (var reader = new ICalendarReader(fileStream))
							cachedCalendar = reader.Read();
				}
				if (cachedCalendar != null)
				{
					foreach (var calendarEvent in cachedCalendar.GetEvents())
						cachedEvents.AddToList(calendarEvent.Uid, calendarEvent);
					// Events are removed so that Dispose can re-add the dictionary's current lists
					// without duplicating them.
					cachedCalendar.RemoveEvents();
				}
				else
				{
					cachedCalendar = new ICalendarObject();
				}
			}
			foreach (var calendarEvent in cachedEvents.Values)
				yield return calendarEvent;
		}

		ICalendarEvent GetMainEvent(List<ICalendarEvent> calendarEvents)
		{
			// With several entries, First throws if every entry carries a RecurrenceId.
			return calendarEvents.Count == 1 ? calendarEvents[0] : calendarEvents.First(x => x.RecurrenceId == null);
		}

		string GetState(List<ICalendarEvent> calendarEvents)
		{
			// The latest modification time across the master and its exceptions wins; an exception
			// edited after its master sets the state.
			return calendarEvents.Select(x => x.LastModified.ToLocalTime()).Max().ToString("yyyyMMddHHmmss");
		}
	}
}
