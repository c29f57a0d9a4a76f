using System;
using System.Windows.Forms;

namespace MimeNex.Windows.Forms
{
    /// <summary>
    /// Runs an action once after a delay, on the thread that started it, which must be a UI
    /// thread. A new start replaces the pending action.
    /// </summary>
    public class DelayTimer : IDisposable
    {
        private Timer timer;
        private Action action;

        public DelayTimer()
        {
            timer = new Timer();
            timer.Tick += Timer_Tick;
        }

        /// <summary>
        /// Runs the action after the delay, replacing any action still waiting.
        /// </summary>
        /// <param name="milliseconds">The delay, in milliseconds.</param>
        /// <param name="action">The action to run.</param>
        public void Start(int milliseconds, Action action)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            // Stopping first restarts the delay from now, even for the same interval.
            timer.Stop();
            this.action = action;
            timer.Interval = milliseconds;
            timer.Start();
        }

        /// <summary>
        /// Drops the pending action, if any.
        /// </summary>
        public void Stop()
        {
            timer.Stop();
            action = null;
        }

        public void Dispose()
        {
            Stop();
            timer.Dispose();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // The action is taken before it runs, so an action that starts the timer again keeps
            // its new action.
            timer.Stop();
            Action pending = action;
            action = null;
            if (pending != null)
                pending();
        }
    }
}
