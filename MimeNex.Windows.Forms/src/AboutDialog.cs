/*
 * Shows the product name and version, web and mail links whose label text is handed to the shell,
 * and a link that opens a window listing third-party notices. The constructor fills the notice
 * list, and the join happens only when the link is clicked, so notices added later through
 * AddThirdParty also appear.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;


namespace MimeNex.Windows.Forms
{
  public partial class AboutDialog : Dialog
  {
    #region Fields (1) 

    private List<string> thirdPartyInfos = new List<string>();

    #endregion Fields 

    #region Constructors (1) 

    public AboutDialog()
    {
      // Must run first, since it creates the labels set below.
      InitializeComponent();
      productLabel.Text = App.ProductName;
      versionLabel.Text = App.FileVersion;
      AcceptButton = okButton;

      // Notices are listed in the order they are added.
      AddThirdParty(new MimeNex.ThirdParty());
      AddThirdParty(new ThirdParty());
    }

    #endregion Constructors 

    #region Methods (5) 

    // Public Methods (1) 

    public void AddThirdParty(MimeNex.ThirdParty thirdParty)
    {
      // Duplicates are kept.
      foreach (string info in thirdParty.GetInfos())
        thirdPartyInfos.Add(info);
    }

    // Private Methods (4) 

    private void emailLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      Process.Start("mailto:" + emailLinkLabel.Text);
    }

    private void okButton_Click(object sender, EventArgs e)
    {
      DialogResult = DialogResult.OK;
      Close();
    }

    private void thirdPartyLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // Disposed once the modal ShowDialog returns.
      using (Dialog dialog = new Dialog())
      {
        dialog.Text = thirdPartyLinkLabel.Text;
        dialog.MinimizeBox = false;
        dialog.Size = new Size(600, 650);
        // An empty list gives an empty text box.
        dialog.Controls.Add(new TextBox {
          Multiline = true,
          Dock = DockStyle.Fill,
          ScrollBars = ScrollBars.Vertical,
          ReadOnly = true,
          BackColor = SystemColors.Window,
          Text = string.Join("\r\n\r\n------------------------------------------\r\n\r\n", thirdPartyInfos.ToArray())
        });
        dialog.ShowDialog();
      }
    }

    private void websiteLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      Process.Start("http://" + websiteLinkLabel.Text);
    }

    #endregion Methods 
  }
}
