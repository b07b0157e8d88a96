/*
 * Drives cnc_ftp's client layer and windows against the loopback servers that the shared Peers
 * fixture starts, reaching private fields and event handlers by reflection. Site builds a
 * FtpConnectInfo for one protocol and, for the gateway and FOCAS kinds, creates the server-side
 * folder that matches the site's root path. Connect turns that site into a FtpClientConf,
 * configures a FtpClientApiCmd with tool, root and credentials, and asserts it is connected. The
 * theories run a file round trip or a folder round trip through that object. The facts drive Form1
 * and SiteManager through their handlers, and AnswerPrompt answers the modal prompts those
 * handlers open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using cnc_ftp;
using ftp_cmd;
using Xunit;

namespace tests
{
    /// <summary>
    /// cnc_ftp's main window, FtpClientApiCmd with each protocol's tool against its peer, and the
    /// Site Manager's rules. Only paths without a message box are taken.
    /// </summary>
    [Collection("peers")]
    public class CncFtpTests
    {
        /// <summary>
        /// One Peers instance is shared by every class in the "peers" collection, so files under
        /// its Work folder persist between tests, and each test picks names no other test uses.
        /// </summary>
        private readonly Peers _peers;

        public CncFtpTests(Peers peers)
        {
            _peers = peers;
        }

        /// <summary>
        /// Reads a private instance field by name and casts it. A misspelt name makes GetField
        /// return null, and the call then throws; a wrong T throws on the cast.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Invokes a private handler with a null sender and null event args. Invoke runs the
        /// handler synchronously, so a prompt the handler opens blocks here until it is answered;
        /// AnswerPrompt must therefore be armed before this call.
        /// </summary>
        private static void Click(object owner, string handler)
        {
            owner.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { null, null });
        }

        /// <summary>
        /// Answers the next Prompt with the text, as a user would type it and press OK.
        /// </summary>
        private static void AnswerPrompt(string text)
        {
            // A Windows Forms timer ticks on the UI thread. While Click is blocked, the modal
            // prompt's own message loop keeps pumping, so the ticks still arrive and can reach the
            // prompt.
            var timer = new Timer() { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The last modal open form is taken to be the prompt. If it is not open yet, the
                // handler returns and tries again on the next tick, 100 ms later.
                var prompt = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (prompt == null) return;
                // The timer stops before the prompt is answered, so a later tick cannot type into
                // the next prompt as well.
                timer.Stop();
                // The text goes into the prompt's first TextBox, and clicking its AcceptButton
                // closes it as OK. An empty string answers with an empty name.
                prompt.Controls.OfType<TextBox>().First().Text = text;
                ((Button)prompt.AcceptButton).PerformClick();
            };
            timer.Start();
        }

        /// <summary>
        /// The site of each protocol on its peer; the memory folders of the runtime roots exist.
        /// </summary>
        private FtpConnectInfo Site(FtpConnectInfo.Protocol protocol)
        {
            // Each site is named after its enum member and points at the loopback address.
            var site = new FtpConnectInfo() { Name = protocol.ToString(), ConnectMode = protocol, Host = "127.0.0.1" };
            // The enum's numeric value is used below to pick this protocol's default root.
            int index = (int)protocol;
            // FTP and SFTP both reach the pyftpdlib process. FTP uses the plain port and SFTP the
            // TLS port, with the credentials that Peers passes to ftp_server.py.
            if (protocol == FtpConnectInfo.Protocol.FTP || protocol == FtpConnectInfo.Protocol.SFTP)
            {
                site.Port = protocol == FtpConnectInfo.Protocol.FTP ? Peers.FtpPort : Peers.FtpsPort;
                site.User = "user";
                site.Password = "pass";
                return site;
            }
            // The other protocols take their default root by the enum value minus one, and all of
            // them use the gateway port.
            site.RootPath = site.GetDefaultRootPath(index - 1);
            site.Port = Peers.GatewayPort;
            // A FANUC site reaches the FOCAS memory folder; every other protocol in this branch
            // reaches the gateway root.
            var memory = protocol == FtpConnectInfo.Protocol.FANUC ? "focas" : "gateway";
            // Backslashes and the colon both become separators, and empty parts are dropped. For
            // example, the root TNC:\demo\ (asserted below for iTNC530) gives TNC and demo, so
            // Work/gateway/TNC/demo is created.
            var folder = site.RootPath.Replace('\\', '/').Replace(':', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // The root folder must exist on the server before anything is uploaded into it or
            // listed.
            Directory.CreateDirectory(_peers.Path2(new[] { memory }.Concat(folder).ToArray()));
            return site;
        }

        private static FtpClientApiCmd Connect(FtpConnectInfo site)
        {
            // The conf carries the protocol as an int, along with the root path, host, user and
            // password that the calls below use.
            var conf = site.ToFtpClientConf();
            var api = new FtpClientApiCmd();
            // The tool and the root path are set before connect, in the same order in every test.
            api.SetCommand(conf.protocol);
            api.SetRootPath(conf.rootPath);
            // isSFTP is true only for the SFTP protocol.
            api.connect(new cnc_ftp.ConnectRequest() { host = conf.host, username = conf.user, password = conf.pass, isSFTP = conf.protocol == (int)FtpConnectInfo.Protocol.SFTP });
            // A failed connection stops the test here, not in a later transfer.
            Assert.Equal(FtpConnectState.Connected, api.connectState);
            return api;
        }

        [Theory]
        [InlineData(FtpConnectInfo.Protocol.FTP)]
        [InlineData(FtpConnectInfo.Protocol.RT_Fanuc)]
        [InlineData(FtpConnectInfo.Protocol.RT_Mitsubishi)]
        [InlineData(FtpConnectInfo.Protocol.RT_Heidenhain_iTNC530)]
        [InlineData(FtpConnectInfo.Protocol.RT_Heidehhain_TNC640)]
        [InlineData(FtpConnectInfo.Protocol.RT_Siemens_OPC_UA)]
        [InlineData(FtpConnectInfo.Protocol.FANUC)]
        [InlineData(FtpConnectInfo.Protocol.SFTP)]
        public void EachProtocolsToolUploadsListsDownloadsAndDeletes(FtpConnectInfo.Protocol protocol)
        {
            var api = Connect(Site(protocol));
            // The name and file content carry the protocol number, so the eight cases never touch
            // each other's files. For example, value 3 gives P3.nc containing "O3\nM30\n".
            var name = "P" + (int)protocol + ".nc";
            var local = _peers.Path2(name);
            File.WriteAllText(local, "O" + (int)protocol + "\nM30\n");

            Assert.False(api.uploadFile(new cnc_ftp.UpDownRequest() { localFile = local, remoteFile = "/" + name }).err);
            // Files go to "/" plus the name, the root of the site's tree; the listing's fileList
            // holds bare names.
            Assert.Contains(name, api.fileOrDirList(new cnc_ftp.DirRequest() { directory = "/" }).fileList);
            // Each protocol downloads into its own folder, and the test creates that folder first.
            var copy = _peers.Path2("cnc_down" + (int)protocol, name);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            Assert.False(api.downloadFile(new cnc_ftp.UpDownRequest() { localFile = copy, remoteFile = "/" + name }).err);
            // The downloaded text must match the uploaded text exactly.
            Assert.Equal(File.ReadAllText(local), File.ReadAllText(copy));
            Assert.False(api.deleteFile(new cnc_ftp.DelFileRequese() { remoteFile = "/" + name }).err);
            // Listing again confirms that the delete took effect on the server.
            Assert.DoesNotContain(name, api.fileOrDirList(new cnc_ftp.DirRequest() { directory = "/" }).fileList);
        }

        [Theory]
        [InlineData(FtpConnectInfo.Protocol.FTP)]
        [InlineData(FtpConnectInfo.Protocol.SFTP)]
        public void FtpToolsCreateRenameAndDeleteFolders(FtpConnectInfo.Protocol protocol)
        {
            var api = Connect(Site(protocol));
            // The folder name holds a space, so each tool must pass paths with spaces intact.
            var dir = "/cnc " + protocol;
            Assert.False(api.createDir(new cnc_ftp.DirRequest() { directory = dir }).err);
            Assert.False(api.rename(new cnc_ftp.RenameRequest() { oldName = dir, newName = dir + " 2" }).err);
            // direcList holds leaf names without the leading slash.
            Assert.Contains("cnc " + protocol + " 2", api.fileOrDirList(new cnc_ftp.DirRequest() { directory = "/" }).direcList);
            // The folder is deleted under its new name, so the rename must really have happened.
            Assert.False(api.deleteDir(new cnc_ftp.DirRequest() { directory = dir + " 2" }).err);
            Assert.DoesNotContain("cnc " + protocol + " 2", api.fileOrDirList(new cnc_ftp.DirRequest() { directory = "/" }).direcList);
        }

        [Fact]
        public void TheMainWindowListsASiteWithoutAUser()
        {
            // A FANUC site has no user or password set, and Site creates its root under the FOCAS
            // memory folder.
            var site = Site(FtpConnectInfo.Protocol.FANUC);
            Directory.CreateDirectory(_peers.Path2("focas", "CNC_MEM", "USER", "MAINWIN"));
            using (var window = new Form1())
            {
                // ConnectSite fills RemoteList from the root of the site.
                window.ConnectSite(site.ToFtpClientConf());
                var names = Field<ListView>(window, "RemoteList").Items.Cast<ListViewItem>().Select(i => i.Text);
                Assert.Contains("MAINWIN", names);
                // The state label shows the protocol name, then host:port with the gateway port.
                Assert.Equal("FANUC 127.0.0.1:" + Peers.GatewayPort, Field<Label>(window, "StateLabel").Text);
            }
        }

        [Fact]
        public void SiteManagerAddsSitesFillsRootsSavesAndConnects()
        {
            // The settings file sits in the output folder. It is deleted first so the manager
            // starts with no sites, and deleted again at the end.
            var settings = Peers.Bin + "connections.json";
            File.Delete(settings);
            FtpClientConf handedOn = null;
            // The callback receives the conf that the manager hands on when a site is connected.
            using (var manager = new SiteManager(conf => handedOn = conf))
            {
                manager.Show();
                // This is the manager's live list, so the asserts below see each handler's effect.
                var sites = Field<List<FtpConnectInfo>>(manager, "_myConnects");
                // An empty name adds no site.
                AnswerPrompt("");
                Click(manager, "NewSite_Click");
                Assert.Empty(sites);
                AnswerPrompt("mill");
                Click(manager, "NewSite_Click");
                // A second "mill" is refused, leaving one site.
                AnswerPrompt("mill");
                Click(manager, "NewSite_Click");
                Assert.Single(sites);
                // A new site's host defaults to the loopback address.
                Assert.Equal("127.0.0.1", sites[0].Host);
                AnswerPrompt("lathe");
                Click(manager, "NewSite_Click");
                // Renaming a site to a name already taken leaves both names unchanged.
                AnswerPrompt("mill");
                Click(manager, "RenameSite_Click");
                Assert.Equal(new[] { "mill", "lathe" }, sites.Select(s => s.Name));

                // The Leave handler commits the typed password to the selected site, which is
                // lathe, as saved[1] shows after reloading.
                Field<TextBox>(manager, "Password").Text = "secret";
                Click(manager, "Password_Leave");
                // Setting SelectedIndex raises the change event that fills in the default root.
                // The combo's item index equals the enum value here.
                Field<ComboBox>(manager, "Protocol").SelectedIndex = (int)FtpConnectInfo.Protocol.RT_Heidenhain_iTNC530;
                Assert.Equal(@"TNC:\demo\", sites[1].RootPath);
                Assert.Equal(@"TNC:\demo\", Field<TextBox>(manager, "RootPath").Text);

                // Connecting hands the conf to the callback. The host has ":21" appended because
                // this site's port was never set.
                Click(manager, "ConnectSite_Click");
            }
            Assert.Equal("127.0.0.1:21", handedOn.host);
            Assert.Equal((int)FtpConnectInfo.Protocol.RT_Heidenhain_iTNC530, handedOn.protocol);
            Assert.Equal(@"TNC:\demo\", handedOn.rootPath);
            // The password is not written to the file as plain text, yet a fresh manager reads it
            // back as "secret".
            Assert.DoesNotContain("secret", File.ReadAllText(settings));
            // A null callback is passed because this manager is only used to load the saved sites.
            using (var manager = new SiteManager(null))
            {
                var saved = Field<List<FtpConnectInfo>>(manager, "_myConnects");
                Assert.Equal(new[] { "mill", "lathe" }, saved.Select(s => s.Name));
                Assert.Equal("secret", saved[1].Password);
            }
            File.Delete(settings);
        }
    }
}
