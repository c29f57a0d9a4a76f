/*
 * Reads and writes configuration objects as files through SharpSerializer, in a given directory
 * and under either a given file name or a default one derived from the application's path. Loading
 * returns null instead of throwing when the file does not exist, and saving creates the directory
 * first.
 */
using System;
using System.IO;
using Polenter.Serialization;

namespace MimeNex.Configuration
{
	/// <summary>
	/// コンフィグ管理
	/// </summary>
	public static class ConfigManager
	{
		/// <summary>
		/// デフォルトのファイル名
		/// </summary>
		public static string DefaultFileName
		{
			get
			{
				// Only the extension of the application's file name changes: an executable named
				// Tool.exe gives Tool.cfg.
				return Path.GetFileNameWithoutExtension(App.FullPath) + ".cfg";
			}
		}

		/// <summary>
		/// ファイルを読み込む
		/// </summary>
		/// <typeparam name="T">コンフィグの型</typeparam>
		/// <param name="directory">ディレクトリ</param>
		/// <returns>コンフィグ</returns>
		public static T LoadFile<T>(string directory) where T : class, new()
		{
			return LoadFile<T>(directory, DefaultFileName);
		}

		/// <summary>
		/// ファイルを読み込む
		/// </summary>
		/// <typeparam name="T">コンフィグの型</typeparam>
		/// <param name="directory">ディレクトリ</param>
		/// <param name="fileName">ファイル名</param>
		/// <returns>コンフィグ</returns>
		public static T LoadFile<T>(string directory, string fileName) where T : class, new()
		{
			if (directory == null)
			{
				throw new ArgumentNullException("directory");
			}
			if (fileName == null)
			{
				throw new ArgumentNullException("filename");
			}
			if (fileName.Length == 0)
			{
				throw new ArgumentException("Filename cannot be empty.", "filename");
			}
			var path = Path.Combine(directory, fileName);
			if (File.Exists(path) == false)
			{
				// Null tells the caller to fall back to defaults; ConfigBase.Instance relies on
				// this.
				return null;
			}
			// The as-cast also yields null when the file holds an object of some other type.
			return new SharpSerializer().Deserialize(path) as T;
		}

		/// <summary>
		/// ファイルを保存する
		/// </summary>
		/// <param name="obj">コンフィグ</param>
		/// <param name="directory">ディレクトリ</param>
		public static void SaveFile(object obj, string directory)
		{
			SaveFile(obj, directory, DefaultFileName);
		}

		/// <summary>
		/// ファイルを保存する
		/// </summary>
		/// <param name="obj">コンフィグ</param>
		/// <param name="directory">ディレクトリ</param>
		/// <param name="fileName">ファイル名</param>
		public static void SaveFile(object obj, string directory, string fileName)
		{
			if (directory == null)
			{
				throw new ArgumentNullException("directory");
			}
			if (fileName == null)
			{
				throw new ArgumentNullException("filename");
			}
			if (fileName.Length == 0)
			{
				throw new ArgumentException("Filename cannot be empty.", "filename");
			}
			if (Directory.Exists(directory) == false)
			{
				// CreateDirectory also makes any missing parent directories, so a nested path
				// needs no further setup.
				Directory.CreateDirectory(directory);
			}
			new SharpSerializer().Serialize(obj, Path.Combine(directory, fileName));
		}
	}
}
