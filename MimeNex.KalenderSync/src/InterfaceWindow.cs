/*
 * Edits one calendar link in a modal dialog. The controls are filled from the passed link. The
 * field patterns are edited on a separate working copy. On OK, a test copy is built from the
 * working copy plus the control values, and access is tested on a background job. Only on success
 * are the values copied back into the passed link, and a changed password is spread to sibling
 * links through the shared config. Cancel or a failed test leaves the passed link untouched.
 */
using MimeNex.Core;
using MimeNex.Windows.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MimeNex.KalenderSync
{
    /// <summary>
    /// Edits the address, credentials, mode, time zone and sync window of one calendar link.
    /// The values reach the passed link only when OK succeeds, after the calendar was reached
    /// with them.
    /// </summary>
    internal class InterfaceWindow : Window
    {
        /// <summary>
        /// Used only to borrow a password for a new link and to spread a changed one to other
        /// links.
        /// </summary>
        private Config config;
        /// <summary>
        /// The caller's link; it is written only in the success callback of okButton_Click.
        /// </summary>
        private InterfaceConfig interfaceConfig;
        /// <summary>
        /// Made in the constructor; ExpertDialog writes the patterns here, and every OK attempt
        /// copies it again, so pattern edits survive a failed test.
        /// </summary>
        private InterfaceConfig workingConfig;
        /// <summary>
        /// Controls password borrowing in okButton_Click and is handed to ExpertDialog.
        /// </summary>
        private bool isNew;

        private IContainer components;
        private InputHelper inputHelper;
        private BackgroundJob backgroundJob;
        private TableLayoutPanel tableLayoutPanel1;
        private ExLabel addressLabel;
        private TextBox addressTextBox;
        private ExLabel usernameLabel;
        private TextBox usernameTextBox;
        private ExLabel passwordLabel;
        private TextBox passwordTextBox;
        private ExLabel modeLabel;
        private ComboBox modeComboBox;
        private ExLabel timezoneLabel;
        private ComboBox timezoneComboBox;
        private ExLabel startDaysLabel;
        private NumericUpDown startDaysBox;
        private ExLabel endDaysLabel;
        private NumericUpDown endDaysBox;
        private ExButton patternsButton;
        private FlowLayoutPanel flowLayoutPanel1;
        private ExButton cancelButton;
        private ExButton okButton;

        public InterfaceWindow(Config config, InterfaceConfig interfaceConfig, bool isNew)
        {
            if (config == null) throw new ArgumentNullException("config");
            if (interfaceConfig == null) throw new ArgumentNullException("interfaceConfig");

            this.config = config;
            this.interfaceConfig = interfaceConfig;
            this.isNew = isNew;
            // The pattern dialog edits a copy; the passed link only takes the values when OK
            // succeeds.
            this.workingConfig = interfaceConfig.Copy();

            this.InitializeComponent();
            this.BindControls();
        }

        /// <summary>
        /// An ICS link has a file path as address, resolved through PathResolver, and no
        /// credentials.
        /// </summary>
        private bool IsFile
        {
            get { return this.interfaceConfig.Type == InterfaceType.Ics; }
        }

        private void BindControls()
        {
            string typeName;
            // The title falls back to the generic name when the type has no entry in
            // MainWindow.InterfaceTypes.
            this.Text = MainWindow.InterfaceTypes.TryGetValue(this.interfaceConfig.Type, out typeName) ? typeName : "Kalenderanbindung";

            Dictionary<InterfaceMode, string> modes = new Dictionary<InterfaceMode, string>()
            {
                { InterfaceMode.FullSynchronization, "Vollständige Synchronisierung" },
                { InterfaceMode.FullSynchronizationWithoutLocalDeletion, "Vollständige Synchronisierung ohne lokales Löschen" },
                { InterfaceMode.LocalUpdate, "Nur Termine aus dem Kalender übernehmen" },
                { InterfaceMode.RemoteUpdate, "Nur Termine in den Kalender übertragen" }
            };

            this.modeComboBox.BindSource(modes);
            // Set after binding, so the stored mode is preselected.
            this.modeComboBox.SelectedValue = this.interfaceConfig.Mode;

            // "UTC" writes times in UTC, any other value writes local time (see
            // RemoteEvent.NormalizeTime).
            Dictionary<string, string> timezones = new Dictionary<string, string>()
            {
                { "UTC", "UTC" },
                { "Europe/Berlin", "Europe/Berlin (Ortszeit)" }
            };

            // A value set elsewhere is kept as a choice, so opening and confirming does not
            // change it.
            if (!string.IsNullOrEmpty(this.interfaceConfig.Timezone) && !timezones.ContainsKey(this.interfaceConfig.Timezone))
            {
                timezones.Add(this.interfaceConfig.Timezone, this.interfaceConfig.Timezone);
            }

            this.timezoneComboBox.BindSource(timezones);
            // An empty stored zone shows as UTC, so confirming stores "UTC" explicitly.
            this.timezoneComboBox.SelectedValue = string.IsNullOrEmpty(this.interfaceConfig.Timezone) ? "UTC" : this.interfaceConfig.Timezone;

            this.addressTextBox.Text = this.interfaceConfig.Address;
            this.usernameTextBox.Text = this.interfaceConfig.Username;
            this.passwordTextBox.Text = this.interfaceConfig.GetPassword();

            // The assignment throws outside the box's range, so the stored spans are clamped.
            this.startDaysBox.Value = this.ClampDays(-this.interfaceConfig.StartTimeSpan.TotalDays, this.startDaysBox);
            // The start span is stored negative and shown positive: a StartTimeSpan of -30 days
            // gives TotalDays -30, shown as 30.
            this.endDaysBox.Value = this.ClampDays(this.interfaceConfig.EndTimeSpan.TotalDays, this.endDaysBox);

            // A file link has no credentials, and Google takes only a token as password.
            this.usernameLabel.Enabled = this.usernameTextBox.Enabled = !this.IsFile && this.interfaceConfig.Type != InterfaceType.GoogleCalDav;
            this.passwordLabel.Enabled = this.passwordTextBox.Enabled = !this.IsFile;

            this.inputHelper.AddValidation(this.addressTextBox, InputValidator.TrimmedNotEmpty);
        }

        /// <summary>
        /// Rounds to whole days, then clamps into the box's range. For example, 7.4 becomes 7, and
        /// 5000 becomes 3650. A negative value becomes the box's Minimum, which is left at its
        /// default of 0.
        /// </summary>
        private decimal ClampDays(double days, NumericUpDown box)
        {
            decimal value = (decimal)Math.Round(days);
            return Math.Min(box.Maximum, Math.Max(box.Minimum, value));
        }

        private void patternsButton_Click(object sender, EventArgs e)
        {
            // ExpertDialog edits the working copy in place and only for a new link.
            using (ExpertDialog form = new ExpertDialog(this.workingConfig, this.isNew))
            {
                form.ShowDialog(this);
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // A click while a test runs is ignored, so no second test starts and the values are
            // not applied twice.
            if (this.backgroundJob.IsRunning)
            {
                return;
            }

            // The only rule is a non-empty trimmed address; on error the dialog stays open.
            this.inputHelper.Validate();
            if (this.inputHelper.HasError)
            {
                return;
            }

            // Each attempt starts from the working copy, which holds the field patterns.
            InterfaceConfig testConfig = this.workingConfig.Copy();
            // Only file addresses are resolved; other addresses are taken as typed.
            testConfig.Address = this.IsFile ? PathResolver.Resolve(this.addressTextBox.Text) : this.addressTextBox.Text;
            // Disabled fields yield empty credentials, so a file or Google link never keeps an old
            // username, and a file link never keeps an old password.
            testConfig.Username = this.usernameTextBox.Enabled ? this.usernameTextBox.Text.Trim() : "";
            testConfig.SetPassword(this.passwordTextBox.Enabled ? this.passwordTextBox.Text : "");
            testConfig.Mode = (InterfaceMode)this.modeComboBox.SelectedValue;
            testConfig.Timezone = (string)this.timezoneComboBox.SelectedValue;
            // Negated back: 30 in the box gives a StartTimeSpan of -30 days.
            testConfig.StartTimeSpan = TimeSpan.FromDays(-(double)this.startDaysBox.Value);
            testConfig.EndTimeSpan = TimeSpan.FromDays((double)this.endDaysBox.Value);

            // A new link without a password takes the one of another link with the same type and
            // user.
            if (this.isNew && this.passwordTextBox.Enabled && this.passwordTextBox.Text.Length == 0)
            {
                // Borrowed before the test, so the test already uses the other link's password.
                this.config.ApplyOtherPassword(testConfig);
            }

            // TestAccess runs off the UI through the background job; the callback gets its result
            // and decides whether anything is applied.
            this.backgroundJob.RunWithResult(this, () => InterfaceWindow.TestAccess(testConfig), success =>
            {
                if (!success)
                {
                    this.ShowError("Der Kalender ist mit diesen Einstellungen nicht erreichbar.");
                    return;
                }

                // Computed before the copy-back, because afterwards interfaceConfig would already
                // hold the new password and the comparison would always be equal. An empty box,
                // which means a borrowed password, never counts as a change.
                bool passwordChanged = this.passwordTextBox.Enabled && this.passwordTextBox.Text.Length != 0 && this.passwordTextBox.Text != this.interfaceConfig.GetPassword();

                this.interfaceConfig.Address = testConfig.Address;
                this.interfaceConfig.Username = testConfig.Username;
                // Copied in encrypted form, so a borrowed password is kept as it was stored.
                this.interfaceConfig.EncryptedPassword = testConfig.EncryptedPassword;
                this.interfaceConfig.Mode = testConfig.Mode;
                this.interfaceConfig.Timezone = testConfig.Timezone;
                this.interfaceConfig.StartTimeSpan = testConfig.StartTimeSpan;
                this.interfaceConfig.EndTimeSpan = testConfig.EndTimeSpan;
                this.interfaceConfig.SummaryPattern = testConfig.SummaryPattern;
                this.interfaceConfig.LocationPattern = testConfig.LocationPattern;
                this.interfaceConfig.DescriptionPattern = testConfig.DescriptionPattern;

                // Links of the same type and user share one password; the caller saves the config.
                if (passwordChanged)
                {
                    this.config.UpdateOtherPasswords(this.interfaceConfig);
                }

                // Setting DialogResult closes the dialog shown with ShowDialog; the caller then
                // sees OK.
                this.DialogResult = DialogResult.OK;
            });
        }

        /// <summary>
        /// Returns the provider's own answer, or false on any exception.
        /// </summary>
        private static bool TestAccess(InterfaceConfig interfaceConfig)
        {
            // Runs on the job's thread; any failure, an invalid address included, counts as no
            // access.
            try
            {
                // The provider is disposed after the single test.
                using (CalendarProvider provider = CalendarProviderFactory.Create(interfaceConfig))
                {
                    return provider.TestAccess();
                }
            }
            catch (Exception ex)
            {
                Log.Error(typeof(InterfaceWindow), "Access test failed.", ex);
                return false;
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Nothing is copied back, so the working copy's pattern edits are discarded.
            this.DialogResult = DialogResult.Cancel;
        }

        protected override void Dispose(bool disposing)
        {
            // components owns inputHelper and backgroundJob, so both are disposed with the window.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out all controls; it must run before BindControls, which fills them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.inputHelper = new InputHelper(this.components);
            this.backgroundJob = new BackgroundJob(this.components);
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.addressLabel = new ExLabel();
            this.addressTextBox = new TextBox();
            this.usernameLabel = new ExLabel();
            this.usernameTextBox = new TextBox();
            this.passwordLabel = new ExLabel();
            this.passwordTextBox = new TextBox();
            this.modeLabel = new ExLabel();
            this.modeComboBox = new ComboBox();
            this.timezoneLabel = new ExLabel();
            this.timezoneComboBox = new ComboBox();
            this.startDaysLabel = new ExLabel();
            this.startDaysBox = new NumericUpDown();
            this.endDaysLabel = new ExLabel();
            this.endDaysBox = new NumericUpDown();
            this.patternsButton = new ExButton();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.cancelButton = new ExButton();
            this.okButton = new ExButton();
            this.tableLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)this.startDaysBox).BeginInit();
            ((ISupportInitialize)this.endDaysBox).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.addressLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.addressTextBox, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.usernameLabel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.usernameTextBox, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.passwordLabel, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.passwordTextBox, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.modeLabel, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.modeComboBox, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.timezoneLabel, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.timezoneComboBox, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.startDaysLabel, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.startDaysBox, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.endDaysLabel, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.endDaysBox, 1, 6);
            this.tableLayoutPanel1.Controls.Add(this.patternsButton, 1, 7);
            this.tableLayoutPanel1.Dock = DockStyle.Top;
            this.tableLayoutPanel1.Location = new Point(6, 6);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 8;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new Size(472, 232);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // addressLabel
            // 
            this.addressLabel.Anchor = AnchorStyles.Left;
            this.addressLabel.AutoSize = true;
            this.addressLabel.Location = new Point(3, 7);
            this.addressLabel.Name = "addressLabel";
            this.addressLabel.Size = new Size(51, 15);
            this.addressLabel.TabIndex = 0;
            this.addressLabel.Text = "Adresse:";
            // 
            // addressTextBox
            // 
            this.addressTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.addressTextBox.Location = new Point(93, 3);
            this.addressTextBox.Name = "addressTextBox";
            this.addressTextBox.Size = new Size(376, 23);
            this.addressTextBox.TabIndex = 1;
            // 
            // usernameLabel
            // 
            this.usernameLabel.Anchor = AnchorStyles.Left;
            this.usernameLabel.AutoSize = true;
            this.usernameLabel.Location = new Point(3, 36);
            this.usernameLabel.Name = "usernameLabel";
            this.usernameLabel.Size = new Size(84, 15);
            this.usernameLabel.TabIndex = 2;
            this.usernameLabel.Text = "Benutzername:";
            // 
            // usernameTextBox
            // 
            this.usernameTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.usernameTextBox.Location = new Point(93, 32);
            this.usernameTextBox.Name = "usernameTextBox";
            this.usernameTextBox.Size = new Size(376, 23);
            this.usernameTextBox.TabIndex = 3;
            // 
            // passwordLabel
            // 
            this.passwordLabel.Anchor = AnchorStyles.Left;
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new Point(3, 65);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new Size(57, 15);
            this.passwordLabel.TabIndex = 4;
            this.passwordLabel.Text = "Passwort:";
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.passwordTextBox.Location = new Point(93, 61);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new Size(376, 23);
            this.passwordTextBox.TabIndex = 5;
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // modeLabel
            // 
            this.modeLabel.Anchor = AnchorStyles.Left;
            this.modeLabel.AutoSize = true;
            this.modeLabel.Location = new Point(3, 94);
            this.modeLabel.Name = "modeLabel";
            this.modeLabel.Size = new Size(44, 15);
            this.modeLabel.TabIndex = 6;
            this.modeLabel.Text = "Modus:";
            // 
            // modeComboBox
            // 
            this.modeComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.modeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.modeComboBox.FormattingEnabled = true;
            this.modeComboBox.Location = new Point(93, 90);
            this.modeComboBox.Name = "modeComboBox";
            this.modeComboBox.Size = new Size(376, 23);
            this.modeComboBox.TabIndex = 7;
            // 
            // timezoneLabel
            // 
            this.timezoneLabel.Anchor = AnchorStyles.Left;
            this.timezoneLabel.AutoSize = true;
            this.timezoneLabel.Location = new Point(3, 123);
            this.timezoneLabel.Name = "timezoneLabel";
            this.timezoneLabel.Size = new Size(57, 15);
            this.timezoneLabel.TabIndex = 8;
            this.timezoneLabel.Text = "Zeitzone:";
            // 
            // timezoneComboBox
            // 
            this.timezoneComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.timezoneComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.timezoneComboBox.FormattingEnabled = true;
            this.timezoneComboBox.Location = new Point(93, 119);
            this.timezoneComboBox.Name = "timezoneComboBox";
            this.timezoneComboBox.Size = new Size(376, 23);
            this.timezoneComboBox.TabIndex = 9;
            // 
            // startDaysLabel
            // 
            this.startDaysLabel.Anchor = AnchorStyles.Left;
            this.startDaysLabel.AutoSize = true;
            this.startDaysLabel.Location = new Point(3, 152);
            this.startDaysLabel.Name = "startDaysLabel";
            this.startDaysLabel.Size = new Size(71, 15);
            this.startDaysLabel.TabIndex = 10;
            this.startDaysLabel.Text = "Tage zurück:";
            // 
            // startDaysBox
            // 
            this.startDaysBox.Anchor = AnchorStyles.Left;
            this.startDaysBox.Location = new Point(93, 148);
            this.startDaysBox.Maximum = new decimal(new int[] { 3650, 0, 0, 0 });
            this.startDaysBox.Name = "startDaysBox";
            this.startDaysBox.Size = new Size(70, 23);
            this.startDaysBox.TabIndex = 11;
            // 
            // endDaysLabel
            // 
            this.endDaysLabel.Anchor = AnchorStyles.Left;
            this.endDaysLabel.AutoSize = true;
            this.endDaysLabel.Location = new Point(3, 181);
            this.endDaysLabel.Name = "endDaysLabel";
            this.endDaysLabel.Size = new Size(72, 15);
            this.endDaysLabel.TabIndex = 12;
            this.endDaysLabel.Text = "Tage voraus:";
            // 
            // endDaysBox
            // 
            this.endDaysBox.Anchor = AnchorStyles.Left;
            this.endDaysBox.Location = new Point(93, 177);
            this.endDaysBox.Maximum = new decimal(new int[] { 3650, 0, 0, 0 });
            this.endDaysBox.Name = "endDaysBox";
            this.endDaysBox.Size = new Size(70, 23);
            this.endDaysBox.TabIndex = 13;
            // 
            // patternsButton
            // 
            this.patternsButton.CausesValidation = false;
            this.patternsButton.Location = new Point(93, 206);
            this.patternsButton.Name = "patternsButton";
            this.patternsButton.Size = new Size(110, 23);
            this.patternsButton.TabIndex = 14;
            this.patternsButton.Text = "Feldmasken...";
            this.patternsButton.UseVisualStyleBackColor = true;
            this.patternsButton.Click += new EventHandler(this.patternsButton_Click);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.cancelButton);
            this.flowLayoutPanel1.Controls.Add(this.okButton);
            this.flowLayoutPanel1.Dock = DockStyle.Bottom;
            this.flowLayoutPanel1.FlowDirection = FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new Point(6, 244);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new Padding(0, 6, 0, 0);
            this.flowLayoutPanel1.Size = new Size(472, 29);
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // cancelButton
            // 
            this.cancelButton.CausesValidation = false;
            this.cancelButton.Location = new Point(392, 6);
            this.cancelButton.Margin = new Padding(3, 0, 0, 0);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(80, 23);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "Abbrechen";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // okButton
            // 
            this.okButton.Location = new Point(309, 6);
            this.okButton.Margin = new Padding(0);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(80, 23);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // InterfaceWindow
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            // Leaving an empty field marks it but does not hold the focus there.
            this.AutoValidate = AutoValidate.EnableAllowFocusChange;
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(484, 279);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MinimizeBox = false;
            this.Name = "InterfaceWindow";
            this.Padding = new Padding(6);
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Kalenderanbindung";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((ISupportInitialize)this.startDaysBox).EndInit();
            ((ISupportInitialize)this.endDaysBox).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
