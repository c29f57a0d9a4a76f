namespace MimeNex.Windows.Forms
{
  partial class AboutDialog
  {
    /// <summary>
    /// Erforderliche Designervariable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Verwendete Ressourcen bereinigen.
    /// </summary>
    /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Vom Windows Form-Designer generierter Code

    /// <summary>
    /// Erforderliche Methode für die Designerunterstützung.
    /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
    /// </summary>
    private void InitializeComponent()
    {
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      this.exLabel1 = new MimeNex.Windows.Forms.ExLabel();
      this.exLabel2 = new MimeNex.Windows.Forms.ExLabel();
      this.exLabel3 = new MimeNex.Windows.Forms.ExLabel();
      this.exLabel4 = new MimeNex.Windows.Forms.ExLabel();
      this.versionLabel = new MimeNex.Windows.Forms.ExLabel();
      this.websiteLinkLabel = new MimeNex.Windows.Forms.ExLinkLabel();
      this.emailLinkLabel = new MimeNex.Windows.Forms.ExLinkLabel();
      this.okButton = new MimeNex.Windows.Forms.ExButton();
      this.thirdPartyLinkLabel = new MimeNex.Windows.Forms.ExLinkLabel();
      this.productLabel = new MimeNex.Windows.Forms.ExLabel();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.tableLayoutPanel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // pictureBox1
      // 
      this.pictureBox1.BackColor = System.Drawing.Color.White;
      this.pictureBox1.BackgroundImage = global::MimeNex.Windows.Properties.Resources.CompanyLogo;
      this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.pictureBox1.Location = new System.Drawing.Point(0, 0);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new System.Drawing.Size(277, 150);
      this.pictureBox1.TabIndex = 0;
      this.pictureBox1.TabStop = false;
      // 
      // tableLayoutPanel1
      // 
      this.tableLayoutPanel1.AutoSize = true;
      this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.tableLayoutPanel1.ColumnCount = 3;
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.tableLayoutPanel1.Controls.Add(this.exLabel1, 0, 0);
      this.tableLayoutPanel1.Controls.Add(this.exLabel2, 0, 1);
      this.tableLayoutPanel1.Controls.Add(this.exLabel3, 0, 2);
      this.tableLayoutPanel1.Controls.Add(this.exLabel4, 0, 3);
      this.tableLayoutPanel1.Controls.Add(this.versionLabel, 1, 1);
      this.tableLayoutPanel1.Controls.Add(this.websiteLinkLabel, 1, 2);
      this.tableLayoutPanel1.Controls.Add(this.emailLinkLabel, 1, 3);
      this.tableLayoutPanel1.Controls.Add(this.okButton, 2, 4);
      this.tableLayoutPanel1.Controls.Add(this.thirdPartyLinkLabel, 0, 4);
      this.tableLayoutPanel1.Controls.Add(this.productLabel, 1, 0);
      this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 150);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(3);
      this.tableLayoutPanel1.RowCount = 5;
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      this.tableLayoutPanel1.Size = new System.Drawing.Size(277, 119);
      this.tableLayoutPanel1.TabIndex = 1;
      // 
      // exLabel1
      // 
      this.exLabel1.AutoSize = true;
      this.exLabel1.Location = new System.Drawing.Point(6, 6);
      this.exLabel1.Margin = new System.Windows.Forms.Padding(3);
      this.exLabel1.Name = "exLabel1";
      this.exLabel1.Size = new System.Drawing.Size(52, 15);
      this.exLabel1.TabIndex = 0;
      this.exLabel1.Text = "Produkt:";
      // 
      // exLabel2
      // 
      this.exLabel2.AutoSize = true;
      this.exLabel2.Location = new System.Drawing.Point(6, 27);
      this.exLabel2.Margin = new System.Windows.Forms.Padding(3);
      this.exLabel2.Name = "exLabel2";
      this.exLabel2.Size = new System.Drawing.Size(49, 15);
      this.exLabel2.TabIndex = 1;
      this.exLabel2.Text = "Version:";
      // 
      // exLabel3
      // 
      this.exLabel3.AutoSize = true;
      this.exLabel3.Location = new System.Drawing.Point(6, 48);
      this.exLabel3.Margin = new System.Windows.Forms.Padding(3);
      this.exLabel3.Name = "exLabel3";
      this.exLabel3.Size = new System.Drawing.Size(58, 15);
      this.exLabel3.TabIndex = 2;
      this.exLabel3.Text = "Webseite:";
      // 
      // exLabel4
      // 
      this.exLabel4.AutoSize = true;
      this.exLabel4.Location = new System.Drawing.Point(6, 69);
      this.exLabel4.Margin = new System.Windows.Forms.Padding(3);
      this.exLabel4.Name = "exLabel4";
      this.exLabel4.Size = new System.Drawing.Size(44, 15);
      this.exLabel4.TabIndex = 3;
      this.exLabel4.Text = "E-Mail:";
      // 
      // versionLabel
      // 
      this.versionLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
      this.versionLabel.AutoSize = true;
      this.tableLayoutPanel1.SetColumnSpan(this.versionLabel, 2);
      this.versionLabel.Location = new System.Drawing.Point(70, 27);
      this.versionLabel.Name = "versionLabel";
      this.versionLabel.Size = new System.Drawing.Size(97, 15);
      this.versionLabel.TabIndex = 6;
      this.versionLabel.Text = "Versionsnummer";
      // 
      // websiteLinkLabel
      // 
      this.websiteLinkLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
      this.websiteLinkLabel.AutoSize = true;
      this.tableLayoutPanel1.SetColumnSpan(this.websiteLinkLabel, 2);
      this.websiteLinkLabel.Location = new System.Drawing.Point(70, 48);
      this.websiteLinkLabel.Name = "websiteLinkLabel";
      this.websiteLinkLabel.Size = new System.Drawing.Size(126, 15);
      this.websiteLinkLabel.TabIndex = 7;
      this.websiteLinkLabel.TabStop = true;
      this.websiteLinkLabel.Text = "www.product-site.example";
      this.websiteLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.websiteLinkLabel_LinkClicked);
      // 
      // emailLinkLabel
      // 
      this.emailLinkLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
      this.emailLinkLabel.AutoSize = true;
      this.tableLayoutPanel1.SetColumnSpan(this.emailLinkLabel, 2);
      this.emailLinkLabel.Location = new System.Drawing.Point(70, 69);
      this.emailLinkLabel.Name = "emailLinkLabel";
      this.emailLinkLabel.Size = new System.Drawing.Size(128, 15);
      this.emailLinkLabel.TabIndex = 8;
      this.emailLinkLabel.TabStop = true;
      this.emailLinkLabel.Text = "info@product-site.example";
      this.emailLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.emailLinkLabel_LinkClicked);
      // 
      // okButton
      // 
      this.okButton.Location = new System.Drawing.Point(186, 90);
      this.okButton.Name = "okButton";
      this.okButton.Size = new System.Drawing.Size(85, 23);
      this.okButton.TabIndex = 11;
      this.okButton.Text = "OK";
      this.okButton.UseVisualStyleBackColor = true;
      this.okButton.Click += new System.EventHandler(this.okButton_Click);
      // 
      // thirdPartyLinkLabel
      // 
      this.thirdPartyLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.thirdPartyLinkLabel.AutoSize = true;
      this.tableLayoutPanel1.SetColumnSpan(this.thirdPartyLinkLabel, 2);
      this.thirdPartyLinkLabel.Location = new System.Drawing.Point(6, 97);
      this.thirdPartyLinkLabel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 4);
      this.thirdPartyLinkLabel.Name = "thirdPartyLinkLabel";
      this.thirdPartyLinkLabel.Size = new System.Drawing.Size(155, 15);
      this.thirdPartyLinkLabel.TabIndex = 13;
      this.thirdPartyLinkLabel.TabStop = true;
      this.thirdPartyLinkLabel.Text = "Komponenten und Lizenzen";
      this.thirdPartyLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.thirdPartyLinkLabel_LinkClicked);
      // 
      // productLabel
      // 
      this.productLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
      this.productLabel.AutoSize = true;
      this.tableLayoutPanel1.SetColumnSpan(this.productLabel, 2);
      this.productLabel.Location = new System.Drawing.Point(70, 6);
      this.productLabel.Name = "productLabel";
      this.productLabel.Size = new System.Drawing.Size(79, 15);
      this.productLabel.TabIndex = 14;
      this.productLabel.Text = "Produktname";
      // 
      // AboutDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(277, 269);
      this.Controls.Add(this.pictureBox1);
      this.Controls.Add(this.tableLayoutPanel1);
      this.Name = "AboutDialog";
      this.Text = "Info";
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.tableLayoutPanel1.ResumeLayout(false);
      this.tableLayoutPanel1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private Windows.Forms.ExLabel exLabel1;
    private Windows.Forms.ExLabel exLabel2;
    private Windows.Forms.ExLabel exLabel3;
    private Windows.Forms.ExLabel exLabel4;
    private Windows.Forms.ExLabel versionLabel;
    private Windows.Forms.ExLinkLabel websiteLinkLabel;
    private Windows.Forms.ExLinkLabel emailLinkLabel;
    private Windows.Forms.ExButton okButton;
    private Windows.Forms.ExLinkLabel thirdPartyLinkLabel;
    private Windows.Forms.ExLabel productLabel;
  }
}
