using System;

namespace MimeNex.ComponentModel
{
	/// <summary>
	/// バインディングラッパー
	/// </summary>
	public class BindingWrapper<T>
	{
		private Func<T> getter;

		private Action<T> setter;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="getter">値を取得するメソッド</param>
		/// <param name="setter">値を設定するメソッド</param>
		public BindingWrapper(Func<T> getter, Action<T> setter)
		{
			// Neither delegate is checked, so a null getter or setter fails only when Value is
			// read or set.
			this.getter = getter;
			this.setter = setter;
		}

		/// <summary>
		/// 値
		/// </summary>
		public T Value
		{
			get
			{
				return this.getter();
			}

			set
			{
				this.setter(value);
			}
		}
	}
}
