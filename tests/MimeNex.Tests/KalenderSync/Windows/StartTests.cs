using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MimeNex.KalenderSync;
using MimeNex.Tests.Support;
using MimeNex.Tests.Windows;
using MimeNex.Windows.Forms;
using Xunit;

namespace MimeNex.Tests.KalenderSync.Windows
{
    [Collection(WindowsFormsCollection.Name)]
    public class StartTests
    {
        /// <summary>
        /// Starts the program without arguments, as a user does, on a thread of its own.
        /// </summary>
        private static Thread Start()
        {
            var thread = new Thread(() => AppLauncher.Run(new string[0]));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return thread;
        }

        private static T WaitForForm<T>(Func<T, bool> match) where T : Form
        {
            var end = DateTime.UtcNow.AddSeconds(20);
            while (DateTime.UtcNow < end)
            {
                var form = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.IsHandleCreated && x.Visible && match(x));
                if (form != null)
                    return form;
                Thread.Sleep(50);
            }
            throw new TimeoutException(typeof(T).Name + " was not shown.");
        }

        private static void Press(Form form, string text)
        {
            form.Invoke((MethodInvoker)(() => Descendants(form).OfType<Button>().Single(x => x.Text == text).PerformClick()));
        }

        private static IEnumerable<Control> Descendants(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (var descendant in Descendants(child))
                    yield return descendant;
            }
        }

        [Fact]
        public void StartChecksTheHostAsksForTheLicenceAndOpensTheMainWindow()
        {
            Host.Prepare();
            Config.Instance.InterfaceConfigs = new List<InterfaceConfig>();
            var iniPath = Path.Combine(App.Directory, "heilpraxisLIFE.ini");
            var ini = File.ReadAllText(iniPath);
            File.Delete(iniPath);

            // Without the host's settings file the start only says what it needs.
            var thread = Start();
            var message = WaitForForm<Form>(x => x.GetType().Name == "MessageBoxForm");
            Assert.Contains("Version 17.5.1", (string)message.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(message));
            Press(message, "OK");
            Assert.True(thread.Join(10000));
            Assert.False(Application.OpenForms.OfType<MainWindow>().Any());

            // With it the licence is asked for; "Fortfahren" goes on as the trial.
            File.WriteAllText(iniPath, ini);
            thread = Start();
            Press(WaitForForm<LicenseDialog>(x => true), "Fortfahren");
            var mainWindow = WaitForForm<MainWindow>(x => true);
            Assert.False(MimeNex.KalenderSync.License.Instance.IsValid());
            mainWindow.Invoke((MethodInvoker)mainWindow.Close);
            Assert.True(thread.Join(20000));
        }
    }
}
