/*
 * Provides a lock shared across processes by holding a file open with no sharing, retrying until a
 * timeout. Constructing a FileLock acquires the lock; disposing it closes the stream and tries to
 * delete the file. Any failure while acquiring, including the timeout, surfaces as a
 * FileLockException that wraps the cause.
 */
namespace MimeNex.KalenderSync
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Threading;

	internal class FileLockException : Exception
	{
		public FileLockException(string path, Exception innerException)
			: base(string.Format("File lock '{0}' failed.", path), innerException)
		{ }
	}

	internal class FileLock : IDisposable
	{
		private string path;
		private FileStream file;

		public FileLock(string path, int timeoutInSeconds = 0)
		{
			this.path = path;
			this.file = this.AcquireLock(timeoutInSeconds);
		}

		public void Dispose()
		{
			this.file.Dispose();
			try
			{
				File.Delete(this.path);
			}
			catch (IOException)
			{ }
		}

		private FileStream AcquireLock(int timeoutInSeconds)
		{
			try
			{
				// With timeoutInSeconds set to 0, the first failed attempt already reaches the
				// limit, so only one attempt is made. Otherwise it retries every 100 ms.
				var timer = Stopwatch.StartNew();
				while (true)
				{
					try
					{
						// FileShare.None makes the open fail with an IOException while another
						// handle holds the file, and that failure is what the loop retries on.
						return File.Open(this.path, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
					}
					catch (IOException)
					{ }
					// Datei-Sperre abgelaufen?
					if (timer.Elapsed.TotalSeconds >= timeoutInSeconds)
						throw new TimeoutException("Acquiring the file lock timed out.");
					Thread.Sleep(100);
				}
			}
			catch (Exception ex)
			{
				throw new FileLockException(this.path, ex);
			}
		}
	}
}
