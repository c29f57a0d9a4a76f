using MimeNex.Scheduling.CalDav;

namespace MimeNex.KalenderSync.Providers
{
	/// <summary>
	/// A Google calendar over its CalDAV interface; the stored password is the OAuth access token.
	/// </summary>
	internal class GoogleCalDavProvider : CalDavProvider
	{
		public GoogleCalDavProvider(string address, string token)
			: base(new CalDavClient(address))
		{
			client.SetOAuth(token);
		}
	}
}
