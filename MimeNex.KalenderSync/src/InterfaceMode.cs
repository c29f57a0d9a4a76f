using System.Linq;

namespace MimeNex.KalenderSync
{
	/// <summary>
	/// Specifies the interface synchronization mode.
	/// </summary>
	internal enum InterfaceMode
	{
		/// <summary>
		/// Merge events on both interfaces bidirectional.
		/// </summary>
		FullSynchronization,

		/// <summary>
		/// Merge events on both interfaces bidirectional without deleting local events.
		/// </summary>
		FullSynchronizationWithoutLocalDeletion,

		/// <summary>
		/// Import new and updated events from remote interface.
		/// Missing remote events will not be deleted on local interface.
		/// </summary>
		LocalUpdate,

		/// <summary>
		/// Export new, updated and removed events to remote interface.
		/// </summary>
		RemoteUpdate,
	}
}
