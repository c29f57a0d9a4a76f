using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MimeNex.Tests.Windows
{
    /// <summary>
    /// Windows Forms under Mono wants a single UI thread: its WindowsFormsSynchronizationContext
    /// posts to the thread that created the process's first control, so a BackgroundWorker started
    /// on any other thread completes on that one. Every test that creates controls therefore runs
    /// its UI work through this one STA thread with a message loop, and waits on its own thread for
    /// what happens there asynchronously.
    /// </summary>
    public static class UiThread
    {
        private static readonly object syncRoot = new object();
        private static Control marshal;

        /// <summary>
        /// Runs an action on the UI thread and rethrows what it throws.
        /// </summary>
        public static void Run(Action action)
        {
            Run(() =>
            {
                action();
                return 0;
            });
        }

        /// <summary>
        /// Runs a function on the UI thread and returns its result or rethrows what it throws.
        /// </summary>
        public static T Run<T>(Func<T> function)
        {
            T result = default(T);
            Exception error = null;
            Control control = GetMarshal();
            control.Invoke((MethodInvoker)(() =>
            {
                try
                {
                    // Should a test elsewhere have created the first control on its own thread,
                    // work posted here, such as a BackgroundWorker's completion, still comes back
                    // to this thread.
                    if (!(SynchronizationContext.Current is MarshalContext))
                        SynchronizationContext.SetSynchronizationContext(new MarshalContext(control));
                    result = function();
                }
                catch (Exception exception)
                {
                    error = exception;
                }
            }));
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        /// <summary>
        /// Waits, with the UI thread's message loop running, until the condition checked on the UI
        /// thread holds; fails after the timeout.
        /// </summary>
        public static void WaitUntil(Func<bool> condition, string what, int timeoutMilliseconds = 10000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (!Run(condition))
            {
                if (DateTime.UtcNow > end)
                    Assert.Fail("Timed out waiting until " + what + ".");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Paints a control into a bitmap of its size.
        /// </summary>
        public static Bitmap Paint(Control control)
        {
            Bitmap bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
            return bitmap;
        }

        /// <summary>
        /// Counts the pixels of the given colour, or of one whose red, green and blue differ from
        /// it by at most the tolerance in sum, as the antialiased edges of small shapes do.
        /// </summary>
        public static int CountPixels(Bitmap bitmap, Color color, int tolerance = 0)
        {
            int count = 0;
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                {
                    Color pixel = bitmap.GetPixel(x, y);
                    if (Math.Abs(pixel.R - color.R) + Math.Abs(pixel.G - color.G) + Math.Abs(pixel.B - color.B) <= tolerance)
                        count++;
                }
            return count;
        }

        /// <summary>
        /// Counts the distinct colours, to tell a painted control from a blank one.
        /// </summary>
        public static int CountColors(Bitmap bitmap)
        {
            var colors = new System.Collections.Generic.HashSet<int>();
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    colors.Add(bitmap.GetPixel(x, y).ToArgb());
            return colors.Count;
        }

        private static Control GetMarshal()
        {
            lock (syncRoot)
            {
                if (marshal == null)
                {
                    using (var ready = new ManualResetEvent(false))
                    {
                        var thread = new Thread(() =>
                        {
                            Application.EnableVisualStyles();
                            var control = new Control();
                            control.CreateControl();
                            marshal = control;
                            ready.Set();
                            Application.Run();
                        });
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.IsBackground = true;
                        thread.Name = "Windows Forms tests";
                        thread.Start();
                        ready.WaitOne();
                    }
                }
                return marshal;
            }
        }
    }

    /// <summary>
    /// Posts and sends to the UI thread through its marshaling control.
    /// </summary>
    internal class MarshalContext : SynchronizationContext
    {
        private readonly Control control;

        public MarshalContext(Control control)
        {
            this.control = control;
        }

        public override void Post(SendOrPostCallback callback, object state)
        {
            control.BeginInvoke(callback, state);
        }

        public override void Send(SendOrPostCallback callback, object state)
        {
            control.Invoke(callback, state);
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }

    /// <summary>
    /// The Windows Forms tests run one after another and alone, so that no two of them drive
    /// windows at the same time. Every test in it does its UI work through <see cref="UiThread"/>.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class WindowsFormsCollection
    {
        public const string Name = "WinForms";
    }
}
