/*
 * Builds a fixed-size dialog that shows an exception's message above a read-only box of diagnostic
 * details: product, version, optional customer number, time, OS and the full exception text. The
 * constructor lays out the controls. OnLoad fills them once the caller has had the chance to set
 * License and ReportEnabled. The copy button puts the details text on the clipboard.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using MimeNex.Licensing;
using MimeNex.Windows.Drawing;

namespace MimeNex.Windows.Forms
{
    /// <summary>
    /// Shows an unexpected error with its message and details. With reporting enabled the user
    /// can copy the details to the clipboard to pass them on.
    /// </summary>
    public class ErrorWindow : Dialog
    {
        private Exception exception;
        private bool reportEnabled;
        private ExLabel messageLabel;
        private TextBox detailsTextBox;
        private ExButton copyButton;
        private ExButton closeButton;

        public ErrorWindow(Exception exception)
        {
            if (exception == null)
                throw new ArgumentNullException("exception");

            this.exception = exception;
            InitializeComponent();
            // Must follow InitializeComponent, because the setter dereferences copyButton; the
            // copy button starts hidden until a caller opts in.
            ReportEnabled = false;
        }

        /// <summary>
        /// Gets or sets the license whose customer number is written into the details.
        /// </summary>
        public ILicense License { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user can copy the details to report the
        /// error.
        /// </summary>
        public bool ReportEnabled
        {
            get { return reportEnabled; }
            set
            {
                reportEnabled = value;
                // Only shows or hides the button; the extra hint in the message is added in
                // OnLoad, so a change after loading doesn't alter the text.
                copyButton.Visible = value;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Filled here rather than in the constructor, since License and ReportEnabled are set
            // after construction.
            messageLabel.Text = "Es ist ein unerwarteter Fehler aufgetreten:\r\n" + exception.Message;
            if (reportEnabled)
                messageLabel.Text += "\r\n\r\nMit „Details kopieren“ können Sie die Fehlerbeschreibung in die Zwischenablage übernehmen, um den Fehler zu melden.";
            detailsTextBox.Text = GetDetails();
        }

        private string GetDetails()
        {
            StringBuilder details = new StringBuilder();
            details.AppendLine("Produkt: " + App.ProductName + ", Version " + App.FileVersion);
            // A customer number of 0 is treated as absent and the line is left out.
            if (License != null && License.CustomerId != 0)
                details.AppendLine("Kundennummer: " + License.CustomerId);
            details.AppendLine("Zeitpunkt: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            details.AppendLine("Betriebssystem: " + Environment.OSVersion);
            details.AppendLine();
            // Exception.ToString includes the type, message, inner exceptions and stack trace, so
            // the whole chain lands in the copied text.
            details.Append(exception.ToString());
            return details.ToString();
        }

        private void copyButton_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(detailsTextBox.Text);
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Two-column, three-row table: icon and message share the top row, the details box spans
        /// both columns in the stretching middle row, and the right-to-left button row puts Close
        /// at the far right with Copy beside it; Enter and Esc both trigger Close.
        /// </summary>
        private void InitializeComponent()
        {
            TableLayoutPanel tableLayoutPanel = new TableLayoutPanel();
            IconBox iconBox = new IconBox();
            FlowLayoutPanel buttonPanel = new FlowLayoutPanel();
            messageLabel = new ExLabel();
            detailsTextBox = new TextBox();
            copyButton = new ExButton();
            closeButton = new ExButton();
            tableLayoutPanel.SuspendLayout();
            buttonPanel.SuspendLayout();
            SuspendLayout();

            iconBox.Icon = FontIcon.TimesCircle;
            iconBox.ForeColor = Color.FromArgb(209, 0, 0);
            iconBox.Size = new Size(32, 32);
            iconBox.Margin = new Padding(3, 3, 9, 3);

            messageLabel.AutoSize = true;
            messageLabel.MaximumSize = new Size(520, 0);
            messageLabel.Margin = new Padding(3, 3, 3, 9);

            detailsTextBox.Multiline = true;
            detailsTextBox.ReadOnly = true;
            detailsTextBox.BackColor = SystemColors.Window;
            detailsTextBox.ScrollBars = ScrollBars.Both;
            detailsTextBox.WordWrap = false;
            detailsTextBox.Dock = DockStyle.Fill;

            copyButton.Text = "Details kopieren";
            copyButton.AutoSize = true;
            copyButton.MinimumSize = new Size(88, 23);
            copyButton.Click += copyButton_Click;

            closeButton.Text = "Schließen";
            closeButton.MinimumSize = new Size(88, 23);
            closeButton.AutoSize = true;
            closeButton.Click += closeButton_Click;

            buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            buttonPanel.AutoSize = true;
            buttonPanel.Dock = DockStyle.Fill;
            buttonPanel.Margin = new Padding(0, 6, 0, 0);
            buttonPanel.Controls.Add(closeButton);
            buttonPanel.Controls.Add(copyButton);

            tableLayoutPanel.Dock = DockStyle.Fill;
            tableLayoutPanel.Padding = new Padding(9);
            tableLayoutPanel.ColumnCount = 2;
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel.RowCount = 3;
            tableLayoutPanel.RowStyles.Add(new RowStyle());
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel.RowStyles.Add(new RowStyle());
            tableLayoutPanel.Controls.Add(iconBox, 0, 0);
            tableLayoutPanel.Controls.Add(messageLabel, 1, 0);
            tableLayoutPanel.Controls.Add(detailsTextBox, 0, 1);
            tableLayoutPanel.SetColumnSpan(detailsTextBox, 2);
            tableLayoutPanel.Controls.Add(buttonPanel, 0, 2);
            tableLayoutPanel.SetColumnSpan(buttonPanel, 2);

            ClientSize = new Size(600, 400);
            Controls.Add(tableLayoutPanel);
            Text = "Fehler";
            AcceptButton = closeButton;
            CancelButton = closeButton;

            buttonPanel.ResumeLayout(false);
            buttonPanel.PerformLayout();
            tableLayoutPanel.ResumeLayout(false);
            tableLayoutPanel.PerformLayout();
            ResumeLayout(false);
        }
    }
}
