/*
 * Lets the user change a licence's key while it shows the product name and the licence's features.
 * Each edit that yields a full key is written to the licence at once, and the feature list is
 * rebuilt. On close, an OK result saves the licence file, and any other result restores the key
 * from when the dialog opened. Without an owner, it acts as a stand-alone startup window.
 */
using System;
using System.Windows.Forms;
using MimeNex.Licensing;

namespace MimeNex.Windows.Forms
{
  public partial class LicenseDialog : Dialog
  {
    private ILicense license;
    /// <summary>
    /// Key at construction, used both to undo on cancel and to detect a change.
    /// </summary>
    private string backupKey;

    public LicenseDialog(ILicense license)
    {
      this.license = license;
      this.backupKey = this.license.Key;
      this.InitializeComponent();
      this.productLabel.Text = App.ProductName + ", Version " + App.FileVersion;
      this.keyTextBox.Text = license.Key;
      this.AcceptButton = this.okButton;
      this.CancelButton = this.abortButton;
    }

    protected override void CreateHandle()
    {
      // No owner means a stand-alone window, so captions, icon, taskbar entry and position are set
      // before the base creates the handle.
      if (this.Owner == null)
      {
        this.okButton.Text = "Fortfahren";
        this.abortButton.Text = "Schließen";
        this.ShowIcon = true;
        this.ShowInTaskbar = true;
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = App.ProductName;
      }

      base.CreateHandle();
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      this.UpdateControls();
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
      base.OnFormClosed(e);
      if (this.DialogResult == DialogResult.OK)
        this.license.SaveFile();
      else
        this.license.Key = this.backupKey;
    }

    private void UpdateControls()
    {
      this.featureListBox.Items.Clear();
      this.featureListBox.Items.AddRange(this.license.GetFeatures().ToArray());
      // With an owner, OK stays disabled until the key differs from the opening key.
      this.okButton.Enabled = this.Owner == null || this.license.Key != this.backupKey;
    }

    private void keyTextBox_TextChanged(object sender, EventArgs e)
    {
      // The mask yields 5+5+4+5+5 = 24 characters, so a partial key clears the licence key instead
      // of being stored. The text comes from the mask's provider, since Mono's Text still holds the
      // prompts and literals while it changes.
      string text = this.keyTextBox.MaskedTextProvider.ToString(false, false);
      string newKey = text.Length == 24 ? text : "";
      // A partial key maps to "", so while the licence key is already empty, further partial
      // keystrokes return here without reloading features.
      if (!(newKey != this.license.Key))
        return;
      this.license.Key = newKey;
      this.UpdateControls();
    }

    private void okButton_Click(object sender, EventArgs e)
    {
      this.DialogResult = DialogResult.OK;
    }

    private void abortButton_Click(object sender, EventArgs e)
    {
      this.DialogResult = DialogResult.Cancel;
    }

    private void keyTextBox_Click(object sender, EventArgs e)
    {
      // Only for an empty box: puts the caret at the first mask position.
      if (this.keyTextBox.Text.Length != 0)
        return;
      this.keyTextBox.Select(0, 0);
    }
  }
}
