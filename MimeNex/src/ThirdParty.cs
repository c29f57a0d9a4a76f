/*
 * Supplies attribution strings for bundled third-party code, each holding name, source and license
 * on separate lines; subclasses can override GetInfos to add entries.
 */
using System.Collections.Generic;

namespace MimeNex
{
	/// <summary>
	/// サードパーティ情報
	/// </summary>
	public class ThirdParty
	{
		/// <summary>
		/// サードパーティのライセンス情報を取得する
		/// </summary>
		/// <returns>ライセンス情報</returns>
		public virtual List<string> GetInfos()
		{
			return new List<string>
			{
				"SortableBindingList\r\nhttp://stackoverflow.com/a/9974394\r\nLizenz: Creative Commons Attribution-ShareAlike (CC BY-SA)",
			};
		}
	}
}
