/*
 * Adjusts DataGridView editing and selection. Columns must be defined explicitly, a click on empty
 * space clears the selection, and double-clicking an editable cell enters edit mode with its
 * contents selected. Combo box editors also open their drop-down as soon as they get focus.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace MimeNex.Windows.Forms
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
    public class ExDataGridView : DataGridView
    {
        public ExDataGridView()
        {
            base.AutoGenerateColumns = false;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (HitTest(e.X, e.Y).Type == DataGridViewHitTestType.None)
            {
                base.ClearSelection();
            }
        }

        protected override void OnCellDoubleClick(DataGridViewCellEventArgs e)
        {
            base.OnCellDoubleClick(e);

            // An index of -1 means a header was double-clicked, and those are skipped.
            if (e.ColumnIndex != -1 && e.RowIndex != -1)
            {
                DataGridViewColumn col = base.Columns[e.ColumnIndex];
                DataGridViewRow row = base.Rows[e.RowIndex];
                DataGridViewCell cell = row.Cells[e.ColumnIndex];
                if (!col.ReadOnly && !row.ReadOnly && !cell.ReadOnly)
                {
                    this.BeginEdit(true);
                }
            }
        }

        protected override void OnEditingControlShowing(DataGridViewEditingControlShowingEventArgs e)
        {
            base.OnEditingControlShowing(e);

            ComboBox cmb = e.Control as ComboBox;
            if (cmb != null)
            {
                // The editing control is reused across cells, so the handler is removed before it
                // is added, which keeps it from being attached twice.
                cmb.Enter -= new EventHandler(ComboBox_Enter);
                cmb.Enter += new EventHandler(ComboBox_Enter);
            }
        }

        void ComboBox_Enter(object sender, EventArgs e)
        {
            (sender as ComboBox).DroppedDown = true;
        }
    }
}
