using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MimeNex.Tests.Windows
{
    /// <summary>
    /// Drives windows from the test thread. Windows Forms under Mono wants a single UI thread: its
    /// WindowsFormsSynchronizationContext posts to the thread that created the process's first
    /// control, so a BackgroundWorker started on any other thread completes on that one. Every test
    /// that creates controls therefore runs its UI work through this one STA thread with a message
    /// loop, and waits on its own thread for what happens there asynchronously. A click is posted
    /// to the thread of its window, so a modal dialog it opens waits there while the test finds and
    /// answers it.
    /// </summary>
    public static class WindowDriver
    {
        private static readonly object syncRoot = new object();
        private static Control marshal;

        /// <summary>
        /// A message box as it was shown.
        /// </summary>
        public class Box
        {
            public string Text;
            /// <summary>Error, Information or Question, after the icon.</summary>
            public string Kind;
        }

        /// <summary>
        /// A posted action, such as a click, whose handler may still be running, e.g. waiting in a
        /// dialog it opened.
        /// </summary>
        public class Handling
        {
            internal volatile bool Done;

            /// <summary>
            /// Waits until the action has returned.
            /// </summary>
            public void Wait(int timeoutMilliseconds = 10000)
            {
                WaitUntil(() => Done, "the action is handled", timeoutMilliseconds);
            }
        }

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
            if (!GetMarshal().InvokeRequired)
                return function();
            T result = default(T);
            Exception error = null;
            marshal.Invoke((MethodInvoker)(() =>
            {
                try
                {
                    UseMarshalContext();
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
        /// Runs the action on the thread of the owner (by default the UI thread) after the current
        /// call returns, without waiting for what it opens.
        /// </summary>
        public static Handling Post(Action action, Control owner = null)
        {
            var handling = new Handling();
            (owner ?? GetMarshal()).BeginInvoke((MethodInvoker)(() =>
            {
                UseMarshalContext();
                try
                {
                    action();
                }
                finally
                {
                    handling.Done = true;
                }
            }));
            return handling;
        }

        /// <summary>
        /// Clicks a button or menu item on its window's thread without waiting for what it opens.
        /// </summary>
        public static Handling Click(object target)
        {
            var button = target as Button;
            if (button != null)
                return Post(button.PerformClick, button);
            return Post(((MenuItem)target).PerformClick);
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
        /// Waits for a shown form of the type, on any thread, that matches, and returns it.
        /// </summary>
        public static T WaitForForm<T>(Func<T, bool> match = null, int timeoutMilliseconds = 10000) where T : Form
        {
            T form = null;
            WaitUntil(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible && (match == null || match(x)))) != null,
                typeof(T).Name + " is shown", timeoutMilliseconds);
            return form;
        }

        /// <summary>
        /// Waits until the form is closed and disposed, that is, until its closing code has run.
        /// </summary>
        public static void WaitUntilClosed(Form form, int timeoutMilliseconds = 10000)
        {
            WaitUntil(() => form.IsDisposed, form.GetType().Name + " is closed", timeoutMilliseconds);
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return Run(() => (T)parent.Controls.Find(name, true).Single());
        }

        public static IEnumerable<Control> Descendants(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control descendant in Descendants(child))
                    yield return descendant;
            }
        }

        /// <summary>
        /// Waits for a message box, presses the button with the text ("OK", "Yes", "No") on the
        /// box's thread and returns what the box said.
        /// </summary>
        public static Box Answer(string button, int timeoutMilliseconds = 10000)
        {
            Form form = null;
            WaitUntil(() => (form = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && IsMessageBox(x))) != null,
                "a message box is shown", timeoutMilliseconds);
            return (Box)form.Invoke((Func<Box>)(() =>
            {
                var box = new Box
                {
                    Text = (string)Field(form, "msgbox_text"),
                    Kind = Field(form, "alert_type").ToString(),
                };
                form.Controls.OfType<Button>().Single(x => x.Text == button).PerformClick();
                return box;
            }));
        }

        /// <summary>
        /// Closes the window, answering the message box it may show on the way, and waits until
        /// it is gone.
        /// </summary>
        public static void Close(Form window)
        {
            // Dialogs left open by a failed test are closed first.
            Run(() =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().Where(x => x != window && x.Modal).ToList())
                    form.Close();
            });
            if (Run(() => window.IsDisposed))
                return;
            Post(window.Close);
            var end = DateTime.UtcNow.AddSeconds(30);
            while (!Run(() => window.IsDisposed) && DateTime.UtcNow < end)
            {
                Run(() =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(IsMessageBox).ToList())
                        form.Close();
                });
                Thread.Sleep(20);
            }
            Assert.True(Run(() => window.IsDisposed), "The window did not close.");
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
        /// Counts the distinct colours, to tell a painted control from a blank one.
        /// </summary>
        public static int CountColors(Bitmap bitmap)
        {
            var colors = new HashSet<int>();
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    colors.Add(bitmap.GetPixel(x, y).ToArgb());
            return colors.Count;
        }

        private static bool IsMessageBox(Form form)
        {
            return form.GetType().FullName == "System.Windows.Forms.MessageBox+MessageBoxForm";
        }

        private static object Field(Form form, string name)
        {
            return form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        /// <summary>
        /// On the UI thread, work posted from here, such as a BackgroundWorker's completion, comes
        /// back to this thread, even should a test elsewhere have created the first control on its
        /// own thread.
        /// </summary>
        private static void UseMarshalContext()
        {
            if (!marshal.InvokeRequired && !(SynchronizationContext.Current is MarshalContext))
                SynchronizationContext.SetSynchronizationContext(new MarshalContext(marshal));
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
    /// windows at the same time. Every test in it does its UI work through <see cref="WindowDriver"/>.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class WindowsFormsCollection
    {
        public const string Name = "WinForms";
    }
}
