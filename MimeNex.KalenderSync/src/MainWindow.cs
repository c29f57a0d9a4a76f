/*
 * Shows every calendar link with its therapist and type, lets the user add, edit, delete and
 * switch links on or off, and runs manual sync or duplicate erasure as background work. The
 * interfaceConfigs dictionary maps each link to its label and is the shared state behind the list
 * box. After an add, edit or delete, the list box is rebound to it, config.InterfaceConfigs is
 * rebuilt from its keys and the config file is saved. The constructor reads the user identity
 * before BindControls, because BindControls asks Scheduler for the current task interval. On
 * close, the window compares that interval with the checkbox and interval box, and it starts an
 * elevated copy of the application only when the schedule differs.
 */
using MimeNex.Configuration;
using MimeNex.Core;
using MimeNex.Licensing;
using MimeNex.Windows.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;

namespace MimeNex.KalenderSync
{
    /// <summary>
    /// Manages the calendar links of all therapists, manual sync, and the automatic sync schedule
    /// that is written through an elevated helper process.
    /// </summary>
    public class MainWindow : Window
    {
        /// <summary>
        /// Held for the license dialog. The sync and past-sync checks read License.Instance
        /// directly instead.
        /// </summary>
        private License license;
        private Config config;
        /// <summary>
        /// Maps each link to the label shown in the list box. It is the source the list box is
        /// bound to and the source of the saved link list.
        /// </summary>
        private Dictionary<InterfaceConfig, string> interfaceConfigs;
        /// <summary>
        /// Together with the SID, this identifies whose scheduled task Scheduler reads here and the
        /// elevated process writes.
        /// </summary>
        private string currentUserName;
        private string currentUserSid;

        private IContainer components;
        private ComboBox therapistComboBox;
        private ComboBox interfaceComboBox;
        private ExButton closeButton;
        private TableLayoutPanel tableLayoutPanel3;
        /// <summary>
        /// Runs duplicate erasure and manual sync. The callback receives the error, or null when
        /// the work succeeded.
        /// </summary>
        private BackgroundJob backgroundJob;
        private ListBox interfacesListBox;
        private GroupBox groupBox1;
        private TableLayoutPanel tableLayoutPanel1;
        private ExLabel exLabel2;
        private ExLabel exLabel3;
        private ExButton addButton;
        private FlowLayoutPanel flowLayoutPanel1;
        private ExCheckBox autoCheckBox;
        private NumericUpDown intervalMinutesBox;
        private ExLabel exLabel1;
        private GroupBox selectionGroupBox;
        private ExButton editButton;
        private ExButton deleteButton;
        private TableLayoutPanel tableLayoutPanel2;
        private FlowLayoutPanel flowLayoutPanel2;
        private ExButton syncButton;
        private ExButton toggleButton;

        /// <summary>
        /// The names of the link types, as the windows that list links show them.
        /// </summary>
        internal static readonly Dictionary<InterfaceType, string> InterfaceTypes = new Dictionary<InterfaceType, string>()
        {
            { InterfaceType.GoogleCalDav, "Google Kalender" },
            { InterfaceType.TerminlandCalDav, "Terminland" },
            { InterfaceType.CalDav, "CalDAV-Server" },
            { InterfaceType.Ics, "iCalendar-Datei (*.ics)" }
        };

        /// <summary>
        /// Reads the identity before BindControls, which needs both values to build a Scheduler.
        /// </summary>
        public MainWindow()
        {
            this.license = License.Instance;
            this.config = Config.Instance;
            this.currentUserName = WindowsIdentity.GetCurrent().Name;
            // Mono has no SID for the login; the login name is the per-user value there.
            try { this.currentUserSid = WindowsIdentity.GetCurrent().User.Value; }
            catch (NotImplementedException) { this.currentUserSid = this.currentUserName; }

            // Must come before the menu and BindControls, which both use the controls created
            // here.
            this.InitializeComponent();

            // A null action gives a top-level menu, which is returned and used as the parent of
            // the entries below.
            MenuItem fileMenuItem = this.AddMenuItem("Datei", null);
            this.AddMenuItem(fileMenuItem, "Beenden", () => this.Close());

            MenuItem extrasMenuItem = this.AddMenuItem("Extras", null);
            this.AddMenuItem(extrasMenuItem, "Vergangene Termine synchronisieren...", () => this.ShowPastSyncWindow());
            this.AddMenuItem(extrasMenuItem, "Doppelte Termine löschen...", () => this.EraseDuplicates());

            MenuItem helpMenuItem = this.AddMenuItem("Hilfe", null);
            this.AddMenuItem(helpMenuItem, "Lizenz...", () => this.ShowLicenseDialog());
            // In WinForms menus, a caption of "-" draws a separator line.
            this.AddMenuItem(helpMenuItem, "-", null);
            this.AddMenuItem(helpMenuItem, "Info...", () => this.ShowAboutDialog());

            // Runs last, because it needs both the identity fields and the controls.
            this.BindControls();
        }

        /// <summary>
        /// Fills the controls from the scheduled task, the saved config and the therapist list.
        /// </summary>
        private void BindControls()
        {
            int taskInterval;
            // The Scheduler is disposed right after the single read it is used for.
            using (Scheduler scheduler = new Scheduler(this.currentUserName, this.currentUserSid))
            {
                // The int cast drops fractions of a minute. A result of 0 is read below as "no
                // task".
                taskInterval = (int)scheduler.GetTaskInterval().TotalMinutes;
            }

            // The box is disabled first. Setting Checked to true raises CheckedChanged, which
            // enables it again. If Checked stays false, no event fires and the box stays disabled.
            this.intervalMinutesBox.Enabled = false;
            // The value must lie within the box's range of 5 to 360 minutes, or the assignment
            // throws. The saved config interval is used only when no task exists.
            this.intervalMinutesBox.Value = taskInterval != 0 ? taskInterval : this.config.IntervalInMinutes;
            // This is the state that OnFormClosed later compares the checkbox against.
            this.autoCheckBox.Checked = taskInterval != 0;

            // Maps therapist id to display name. The same dictionary feeds the combo box and the
            // link labels.
            Dictionary<int, string> therapists = HeilpraxisLife.LoadTherapists();
            // Id 0 is the "no therapist" entry. Add throws if LoadTherapists already returned an
            // id of 0.
            therapists.Add(0, "Kein Therapeut");

            // The selected value is a therapist id, which addButton_Click later casts to int.
            this.therapistComboBox.BindSource(therapists);
            // The add form starts on the "no therapist" entry.
            this.therapistComboBox.SelectedValue = 0;

            this.interfaceComboBox.BindSource(MainWindow.InterfaceTypes);
            // Google is the type preselected for a new link.
            this.interfaceComboBox.SelectedValue = InterfaceType.GoogleCalDav;

            // Because the id 0 entry was added first, a link with TherapistId 0 is labelled "Kein
            // Therapeut", not the deleted placeholder.
            this.interfaceConfigs = MainWindow.NameInterfaceConfigs(this.config, therapists);
            this.interfacesListBox.BindSource(this.interfaceConfigs);

            // With nothing selected yet, the edit, delete and toggle buttons start out disabled.
            this.selectionGroupBox.Enabled = this.interfacesListBox.SelectedIndex != -1;
        }

        /// <summary>
        /// Names each link by its therapist and type, ordered by therapist.
        /// </summary>
        internal static Dictionary<InterfaceConfig, string> NameInterfaceConfigs(Config config, Dictionary<int, string> therapists)
        {
            // Keys are the config's own link objects, so later changes to a key, such as the
            // toggle, show up in config.InterfaceConfigs.
            Dictionary<InterfaceConfig, string> interfaceConfigs = new Dictionary<InterfaceConfig, string>();

            // OrderBy is stable, so links of the same therapist keep their order from the config.
            foreach (InterfaceConfig interfaceConfig in config.InterfaceConfigs.OrderBy(x => x.TherapistId))
            {
                string therapistName;
                // A link whose therapist no longer exists is still listed, with a placeholder
                // name.
                if (!therapists.TryGetValue(interfaceConfig.TherapistId, out therapistName))
                {
                    therapistName = "Gelöschter Therapeut";
                }

                // Example: a disabled Terminland link of therapist id 3 named T gets the label
                // "[Deaktiviert] T (Terminland)".
                if (!interfaceConfig.Enabled)
                {
                    // Other code removes this prefix by plain string replacement, so it must stay
                    // word for word.
                    therapistName = "[Deaktiviert] " + therapistName;
                }

                // The indexer throws for a type that has no entry in InterfaceTypes.
                interfaceConfigs.Add(interfaceConfig, $"{therapistName} ({MainWindow.InterfaceTypes[interfaceConfig.Type]})");
            }

            // Adding the same link object twice would throw in Add above.
            return interfaceConfigs;
        }

        /// <summary>
        /// Runs after the window has closed. It applies schedule changes, then saves the interval
        /// and the config.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);

            // Reads the task again instead of keeping the value from BindControls, so the
            // comparison uses the scheduler's state at closing time.
            int currentTaskInterval;
            using (Scheduler scheduler = new Scheduler(this.currentUserName, this.currentUserSid))
            {
                currentTaskInterval = (int)scheduler.GetTaskInterval().TotalMinutes;
            }

            // Elevation is needed only when the schedule really changes. Either automatic sync was
            // switched on or off, or a task exists and its interval differs from the box. Example:
            // task at 10, box at 15 and checked gives true. No task and unchecked gives false,
            // whatever the box shows.
            bool change = (currentTaskInterval != 0 != this.autoCheckBox.Checked) || (currentTaskInterval != 0 && currentTaskInterval != (int)this.intervalMinutesBox.Value);
            // The variable is reused as the requested interval. 0 means no automatic sync, the
            // same way BindControls reads an interval of 0 as "off".
            currentTaskInterval = this.autoCheckBox.Checked ? (int)this.intervalMinutesBox.Value : 0;

            // When nothing changed, no prompt appears and the config is still saved below.
            if (change)
            {
                // The notice comes before the UAC prompt, so the user knows why the prompt
                // appears.
                this.ShowInfo("Es wurden Änderungen an den Einstellungen zur Automatischen Synchronisierung vorgenommen." +
                    " Um diese umzusetzen, werden vorrübergehend Administratorrechte benötigt.\r\n\r\n" +
                    "Falls gleich ein Dialog erscheint, bestätigen Sie diesen mit Ja.");

                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    // Starts this same executable, which takes the "schedule" argument with user
                    // name, SID and minutes. Example: checked at 30 passes 30, unchecked passes 0.
                    startInfo.FileName = App.FullPath;
                    // The user name and SID are passed along so the elevated process, which may
                    // run under an administrator account, schedules the task for this user.
                    startInfo.Arguments = $"schedule \"{this.currentUserName}\" \"{this.currentUserSid}\" {currentTaskInterval.ToString()}";
                    // The "runas" verb brings up the UAC prompt. If the user declines,
                    // Process.Start throws and the catch below only logs it, so the schedule stays
                    // as it was.
                    startInfo.Verb = "runas";

                    // The returned Process is disposed after waiting. Its exit code is not read,
                    // so a failed scheduling goes unreported here.
                    using (Process process = Process.Start(startInfo))
                    {
                        // Blocks until the elevated process has finished, so the scheduling is
                        // done before the window finishes closing.
                        process.WaitForExit();
                    }
                }
                catch (Exception ex)
                {
                    // A failure is only logged. The interval and config are still saved below.
                    Log.Error(this, "Running task schedule as elevated process failed.", ex);
                }
            }

            // The interval is saved even when automatic sync is off, so switching it back on later
            // starts from the last value.
            this.config.IntervalInMinutes = (int)this.intervalMinutesBox.Value;
            // Persists the interval together with the link list and any other config changes made
            // while the window was open.
            this.config.SaveFile();
        }

        /// <summary>
        /// Works on the selected link only. It asks for confirmation and then runs
        /// Program.EraseDuplicates as background work.
        /// </summary>
        private void EraseDuplicates()
        {
            // The as cast gives null when nothing is selected. The check below then tells the user
            // to pick a link.
            InterfaceConfig interfaceConfig = this.interfacesListBox.SelectedValue as InterfaceConfig;
            // The prefix is stripped so the question names the link without its status.
            string interfaceName = this.interfacesListBox.Text.Replace("[Deaktiviert] ", "");
            if (interfaceConfig == null || string.IsNullOrEmpty(interfaceName))
            {
                this.ShowInfo("Sie müssen vorher eine Kalenderanbindung in der Liste auswählen.");
                return;
            }

            // {0} becomes the link label without the disabled prefix.
            string questionText = "Wollen Sie wirklich doppelte Termine von \"{0}\" suchen und löschen lassen?\r\n\r\nSie sollten dies nur in Ausnahmefällen durchführen. Dabei werden auch die Synchronisierungsinformationen zurückgesetzt.";
            if (!this.ShowQuestion(string.Format(questionText, interfaceName)))
            {
                return;
            }

            // The lambda captures the selected link object itself, so the work uses the link as it
            // was when confirmed.
            this.backgroundJob.Run(this, () => Program.EraseDuplicates(interfaceConfig), (error) =>
            {
                if (error == null)
                {
                    this.ShowInfo("Das Löschen von doppelten Terminen wurde erfolgreich abgeschlossen.");
                    return;
                }

                // FileLockException means another synchronization holds the lock, possibly on
                // another computer.
                if (error is FileLockException)
                {
                    this.ShowError("Es läuft bereits eine Synchronisierung auf diesem oder einem anderen Computer.");
                }
                else
                {
                    this.ShowError("Während des Löschens von doppelten Terminen ist ein Fehler aufgetreten.");
                }

                // Both kinds of failure are logged after the message is shown.
                Log.Error(this, "Erasure of duplicates failed.", error);
            });
        }

        private void ShowPastSyncWindow()
        {
            // The past sync window is available only with a valid license.
            if (!License.Instance.IsValid())
            {
                this.ShowInfo("Diese Funktion steht in der Testversion nicht zur Verfügung.");
                return;
            }

            // The window gets the shared config and is disposed by using once the modal dialog
            // closes.
            using (PastSyncWindow form = new PastSyncWindow(this.config))
            {
                form.ShowDialog(this);
            }
        }

        private void ShowLicenseDialog()
        {
            using (LicenseDialog form = new LicenseDialog(this.license))
            {
                // Only OK restarts the application. Other results leave it running unchanged.
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    // The application restarts so the new license takes effect everywhere.
                    Application.Restart();
                }
            }
        }

        private void ShowAboutDialog()
        {
            using (AboutDialog form = new AboutDialog())
            {
                // Adds this application's third-party entry to the about dialog before it is
                // shown.
                form.AddThirdParty(new ThirdParty());
                form.ShowDialog(this);
            }
        }

        /// <summary>
        /// Keeps the interval editable only while automatic sync is checked. BindControls relies on
        /// this event to enable the box.
        /// </summary>
        private void autoCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.intervalMinutesBox.Enabled = this.autoCheckBox.Checked;
        }

        /// <summary>
        /// Builds a new link from the two combo boxes and fills in the default patterns for its
        /// type. It opens InterfaceWindow with true as the third argument, where editing passes
        /// false.
        /// </summary>
        private void addButton_Click(object sender, EventArgs e)
        {
            // The casts rely on BindControls, which bound therapist ids as int and link types as
            // InterfaceType.
            InterfaceConfig interfaceConfig = new InterfaceConfig()
            {
                TherapistId = (int)this.therapistComboBox.SelectedValue,
                Type = (InterfaceType)this.interfaceComboBox.SelectedValue
            };

            // At most one link per therapist id. This includes id 0, so only one link can exist
            // without a therapist.
            if (this.interfaceConfigs.Keys.Any(x => x.TherapistId == interfaceConfig.TherapistId))
            {
                this.ShowError("Für jeden Therapeuten kann nur eine Kalenderanbindung angelegt werden.");
                return;
            }

            // Each of the three patterns is chosen by the link type, so a CalDAV link and an ICS
            // link can start with different defaults.
            PatternFactory patternFactory = new PatternFactory();
            interfaceConfig.SummaryPattern = patternFactory.GetDefaultSummaryPattern(interfaceConfig.Type);
            interfaceConfig.LocationPattern = patternFactory.GetDefaultLocationPattern(interfaceConfig.Type);
            interfaceConfig.DescriptionPattern = patternFactory.GetDefaultDescriptionPattern(interfaceConfig.Type);

            using (InterfaceWindow form = new InterfaceWindow(this.config, interfaceConfig, true))
            {
                // On any result other than OK, the new link is discarded and nothing is saved.
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // The label uses the same "name (type)" format as NameInterfaceConfigs, built
                    // from the combo texts shown at this moment.
                    this.interfaceConfigs.Add(interfaceConfig, $"{this.therapistComboBox.Text} ({this.interfaceComboBox.Text})");
                    // The list box is rebound so it shows the new entry.
                    this.interfacesListBox.BindSource(this.interfaceConfigs);
                    // Selecting the new link enables the selection buttons and sets the toggle
                    // text.
                    this.interfacesListBox.SelectedValue = interfaceConfig;

                    // The config list is replaced with the dictionary keys, so the new link is
                    // stored along with the existing ones.
                    this.config.InterfaceConfigs = new List<InterfaceConfig>(this.interfaceConfigs.Keys);
                    this.config.SaveFile();
                }
            }
        }

        /// <summary>
        /// Keeps the selection buttons usable only while a link is selected. It also sets the
        /// toggle caption to the action a click would perform.
        /// </summary>
        private void interfacesListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.selectionGroupBox.Enabled = this.interfacesListBox.SelectedIndex != -1;

            InterfaceConfig interfaceConfig = this.interfacesListBox.SelectedValue as InterfaceConfig;
            if (interfaceConfig != null)
            {
                this.toggleButton.Text = interfaceConfig.Enabled ? "Deaktivieren" : "Aktivieren";
            }
        }

        /// <summary>
        /// Edits a copy of the selected link. Only on OK does the copy replace the original in the
        /// dictionary, the list box and the config.
        /// </summary>
        private void editButton_Click(object sender, EventArgs e)
        {
            InterfaceConfig originalInterfaceConfig = this.interfacesListBox.SelectedValue as InterfaceConfig;
            if (originalInterfaceConfig != null)
            {
                // The dialog edits a copy, so Cancel leaves the listed link untouched.
                InterfaceConfig interfaceConfig = originalInterfaceConfig.Copy();
                using (InterfaceWindow form = new InterfaceWindow(this.config, interfaceConfig, false))
                {
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        // The existing label is read through the original key before that entry is
                        // removed, so Add has to come before Remove.
                        this.interfaceConfigs.Add(interfaceConfig, this.interfaceConfigs[originalInterfaceConfig]);
                        // The copy keeps the original label. The label is not rebuilt from the
                        // edited values.
                        this.interfaceConfigs.Remove(originalInterfaceConfig);
                        this.interfacesListBox.BindSource(this.interfaceConfigs);
                        // The copy is selected again, so the buttons stay enabled after rebinding.
                        this.interfacesListBox.SelectedValue = interfaceConfig;

                        // The config list is rebuilt from the dictionary keys, so it always
                        // matches what the list box shows.
                        this.config.InterfaceConfigs = new List<InterfaceConfig>(this.interfaceConfigs.Keys);
                        this.config.SaveFile();
                    }
                }
            }            
        }

        /// <summary>
        /// Asks first, then removes the link's sync state file, its list entry and its config
        /// entry.
        /// </summary>
        private void deleteButton_Click(object sender, EventArgs e)
        {
            InterfaceConfig interfaceConfig = this.interfacesListBox.SelectedValue as InterfaceConfig;
            if (interfaceConfig != null)
            {
                if (this.ShowQuestion("Möchten Sie ausgewählte Kalenderanbindung wirklich löschen?"))
                {
                    // Removes the stored sync state of this link. File.Delete does not throw when
                    // the file is missing.
                    File.Delete(Path.Combine(HeilpraxisLife.GetDatabaseDirectory(), $"KalenderSync{interfaceConfig.TherapistId}-{interfaceConfig.Id}.dat"));

                    // The file is deleted before the list and the config change. If File.Delete
                    // throws, the link stays listed and saved.
                    this.interfaceConfigs.Remove(interfaceConfig);
                    this.interfacesListBox.BindSource(this.interfaceConfigs);
                    // Clearing the selection raises SelectedIndexChanged, which disables the
                    // selection buttons.
                    this.interfacesListBox.SelectedIndex = -1;

                    // The removed link is left out of the saved list, so it is gone from the
                    // config file.
                    this.config.InterfaceConfigs = new List<InterfaceConfig>(this.interfaceConfigs.Keys);
                    this.config.SaveFile();
                }
            }
        }

        /// <summary>
        /// Closing raises OnFormClosed, which applies the schedule and saves the config.
        /// </summary>
        private void closeButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Passes Program.Synchronize as the background work. The callback picks a message by error
        /// type, success first.
        /// </summary>
        private void syncButton_Click(object sender, EventArgs e)
        {
            this.backgroundJob.Run(this, Program.Synchronize, (error) =>
            {
                if (error == null)
                {
                    string infoMessage = "Die Synchronisierung wurde erfolgreich abgeschlossen.";
                    // The license is checked after the run, only to add the trial note to the
                    // message.
                    if (!License.Instance.IsValid())
                    {
                        // Without a valid license, only the last 7 days are synchronized.
                        infoMessage += "\r\n\r\nIm Rahmen der eingeschränkten Testversion wurden aber nur die Termine der letzten 7 Tage synchronisiert.";
                    }

                    this.ShowInfo(infoMessage);
                    return;
                }

                if (error is FileLockException)
                {
                    this.ShowError("Es läuft bereits eine Synchronisierung auf diesem oder einem anderen Computer.");
                }
                else if (error is SynchronizationException)
                {
                    // Example: when links A and B failed, the message is the heading followed by A
                    // and B on two lines.
                    string errorMessage = "Die Synchronisierung folgender Kalenderanbindungen ist fehlgeschlagen:";
                    // Each failed link is listed on its own line.
                    foreach (string failedInterface in ((SynchronizationException)error).FailedInterfaces)
                    {
                        errorMessage += "\r\n" + failedInterface;
                    }

                    this.ShowError(errorMessage);
                }
                else
                {
                    this.ShowError("Während der Synchronisierung ist ein Fehler aufgetreten.");
                }

                // Every failure kind is logged after its message is shown.
                Log.Error(this, "Manual synchronization failed.", error);
            });
        }

        /// <summary>
        /// Flips the selected link's Enabled flag, adds or removes the label prefix, then saves.
        /// </summary>
        private void toggleButton_Click(object sender, EventArgs e)
        {
            InterfaceConfig interfaceConfig = this.interfacesListBox.SelectedValue as InterfaceConfig;
            if (interfaceConfig != null)
            {
                // The instance is the same object held in config.InterfaceConfigs, so saving
                // persists the flag without rebuilding that list.
                interfaceConfig.Enabled = !interfaceConfig.Enabled;
                // Replace removes every occurrence of the prefix from the label.
                if (interfaceConfig.Enabled)
                {
                    this.interfaceConfigs[interfaceConfig] = this.interfaceConfigs[interfaceConfig].Replace("[Deaktiviert] ", "");
                }
                else
                {
                    this.interfaceConfigs[interfaceConfig] = "[Deaktiviert] " + this.interfaceConfigs[interfaceConfig];
                }

                // Rebinding makes the list box show the changed label.
                this.interfacesListBox.BindSource(this.interfaceConfigs);
                // Rebinding loses the selection. Selecting the link again updates the toggle
                // button text through SelectedIndexChanged.
                this.interfacesListBox.SelectedValue = interfaceConfig;
                // Saves the whole config, including the changed Enabled flag.
                this.config.SaveFile();
            }
        }

        /// <summary>
        /// components is the container that BackgroundJob was constructed with in
        /// InitializeComponent.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. The interval box is limited to 5 to 360 minutes in steps of 5 and
        /// starts at 10. In WinForms, docking runs from the last added control to the first. The
        /// top panel and the bottom button row therefore take their space before the Fill panel
        /// gets the rest.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.therapistComboBox = new ComboBox();
            this.interfaceComboBox = new ComboBox();
            this.closeButton = new ExButton();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.autoCheckBox = new ExCheckBox();
            this.intervalMinutesBox = new NumericUpDown();
            this.exLabel1 = new ExLabel();
            this.groupBox1 = new GroupBox();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.exLabel2 = new ExLabel();
            this.exLabel3 = new ExLabel();
            this.addButton = new ExButton();
            this.syncButton = new ExButton();
            this.backgroundJob = new BackgroundJob(this.components);
            this.interfacesListBox = new ListBox();
            this.selectionGroupBox = new GroupBox();
            this.editButton = new ExButton();
            this.deleteButton = new ExButton();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.flowLayoutPanel2 = new FlowLayoutPanel();
            this.toggleButton = new ExButton();
            this.tableLayoutPanel3.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)this.intervalMinutesBox).BeginInit();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.selectionGroupBox.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // therapistComboBox
            // 
            this.therapistComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.therapistComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.therapistComboBox.FormattingEnabled = true;
            this.therapistComboBox.Location = new Point(83, 3);
            this.therapistComboBox.Name = "therapistComboBox";
            this.therapistComboBox.Size = new Size(576, 23);
            this.therapistComboBox.TabIndex = 3;
            // 
            // interfaceComboBox
            // 
            this.interfaceComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.interfaceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.interfaceComboBox.FormattingEnabled = true;
            this.interfaceComboBox.Location = new Point(83, 32);
            this.interfaceComboBox.Name = "interfaceComboBox";
            this.interfaceComboBox.Size = new Size(576, 23);
            this.interfaceComboBox.TabIndex = 4;
            // 
            // closeButton
            // 
            this.closeButton.Location = new Point(587, 3);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new Size(84, 23);
            this.closeButton.TabIndex = 0;
            this.closeButton.Text = "Schließen";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new EventHandler(this.closeButton_Click);
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.AutoSize = true;
            this.tableLayoutPanel3.ColumnCount = 2;
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel3.Controls.Add(this.flowLayoutPanel1, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.groupBox1, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.syncButton, 1, 0);
            this.tableLayoutPanel3.Dock = DockStyle.Top;
            this.tableLayoutPanel3.Location = new Point(6, 6);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 2;
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel3.Size = new Size(674, 150);
            this.tableLayoutPanel3.TabIndex = 11;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.autoCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.intervalMinutesBox);
            this.flowLayoutPanel1.Controls.Add(this.exLabel1);
            this.flowLayoutPanel1.Location = new Point(3, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new Size(338, 29);
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // autoCheckBox
            // 
            this.autoCheckBox.Anchor = AnchorStyles.Left;
            this.autoCheckBox.AutoSize = true;
            this.autoCheckBox.Location = new Point(3, 5);
            this.autoCheckBox.Name = "autoCheckBox";
            this.autoCheckBox.Size = new Size(216, 19);
            this.autoCheckBox.TabIndex = 0;
            this.autoCheckBox.Text = "Automatische Synchronisierung alle";
            this.autoCheckBox.UseVisualStyleBackColor = true;
            this.autoCheckBox.CheckedChanged += new EventHandler(this.autoCheckBox_CheckedChanged);
            // 
            // intervalMinutesBox
            // 
            this.intervalMinutesBox.Anchor = AnchorStyles.Left;
            this.intervalMinutesBox.Increment = new decimal(new int[] { 5, 0, 0, 0 });
            this.intervalMinutesBox.Location = new Point(225, 3);
            this.intervalMinutesBox.Maximum = new decimal(new int[] { 360, 0, 0, 0 });
            this.intervalMinutesBox.Minimum = new decimal(new int[] { 5, 0, 0, 0 });
            this.intervalMinutesBox.Name = "intervalMinutesBox";
            this.intervalMinutesBox.Size = new Size(52, 23);
            this.intervalMinutesBox.TabIndex = 1;
            this.intervalMinutesBox.Value = new decimal(new int[] { 10, 0, 0, 0 });
            // 
            // exLabel1
            // 
            this.exLabel1.Anchor = AnchorStyles.Left;
            this.exLabel1.AutoSize = true;
            this.exLabel1.Location = new Point(283, 7);
            this.exLabel1.Name = "exLabel1";
            this.exLabel1.Size = new Size(52, 15);
            this.exLabel1.TabIndex = 0;
            this.exLabel1.Text = "Minuten";
            // 
            // groupBox1
            // 
            this.groupBox1.AutoSize = true;
            this.groupBox1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel3.SetColumnSpan(this.groupBox1, 2);
            this.groupBox1.Controls.Add(this.tableLayoutPanel1);
            this.groupBox1.Dock = DockStyle.Fill;
            this.groupBox1.Location = new Point(3, 38);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(668, 109);
            this.groupBox1.TabIndex = 14;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Neue Kalenderanbindung";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.exLabel2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.exLabel3, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.interfaceComboBox, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.therapistComboBox, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.addButton, 1, 2);
            this.tableLayoutPanel1.Dock = DockStyle.Top;
            this.tableLayoutPanel1.Location = new Point(3, 19);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new Size(662, 87);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // exLabel2
            // 
            this.exLabel2.Anchor = AnchorStyles.Left;
            this.exLabel2.AutoSize = true;
            this.exLabel2.Location = new Point(3, 7);
            this.exLabel2.Name = "exLabel2";
            this.exLabel2.Size = new Size(64, 15);
            this.exLabel2.TabIndex = 0;
            this.exLabel2.Text = "Therapeut:";
            // 
            // exLabel3
            // 
            this.exLabel3.Anchor = AnchorStyles.Left;
            this.exLabel3.AutoSize = true;
            this.exLabel3.Location = new Point(3, 36);
            this.exLabel3.Name = "exLabel3";
            this.exLabel3.Size = new Size(74, 15);
            this.exLabel3.TabIndex = 1;
            this.exLabel3.Text = "Schnittstelle:";
            // 
            // addButton
            // 
            this.addButton.Location = new Point(83, 61);
            this.addButton.Name = "addButton";
            this.addButton.Size = new Size(97, 23);
            this.addButton.TabIndex = 5;
            this.addButton.Text = "Hinzufügen...";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new EventHandler(this.addButton_Click);
            // 
            // syncButton
            // 
            this.syncButton.Location = new Point(532, 3);
            this.syncButton.Name = "syncButton";
            this.syncButton.Size = new Size(139, 23);
            this.syncButton.TabIndex = 15;
            this.syncButton.Text = "Jetzt synchronisieren";
            this.syncButton.UseVisualStyleBackColor = true;
            this.syncButton.Click += new EventHandler(this.syncButton_Click);
            // 
            // interfacesListBox
            // 
            this.interfacesListBox.Dock = DockStyle.Fill;
            this.interfacesListBox.FormattingEnabled = true;
            this.interfacesListBox.IntegralHeight = false;
            this.interfacesListBox.ItemHeight = 15;
            this.interfacesListBox.Location = new Point(3, 3);
            this.interfacesListBox.Name = "interfacesListBox";
            this.interfacesListBox.Size = new Size(552, 150);
            this.interfacesListBox.TabIndex = 13;
            this.interfacesListBox.SelectedIndexChanged += new EventHandler(this.interfacesListBox_SelectedIndexChanged);
            // 
            // selectionGroupBox
            // 
            this.selectionGroupBox.Controls.Add(this.toggleButton);
            this.selectionGroupBox.Controls.Add(this.editButton);
            this.selectionGroupBox.Controls.Add(this.deleteButton);
            this.selectionGroupBox.Dock = DockStyle.Fill;
            this.selectionGroupBox.Location = new Point(561, 3);
            this.selectionGroupBox.Name = "selectionGroupBox";
            this.selectionGroupBox.Size = new Size(110, 150);
            this.selectionGroupBox.TabIndex = 15;
            this.selectionGroupBox.TabStop = false;
            this.selectionGroupBox.Text = "Auswahl";
            // 
            // editButton
            // 
            this.editButton.Location = new Point(6, 22);
            this.editButton.Name = "editButton";
            this.editButton.Size = new Size(98, 23);
            this.editButton.TabIndex = 0;
            this.editButton.Text = "Bearbeiten...";
            this.editButton.UseVisualStyleBackColor = true;
            this.editButton.Click += new EventHandler(this.editButton_Click);
            // 
            // deleteButton
            // 
            this.deleteButton.Location = new Point(6, 51);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new Size(98, 23);
            this.deleteButton.TabIndex = 1;
            this.deleteButton.Text = "Löschen";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new EventHandler(this.deleteButton_Click);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.interfacesListBox, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.selectionGroupBox, 1, 0);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new Point(6, 156);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new Size(674, 156);
            this.tableLayoutPanel2.TabIndex = 16;
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.Controls.Add(this.closeButton);
            this.flowLayoutPanel2.Dock = DockStyle.Bottom;
            this.flowLayoutPanel2.FlowDirection = FlowDirection.RightToLeft;
            this.flowLayoutPanel2.Location = new Point(6, 312);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new Size(674, 29);
            this.flowLayoutPanel2.TabIndex = 17;
            // 
            // toggleButton
            // 
            this.toggleButton.Location = new Point(6, 80);
            this.toggleButton.Name = "toggleButton";
            this.toggleButton.Size = new Size(98, 23);
            this.toggleButton.TabIndex = 2;
            this.toggleButton.Text = "Aktivieren";
            this.toggleButton.UseVisualStyleBackColor = true;
            this.toggleButton.Click += new EventHandler(this.toggleButton_Click);
            // 
            // MainWindow
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(686, 347);
            this.Controls.Add(this.tableLayoutPanel2);
            this.Controls.Add(this.tableLayoutPanel3);
            this.Controls.Add(this.flowLayoutPanel2);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Name = "MainWindow";
            this.Padding = new Padding(6);
            this.Text = "KalenderSync";
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((ISupportInitialize)this.intervalMinutesBox).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.selectionGroupBox.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
