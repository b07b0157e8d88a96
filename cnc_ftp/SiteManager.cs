/*
 * Edits a list of saved connection entries in a dialog and hands the chosen one to a
 * caller-supplied callback. The constructor loads the list from connections.json beside the
 * executable and decrypts the passwords. The ListView shows one item per entry, with the entry
 * itself in the item's Tag. Selecting an item copies its fields into the editor boxes, and each
 * box writes back to that same entry only when it loses focus. The protocol combo also resets the
 * root path and switches between the credential boxes and the root path box. Save writes the whole
 * list back with passwords encrypted, and Connect calls the callback, saves and closes.
 */
using MetroFramework.Forms;
using MetroFramework.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using MetroFramework;
using ftp_cmd;

namespace cnc_ftp
{
    /// <summary>
    /// Holds every entry in memory until Save, so closing any other way discards the edits made
    /// since the last save.
    /// </summary>
    public class SiteManager : MetroForm
    {
        /// <summary>
        /// Every entry shown in the list. Item Tags point at these same objects, so an edit made
        /// through a Tag changes the entry that Save writes. Never null after the constructor,
        /// because a failed load leaves it empty.
        /// </summary>
        List<FtpConnectInfo> _myConnects;
        /// <summary>
        /// Called by Connect with the selected entry's client configuration; if null, Connect does
        /// nothing.
        /// </summary>
        Action<FtpClientConf> _connect;

        /// <summary>
        /// Converts a combo index to the argument of GetDefaultRootPath. Index 2 (CNC Runtime
        /// Mitsubishi) becomes 1, while index 0 gives -1 and gets no default.
        /// </summary>
        const int _indexOffset = 1; //to accomodate FTP

        private IContainer components;
        private GroupBox groupBox1;
        private ListView SiteList;
        private MetroButton DeleteSite;
        private MetroButton NewSite;
        private MetroButton RenameSite;
        private GroupBox groupBox2;
        private MetroButton CancelChanges;
        private MetroButton ConnectSite;
        private MetroButton SaveSites;
        private MetroTile ProtocolTile;
        private MetroComboBox Protocol;
        private MetroTile HostTile;
        private MetroTextBox User;
        private MetroTile UserTile;
        private Label label1;
        private MetroTextBox Port;
        private MetroTile PortTile;
        private MetroTextBox Host;
        private MetroTextBox Password;
        private MetroTile PasswordTile;
        private ColumnHeader SiteName;
        private MetroTextBox RootPath;
        private MetroTile RootPathTile;

        /// <summary>
        /// The load must come before the refresh, which lists _myConnects and selects its last
        /// entry.
        /// </summary>
        public SiteManager(Action<FtpClientConf> connect)
        {
            InitializeComponent();
            _connect = connect;
            _myConnects = new List<FtpConnectInfo>();

            // Set before any site is listed, so its change event finds no selected site to reset.
            Protocol.SelectedIndex = 0;
            _loadConnectSettingsFromFile();
            _refreshSiteList();
            SiteList.MultiSelect = false;
            // Masks the characters in the password box.
            Password.UseSystemPasswordChar = PasswordPropertyTextAttribute.Yes.Password;

            _disableControls();
        }

        void _loadConnectSettingsFromFile()
        {
            try
            {
                string settingsFile = AppDomain.CurrentDomain.BaseDirectory + "connections.json";
                if (File.Exists(settingsFile))
                {
                    JavaScriptSerializer ser = new JavaScriptSerializer();
                    // The file may hold a JSON null, which yields a null list; the loop below and
                    // the finally block both cover that case.
                    _myConnects = ser.Deserialize<List<FtpConnectInfo>>(File.ReadAllText(settingsFile));
                    foreach (var info in _myConnects ?? new List<FtpConnectInfo>())
                    {
                        // Each password is decrypted in place, so the editor, Connect and the
                        // later save all start from plain text.
                        info.Password = _unprotect(info.Password);
                    }
                }
            }
            catch (Exception ex)
            {
                // A read or parse failure is logged and leaves an empty list, so the dialog still
                // opens.
                WaLogger.Instance.Error(ex.ToString());
                _myConnects = new List<FtpConnectInfo>();
            }
            finally
            {
                if (_myConnects == null)
                {
                    _myConnects = new List<FtpConnectInfo>();
                }
            }
        }

        /// <summary>
        /// connections.json keeps each password encrypted for the current Windows user.
        /// </summary>
        static string _protect(string password)
        {
            if (string.IsNullOrEmpty(password))
                return password;
            // No extra entropy is used and the scope is the current user, so another Windows
            // account cannot decrypt the file; _unprotect then hands back the stored text
            // unchanged.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// A password that does not decrypt, as in a file saved before passwords were encrypted, is
        /// taken as it stands.
        /// </summary>
        static string _unprotect(string password)
        {
            try
            {
                // A null password makes FromBase64String throw, and the catch turns that back into
                // null.
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(password), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                return password;
            }
        }

        /// <summary>
        /// Rebuilds every item from _myConnects in list order and selects the last one. A site just
        /// added by NewSite is appended at the end, so it becomes the selected one. An empty list
        /// leaves nothing selected.
        /// </summary>
        void _refreshSiteList()
        {
            SiteList.BeginUpdate();
            SiteList.Items.Clear();
            ListViewItem lastItem = null;
            foreach (var info in _myConnects)
            {
                lastItem = new ListViewItem(new string[] { info.Name });
                // Tag keeps a reference to the entry itself, which every edit handler reads back.
                lastItem.Tag = info;
                lastItem.EnsureVisible();
                SiteList.Items.Add(lastItem);
            }
            if (lastItem != null)
            {
                lastItem.Selected = true;
            }
            SiteList.EndUpdate();
        }

        /// <summary>
        /// The root path box is in neither set; the protocol handler drives its visibility instead.
        /// </summary>
        void _disableControls()
        {
            Protocol.Enabled = false;
            Host.Enabled = false;
            Port.Enabled = false;
            User.Enabled = false;
            Password.Enabled = false;
            RenameSite.Enabled = false;
            DeleteSite.Enabled = false;
        }
        void _enableControls()
        {
            Protocol.Enabled = true;
            Host.Enabled = true;
            Port.Enabled = true;
            User.Enabled = true;
            Password.Enabled = true;
            RenameSite.Enabled = true;
            DeleteSite.Enabled = true;
        }

        /// <summary>
        /// Runs on each selection change of the list. With no selection the editor is disabled;
        /// otherwise the selected entry's fields are copied into the boxes. Nothing is written back
        /// to the entry here.
        /// </summary>
        private void _onSelectedSite(Object sender, EventArgs e)
        {
            if (SiteList.SelectedItems.Count > 0)
            {
                _enableControls();
                ListViewItem item = SiteList.SelectedItems[0];
                FtpConnectInfo info = item.Tag as FtpConnectInfo;

                if (info != null)
                {
                    // Shown before the protocol changes, so DefaultRootPath does not take the
                    // previous site's path from the box.
                    RootPath.Text = info.RootPath;
                    // Setting the index raises Protocol_SelectedIndexChanged only when the index
                    // changes. The entry's mode already equals the new index then, so that handler
                    // keeps the stored root path and only updates which boxes show. The cast needs
                    // the combo item order to match the enum values.
                    Protocol.SelectedIndex = (int)info.ConnectMode;
                    Host.Text = info.Host;
                    Port.Text = info.Port.ToString();
                    User.Text = info.User;
                    Password.Text = info.Password;
                }
                else
                {
                    WaLogger.Instance.Error("Cannot get " + item.Text + "'s info");
                }
            }
            else
            {
                _disableControls();
            }
        }

        /// <summary>
        /// Appends an entry that has only a name. Names compare exactly, so "Lathe" and "lathe" can
        /// both exist, but a second "Lathe" is logged and rejected.
        /// </summary>
        private void NewSite_Click(object sender, EventArgs e)
        {
            string siteName = Prompt.ShowDialog("Please input site name: ", "New Site");
            if (!string.IsNullOrEmpty(siteName) && siteName.Length > 0)
            {
                if (!_myConnects.Any(info => info.Name == siteName))
                {
                    _myConnects.Add(new FtpConnectInfo { Name = siteName });
                    _refreshSiteList();
                }
                else
                {
                    WaLogger.Instance.Error("Duplicated site name");
                }
            }
            else
            {
                WaLogger.Instance.Error("Invalid site name");
            }
        }

        /// <summary>
        /// Finds the entry by the item's text, which relies on names being unique. A new name that
        /// is empty or already used is dropped without a message.
        /// </summary>
        private void RenameSite_Click(object sender, EventArgs e)
        {
            if (SiteList.SelectedItems.Count > 0)
            {
                ListViewItem item = SiteList.SelectedItems[0];
                FtpConnectInfo info = _myConnects.Where(a => a.Name == item.Text).FirstOrDefault();

                if (!string.IsNullOrEmpty(info.Name) && info.Name.Trim().Length > 0)
                {
                    string siteName = Prompt.ShowDialog("Please input site name: ", "Rename Site");
                    if (!string.IsNullOrEmpty(siteName) && siteName.Length > 0 &&
                        !_myConnects.Any(a => a.Name == siteName))
                    {
                        info.Name = siteName;
                        _refreshSiteList();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the entry only after the user answers Yes; the list is then rebuilt and its last
        /// item selected.
        /// </summary>
        private void DeleteSite_Click(object sender, EventArgs e)
        {
            if (SiteList.SelectedItems.Count > 0)
            {
                ListViewItem item = SiteList.SelectedItems[0];
                FtpConnectInfo info = _myConnects.Where(a => a.Name == item.Text).FirstOrDefault();

                if (!string.IsNullOrEmpty(info.Name) && info.Name.Trim().Length > 0 && 
                    MetroMessageBox.Show(this, "\n\nAre you sure you want to delete this site?", "DELETE SITE", 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    _myConnects.Remove(info);
                    _refreshSiteList();
                }
            }
        }

        /// <summary>
        /// Fires both when the user picks a protocol and when _onSelectedSite shows a site. A real
        /// mode change stores the new mode and clears the root path, and DefaultRootPath then
        /// refills it. For example, switching to CNC Runtime Fanuc (index 1) stores
        /// GetDefaultRootPath(0).
        /// </summary>
        private void Protocol_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SiteList.SelectedItems.Count > 0)
            {
                ListViewItem item = SiteList.SelectedItems[0];
                FtpConnectInfo info = item.Tag as FtpConnectInfo;

                if (info != null)
                {
                    if ((int)info.ConnectMode != Protocol.SelectedIndex)
                    {
                        info.ConnectMode = (FtpConnectInfo.Protocol)Protocol.SelectedIndex;
                        // The box is cleared too because DefaultRootPath copies non-empty box text
                        // into an empty stored path, which would carry the old protocol's path
                        // over.
                        RootPath.Text = info.RootPath = "";
                    }

                    DefaultRootPath(info);

                    // FTP and SFTP take credentials and have no root path box.
                    if (info.ConnectMode == FtpConnectInfo.Protocol.FTP ||
                        info.ConnectMode == FtpConnectInfo.Protocol.SFTP)
                    {
                        User.Enabled = true;
                        Password.Enabled = true;

                        User.Visible = true;
                        Password.Visible = true;
                        UserTile.Visible = true;
                        PasswordTile.Visible = true;

                        RootPath.Visible = false;
                        RootPathTile.Visible = false;
                    }
                    else if (info.ConnectMode == FtpConnectInfo.Protocol.RT_Fanuc ||
                             info.ConnectMode == FtpConnectInfo.Protocol.RT_Mitsubishi ||
                             info.ConnectMode == FtpConnectInfo.Protocol.RT_Heidenhain_iTNC530 ||
                             info.ConnectMode == FtpConnectInfo.Protocol.RT_Heidehhain_TNC640 ||
                             info.ConnectMode == FtpConnectInfo.Protocol.RT_Siemens_OPC_UA ||
                             info.ConnectMode == FtpConnectInfo.Protocol.FANUC)
                    {
                        User.Enabled = false;
                        Password.Enabled = false;
                        // Only the boxes are blanked; this handler leaves the entry's User and
                        // Password fields unchanged.
                        User.Text = "";
                        Password.Text = "";

                        User.Visible = false;
                        Password.Visible = false;
                        UserTile.Visible = false;
                        PasswordTile.Visible = false;

                        RootPath.Visible = true;
                        RootPathTile.Visible = true;
                    }
                }
                else
                {
                    WaLogger.Instance.Error("Cannot get " + item.Text + "'s info");
                }
            }
        }

        private void Host_Leave(object sender, EventArgs e)
        {
            if (SiteList.SelectedItems.Count > 0)
            {
                ListViewItem item = SiteList.SelectedItems[0];
                FtpConnectInfo info = item.Tag as FtpConnectInfo;

                if (info != null)
                {
                    // Blank or whitespace-only text is rejected: the box goes back to the stored
                    // host and an error is shown. Otherwise the trimmed text is stored, so " mill1
                    // " is kept as "mill1".
                    if (string.IsNullOrEmpty(Host.Text) || Host.Text.Trim().Length == 0)
                    {
                        Host.Text = info.Host;
                        MetroMessageBox.Show(this, "Host name cannot be empty", "Error", 
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        info.Host = Host.Text.Trim();
                    }
                }
                else
                {
                    WaLogger.Instance.Error("Cannot get " + item.Text + "'s info");
                }
            }
        }

        private void Port_Leave(object sender, EventArgs e)
        {
            if (SiteList.SelectedItems.Count > 0)
            {
                ListViewItem item = SiteList.SelectedItems[0];
                FtpConnectInfo info = item.Tag as FtpConnectInfo;

                if (info != null)
                {
                    int val = 0;
                    // int.TryParse with its default styles allows surrounding spaces and a sign,
                    // so " 22 " stores 22. Text such as "abc", or a blank box, restores the stored
                    // port and shows an error.
                    if (string.IsNullOrEmpty(Port.Text) || Port.Text.Trim().Length == 0 ||
                        !int.TryParse(Port.Text, out val))
                    {
                        Port.Text = info.Port.ToString();
                        MetroMessageBox.Show(this, "Port has to be a number", "Error", 
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        info.Port = val;
                    }
                }
                else
                {
                    WaLogger.Instance.Error("Cannot get " + item.Text + "'s info");
                }
            }
        }
        private void User_Leave(object sender, EventArgs e)
        {
            if (SiteList.SelectedItems.Count > 0)
            {
                ListViewItem item = SiteList.SelectedItems[0];
                FtpConnectInfo info = item.Tag as FtpConnectInfo;

                if (info != null)
                {
                    if (string.IsNullOrEmpty(User.Text))
                    {
                        User.Text = "";
                    }
                    // Stored trimmed; an empty box stores an empty user.
                    info.User = User.Text.Trim();
                }
                else
                {
                    WaLogger.Instance.Error("Cannot get " + item.Text + "'s info");
                }
            }
        }
        private void Password_Leave(object sender, EventArgs e)
        {
            if (SiteList.SelectedItems.Count > 0)
            {
                ListViewItem item = SiteList.SelectedItems[0];
                FtpConnectInfo info = item.Tag as FtpConnectInfo;

                if (info != null)
                {
                    if (string.IsNullOrEmpty(Password.Text))
                    {
                        Password.Text = "";
                    }
                    // Stored trimmed, so leading or trailing spaces in a password are not kept.
                    info.Password = Password.Text.Trim();
                }
                else
                {
                    WaLogger.Instance.Error("Cannot get " + item.Text + "'s info");
                }
            }
        }

        /// <summary>
        /// Makes the stored root path and the box agree, and fills an empty stored path for runtime
        /// modes. Trace: with mode CNC Runtime Mitsubishi (index 2) and an empty stored path, box
        /// text "/prg " gives "/prg", and an empty box gives GetDefaultRootPath(1). For FTP (index
        /// 0, which the offset turns into -1) and for SFTP nothing is filled, and the box is simply
        /// set to the stored value.
        /// </summary>
        void DefaultRootPath(FtpConnectInfo info)
        {
            if (info != null)
            {
                if (string.IsNullOrEmpty(RootPath.Text))
                {
                    RootPath.Text = "";
                }

                if (string.IsNullOrEmpty(info.RootPath))
                {
                    info.RootPath = "";
                }

                if (info.RootPath.Length == 0 &&
                    Protocol.SelectedIndex - _indexOffset >= 0 &&
                    info.ConnectMode != FtpConnectInfo.Protocol.SFTP)
                {
                    if (RootPath.Text.Length > 0 && info.RootPath.Length == 0)
                    {
                        info.RootPath = RootPath.Text.Trim();
                    }
                    else if (info.RootPath.Length == 0)
                    {
                        info.RootPath = info.GetDefaultRootPath(Protocol.SelectedIndex - _indexOffset);
                    }
                    else
                    {
                        RootPath.Text = info.RootPath.Trim();
                    }
                }
                // Final sync, so after this call the box shows the stored path.
                if (RootPath.Text != info.RootPath)
                {
                    RootPath.Text = info.RootPath;
                }
            }
        }

        /// <summary>
        /// Stores the trimmed box text, then DefaultRootPath restores a default if the user emptied
        /// the box under a runtime mode.
        /// </summary>
        private void RootPath_Leave(object sender, EventArgs e)
        {
            if (SiteList.SelectedItems.Count > 0)
            {
                ListViewItem item = SiteList.SelectedItems[0];
                FtpConnectInfo info = item.Tag as FtpConnectInfo;

                if (info != null)
                {
                    if (string.IsNullOrEmpty(RootPath.Text))
                    {
                        RootPath.Text = "";
                    }

                    info.RootPath = RootPath.Text.Trim();
                    DefaultRootPath(info);
                }
                else
                {
                    WaLogger.Instance.Error("Cannot get " + item.Text + "'s info");
                }
            }
        }

        /// <summary>
        /// Finds the entry by name and passes its converted configuration to the callback first. It
        /// then saves through SaveSites_Click, which closes the form only on a successful write;
        /// the Close that follows closes it either way.
        /// </summary>
        private void ConnectSite_Click(object sender, EventArgs e)
        {
            if (SiteList.SelectedItems.Count > 0)
            {
                ListViewItem item = SiteList.SelectedItems[0];
                FtpConnectInfo info = _myConnects.Where(a => a.Name == item.Text).FirstOrDefault();

                if (!string.IsNullOrEmpty(info.Name) && info.Name.Trim().Length > 0)
                {
                    if (_connect != null)
                    {
                        _connect(info.ToFtpClientConf());
                        SaveSites_Click(null, null);
                        this.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the whole list as JSON beside the executable, overwriting any earlier file, with
        /// the passwords encrypted in a copy of the list. The form closes only after a successful
        /// write. On failure the error is logged and the dialog stays open.
        /// </summary>
        private void SaveSites_Click(object sender, EventArgs e)
        {
            try
            {
                string settingsFile = AppDomain.CurrentDomain.BaseDirectory + "connections.json";

                JavaScriptSerializer ser = new JavaScriptSerializer();
                // Serializing and deserializing gives a separate copy of every entry. Encrypting
                // the copy's passwords therefore leaves the in-memory ones as plain text for
                // further edits and for Connect.
                List<FtpConnectInfo> saved = ser.Deserialize<List<FtpConnectInfo>>(ser.Serialize(_myConnects));
                saved.ForEach(info => info.Password = _protect(info.Password));
                File.WriteAllText(settingsFile, ser.Serialize(saved));
                this.Close();
            }
            catch (Exception ex)
            {
                WaLogger.Instance.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Closes without writing; unsaved edits live only in this form's list, and a new
        /// SiteManager reloads from the file.
        /// </summary>
        private void CancelChanges_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Disposes the designer's component container, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the two group boxes and the buttons, and wires each handler. The Protocol items
        /// must stay in the same order as the FtpConnectInfo.Protocol values, because indexes and
        /// modes are cast into each other. The Host and Port defaults show only until a site's
        /// values replace them, and the root path controls start hidden until a runtime mode is
        /// shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new GroupBox();
            this.SiteList = new ListView();
            this.SiteName = new ColumnHeader();
            this.DeleteSite = new MetroButton();
            this.NewSite = new MetroButton();
            this.RenameSite = new MetroButton();
            this.groupBox2 = new GroupBox();
            this.RootPath = new MetroTextBox();
            this.RootPathTile = new MetroTile();
            this.Password = new MetroTextBox();
            this.PasswordTile = new MetroTile();
            this.User = new MetroTextBox();
            this.UserTile = new MetroTile();
            this.label1 = new Label();
            this.Port = new MetroTextBox();
            this.PortTile = new MetroTile();
            this.Host = new MetroTextBox();
            this.HostTile = new MetroTile();
            this.Protocol = new MetroComboBox();
            this.ProtocolTile = new MetroTile();
            this.CancelChanges = new MetroButton();
            this.ConnectSite = new MetroButton();
            this.SaveSites = new MetroButton();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.SiteList);
            this.groupBox1.Controls.Add(this.DeleteSite);
            this.groupBox1.Controls.Add(this.NewSite);
            this.groupBox1.Controls.Add(this.RenameSite);
            this.groupBox1.Location = new Point(23, 63);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(355, 312);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Sites";
            // 
            // SiteList
            // 
            this.SiteList.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.SiteList.Columns.AddRange(new ColumnHeader[] { this.SiteName });
            this.SiteList.HideSelection = false;
            this.SiteList.Location = new Point(0, 14);
            this.SiteList.Name = "SiteList";
            this.SiteList.Size = new Size(355, 249);
            this.SiteList.TabIndex = 0;
            this.SiteList.UseCompatibleStateImageBehavior = false;
            this.SiteList.View = View.List;
            this.SiteList.SelectedIndexChanged += new EventHandler(this._onSelectedSite);
            // 
            // SiteName
            // 
            this.SiteName.Text = "Site Name";
            this.SiteName.Width = 351;
            // 
            // DeleteSite
            // 
            this.DeleteSite.Location = new Point(248, 265);
            this.DeleteSite.Name = "DeleteSite";
            this.DeleteSite.Size = new Size(106, 46);
            this.DeleteSite.TabIndex = 3;
            this.DeleteSite.Text = "Delete Site";
            this.DeleteSite.UseSelectable = true;
            this.DeleteSite.Click += new EventHandler(this.DeleteSite_Click);
            // 
            // NewSite
            // 
            this.NewSite.Location = new Point(1, 266);
            this.NewSite.Name = "NewSite";
            this.NewSite.Size = new Size(106, 46);
            this.NewSite.TabIndex = 1;
            this.NewSite.Text = "New Site";
            this.NewSite.UseSelectable = true;
            this.NewSite.Click += new EventHandler(this.NewSite_Click);
            // 
            // RenameSite
            // 
            this.RenameSite.Location = new Point(125, 266);
            this.RenameSite.Name = "RenameSite";
            this.RenameSite.Size = new Size(106, 46);
            this.RenameSite.TabIndex = 2;
            this.RenameSite.Text = "Rename";
            this.RenameSite.UseSelectable = true;
            this.RenameSite.Click += new EventHandler(this.RenameSite_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.RootPath);
            this.groupBox2.Controls.Add(this.RootPathTile);
            this.groupBox2.Controls.Add(this.Password);
            this.groupBox2.Controls.Add(this.PasswordTile);
            this.groupBox2.Controls.Add(this.User);
            this.groupBox2.Controls.Add(this.UserTile);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.Port);
            this.groupBox2.Controls.Add(this.PortTile);
            this.groupBox2.Controls.Add(this.Host);
            this.groupBox2.Controls.Add(this.HostTile);
            this.groupBox2.Controls.Add(this.Protocol);
            this.groupBox2.Controls.Add(this.ProtocolTile);
            this.groupBox2.Location = new Point(398, 63);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(403, 312);
            this.groupBox2.TabIndex = 4;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Settings";
            // 
            // RootPath
            // 
            this.RootPath.Lines = new string[0];
            this.RootPath.Location = new Point(97, 266);
            this.RootPath.MaxLength = 32767;
            this.RootPath.Name = "RootPath";
            this.RootPath.PasswordChar = '\0';
            this.RootPath.ScrollBars = ScrollBars.None;
            this.RootPath.SelectedText = "";
            this.RootPath.Size = new Size(287, 27);
            this.RootPath.TabIndex = 12;
            this.RootPath.UseSelectable = true;
            this.RootPath.Visible = false;
            this.RootPath.Leave += new EventHandler(this.RootPath_Leave);
            // 
            // RootPathTile
            // 
            this.RootPathTile.ActiveControl = null;
            this.RootPathTile.Location = new Point(8, 266);
            this.RootPathTile.Name = "RootPathTile";
            this.RootPathTile.Size = new Size(83, 27);
            this.RootPathTile.TabIndex = 11;
            this.RootPathTile.Text = "Root Path";
            this.RootPathTile.TextAlign = ContentAlignment.MiddleCenter;
            this.RootPathTile.UseSelectable = true;
            this.RootPathTile.Visible = false;
            // 
            // Password
            // 
            this.Password.Lines = new string[0];
            this.Password.Location = new Point(96, 226);
            this.Password.MaxLength = 32767;
            this.Password.Name = "Password";
            this.Password.PasswordChar = '\0';
            this.Password.ScrollBars = ScrollBars.None;
            this.Password.SelectedText = "";
            this.Password.Size = new Size(287, 27);
            this.Password.TabIndex = 10;
            this.Password.UseSelectable = true;
            this.Password.Leave += new EventHandler(this.Password_Leave);
            // 
            // PasswordTile
            // 
            this.PasswordTile.ActiveControl = null;
            this.PasswordTile.Location = new Point(7, 226);
            this.PasswordTile.Name = "PasswordTile";
            this.PasswordTile.Size = new Size(83, 27);
            this.PasswordTile.TabIndex = 9;
            this.PasswordTile.Text = "Password";
            this.PasswordTile.TextAlign = ContentAlignment.MiddleCenter;
            this.PasswordTile.UseSelectable = true;
            // 
            // User
            // 
            this.User.Lines = new string[0];
            this.User.Location = new Point(96, 184);
            this.User.MaxLength = 32767;
            this.User.Name = "User";
            this.User.PasswordChar = '\0';
            this.User.ScrollBars = ScrollBars.None;
            this.User.SelectedText = "";
            this.User.Size = new Size(287, 27);
            this.User.TabIndex = 8;
            this.User.UseSelectable = true;
            this.User.Leave += new EventHandler(this.User_Leave);
            // 
            // UserTile
            // 
            this.UserTile.ActiveControl = null;
            this.UserTile.Location = new Point(7, 184);
            this.UserTile.Name = "UserTile";
            this.UserTile.Size = new Size(83, 27);
            this.UserTile.TabIndex = 7;
            this.UserTile.Text = "User";
            this.UserTile.TextAlign = ContentAlignment.MiddleCenter;
            this.UserTile.UseSelectable = true;
            // 
            // label1
            // 
            this.label1.BorderStyle = BorderStyle.Fixed3D;
            this.label1.Location = new Point(5, 164);
            this.label1.Name = "label1";
            this.label1.Size = new Size(392, 2);
            this.label1.TabIndex = 6;
            // 
            // Port
            // 
            this.Port.Lines = new string[] { "21" };
            this.Port.Location = new Point(96, 116);
            this.Port.MaxLength = 32767;
            this.Port.Name = "Port";
            this.Port.PasswordChar = '\0';
            this.Port.ScrollBars = ScrollBars.None;
            this.Port.SelectedText = "";
            this.Port.Size = new Size(287, 27);
            this.Port.TabIndex = 5;
            this.Port.Text = "21";
            this.Port.UseSelectable = true;
            this.Port.Leave += new EventHandler(this.Port_Leave);
            // 
            // PortTile
            // 
            this.PortTile.ActiveControl = null;
            this.PortTile.Location = new Point(7, 116);
            this.PortTile.Name = "PortTile";
            this.PortTile.Size = new Size(83, 27);
            this.PortTile.TabIndex = 4;
            this.PortTile.Text = "Port";
            this.PortTile.TextAlign = ContentAlignment.MiddleCenter;
            this.PortTile.UseSelectable = true;
            // 
            // Host
            // 
            this.Host.Lines = new string[] { "127.0.0.1" };
            this.Host.Location = new Point(96, 68);
            this.Host.MaxLength = 32767;
            this.Host.Name = "Host";
            this.Host.PasswordChar = '\0';
            this.Host.ScrollBars = ScrollBars.None;
            this.Host.SelectedText = "";
            this.Host.Size = new Size(287, 27);
            this.Host.TabIndex = 3;
            this.Host.Text = "127.0.0.1";
            this.Host.UseSelectable = true;
            this.Host.Leave += new EventHandler(this.Host_Leave);
            // 
            // HostTile
            // 
            this.HostTile.ActiveControl = null;
            this.HostTile.Location = new Point(7, 68);
            this.HostTile.Name = "HostTile";
            this.HostTile.Size = new Size(83, 27);
            this.HostTile.TabIndex = 2;
            this.HostTile.Text = "Host";
            this.HostTile.TextAlign = ContentAlignment.MiddleCenter;
            this.HostTile.UseSelectable = true;
            // 
            // Protocol
            // 
            this.Protocol.FormattingEnabled = true;
            this.Protocol.ItemHeight = 23;
            this.Protocol.Items.AddRange(new object[] {
                " FTP",
                " CNC Runtime Fanuc",
                " CNC Runtime Mitsubishi",
                " CNC Runtime Heidenhain iTNC530",
                " CNC Runtime Heidehhain TNC640",
                " CNC Runtime Siemens OPC UA",
                " FANUC",
                "SFTP"});
            this.Protocol.Location = new Point(96, 20);
            this.Protocol.Name = "Protocol";
            this.Protocol.Size = new Size(287, 29);
            this.Protocol.TabIndex = 1;
            this.Protocol.UseSelectable = true;
            this.Protocol.SelectedIndexChanged += new EventHandler(this.Protocol_SelectedIndexChanged);
            // 
            // ProtocolTile
            // 
            this.ProtocolTile.ActiveControl = null;
            this.ProtocolTile.Location = new Point(7, 22);
            this.ProtocolTile.Name = "ProtocolTile";
            this.ProtocolTile.Size = new Size(83, 27);
            this.ProtocolTile.TabIndex = 0;
            this.ProtocolTile.Text = "Protocol";
            this.ProtocolTile.TextAlign = ContentAlignment.MiddleCenter;
            this.ProtocolTile.UseSelectable = true;
            // 
            // CancelChanges
            // 
            this.CancelChanges.Location = new Point(679, 390);
            this.CancelChanges.Name = "CancelChanges";
            this.CancelChanges.Size = new Size(106, 46);
            this.CancelChanges.TabIndex = 6;
            this.CancelChanges.Text = "Cancel";
            this.CancelChanges.UseSelectable = true;
            this.CancelChanges.Click += new EventHandler(this.CancelChanges_Click);
            // 
            // ConnectSite
            // 
            this.ConnectSite.Location = new Point(442, 390);
            this.ConnectSite.Name = "ConnectSite";
            this.ConnectSite.Size = new Size(106, 46);
            this.ConnectSite.TabIndex = 4;
            this.ConnectSite.Text = "Connect";
            this.ConnectSite.UseSelectable = true;
            this.ConnectSite.Click += new EventHandler(this.ConnectSite_Click);
            // 
            // SaveSites
            // 
            this.SaveSites.Location = new Point(561, 390);
            this.SaveSites.Name = "SaveSites";
            this.SaveSites.Size = new Size(106, 46);
            this.SaveSites.TabIndex = 5;
            this.SaveSites.Text = "Save";
            this.SaveSites.UseSelectable = true;
            this.SaveSites.Click += new EventHandler(this.SaveSites_Click);
            // 
            // SiteManager
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.Controls.Add(this.CancelChanges);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.ConnectSite);
            this.Controls.Add(this.SaveSites);
            this.Controls.Add(this.groupBox1);
            this.Name = "SiteManager";
            this.Text = "Site Management";
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
