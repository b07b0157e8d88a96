using MetroFramework;
using System;
using System.Windows.Forms;

namespace cnc_ftp
{
    static class Program
    {
        private static Form1 _form;

        public static Form1 GetForm { get { return _form; } }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (!Util.isInstallSCADA())
            {
                MessageBox.Show("Please install WebAccess(Node) first!");
                return;
            }
            // An address given, such as http://127.0.0.1:8733/ftp, starts the REST service there.
            if (args.Length > 0)
            {
                FTPService.Instance.Start(args[0]);
            }

            Application.Run(_form = new Form1());
        }
    }
}
