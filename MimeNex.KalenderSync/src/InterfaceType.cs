namespace MimeNex.KalenderSync
{
	/// <summary>
	/// Indicate the supported interface types.
	/// </summary>
	internal enum InterfaceType
	{
		/// <summary>
		/// No interface.
		/// </summary>
		None = 0,

		/// <summary>
		/// Ics interface.
		/// </summary>
		Ics = 1,

		/// <summary>
		/// Standard CalDav interface.
		/// </summary>
		CalDav = 2,

		/// <summary>
		/// Proprietary Google CalDav interface.
		/// </summary>
		GoogleCalDav = 3,

		/// <summary>
		/// Proprietary Terminland CalDav interface.
		/// </summary>
		TerminlandCalDav = 4,
	}
}
