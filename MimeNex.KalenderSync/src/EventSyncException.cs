using System;


namespace MimeNex.KalenderSync
{

/// <summary>
/// Wraps an error that occurred while one remote event was synced; the event's UID and summary
/// are part of the message so the log names the event.
/// </summary>
class EventSyncException: Exception
{

	public EventSyncException(RemoteEvent remoteEvent, Exception innerException)
		: base(string.Format("Synchronization of event '{0}' ({1}) failed.", remoteEvent.MainEvent != null ? remoteEvent.MainEvent.Uid : "", remoteEvent.MainEvent != null ? remoteEvent.MainEvent.Summary : ""), innerException)
	{
		RemoteEvent = remoteEvent;
	}

	public RemoteEvent RemoteEvent { get; private set; }
}

} // namespace
