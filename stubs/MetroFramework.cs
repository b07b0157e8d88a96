// Stand-in for MetroFramework (the MetroModernUI look), which no registry here serves: each
// control is the Windows Forms control of its kind, with the members cnc_ftp sets. No own drawing.
using System.Windows.Forms;

namespace MetroFramework
{
    public static class MetroMessageBox
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }
}

namespace MetroFramework.Forms
{
    public class MetroForm : Form
    {
    }
}

namespace MetroFramework.Controls
{
    public class MetroButton : Button
    {
        public bool UseSelectable { get; set; }
    }

    public class MetroTextBox : TextBox
    {
        public bool UseSelectable { get; set; }
    }

    public class MetroComboBox : ComboBox
    {
        public bool UseSelectable { get; set; }
    }

    /// <summary>
    /// A tile is a labelled button.
    /// </summary>
    public class MetroTile : MetroButton
    {
        public Control ActiveControl { get; set; }
    }
}
