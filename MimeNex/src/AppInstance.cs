/*
 * Detects whether another holder of the same named system mutex exists: the constructor tries to
 * create and own the mutex, and IsFirst records whether it was newly created.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace MimeNex
{
	/// <summary>
	/// アプリケーションインスタンス
	/// </summary>
	public sealed class AppInstance : IDisposable
	{
		private Mutex mutex;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="scope">スコープ</param>
		/// <param name="suffix">識別子の接尾辞</param>
		public AppInstance(AppScope scope, string suffix)
		{
			bool createdNew;
			this.mutex = new Mutex(true, GetName(scope, suffix), out createdNew);
			this.IsFirst = createdNew;
		}

		/// <summary>
		/// 最初のインスタンスかどうか
		/// </summary>
		public bool IsFirst { get; private set; }

		/// <summary>
		/// 破棄する
		/// </summary>
		public void Dispose()
		{
			if (this.IsFirst)
			{
				// Only the creator owns the mutex and releasing an unowned one throws, so a
				// non-first instance just closes its handle.
				this.mutex.ReleaseMutex();
			}
			this.mutex.Dispose();
		}

		private static string GetName(AppScope scope, string suffix)
		{
			switch (scope)
			{
				case AppScope.System:
					// Global\ spans all sessions, Local\ only the current one.
					return @"Global\" + App.ProductName + suffix;
				case AppScope.Session:
					return @"Local\" + App.ProductName + suffix;
				default:
					// パスのハッシュで実行ファイルごとに識別する
					using (var md5 = MD5.Create())
					{
						var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(App.FullPath.ToLowerInvariant()));
						return @"Global\" + App.ProductName + "-" + BitConverter.ToString(hash).Replace("-", "") + suffix;
					}
			}
		}
	}
}
