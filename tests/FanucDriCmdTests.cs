/*
 * Runs fanuc_dri_cmd.exe through Peers.Run against memory folders under Work/focas, which Peers
 * names in FOCAS_MEMORY, and checks the single parsed JSON reply through its err, errMessage,
 * fileList, direcList and rawData keys. Each test works in its own folder under CNC_MEM/USER, so
 * tests that share the fixture never see each other's files.
 */
using System.IO;
using Xunit;

namespace tests
{
    /// <summary>
    /// fanuc_dri_cmd against the FOCAS stand-in, run as cnc_ftp runs it.
    /// </summary>
    [Collection("peers")]
    public class FanucDriCmdTests
    {
        private readonly Peers _peers;
        /// <summary>
        /// The -a option sets the root inside the memory and -c sets user:pass@host:port; every
        /// test but the connection-string check starts with both.
        /// </summary>
        private const string Conn = "-a \"//CNC_MEM/USER/\" -c \"user:pass@127.0.0.1:8193\" ";

        public FanucDriCmdTests(Peers peers)
        {
            _peers = peers;
        }

        private string Memory(string folder)
        {
            // Maps a folder name to Work/focas/CNC_MEM/USER/folder and creates it.
            var dir = _peers.Path2("focas", "CNC_MEM", "USER", folder);
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ListsFoldersAndFilesApartWithSizeAndDate()
        {
            var dir = Memory("LIST");
            // The content is 10 characters: O0001 (5), newline (1), M30 (3), newline (1), which
            // gives the FileSize asserted below.
            File.WriteAllText(Path.Combine(dir, "O0001"), "O0001\nM30\n");
            Directory.CreateDirectory(Path.Combine(dir, "PATH2"));

            // Files and folders come back in separate lists.
            var res = Peers.Run("fanuc_dri_cmd.exe", Conn + "-l \"/LIST\"");

            Assert.False((bool)res["err"]);
            Assert.Equal(new object[] { "O0001" }, res["fileList"]);
            Assert.Equal(new object[] { "PATH2" }, res["direcList"]);
            // rawData is deserialized as a list of dictionaries; the first entry is the one file.
            var file = (System.Collections.Generic.Dictionary<string, object>)((System.Collections.IList)res["rawData"])[0];
            Assert.Equal(10, file["FileSize"]);
            // Date must have the form yyyy-MM-dd HH:mm:ss.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", (string)file["Date"]);
        }

        /// <summary>
        /// Download and delete by backslash paths; cnc_ftp's tests take the slash paths.
        /// </summary>
        [Fact]
        public void DownloadsUnderTheRemoteNameUploadsAndDeletes()
        {
            var dir = Memory("UPDOWN");
            File.WriteAllText(Path.Combine(dir, "O0002"), "O0002\nM30\n");

            var saved = _peers.Path2("fanuc_down", "O0002");
            // -x takes "local,remote". The fanuc_down folder is not created here, yet the file is
            // read back afterwards.
            Assert.False((bool)Peers.Run("fanuc_dri_cmd.exe", Conn + "-x \"" + saved + ",\\UPDOWN\\O0002\"")["err"]);
            Assert.Equal("O0002\nM30\n", File.ReadAllText(saved));

            var local = _peers.Path2("O0003");
            File.WriteAllText(local, "O0003\nM30\n");
            // -u takes "local,remote" with a slash path, and the file lands in the UPDOWN memory
            // folder.
            Assert.False((bool)Peers.Run("fanuc_dri_cmd.exe", Conn + "-u \"" + local + ",/UPDOWN/O0003\"")["err"]);
            Assert.Equal("O0003\nM30\n", File.ReadAllText(Path.Combine(dir, "O0003")));

            Assert.False((bool)Peers.Run("fanuc_dri_cmd.exe", Conn + "-d \"\\UPDOWN\\O0002\"")["err"]);
            Assert.False(File.Exists(Path.Combine(dir, "O0002")));
        }

        [Fact]
        public void TheControlsFailuresAreErrors()
        {
            Memory("FAILS");
            var local = _peers.Path2("O0004");
            File.WriteAllText(local, "O0004\nM30\n");
            // An upload into a memory folder that does not exist is reported as an error.
            Assert.True((bool)Peers.Run("fanuc_dri_cmd.exe", Conn + "-u \"" + local + ",/NO_FOLDER/O0004\"")["err"]);

            var stale = _peers.Path2("fanuc_stale", "O0005");
            Directory.CreateDirectory(Path.GetDirectoryName(stale));
            // A local file already exists at the download target, and downloading the missing
            // O0005 onto it must still report an error.
            File.WriteAllText(stale, "old copy\n");
            Assert.True((bool)Peers.Run("fanuc_dri_cmd.exe", Conn + "-x \"" + stale + ",/FAILS/O0005\"")["err"]);
        }

        [Theory]
        [InlineData("-f \"/NEW\"")]
        [InlineData("-e \"/OLD\"")]
        [InlineData("-r \"/A,/B\"")]
        public void FolderAndRenameActionsAreNotSupported(string action)
        {
            // Creating a folder (-f), removing a folder (-e) and renaming (-r) are each refused
            // with the same message.
            var res = Peers.Run("fanuc_dri_cmd.exe", Conn + action);
            Assert.True((bool)res["err"]);
            Assert.Contains("FANUC does not support this feature", (string)res["errMessage"]);
        }

        [Fact]
        public void AMissingMemoryFolderCannotConnect()
        {
            // FOCAS_MEMORY is overridden for this child process only, with a folder that does not
            // exist.
            var res = Peers.Run("fanuc_dri_cmd.exe", Conn + "-l \"/\"", "FOCAS_MEMORY", _peers.Path2("no_such_memory"));
            Assert.True((bool)res["err"]);
            Assert.Contains("Cannot connect to 127.0.0.1", (string)res["errMessage"]);
        }

        [Fact]
        public void MalformedArgumentsAreRefused()
        {
            // An upload with one path and no comma echoes that argument in the message. The u:p
            // credentials are refused as a wrong connection string, while Conn's user:pass is
            // accepted.
            Assert.Equal("(uploadFile) wrong parameters :/only", Peers.Run("fanuc_dri_cmd.exe", Conn + "-u \"/only\"")["errMessage"]);
            Assert.Equal("wrong connection string", Peers.Run("fanuc_dri_cmd.exe", "-c \"u:p@127.0.0.1:8193\" -l \"/\"")["errMessage"]);
        }
    }
}
