/*
 * Builds a form page one row at a time in a three-column table: a caption that sizes to its text,
 * the input stretched over the middle column, and an optional button on the right. Callers keep
 * the input AddRow returns in order to read it later. ResetDefaultFocus puts the cursor in the
 * first input that was added.
 */
using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    /// <summary>A wizard page laid out as rows of label, input and optional button.</summary>
    public class WizardPageView : UserControl, IWizardPageView
    {
        private readonly TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, AutoScroll = true };

        public WizardPageView()
        {
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            Controls.Add(table);
        }

        public object NativeUIObject => this;

        public T AddRow<T>(string label, T input, Button button = null) where T : Control
        {
            // RowCount++ yields the old count, so the first row is 0 and each call appends below
            // the last one.
            int row = table.RowCount++;
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            input.Dock = DockStyle.Fill;
            if (label == null)
            {
                table.Controls.Add(input, 0, row);
                // With no caption, the input takes the whole width of the row.
                table.SetColumnSpan(input, 3);
            }
            else
            {
                table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
                table.Controls.Add(input, 1, row);
            }
            if (button != null)
                table.Controls.Add(button, 2, row);
            return input;
        }

        public void ResetDefaultFocus()
        {
            // Controls are walked in the order they were added, so the earliest selectable input
            // gets focus. Captions and buttons are passed over.
            foreach (Control control in table.Controls)
            {
                if (control.CanSelect && !(control is Label) && !(control is Button))
                {
                    control.Select();
                    return;
                }
            }
        }
    }
}
