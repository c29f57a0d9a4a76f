/*
 * Label shown as a fixed 3D-bordered line two pixels high. AutoSize can only be switched off, and
 * the height is forced back to 2 after every resize, so only the width can change. Border,
 * AutoSize and Text are hidden from the designer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using MimeNex.Windows.Drawing;
using System.Windows.Forms.VisualStyles;


namespace MimeNex.Windows.Forms
{
    public class SeparatorLine : Label
    {
        public SeparatorLine()
            : base()
        {
            BorderStyle = BorderStyle.Fixed3D;
            AutoSize = false;
            Height = 2;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override BorderStyle BorderStyle
        {
            get { return base.BorderStyle; }
            set { base.BorderStyle = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Boolean AutoSize
        {
            get { return base.AutoSize; }
            // Assigning true is ignored, so the label never grows to fit text.
            set { if (!value) base.AutoSize = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override String Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        /// <summary>
        /// Gives a 100×2 line when dropped onto a form.
        /// </summary>
        protected override Size DefaultSize
        {
            get
            {
                return new Size(100, 2);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Restores the 2-pixel height after any resize, whether from layout, docking or user
            // code.
            Height = 2;
        }
    }
}
