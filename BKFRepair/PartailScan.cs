/*
 * Builds in code a fixed-size dialog with a numeric box limited to 0 through 100, an OK button and
 * a Cancel button. The caller reads PercentValue.Value once the dialog has closed with OK.
 */
using System.Windows.Forms;

namespace PrinoVex.Product.BKFRepair
{
    /// <summary>
    /// Asks how much of the archive, in percent, a partial scan reads.
    /// </summary>
    class PartailScan : Form
    {
        /// <summary>
        /// The field is public so the caller can read the chosen percent after the dialog closes.
        /// </summary>
        public NumericUpDown PercentValue = new NumericUpDown();

        public PartailScan()
        {
            // A button with a DialogResult closes the modal form and sets its result without any
            // click handler.
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 20, Top = 45 };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 110, Top = 45 };
            PercentValue.Minimum = 0;
            PercentValue.Maximum = 100;
            PercentValue.SetBounds(20, 12, 165, 20);
            Text = "Partial Scan (%)";
            ClientSize = new System.Drawing.Size(205, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // Enter presses OK and Esc presses Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { PercentValue, ok, cancel });
        }
    }
}
