/*
 * Chooses the calendar provider implementation from an interface configuration's type and hands it
 * the address and whatever credentials that provider takes.
 */
using System;

namespace MimeNex.KalenderSync
{
	/// <summary>
	/// Creates the appropriate calendar provider for the given configuration.
	/// </summary>
	internal static class CalendarProviderFactory
	{
		public static CalendarProvider Create(InterfaceConfig interfaceConfig)
		{
			CalendarProvider provider;
			switch (interfaceConfig.Type)
			{
				case InterfaceType.Ics:
					provider = new Providers.IcsProvider(interfaceConfig.Address);
					break;
				case InterfaceType.CalDav:
				// Both of these types share one provider that takes username and password, while
				// the type below gets only address and password.
				case InterfaceType.TerminlandCalDav:
					provider = new Providers.CalDavProvider(interfaceConfig.Address, interfaceConfig.Username, interfaceConfig.GetPassword());
					break;
				case InterfaceType.GoogleCalDav:
					provider = new Providers.GoogleCalDavProvider(interfaceConfig.Address, interfaceConfig.GetPassword());
					break;
				// An unrecognized type throws ArgumentException naming interfaceConfig.
				default:
					throw new ArgumentException("Invalid interface type.", "interfaceConfig");
			}
			// The timezone is set after construction, so every provider receives it.
			provider.Timezone = interfaceConfig.Timezone;
			return provider;
		}
	}
}
