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
            Assert.Contains("Version 17.5.1", WindowDriver.Answer("OK", 20000).Text);
            Assert.True(thread.Join(10000));
            Assert.False(Application.OpenForms.OfType<MainWindow>().Any());

            // With it the licence is asked for; "Fortfahren" goes on as the trial.
            File.WriteAllText(iniPath, ini);
            thread = Start();
            WindowDriver.Click(WindowDriver.Find<Button>(WindowDriver.WaitForForm<LicenseDialog>(null, 20000), "okButton"));
            var mainWindow = WindowDriver.WaitForForm<MainWindow>(null, 20000);
            Assert.False(MimeNex.KalenderSync.License.Instance.IsValid());
            mainWindow.Invoke((MethodInvoker)mainWindow.Close);
            Assert.True(thread.Join(20000));
        }
    }
}
