/*
 * Runs ftp_cmd.exe against the pyftpdlib processes that serve Work/ftp, plain on FtpPort and over
 * TLS on FtpsPort. The round-trip theory chains create, upload, list, download, rename and delete,
 * so each step relies on the one before. The facts check the server's refusal codes, call
 * FtpClient in-process for timestamps and failed uploads, and feed LxDirParser single Unix listing
 * lines.
 */
using System.IO;
using ftp_cmd;
using Xunit;

namespace tests
{
    /// <summary>
    /// ftp_cmd against pyftpdlib, over FTP and with -s over FTP with TLS, run as cnc_ftp runs it.
    /// </summary>
    [Collection("peers")]
    public class FtpCmdTests
    {
        private readonly Peers _peers;

        public FtpCmdTests(Peers peers)
        {
            _peers = peers;
        }

        private static string Ftp(bool ssl, string action)
        {
            return "-c \"user:pass@127.0.0.1:" + (ssl ? Peers.FtpsPort : Peers.FtpPort) + "\" " + action + (ssl ? " -s" : "");
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CreatesUploadsListsDownloadsRenamesAndDeletes(bool ssl)
        {
            // Each case uses its own folder in the shared served directory, and the space in the
            // name tests quoting.
            string dir = ssl ? "tls dir" : "plain dir";
            string served = _peers.Path2("ftp", dir);
            var local = _peers.Path2(dir + ".nc");
            File.WriteAllText(local, "O1\nM30\n");

            Assert.False((bool)Peers.Run("ftp_cmd.exe", Ftp(ssl, "-f \"" + dir + "\""))["err"]);
            Assert.True(Directory.Exists(served));
            // The remote path is relative to the server root and contains a space.
            Assert.False((bool)Peers.Run("ftp_cmd.exe", Ftp(ssl, "-u \"" + local + "," + dir + "/a b.nc\""))["err"]);
            Assert.Equal("O1\nM30\n", File.ReadAllText(Path.Combine(served, "a b.nc")));

            var list = Peers.Run("ftp_cmd.exe", Ftp(ssl, "-l \"/\""));
            Assert.False((bool)list["err"]);
            // JavaScriptSerializer gives the list as an ArrayList.
            Assert.Contains(dir, ((System.Collections.ArrayList)list["direcList"]).ToArray());
            Assert.Equal(new object[] { "a b.nc" }, Peers.Run("ftp_cmd.exe", Ftp(ssl, "-l \"" + dir + "\""))["fileList"]);

            var copy = _peers.Path2(dir + ".copy");
            Assert.False((bool)Peers.Run("ftp_cmd.exe", Ftp(ssl, "-x \"" + copy + "," + dir + "/a b.nc\""))["err"]);
            Assert.Equal("O1\nM30\n", File.ReadAllText(copy));

            // The rename source has no leading slash while the target has one; both forms reach
            // the same folder.
            Assert.False((bool)Peers.Run("ftp_cmd.exe", Ftp(ssl, "-r \"" + dir + "/a b.nc,/" + dir + "/c.nc\""))["err"]);
            Assert.True(File.Exists(Path.Combine(served, "c.nc")));
            Assert.False((bool)Peers.Run("ftp_cmd.exe", Ftp(ssl, "-d \"" + dir + "/c.nc\""))["err"]);
            Assert.False(File.Exists(Path.Combine(served, "c.nc")));
            // -e succeeds once the folder is empty, after the file delete above.
            Assert.False((bool)Peers.Run("ftp_cmd.exe", Ftp(ssl, "-e \"" + dir + "\""))["err"]);
            Assert.False(Directory.Exists(served));
        }

        [Fact]
        public void AWrongPasswordIsTheServersRefusal()
        {
            var res = Peers.Run("ftp_cmd.exe", "-c \"user:wrong@127.0.0.1:" + Peers.FtpPort + "\" -l \"/\"");
            Assert.True((bool)res["err"]);
            // 530 is the FTP reply for a refused login, and it reaches errMessage.
            Assert.Contains("530", (string)res["errMessage"]);
        }

        [Fact]
        public void DownloadingAMissingFileIsAnError()
        {
            var res = Peers.Run("ftp_cmd.exe", Ftp(false, "-x \"" + _peers.Path2("none") + ",no_such_file\""));
            Assert.True((bool)res["err"]);
            // 550 is the FTP reply for an unavailable file.
            Assert.Contains("550", (string)res["errMessage"]);
        }

        [Fact]
        public void TheClientReadsATimestampAndSendsNoMissingFile()
        {
            var served = _peers.Path2("ftp", "stamp.nc");
            File.WriteAllText(served, "O2\nM30\n");
            // The served file's modification time is set in UTC. The string that
            // getFileCreatedDateTime returns must parse to the same wall-clock value.
            File.SetLastWriteTimeUtc(served, new System.DateTime(2025, 1, 2, 3, 4, 5));
            using (var ftp = new FtpClient(new FtpClientConf() { host = "ftp://127.0.0.1:" + Peers.FtpPort, user = "user", pass = "pass" }))
            {
                Assert.Equal(new System.DateTime(2025, 1, 2, 3, 4, 5), System.DateTime.Parse(ftp.getFileCreatedDateTime("stamp.nc")));
                Assert.True(ftp.isLastOperationOk);

                // Uploading a local file that does not exist onto stamp.nc must fail, create no
                // local file, and leave the served copy unchanged.
                ftp.upload("stamp.nc", _peers.Path2("missing.nc"));
                Assert.False(ftp.isLastOperationOk);
            }
            Assert.False(File.Exists(_peers.Path2("missing.nc")));
            Assert.Equal("O2\nM30\n", File.ReadAllText(served));
        }

        [Fact]
        public void MalformedArgumentsAreRefused()
        {
            // A rename with one path is refused, and so is a -c value with nothing after the @.
            Assert.Equal("(rename) wrong parameters :one", Peers.Run("ftp_cmd.exe", Ftp(false, "-r \"one\""))["errMessage"]);
            Assert.Equal("wrong connection string", Peers.Run("ftp_cmd.exe", "-c \"user:pass@\" -l \"/\"")["errMessage"]);
        }

        [Fact]
        public void ParsesAUnixListingLine()
        {
            // The name is everything after the time, so its double space is kept. The permission
            // string splits into three triples of user, group and other.
            var dir = new LxDirParser().Parse("drwxr-x--x   3 ftp      staff        4096 Dec 13 10:50 my  dir");
            Assert.True(dir.beDir);
            Assert.Equal(new[] { "rwx", "r-x", "--x" }, new[] { dir.AccessUser, dir.AccessGroup, dir.AccessOther });
            Assert.Equal(3, dir.LinkCount);
            Assert.Equal("ftp", dir.OwnerUser);
            Assert.Equal("staff", dir.OwnerGroup);
            Assert.Equal(4096, dir.FileSize);
            Assert.Equal("Dec 13 10:50", dir.Date);
            Assert.Equal("my  dir", dir.FileOrDirName);

            // A "+" right after the permissions lands in AccessAlter, and a date with a year in
            // place of a time is kept whole.
            var file = new LxDirParser().Parse("-rw-r--r--+  1 root root 12 Jan  2  2025 O1000");
            Assert.False(file.beDir);
            Assert.Equal("+", file.AccessAlter);
            Assert.Equal("Jan  2  2025", file.Date);
            Assert.Equal("O1000", file.FileOrDirName);
        }
    }
}
