/*
 * Connects to one site at a time through a single FtpClientApiCmd and shows one remote folder of
 * it as a list of folders and files. The Site Manager dialog hands the chosen site to ConnectSite,
 * which sets up the tool, connects, resets the folder to the root and lists it. Every action works
 * on the path built from _currentDir plus the selected or typed name, and each action that changes
 * the folder's content lists it again. Each list item's Tag holds true for a folder and false for
 * a file, and the handlers choose their behaviour from it. _showState enables the buttons only
 * while the client reports Connected.
 */
using MetroFramework.Controls;
using MetroFramework.Forms;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ftp_cmd;

namespace cnc_ftp
{
    /// <summary>
    /// The main window: browses one site, chosen in the Site Manager, through the tool of its
    /// protocol. A tool's error is shown by FtpClientApiCmd itself.
    /// </summary>
    public class Form1 : MetroForm
    {
        /// <summary>
        /// The one client used by every action; its connectState decides which buttons are usable.
        /// </summary>
        FtpClientApiCmd _api = new FtpClientApiCmd();
        /// <summary>
        /// The remote folder shown, from the root: "/" or "/a/b".
        /// </summary>
        string _currentDir = "/";

        private MetroButton SiteManagerButton;
        private MetroButton DisconnectButton;
        private MetroButton UpButton;
        private MetroButton UploadButton;
        private MetroButton DownloadButton;
        private MetroButton DeleteButton;
        private MetroButton RenameButton;
        private MetroButton NewFolderButton;
        private Label StateLabel;
        private Label PathLabel;
        private ListView RemoteList;
        private ColumnHeader NameColumn;
        private ColumnHeader KindColumn;

        public Form1()
        {
            InitializeComponent();
            // Sets the labels and buttons from the client's state before any site has been chosen.
            _showState();
        }

        /// <summary>
        /// The Site Manager's Connect: the site's protocol picks the tool, its root path goes to
        /// the tool, and the root folder is listed.
        /// </summary>
        public void ConnectSite(FtpClientConf conf)
        {
            // protocol is the Protocol enum's index, so the SFTP test below compares against the
            // same numbering.
            _api.SetCommand(conf.protocol);
            _api.SetRootPath(conf.rootPath);
            _api.connect(new ConnectRequest()
            {
                host = conf.host,
                username = conf.user,
                password = conf.pass,
                isSFTP = conf.protocol == (int)FtpConnectInfo.Protocol.SFTP
            });
            // A new site always opens at its root, whatever folder the previous site showed.
            _currentDir = "/";
            _showState();
            _list();
        }

        /// <summary>
        /// The Site Manager button is not in the array, so it stays usable while disconnected.
        /// Clearing the list when not connected keeps entries of a closed site from staying on
        /// screen.
        /// </summary>
        void _showState()
        {
            bool connected = _api.connectState == FtpConnectState.Connected;
            StateLabel.Text = connected ? _api.describeCommand() + " " + _api.host() : "Not connected";
            PathLabel.Text = connected ? _currentDir : "";
            foreach (var button in new[] { DisconnectButton, UpButton, UploadButton, DownloadButton, DeleteButton, RenameButton, NewFolderButton })
            {
                button.Enabled = connected;
            }
            if (!connected)
            {
                RemoteList.Items.Clear();
            }
        }

        /// <summary>
        /// TrimEnd keeps the root from doubling its slash: "/" with "a" gives "/a", and "/a/b" with
        /// "c" gives "/a/b/c".
        /// </summary>
        string _remote(string name)
        {
            return _currentDir.TrimEnd('/') + "/" + name;
        }

        /// <summary>
        /// The list is cleared first, so a failed listing leaves it empty rather than stale.
        /// Folders come before files, and each item's Tag records which kind it is.
        /// </summary>
        void _list()
        {
            RemoteList.Items.Clear();
            PathLabel.Text = _currentDir;
            var res = _api.fileOrDirList(new DirRequest() { directory = _currentDir });
            if (res == null || res.err)
            {
                return;
            }
            foreach (var name in res.direcList ?? new string[0])
            {
                RemoteList.Items.Add(new ListViewItem(new[] { name, "Folder" }) { Tag = true });
            }
            foreach (var name in res.fileList ?? new string[0])
            {
                RemoteList.Items.Add(new ListViewItem(new[] { name, "File" }) { Tag = false });
            }
        }

        /// <summary>
        /// MultiSelect is off, so at most one item is selected and the first one is the whole
        /// selection.
        /// </summary>
        ListViewItem _selected()
        {
            return RemoteList.SelectedItems.Count > 0 ? RemoteList.SelectedItems[0] : null;
        }

        private void SiteManagerButton_Click(object sender, EventArgs e)
        {
            // ConnectSite is passed as the callback the dialog uses for its Connect.
            using (var siteManager = new SiteManager(ConnectSite))
            {
                siteManager.ShowDialog(this);
            }
        }

        private void DisconnectButton_Click(object sender, EventArgs e)
        {
            // _showState then reads the new state, and once it is not Connected it disables the
            // buttons and clears the list.
            _api.disconnect();
            _showState();
        }

        private void RemoteList_DoubleClick(object sender, EventArgs e)
        {
            var item = _selected();
            // Only folders open; double-clicking a file does nothing.
            if (item != null && (bool)item.Tag)
            {
                _currentDir = _remote(item.Text);
                _list();
            }
        }

        private void UpButton_Click(object sender, EventArgs e)
        {
            // Worked cases: "/a/b" gives pos 2 and becomes "/a"; "/a" gives pos 0 and becomes "/";
            // "/" trims to "" and gives -1, so it stays "/".
            int pos = _currentDir.TrimEnd('/').LastIndexOf('/');
            _currentDir = pos > 0 ? _currentDir.Substring(0, pos) : "/";
            _list();
        }

        private void UploadButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The file keeps its local name and goes into the folder now shown.
                    _api.uploadFile(new UpDownRequest() { localFile = dialog.FileName, remoteFile = _remote(Path.GetFileName(dialog.FileName)) });
                    _list();
                }
            }
        }

        private void DownloadButton_Click(object sender, EventArgs e)
        {
            var item = _selected();
            // Only files download; a selected folder is ignored.
            if (item == null || (bool)item.Tag)
            {
                return;
            }
            using (var dialog = new SaveFileDialog() { FileName = item.Text })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // No new listing is needed, since a download leaves the remote folder
                    // unchanged.
                    _api.downloadFile(new UpDownRequest() { localFile = dialog.FileName, remoteFile = _remote(item.Text) });
                }
            }
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            var item = _selected();
            if (item == null)
            {
                return;
            }
            // The Tag chooses between deleting a folder and deleting a file.
            if ((bool)item.Tag)
            {
                _api.deleteDir(new DirRequest() { directory = _remote(item.Text) });
            }
            else
            {
                _api.deleteFile(new DelFileRequese() { remoteFile = _remote(item.Text) });
            }
            _list();
        }

        private void RenameButton_Click(object sender, EventArgs e)
        {
            var item = _selected();
            if (item == null)
            {
                return;
            }
            // Prompt returns "" on Cancel, so the length test covers both a cancelled box and an
            // empty name.
            string name = Prompt.ShowDialog("Please input the new name: ", "Rename");
            if (name.Length > 0)
            {
                // The new name is placed in the same folder, so this renames and does not move.
                _api.rename(new RenameRequest() { oldName = _remote(item.Text), newName = _remote(name) });
                _list();
            }
        }

        private void NewFolderButton_Click(object sender, EventArgs e)
        {
            string name = Prompt.ShowDialog("Please input the folder name: ", "New Folder");
            if (name.Length > 0)
            {
                _api.createDir(new DirRequest() { directory = _remote(name) });
                _list();
            }
        }

        /// <summary>
        /// The eight buttons sit in one row 96 px apart, starting at x 20, so the eighth one starts
        /// at 20 + 7 × 96 = 692.
        /// </summary>
        private void InitializeComponent()
        {
            this.SiteManagerButton = new MetroButton();
            this.DisconnectButton = new MetroButton();
            this.UpButton = new MetroButton();
            this.UploadButton = new MetroButton();
            this.DownloadButton = new MetroButton();
            this.DeleteButton = new MetroButton();
            this.RenameButton = new MetroButton();
            this.NewFolderButton = new MetroButton();
            this.StateLabel = new Label();
            this.PathLabel = new Label();
            this.RemoteList = new ListView();
            this.NameColumn = new ColumnHeader();
            this.KindColumn = new ColumnHeader();
            this.SuspendLayout();
            int x = 20;
            foreach (var (button, text, click) in new (MetroButton, string, EventHandler)[] {
                (this.SiteManagerButton, "Site Manager", this.SiteManagerButton_Click),
                (this.DisconnectButton, "Disconnect", this.DisconnectButton_Click),
                (this.UpButton, "Up", this.UpButton_Click),
                (this.UploadButton, "Upload", this.UploadButton_Click),
                (this.DownloadButton, "Download", this.DownloadButton_Click),
                (this.DeleteButton, "Delete", this.DeleteButton_Click),
                (this.RenameButton, "Rename", this.RenameButton_Click),
                (this.NewFolderButton, "New Folder", this.NewFolderButton_Click) })
            {
                button.Location = new Point(x, 60);
                button.Size = new Size(90, 30);
                button.Text = text;
                button.UseSelectable = true;
                button.Click += click;
                this.Controls.Add(button);
                x += 96;
            }
            // 
            // StateLabel
            // 
            this.StateLabel.Location = new Point(20, 100);
            this.StateLabel.Size = new Size(760, 20);
            // 
            // PathLabel
            // 
            this.PathLabel.Location = new Point(20, 122);
            this.PathLabel.Size = new Size(760, 20);
            // 
            // RemoteList
            // 
            this.RemoteList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.RemoteList.Columns.AddRange(new ColumnHeader[] { this.NameColumn, this.KindColumn });
            this.RemoteList.FullRowSelect = true;
            this.RemoteList.HideSelection = false;
            this.RemoteList.Location = new Point(20, 146);
            this.RemoteList.MultiSelect = false;
            this.RemoteList.Size = new Size(760, 284);
            this.RemoteList.View = View.Details;
            this.RemoteList.DoubleClick += new EventHandler(this.RemoteList_DoubleClick);
            this.NameColumn.Text = "Name";
            this.NameColumn.Width = 600;
            this.KindColumn.Text = "Type";
            this.KindColumn.Width = 140;
            // 
            // Form1
            // 
            this.ClientSize = new Size(800, 450);
            this.Controls.Add(this.StateLabel);
            this.Controls.Add(this.PathLabel);
            this.Controls.Add(this.RemoteList);
            this.Name = "Form1";
            this.Text = "CNC FTP";
            this.ResumeLayout(false);
        }
    }
}
