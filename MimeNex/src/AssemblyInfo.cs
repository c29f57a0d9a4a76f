using System;
using System.Reflection;
using System.Resources;

namespace MimeNex
{
	/// <summary>
	/// アセンブリ情報
	/// </summary>
	public class AssemblyInfo
	{
		private const string ResourcesExtension = ".resources";

		private Assembly assembly;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="assembly">アセンブリ</param>
		public AssemblyInfo(Assembly assembly)
		{
			if (assembly == null)
			{
				throw new ArgumentNullException("assembly");
			}
			this.assembly = assembly;
		}

		/// <summary>
		/// リソースオブジェクトを取得する
		/// </summary>
		/// <param name="name">リソース名</param>
		/// <returns>リソースオブジェクト、見つからなければnull</returns>
		public object GetResourceObject(string name)
		{
			foreach (var resourceName in this.assembly.GetManifestResourceNames())
			{
				if (resourceName.EndsWith(ResourcesExtension) == false)
				{
					continue;
				}
				var baseName = resourceName.Substring(0, resourceName.Length - ResourcesExtension.Length);
				var obj = new ResourceManager(baseName, this.assembly).GetObject(name);
				if (obj != null)
				{
					return obj;
				}
			}
			return null;
		}
	}
}
