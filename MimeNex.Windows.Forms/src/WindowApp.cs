using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using MimeNex.Licensing;

namespace MimeNex.Windows.Forms
{
    public static class WindowApp
    {
        /// <summary>
        /// The license.
        /// </summary>
        public static ILicense License = null;

        /// <summary>
        /// Checks if error reporting is enabled.
        /// </summary>
        public static bool ErrorReportEnabled = true;

        /// <summary>
        /// Prompts the user for license key.
        /// </summary>
        /// <param name="createForm">A function that creates the windows application main form.</param>
        /// <returns>
        /// A function that creates the windows application main form.
        /// </returns>
        /// <exception cref="Exception">License is not set.</exception>
        public static Func<Form> PromptForLicense(Func<Form> createForm)
        {
            // Fails early when the factory is built, not later when the application starts.
            if (License == null) throw new Exception("The license is not set.");

            // The license check is deferred into the returned factory, so it runs inside Run,
            // under its exception handling, at the moment the form is created.
            return () =>
            {
                if (!License.IsValid())
                {
                    using (var dialog = new LicenseDialog(License))
                    {
                        // Cancelling the dialog yields null, which Run treats as starting nothing
                        // and still returns true.
                        if (dialog.ShowDialog() != DialogResult.OK) return null;
                    }
                }

                return createForm();
            };
        }

        /// <summary>
        /// Starts a single instance windows application.
        /// </summary>
        /// <param name="createForm">A function that creates the windows application main form.</param>
        /// <returns>
        /// true if the windows application was successfully started and exited; otherwise, false.
        /// </returns>
        public static bool RunSingle(Func<Form> createForm)
        {
            return RunSingle(AppScope.Session, "", createForm);
        }

        /// <summary>
        /// Starts a single instance windows application.
        /// </summary>
        /// <param name="scope">The instance application scope.</param>
        /// <param name="suffix">The instance identifier suffix.</param>
        /// <param name="createForm">A function that creates the windows application main form.</param>
        /// <returns>
        /// true if the windows application was successfully started and exited; otherwise, false.
        /// </returns>
        public static bool RunSingle(AppScope scope, string suffix, Func<Form> createForm)
        {
            using (var instance = new AppInstance(scope, suffix))
            {
                // The instance stays in scope for the whole run, so later starts see this process
                // as the first one until it exits.
                if (instance.IsFirst) return Run(createForm);
                else FocusFirst();
            }

            return false;
        }

        /// <summary>
        /// Starts a windows application.
        /// </summary>
        /// <param name="createForm">A function that creates the windows application main form.</param>
        /// <returns>
        /// true if the windows application was successfully started and exited; otherwise, false.
        /// </returns>
        public static bool Run(Func<Form> createForm)
        {
            if (createForm == null) throw new ArgumentNullException("createForm");

            ThreadExceptionEventHandler exceptionHandler = (sender, e) => HandleException(e.Exception);

            // Exceptions on the UI thread go to ThreadException instead of ending the process, so
            // HandleException can show the error window.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += exceptionHandler;

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                var mainForm = createForm();
                if (mainForm != null)
                {
                    Application.Run(mainForm);
                }

                // A null form counts as success too; true means no exception escaped start-up.
                return true;
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
            finally
            {
                // The handler is detached even on failure, so a later Run does not attach a second
                // one.
                Application.ThreadException -= exceptionHandler;
            }

            return false;
        }

        private static void HandleException(Exception exception)
        {
            Log.Fatal(typeof(WindowApp), "An unexpected error occurred.", exception);

            using (var errorWindow = new ErrorWindow(exception))
            {
                errorWindow.License = License;
                errorWindow.ReportEnabled = ErrorReportEnabled;
                errorWindow.ShowDialog();
            }

            // Any unhandled exception ends the application once the error window closes.
            Application.Exit();
        }

        private static void FocusFirst()
        {
            using (var currentProcess = Process.GetCurrentProcess())
            {
                foreach (var otherProcess in Process.GetProcessesByName(currentProcess.ProcessName))
                {
                    try
                    {
                        // The same process name alone is not enough; the executable path must
                        // match too. MainModule can throw for processes this one cannot access,
                        // and the empty catch skips those.
                        if (otherProcess.Id != currentProcess.Id && otherProcess.MainModule.FileName == currentProcess.MainModule.FileName)
                        {
                            var mainWindowHandle = otherProcess.MainWindowHandle;

                            // A process that has no main window yet has a zero handle and is left
                            // alone.
                            if (mainWindowHandle != IntPtr.Zero)
                            {
                                // A minimized window is restored first; SetForegroundWindow alone
                                // would leave it minimized.
                                if (NativeMethods.IsIconic(mainWindowHandle)) NativeMethods.ShowWindow(mainWindowHandle, NativeMethods.SW_RESTORE);
                                NativeMethods.SetForegroundWindow(mainWindowHandle);
                            }
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Each process returned by GetProcessesByName holds a handle, so every one
                        // is disposed, matched or not.
                        otherProcess.Dispose();
                    }
                }
            }
        }
    }
}
