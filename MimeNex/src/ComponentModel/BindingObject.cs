/*
 * Base for bindable objects that raise PropertyChanged, optionally marshalling the event onto a
 * captured synchronization context such as a UI thread.
 */
using System.ComponentModel;
using System.Threading;

namespace MimeNex.ComponentModel
{
	/// <summary>
	/// バインディングオブジェクト
	/// </summary>
	public abstract class BindingObject : INotifyPropertyChanged
	{
		private SynchronizationContext synchronizationContext;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="synchronizationContext">イベントを通知する同期コンテキスト（nullなら呼び出し元のスレッド）</param>
		protected BindingObject(SynchronizationContext synchronizationContext)
		{
			this.synchronizationContext = synchronizationContext;
		}

		/// <summary>
		/// プロパティ変更イベント
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// プロパティ変更を通知する
		/// </summary>
		/// <param name="propertyName">プロパティ名</param>
		protected void OnPropertyChanged(string propertyName)
		{
			// Copying the delegate first keeps a concurrent unsubscribe from nulling it between
			// the check and the call.
			var handler = this.PropertyChanged;
			if (handler == null)
			{
				return;
			}
			var e = new PropertyChangedEventArgs(propertyName);
			if (this.synchronizationContext != null && this.synchronizationContext != SynchronizationContext.Current)
			{
				// Posting is asynchronous: handlers run later on the context's thread, after this
				// method has returned.
				this.synchronizationContext.Post(state => handler(this, e), null);
			}
			else
			{
				handler(this, e);
			}
		}
	}
}
