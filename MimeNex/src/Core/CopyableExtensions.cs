using System.Reflection;

namespace MimeNex.Core
{
	/// <summary>
	/// <see cref="ICopyable{T}"/>の拡張メソッド
	/// </summary>
	public static class CopyableExtensions
	{
		private static readonly MethodInfo MemberwiseCloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		/// <summary>
		/// オブジェクトの浅いコピーを作成する
		/// </summary>
		/// <typeparam name="T">オブジェクトの型</typeparam>
		/// <param name="obj">オブジェクト</param>
		/// <returns>コピー</returns>
		public static T Copy<T>(this ICopyable<T> obj) where T : class, ICopyable<T>
		{
			return (T)MemberwiseCloneMethod.Invoke(obj, null);
		}
	}
}
