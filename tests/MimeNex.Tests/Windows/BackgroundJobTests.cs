/*
 * A BackgroundJob runs work on another thread while a ProgressOverlay covers the busy panel. The
 * test creates all controls on the UI thread through WindowDriver.Run and then drives one
 * successful and one failing job. A ManualResetEvent holds each job open so the busy state can be
 * checked. After the event is released, the test checks the thread each part ran on and the
 * exception that reached the callback. A final job with a result throws, and the overlay must
 * still go away.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MimeNex.Windows.Forms;
using Xunit;

namespace MimeNex.Tests.Windows
{
    [Collection(WindowsFormsCollection.Name)]
    public class BackgroundJobTests
    {
        [Fact]
        public void AJobRunsBehindTheProgressOverlayAndReportsItsOutcomeOnTheUiThread()
        {
            // These are assigned inside UI-thread closures, so they are declared out here for the
            // finally block to dispose.
            Form form = null;
            Panel panel = null;
            BackgroundJob backgroundJob = null;
            // Records the UI thread's id, which the job and the callback are later compared
            // against.
            int uiThreadId = WindowDriver.Run(() => Thread.CurrentThread.ManagedThreadId);
            try
            {
                WindowDriver.Run(() =>
                {
                    form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), ClientSize = new Size(400, 300) };
                    panel = new Panel { Location = new Point(10, 10), Size = new Size(300, 200) };
                    form.Controls.Add(panel);
                    form.Show();
                    backgroundJob = new BackgroundJob();
                });

                // A null entry runs the success path, where the callback must receive null. The
                // exception entry runs the failure path, where the callback must receive that very
                // instance.
                foreach (var failure in new[] { null, new InvalidOperationException("Verbindung fehlgeschlagen") })
                {
                    using (var release = new ManualResetEvent(false))
                    {
                        int jobThreadId = 0;
                        int callbackThreadId = 0;
                        Exception reported = null;
                        bool called = false;
                        // Run must return without waiting for the job, otherwise the next
                        // WindowDriver.Run could not inspect the busy state while the job is still
                        // blocked on the event.
                        WindowDriver.Run(() => backgroundJob.Run(panel, () =>
                        {
                            jobThreadId = Thread.CurrentThread.ManagedThreadId;
                            // The timeout bounds the wait, so a test that never releases the event
                            // cannot hang the job thread indefinitely.
                            release.WaitOne(10000);
                            if (failure != null)
                                throw failure;
                        }, exception =>
                        {
                            callbackThreadId = Thread.CurrentThread.ManagedThreadId;
                            reported = exception;
                            called = true;
                        }));

                        // While the job runs, the overlay covers the panel, which is disabled, and
                        // the form cannot be closed.
                        WindowDriver.Run(() =>
                        {
                            // Single also checks that only one overlay exists; on the second pass
                            // the same hidden overlay is shown again instead of a new one being
                            // added.
                            var progressOverlay = Application.OpenForms.OfType<ProgressOverlay>().Single();
                            Assert.True(backgroundJob.IsRunning);
                            Assert.True(progressOverlay.Visible);
                            Assert.Equal(new Rectangle(form.PointToScreen(panel.Location), panel.Size), progressOverlay.Bounds);
                            Assert.False(panel.Enabled);
                            // Close is attempted while the job runs, and the next assertion proves
                            // the form refused it.
                            form.Close();
                            Assert.True(form.Visible);
                        });

                        // Releasing the job lets it finish or throw, and only then may the
                        // callback run.
                        release.Set();
                        // The wait happens outside the UI thread, leaving that thread free to run
                        // the callback.
                        WindowDriver.WaitUntil(() => called, "the callback is called");
                        WindowDriver.Run(() =>
                        {
                            Assert.False(Application.OpenForms.OfType<ProgressOverlay>().Single().Visible);
                            Assert.True(panel.Enabled);
                        });
                        Assert.NotEqual(uiThreadId, jobThreadId);
                        Assert.Equal(uiThreadId, callbackThreadId);
                        Assert.Same(failure, reported);
                    }
                }

                // An exception that escapes a job with a result takes the overlay away too.
                WindowDriver.Run(() => backgroundJob.RunWithResult<bool>(panel, () => { throw new InvalidOperationException("Verbindung fehlgeschlagen"); }, result => { }));
                // The result callback is empty, so the test polls until the job is no longer
                // running, the overlay is hidden and the panel is re-enabled.
                WindowDriver.WaitUntil(() => !backgroundJob.IsRunning && !Application.OpenForms.OfType<ProgressOverlay>().Single().Visible && panel.Enabled, "the overlay is hidden");
            }
            finally
            {
                // Disposal runs on the UI thread that created the job and the form.
                WindowDriver.Run(() =>
                {
                    if (backgroundJob != null)
                        backgroundJob.Dispose();
                    if (form != null)
                        form.Dispose();
                });
            }
        }
    }
}
