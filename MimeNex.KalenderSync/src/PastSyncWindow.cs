/*
 * Runs a synchronization of one chosen calendar link for a chosen past day range. The combo lists
 * links named as in the main window. The picked dates are turned into a period whose end lies one
 * day past the "Bis" date, and Program.Synchronize runs through the background job. The callback
 * maps the error type to a message, and only failures are logged.
 */
using MimeNex.Scheduling.ICalendar;
using MimeNex.Windows.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MimeNex.KalenderSync
{
    /// <summary>
    /// Synchronizes one calendar link for a chosen past period.
    /// </summary>
    internal class PastSyncWindow : Window
    {
        /// <summary>
        /// Source of the links offered in the combo.
        /// </summary>
        private Config config;

        private IContainer components;
        private BackgroundJob backgroundJob;
        private TableLayoutPanel tableLayoutPanel1;
        private ExLabel interfaceLabel;
        private ComboBox interfaceComboBox;
        private ExLabel fromLabel;
        private DateTimePicker fromDatePicker;
        private ExLabel toLabel;
        private DateTimePicker toDatePicker;
        private FlowLayoutPanel flowLayoutPanel1;
        private ExButton closeButton;
        private ExButton syncButton;

        public PastSyncWindow(Config config)
        {
            if (config == null) throw new ArgumentNullException("config");

            this.config = config;

            this.InitializeComponent();
            this.BindControls();
        }

        private void BindControls()
        {
            // Key 0 is added to name links that have no therapist.
            Dictionary<int, string> therapists = HeilpraxisLife.LoadTherapists();
            therapists.Add(0, "Kein Therapeut");

            // The links are named as in the main window.
            Dictionary<InterfaceConfig, string> interfaceConfigs = MainWindow.NameInterfaceConfigs(this.config, therapists);
            this.interfaceComboBox.BindSource(interfaceConfigs);
            // With no links there is nothing to pick, so syncing is disabled.
            this.syncButton.Enabled = interfaceConfigs.Count != 0;

            // Default period: the last 30 days up to yesterday.
            this.fromDatePicker.Value = DateTime.Today.AddDays(-30);
            this.toDatePicker.Value = DateTime.Today.AddDays(-1);
        }

        private void syncButton_Click(object sender, EventArgs e)
        {
            // The "as" cast gives null when nothing is selected.
            InterfaceConfig interfaceConfig = this.interfaceComboBox.SelectedValue as InterfaceConfig;
            if (interfaceConfig == null)
            {
                this.ShowInfo("Sie müssen vorher eine Kalenderanbindung auswählen.");
                return;
            }

            // Time parts are dropped, so the comparison and the period work in whole days.
            DateTime from = this.fromDatePicker.Value.Date;
            DateTime to = this.toDatePicker.Value.Date;
            if (from > to)
            {
                this.ShowError("Das Datum \"Von\" darf nicht nach dem Datum \"Bis\" liegen.");
                return;
            }

            // The end is exclusive, so the last chosen day is included.
            DateTimePeriod period = new DateTimePeriod(from, to.AddDays(1), true);

            // Example: "Von" 1 March and "Bis" 3 March give a period from 1 March 00:00 up to 4
            // March 00:00.
            this.backgroundJob.Run(this, () => Program.Synchronize(interfaceConfig, period, true), (error) =>
            {
                if (error == null)
                {
                    this.ShowInfo("Die Synchronisierung wurde erfolgreich abgeschlossen.");
                    return;
                }

                // The specific exception types are checked before the general message.
                if (error is FileLockException)
                {
                    this.ShowError("Es läuft bereits eine Synchronisierung auf diesem oder einem anderen Computer.");
                }
                else if (error is SynchronizationException)
                {
                    this.ShowError("Die Synchronisierung der Kalenderanbindung ist fehlgeschlagen.");
                }
                else
                {
                    this.ShowError("Während der Synchronisierung ist ein Fehler aufgetreten.");
                }

                // Logged after the message is shown; a success returns earlier and is not logged.
                Log.Error(this, "Past synchronization failed.", error);
            });
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            // closeButton is also the CancelButton, so Escape closes the window the same way.
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                // components owns backgroundJob, so it is disposed with the window.
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out all controls; it must run before BindControls.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.backgroundJob = new BackgroundJob(this.components);
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.interfaceLabel = new ExLabel();
            this.interfaceComboBox = new ComboBox();
            this.fromLabel = new ExLabel();
            this.fromDatePicker = new DateTimePicker();
            this.toLabel = new ExLabel();
            this.toDatePicker = new DateTimePicker();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.closeButton = new ExButton();
            this.syncButton = new ExButton();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.interfaceLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.interfaceComboBox, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.fromLabel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.fromDatePicker, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.toLabel, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.toDatePicker, 1, 2);
            this.tableLayoutPanel1.Dock = DockStyle.Top;
            this.tableLayoutPanel1.Location = new Point(6, 6);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new Size(432, 87);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // interfaceLabel
            // 
            this.interfaceLabel.Anchor = AnchorStyles.Left;
            this.interfaceLabel.AutoSize = true;
            this.interfaceLabel.Location = new Point(3, 7);
            this.interfaceLabel.Name = "interfaceLabel";
            this.interfaceLabel.Size = new Size(116, 15);
            this.interfaceLabel.TabIndex = 0;
            this.interfaceLabel.Text = "Kalenderanbindung:";
            // 
            // interfaceComboBox
            // 
            this.interfaceComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.interfaceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.interfaceComboBox.FormattingEnabled = true;
            this.interfaceComboBox.Location = new Point(125, 3);
            this.interfaceComboBox.Name = "interfaceComboBox";
            this.interfaceComboBox.Size = new Size(304, 23);
            this.interfaceComboBox.TabIndex = 1;
            // 
            // fromLabel
            // 
            this.fromLabel.Anchor = AnchorStyles.Left;
            this.fromLabel.AutoSize = true;
            this.fromLabel.Location = new Point(3, 36);
            this.fromLabel.Name = "fromLabel";
            this.fromLabel.Size = new Size(31, 15);
            this.fromLabel.TabIndex = 2;
            this.fromLabel.Text = "Von:";
            // 
            // fromDatePicker
            // 
            this.fromDatePicker.Anchor = AnchorStyles.Left;
            this.fromDatePicker.Format = DateTimePickerFormat.Short;
            this.fromDatePicker.Location = new Point(125, 32);
            this.fromDatePicker.Name = "fromDatePicker";
            this.fromDatePicker.Size = new Size(120, 23);
            this.fromDatePicker.TabIndex = 3;
            // 
            // toLabel
            // 
            this.toLabel.Anchor = AnchorStyles.Left;
            this.toLabel.AutoSize = true;
            this.toLabel.Location = new Point(3, 65);
            this.toLabel.Name = "toLabel";
            this.toLabel.Size = new Size(26, 15);
            this.toLabel.TabIndex = 4;
            this.toLabel.Text = "Bis:";
            // 
            // toDatePicker
            // 
            this.toDatePicker.Anchor = AnchorStyles.Left;
            this.toDatePicker.Format = DateTimePickerFormat.Short;
            this.toDatePicker.Location = new Point(125, 61);
            this.toDatePicker.Name = "toDatePicker";
            this.toDatePicker.Size = new Size(120, 23);
            this.toDatePicker.TabIndex = 5;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.closeButton);
            this.flowLayoutPanel1.Controls.Add(this.syncButton);
            this.flowLayoutPanel1.Dock = DockStyle.Bottom;
            this.flowLayoutPanel1.FlowDirection = FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new Point(6, 106);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new Padding(0, 6, 0, 0);
            this.flowLayoutPanel1.Size = new Size(432, 29);
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // closeButton
            // 
            this.closeButton.Location = new Point(352, 6);
            this.closeButton.Margin = new Padding(3, 0, 0, 0);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new Size(80, 23);
            this.closeButton.TabIndex = 1;
            this.closeButton.Text = "Schließen";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new EventHandler(this.closeButton_Click);
            // 
            // syncButton
            // 
            this.syncButton.Location = new Point(232, 6);
            this.syncButton.Margin = new Padding(0);
            this.syncButton.Name = "syncButton";
            this.syncButton.Size = new Size(117, 23);
            this.syncButton.TabIndex = 0;
            this.syncButton.Text = "Synchronisieren";
            this.syncButton.UseVisualStyleBackColor = true;
            this.syncButton.Click += new EventHandler(this.syncButton_Click);
            // 
            // PastSyncWindow
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.ClientSize = new Size(444, 141);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MinimizeBox = false;
            this.Name = "PastSyncWindow";
            this.Padding = new Padding(6);
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Vergangene Termine synchronisieren";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
