/*
 * Signals a failed synchronization and lists the names of the interfaces that failed. The list is
 * copied on construction and is empty when no names are given.
 */
using System;
using System.Collections.Generic;


namespace MimeNex.KalenderSync
{

class SynchronizationException: Exception
{

	public SynchronizationException(List<string> failedInterfaces)
		: base("At least one synchronization failed.")
	{
		FailedInterfaces = new List<string>(failedInterfaces);
	}

	public SynchronizationException()
		: base("Synchronization failed.")
	{
		FailedInterfaces = new List<string>();
	}

	public List<string> FailedInterfaces { get; private set; }
}

} // namespace
