/*
 * Gives each configuration type one lazily created, shared instance loaded from a file named by
 * its context type, plus a way to save it back. On first access to Instance, the context's search
 * directories are tried in order, and the first one holding the file supplies the config and is
 * remembered as its directory. If none does, the file is read from the context's base directory. A
 * load that returns null, such as a missing file or content of another type, yields a fresh
 * default instance.
 */
using Polenter.Serialization;
using System;
using System.IO;
using System.Threading;

namespace MimeNex.Configuration
{
	/// <summary>
	/// コンフィグベース
	/// </summary>
	/// <typeparam name="TConfig">コンフィグ型</typeparam>
	/// <typeparam name="TContext">コンテキスト型</typeparam>
	public abstract class ConfigBase<TConfig, TContext> : ComponentModel.BindingObject
		where TConfig : ConfigBase<TConfig, TContext>, new()
		where TContext : IConfigContext, new()
	{
		private static TConfig instance;

		private string directory;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		protected ConfigBase()
			: base(SynchronizationContext.Current)
		{
		}

		/// <summary>
		/// インスタンスを取得する
		/// </summary>
		public static TConfig Instance
		{
			get
			{
				if (ConfigBase<TConfig, TContext>.instance == null)
				{
					var context = (IConfigContext)Activator.CreateInstance(typeof(TContext));
					// 検索パスにコンフィグがあるならそれを使う
					foreach (var searchDirectory in context.SearchDirectories)
					{
						// Only a directory where the file exists ends the search; others are
						// skipped and the next one is tried.
						if (File.Exists(Path.Combine(searchDirectory, context.FileName)) == false)
						{
							continue;
						}
						var cfg = ConfigManager.LoadFile<TConfig>(searchDirectory, context.FileName);
						// 読み込みに失敗したらデフォルトで初期化
						if (cfg == null)
						{
							cfg = (TConfig)Activator.CreateInstance(typeof(TConfig));
						}
						ConfigBase<TConfig, TContext>.instance = cfg;
						// Remembering where the file was found makes SaveFile write back to that
						// same directory.
						ConfigBase<TConfig, TContext>.instance.directory = searchDirectory;
						return ConfigBase<TConfig, TContext>.instance;
					}
					// コンフィグを読み込む
					var directoryCfg = ConfigManager.LoadFile<TConfig>(context.Directory, context.FileName);
					if (directoryCfg == null)
					{
						directoryCfg = (TConfig)Activator.CreateInstance(typeof(TConfig));
					}
					ConfigBase<TConfig, TContext>.instance = directoryCfg;
				}
				return ConfigBase<TConfig, TContext>.instance;
			}
		}

		/// <summary>
		/// ファイルに保存する
		/// </summary>
		public void SaveFile()
		{
			var context = (IConfigContext)Activator.CreateInstance(typeof(TContext));
			// directory is null for configs taken from the base directory or created as defaults,
			// so those are saved to context.Directory.
			ConfigManager.SaveFile(this, directory ?? context.Directory, context.FileName);
		}
	}

	/// <summary>
	/// デフォルトコンフィグコンテキスト
	/// </summary>
	public class DefaultConfigContext : IConfigContext
	{
		/// <summary>
		/// コンフィグファイルの検索パス
		/// </summary>
		public virtual string[] SearchDirectories
		{
			get
			{
				return new string[0];
			}
		}

		/// <summary>
		/// コンフィグファイルの基準ディレクトリ
		/// </summary>
		public virtual string Directory
		{
			get
			{
				return App.Directory;
			}
		}

		/// <summary>
		/// コンフィグファイル名
		/// </summary>
		public virtual string FileName
		{
			get
			{
				return ConfigManager.DefaultFileName;
			}
		}
	}
}
