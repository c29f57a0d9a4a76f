/*
 * Tests objects of type T for equality, and hashes them, by the value of one property read through
 * a PropertyDescriptor, so sets or dictionaries of T can key on that property alone. The
 * constructor closes GenericEquals and GenericGetHashCode over the property's type by reflection
 * and binds both to this instance. Equals and GetHashCode therefore use
 * EqualityComparer<U>.Default for the same U, which keeps them consistent: values that compare
 * equal also hash alike.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace MimeNex.ComponentModel
{
	/// <summary>
	/// プロパティが等しいかどうかを比較するもの
	/// </summary>
	/// <typeparam name="T">比較する型</typeparam>
	public class PropertyEqualityComparer<T> : EqualityComparer<T>
	{
		private delegate bool EqualsFunc(object x, object y);

		private delegate int GetHashCodeFunc(object obj);

		private PropertyDescriptor propertyDescriptor;

		private EqualsFunc equals;

		private GetHashCodeFunc getHashCode;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="propertyDescriptor">プロパティデスクリプタ</param>
		public PropertyEqualityComparer(PropertyDescriptor propertyDescriptor)
		{
			if (propertyDescriptor == null)
			{
				throw new ArgumentNullException("propertyDescriptor");
			}
			this.propertyDescriptor = propertyDescriptor;
			this.equals = this.CreateEqualsFunc(propertyDescriptor.PropertyType);
			this.getHashCode = this.CreateGetHashCodeFunc(propertyDescriptor.PropertyType);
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
		/// 比較する
		/// </summary>
		/// <param name="x">左</param>
		/// <param name="y">右</param>
		/// <returns>比較値</returns>
		public override bool Equals(T x, T y)
		{
			return this.equals(this.propertyDescriptor.GetValue(x), this.propertyDescriptor.GetValue(y));
		}

		/// <summary>
		/// プロパティを比較する
		/// </summary>
		/// <param name="x">オブジェクト</param>
		/// <param name="value">値</param>
		/// <returns>比較値</returns>
		public bool EqualsProperty(T x, object value)
		{
			// Compares the property of x with a bare value of the property's type, matching the
			// hashing done by GetPropertyHashCode, so a value can be checked against objects
			// without building a T.
			return this.equals(this.propertyDescriptor.GetValue(x), value);
		}

		/// <summary>
		/// ハッシュコードを生成する
		/// </summary>
		/// <param name="obj">オブジェクト</param>
		/// <returns>ハッシュコード</returns>
		public override int GetHashCode(T obj)
		{
			return this.getHashCode(this.propertyDescriptor.GetValue(obj));
		}

		/// <summary>
		/// プロパティのハッシュコードを生成する
		/// </summary>
		/// <param name="value">値</param>
		/// <returns>ハッシュコード</returns>
		public int GetPropertyHashCode(object value)
		{
			// Takes the property value itself rather than a T; value must be of the property's
			// type for the cast in GenericGetHashCode to succeed.
			return this.getHashCode(value);
		}

		private EqualsFunc CreateEqualsFunc(Type propertyType)
		{
			// MakeGenericMethod fixes U to the property type, so for an Int32 property the boxed
			// values are unboxed back to int and compared with the default int comparer.
			MethodInfo method = this.GetType().GetMethod("GenericEquals", BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(propertyType);
			return (EqualsFunc)Delegate.CreateDelegate(typeof(EqualsFunc), this, method);
		}

		private GetHashCodeFunc CreateGetHashCodeFunc(Type propertyType)
		{
			MethodInfo method = this.GetType().GetMethod("GenericGetHashCode", BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(propertyType);
			return (GetHashCodeFunc)Delegate.CreateDelegate(typeof(GetHashCodeFunc), this, method);
		}

		private bool GenericEquals<U>(object x, object y)
		{
			return EqualityComparer<U>.Default.Equals((U)x, (U)y);
		}

		private int GenericGetHashCode<U>(object value)
		{
			return EqualityComparer<U>.Default.GetHashCode((U)value);
		}
	}
}
