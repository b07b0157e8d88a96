/*
 * Asks for one line of text in a modal MetroForm with a label, a text box and OK and Cancel
 * buttons. Enter and Esc act as OK and Cancel through AcceptButton and CancelButton.
 */
using System.Drawing;
using System.Windows.Forms;
using MetroFramework.Controls;
using MetroFramework.Forms;

namespace cnc_ftp
{
    /// <summary>
    /// A small input box.
    /// </summary>
    public static class Prompt
    {
        /// <summary>
        /// The typed text, or "" when the box is cancelled.
        /// </summary>
        public static string ShowDialog(string text, string caption)
        {
            using (var form = new MetroForm() { Text = caption, ClientSize = new Size(360, 120), StartPosition = FormStartPosition.CenterParent })
            {
                var input = new MetroTextBox() { Location = new Point(12, 40), Size = new Size(336, 24) };
                // Each button's DialogResult closes the form with that result when clicked.
                var ok = new MetroButton() { Text = "OK", Location = new Point(192, 80), DialogResult = DialogResult.OK };
                var cancel = new MetroButton() { Text = "Cancel", Location = new Point(273, 80), DialogResult = DialogResult.Cancel };
                form.Controls.AddRange(new Control[] { new Label() { Text = text, Location = new Point(12, 12), AutoSize = true }, input, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                // Any close other than OK, including the window's close box, gives "".
                return form.ShowDialog() == DialogResult.OK ? input.Text : "";
            }
        }
    }
}
