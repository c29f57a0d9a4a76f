/*
 * Appends timestamped, leveled lines to a UTF-8 log file named after the executable and placed
 * beside it; Error and Fatal differ only in the level tag.
 */
using System;
using System.IO;
using System.Text;

namespace MimeNex
{
	/// <summary>
	/// ログ
	/// </summary>
	public static class Log
	{
		private static readonly object syncRoot = new object();

		/// <summary>
		/// ログファイルのパス
		/// </summary>
		public static string FilePath
		{
			get
			{
				// e.g. an executable at C:\app\tool.exe logs to C:\app\tool.log.
				return Path.Combine(App.Directory, Path.GetFileNameWithoutExtension(App.FullPath) + ".log");
			}
		}

		/// <summary>
		/// エラーを記録する
		/// </summary>
		/// <param name="source">発生元</param>
		/// <param name="message">メッセージ</param>
		/// <param name="exception">例外</param>
		public static void Error(object source, string message, Exception exception)
		{
			Write("ERROR", source, message, exception);
		}

		/// <summary>
		/// 致命的なエラーを記録する
		/// </summary>
		/// <param name="source">発生元</param>
		/// <param name="message">メッセージ</param>
		/// <param name="exception">例外</param>
		public static void Fatal(object source, string message, Exception exception)
		{
			Write("FATAL", source, message, exception);
		}

		private static void Write(string level, object source, string message, Exception exception)
		{
			// 発生元は型でもインスタンスでもよい
			var type = source as Type ?? (source != null ? source.GetType() : null);
			var text = new StringBuilder();
			// Line format: time, level, the source type's full name in brackets (empty when source
			// is null), then the message; the exception text follows on its own lines.
			text.AppendFormat("{0:yyyy-MM-dd HH:mm:ss} {1} [{2}] {3}", DateTime.Now, level, type != null ? type.FullName : "", message);
			text.AppendLine();
			if (exception != null)
			{
				text.AppendLine(exception.ToString());
			}
			try
			{
				// The lock serialises writers within this process only.
				lock (syncRoot)
				{
					File.AppendAllText(FilePath, text.ToString(), Encoding.UTF8);
				}
			}
			catch (Exception)
			{
				// ログが書けなくても処理は続ける
			}
		}
	}
}
