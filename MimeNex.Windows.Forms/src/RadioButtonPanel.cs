/*
 * Stacks radio buttons top-down without margins and tracks which one is checked by listening to
 * CheckedChanged on each RadioButton child while it belongs to the panel. Every CheckedChanged
 * event raises SelectedValueChanged. SelectedValue maps between the checked button and the Value
 * of ExRadioButton children.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;

namespace MimeNex.Windows.Forms
{
    public class RadioButtonPanel : FlowLayoutPanel
    {
        [BrowsableAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RadioButton CheckedRadioButton
        {
            get { return checkedRadioButton; }
            // For a member button, the setter only sets Checked, and the CheckedChanged handler
            // then updates the field. Null, or a button that is not in Controls, instead unchecks
            // and clears the current button.
            set
            {
                if (value != checkedRadioButton)
                    if (value != null && Controls.Contains(value))
                        value.Checked = true;
                    else if (checkedRadioButton != null)
                    {
                        checkedRadioButton.Checked = false;
                        checkedRadioButton = null; // required because CheckedChanged wasn't setting the variable to null directly after the call to Checked.set in .net 4.0
                    }
            }
        }

        private RadioButton checkedRadioButton;

        [BrowsableAttribute(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object SelectedValue
        {
            // Null when nothing is checked or when the checked button is not an ExRadioButton.
            get { return CheckedRadioButton is ExRadioButton ? ((ExRadioButton)CheckedRadioButton).Value : null; }
            set
            {
                // Checks the first ExRadioButton whose Value is equal by object.Equals. Null or no
                // match clears the selection; for example, with values 1, 2 and 3, setting 5
                // leaves nothing checked.
                if (value != null)
                    foreach (var button in Controls.OfType<ExRadioButton>())
                        if (object.Equals(button.Value, value))
                        {
                            CheckedRadioButton = button;
                            return;
                        }
                CheckedRadioButton = null;
            }
        }

        /// <summary>
        /// The DefaultValue matches the constructor's setting, so the designer does not serialize
        /// TopDown.
        /// </summary>
        [DefaultValue(FlowDirection.TopDown)]
        public new FlowDirection FlowDirection { get { return base.FlowDirection; } set { base.FlowDirection = value; } }
        protected override Padding DefaultMargin { get { return new Padding(0); } }

        public RadioButtonPanel()
        {
            checkedRadioButton = null;
            FlowDirection = FlowDirection.TopDown;
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            var button = e.Control as RadioButton;
            if (button != null)
            {
                button.CheckedChanged += RadioButton_CheckedChanged;
            }
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);
            var button = e.Control as RadioButton;
            if( button != null )
            {
                // Unchecking before unsubscribing lets the handler clear the tracked button and
                // raise SelectedValueChanged for the removal.
                if (button.Checked)
                    button.Checked = false;
                button.CheckedChanged -= RadioButton_CheckedChanged;
            }
        }

        protected virtual void OnSelectedValueChanged(EventArgs e)
        {
            if (SelectedValueChanged != null)
                SelectedValueChanged(this, e);
        }

        public event EventHandler SelectedValueChanged;

        private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            var button = sender as RadioButton;
            if (button != null)
            {
                // A checked sender becomes the tracked button, and an unchecked sender sets it to
                // null.
                checkedRadioButton = button.Checked ? button : null;
                OnSelectedValueChanged(EventArgs.Empty);
            }
        }
    }
}
