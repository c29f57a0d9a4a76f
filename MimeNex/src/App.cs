/*
 * Reads product name, company and file version from the entry assembly's attributes, falling back
 * to this library when there is no entry assembly, and derives the executable's path from the same
 * assembly. Run executes an action, logs any exception as fatal and reports success. RunSingle
 * wraps Run in a per-executable AppInstance, so a concurrent second call returns false without
 * running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace MimeNex
{
	/// <summary>
	/// アプリケーション
	/// </summary>
	public static class App
	{
		/// <summary>
		/// 製品名
		/// </summary>
		public static string ProductName
		{
			get
			{
				var attribute = GetAssembly().GetCustomAttribute<AssemblyProductAttribute>();
				return attribute != null ? attribute.Product : "";
			}
		}

		/// <summary>
		/// 会社名
		/// </summary>
		public static string CompanyName
		{
			get
			{
				var attribute = GetAssembly().GetCustomAttribute<AssemblyCompanyAttribute>();
				return attribute != null ? attribute.Company : "";
			}
		}

		/// <summary>
		/// ファイルバージョン
		/// </summary>
		public static string FileVersion
		{
			get
			{
				var attribute = GetAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>();
				return attribute != null ? attribute.Version : GetAssembly().GetName().Version.ToString();
			}
		}

		/// <summary>
		/// 実行ファイルのディレクトリ
		/// </summary>
		public static string Directory
		{
			get
			{
				return Path.GetDirectoryName(FullPath);
			}
		}

		/// <summary>
		/// 実行ファイルのパス
		/// </summary>
		public static string FullPath
		{
			get
			{
				return GetAssembly().Location;
			}
		}

		/// <summary>
		/// 実行アセンブリを取得する
		/// </summary>
		/// <returns>アセンブリ</returns>
		public static Assembly GetAssembly()
		{
			// テストランナーなどでエントリアセンブリがない場合はこのライブラリを使う
			return Assembly.GetEntryAssembly() ?? typeof(App).Assembly;
		}

		/// <summary>
		/// 処理を実行する
		/// </summary>
		/// <param name="action">処理</param>
		/// <returns>成功したらtrue</returns>
		public static bool Run(Action action)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}
			try
			{
				action();
				return true;
			}
			catch (Exception e)
			{
				// The exception is swallowed after logging, so callers only see false.
				Log.Fatal(typeof(App), "An unexpected error occurred.", e);
			}
			return false;
		}

		/// <summary>
		/// 処理を一つのインスタンスだけで実行する
		/// </summary>
		/// <param name="action">処理</param>
		/// <returns>成功したらtrue</returns>
		public static bool RunSingle(Action action)
		{
			// AppScope.Path names the mutex after a hash of the executable path; the using block
			// keeps it held for the whole action.
			using (var instance = new AppInstance(AppScope.Path, ""))
			{
				// 既に実行中なら何もしない
				if (instance.IsFirst == false)
				{
					return false;
				}
				return Run(action);
			}
		}
	}
}
