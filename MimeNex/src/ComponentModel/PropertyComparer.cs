/*
 * Orders objects of type T by the value of one property read through a PropertyDescriptor,
 * optionally reversed. At construction, reflection closes the private generic GenericCompare over
 * the property's type and binds it to this instance as a CompareFunc delegate. Each Compare call
 * then passes the two boxed property values through that delegate to Comparer<U>.Default, with no
 * reflection lookup per call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace MimeNex.ComponentModel
{
	/// <summary>
	/// プロパティ比較
	/// </summary>
	/// <typeparam name="T">比較する型</typeparam>
	public class PropertyComparer<T> : Comparer<T>
	{
		private delegate int CompareFunc(object x, object y);

		private PropertyDescriptor propertyDescriptor;

		private CompareFunc compareFunc;

		private bool inverted;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="propertyDescriptor">プロパティデスクリプタ</param>
		/// <param name="inverted">逆順か</param>
		public PropertyComparer(PropertyDescriptor propertyDescriptor, bool inverted = false)
		{
			if (propertyDescriptor == null)
			{
				throw new ArgumentNullException("propertyDescriptor");
			}
			this.propertyDescriptor = propertyDescriptor;
			// The bound delegate reads this.inverted each time it runs, so assigning inverted
			// after creating it still takes effect.
			this.compareFunc = this.CreateCompareFunc(propertyDescriptor.PropertyType);
			this.inverted = inverted;
		}

		/// <summary>
		/// プロパティデスクリプタ
		/// </summary>
		public PropertyDescriptor PropertyDescriptor
		{
			get
			{
				return this.propertyDescriptor;
			}
		}

		/// <summary>
		/// 逆順か
		/// </summary>
		public bool Inverted
		{
			get
			{
				return this.inverted;
			}
		}

		/// <summary>
		/// 比較する
		/// </summary>
		/// <param name="x">左</param>
		/// <param name="y">右</param>
		/// <returns>比較値</returns>
		public override int Compare(T x, T y)
		{
			return this.compareFunc(this.propertyDescriptor.GetValue(x), this.propertyDescriptor.GetValue(y));
		}

		/// <summary>
		/// プロパティを比較する
		/// </summary>
		/// <param name="obj">オブジェクト</param>
		/// <param name="value">値</param>
		/// <returns>比較値</returns>
		public int CompareProperty(T obj, object value)
		{
			// Compares the property of obj with a bare value rather than a second T, so value must
			// already be of the property's type for the cast in GenericCompare to succeed.
			return this.compareFunc(this.propertyDescriptor.GetValue(obj), value);
		}

		private CompareFunc CreateCompareFunc(Type propertyType)
		{
			var method = this.GetType().GetMethod("GenericCompare", BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(propertyType);
			return (CompareFunc)Delegate.CreateDelegate(typeof(CompareFunc), this, method);
		}

		private int GenericCompare<U>(object x, object y)
		{
			var ret = Comparer<U>.Default.Compare((U)x, (U)y);
			// Negating flips the order: a default result of 1 (x after y) becomes -1 when
			// inverted.
			return this.inverted ? -ret : ret;
		}
	}
}
