namespace MimeNex
{
	/// <summary>
	/// コピー可能なオブジェクト
	/// </summary>
	/// <typeparam name="T">オブジェクトの型</typeparam>
	public interface ICopyable<T> where T : class, ICopyable<T>
	{
	}
}
