/*
 * Runs runtime_cmd.exe against the gateway server that serves Work/gateway. The -t option picks a
 * device type, and each type maps to a default root under that folder; -a replaces the root. The
 * tests cover listing, a program round trip, gateway and connection errors, a local line
 * comparison (-p) that needs no connection, and FanucConfig.SetHost called in-process.
 */
using System.IO;
using Xunit;

namespace tests
{
    /// <summary>
    /// runtime_cmd against the CNC gateway stand-in, run as cnc_ftp runs it.
    /// </summary>
    [Collection("peers")]
    public class RuntimeCmdTests
    {
        private readonly Peers _peers;
        /// <summary>
        /// 19701 is the same value as Peers.GatewayPort.
        /// </summary>
        private const string Conn = "-c \"user:pass@127.0.0.1:19701\" ";

        public RuntimeCmdTests(Peers peers)
        {
            _peers = peers;
        }

        private string Memory(string folder)
        {
            // Type 0's root is CNC_MEM, so "-l /folder" lists the folder made here.
            var dir = _peers.Path2("gateway", "CNC_MEM", folder);
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ListsFoldersAndFilesApart()
        {
            var dir = Memory("list");
            File.WriteAllText(Path.Combine(dir, "O1000"), "O1000\nM30\n");
            Directory.CreateDirectory(Path.Combine(dir, "SUB"));

            // Files and folders come back in separate lists.
            var res = Peers.Run("runtime_cmd.exe", "-t 0 " + Conn + "-l \"/list\"");

            Assert.False((bool)res["err"]);
            Assert.Equal(new object[] { "O1000" }, res["fileList"]);
            Assert.Equal(new object[] { "SUB" }, res["direcList"]);
        }

        /// <summary>
        /// With backslash paths and XML marks in the text, as a program from Windows has them;
        /// cnc_ftp's tests take the slash paths.
        /// </summary>
        [Fact]
        public void UploadsDownloadsAndDeletesAProgram()
        {
            var dir = Memory("updown");
            var local = _peers.Path2("O2000.nc");
            // The text holds &, < and parentheses, and it must come back character for character.
            File.WriteAllText(local, "O2000 (A&B, R<5)\nG01 X10\nM30\n");

            // The remote path uses backslashes, and the upload lands in the updown folder.
            Assert.False((bool)Peers.Run("runtime_cmd.exe", "-t 0 " + Conn + "-u \"" + local + ",\\updown\\O2000\"")["err"]);
            Assert.Equal("O2000 (A&B, R<5)\nG01 X10\nM30\n", File.ReadAllText(Path.Combine(dir, "O2000")));

            // The down folder is not created here, yet the file is read back afterwards.
            var copy = _peers.Path2("down", "O2000");
            Assert.False((bool)Peers.Run("runtime_cmd.exe", "-t 0 " + Conn + "-x \"" + copy + ",\\updown\\O2000\"")["err"]);
            Assert.Equal("O2000 (A&B, R<5)\nG01 X10\nM30\n", File.ReadAllText(copy));

            Assert.False((bool)Peers.Run("runtime_cmd.exe", "-t 0 " + Conn + "-d \"\\updown\\O2000\"")["err"]);
            Assert.False(File.Exists(Path.Combine(dir, "O2000")));
        }

        [Fact]
        public void AHostWithoutAPortIsReachedOnTheDefaultPort()
        {
            var config = new fanuc_cmd.FanucConfig();
            config.SetHost("127.0.0.2");
            Assert.Equal("127.0.0.2", config.IP);
            // With no port in the host, the port is 9701.
            Assert.Equal(9701, config.Port);
        }

        [Fact]
        public void DownloadingAMissingProgramIsTheGatewaysError()
        {
            Memory("missing");
            var res = Peers.Run("runtime_cmd.exe", "-t 0 " + Conn + "-x \"" + _peers.Path2("none") + ",/missing/O9999\"");
            Assert.True((bool)res["err"]);
            // A missing program yields the gateway's error code in the message.
            Assert.Contains("Server respones error: 2", (string)res["errMessage"]);
        }

        [Theory]
        [InlineData("-f \"/newdir\"")]
        [InlineData("-e \"/olddir\"")]
        [InlineData("-r \"/a,/b\"")]
        public void FolderAndRenameActionsAreNotSupported(string action)
        {
            var res = Peers.Run("runtime_cmd.exe", "-t 0 " + Conn + action);
            Assert.True((bool)res["err"]);
            Assert.Contains("FANUC does not support this feature", (string)res["errMessage"]);
        }

        [Fact]
        public void TypePicksTheDeviceRootAndRootOptionReplacesIt()
        {
            // Type 2's default root is TNC/demo under the gateway folder, so listing "/" with -t 2
            // shows PART.H.
            var tnc = _peers.Path2("gateway", "TNC", "demo");
            Directory.CreateDirectory(tnc);
            File.WriteAllText(Path.Combine(tnc, "PART.H"), "BEGIN PGM PART MM\n");
            Memory("other");
            File.WriteAllText(Path.Combine(Memory("other"), "O3000"), "O3000\n");

            Assert.Equal(new object[] { "PART.H" }, Peers.Run("runtime_cmd.exe", "-t 2 " + Conn + "-l \"/\"")["fileList"]);
            // With -a the root becomes CNC_MEM/other, and -t 2's default root is ignored.
            Assert.Equal(new object[] { "O3000" }, Peers.Run("runtime_cmd.exe", "-t 2 -a \"//CNC_MEM/other/\" " + Conn + "-l \"/\"")["fileList"]);
        }

        [Fact]
        public void NegativeTypeFallsBackToTheFirstDevice()
        {
            File.WriteAllText(Path.Combine(Memory("negative"), "O4000"), "O4000\n");
            // With -t -1, "/negative" resolves under CNC_MEM, the same root as type 0.
            Assert.Equal(new object[] { "O4000" }, Peers.Run("runtime_cmd.exe", "-t -1 " + Conn + "-l \"/negative\"")["fileList"]);
        }

        [Fact]
        public void ComparesTwoLocalFilesLineByLine()
        {
            var a = _peers.Path2("a.nc");
            var b = _peers.Path2("b.nc");
            File.WriteAllText(a, "O1\nG01 X10\nM30\n");
            File.WriteAllText(b, "O1\nG01 X20\nM30\nM02\n");

            var res = Peers.Run("runtime_cmd.exe", "-p \"" + a + "," + b + "\"");
            Assert.False((bool)res["err"]);
            Assert.Equal(new object[] { 2, 4 }, res["diffLines"]);
            Assert.Empty((System.Collections.IEnumerable)Peers.Run("runtime_cmd.exe", "-p \"" + a + "," + a + "\"")["diffLines"]);
            // A single path is refused and echoed in the message, and a missing file's path
            // appears in its error.
            Assert.Equal("(compareTwoFiles) wrong parameters :" + a, Peers.Run("runtime_cmd.exe", "-p \"" + a + "\"")["errMessage"]);

            var missing = Peers.Run("runtime_cmd.exe", "-p \"" + a + "," + _peers.Path2("none.nc") + "\"");
            Assert.True((bool)missing["err"]);
            Assert.Contains("none.nc", (string)missing["errMessage"]);
        }

        [Fact]
        public void UploadWithOnePartIsRefused()
        {
            // A single path with no comma is refused, and the argument is echoed.
            var res = Peers.Run("runtime_cmd.exe", "-t 0 " + Conn + "-u \"/only/one\"");
            Assert.True((bool)res["err"]);
            Assert.Equal("(uploadFile) wrong parameters :/only/one", res["errMessage"]);
        }

        [Fact]
        public void AGatewayThatIsNotListeningIsAnError()
        {
            // Nothing listens on port 19799, and the socket error text reaches errMessage.
            var res = Peers.Run("runtime_cmd.exe", "-t 0 -c \"u:p@127.0.0.1:19799\" -l \"/\"");
            Assert.True((bool)res["err"]);
            Assert.Contains("Connection refused", (string)res["errMessage"]);
        }

        [Fact]
        public void AWrongKeyGivesTheGatewaysError()
        {
            // This second gateway runs with a different key. Serve records it, so Dispose stops it
            // too.
            _peers.Serve(19702, "stubs/cnc_gateway.py --port 19702 --key other --root \"" + _peers.Path2("gateway") + "\"");
            var res = Peers.Run("runtime_cmd.exe", "-t 0 -c \"u:p@127.0.0.1:19702\" -l \"/\"");
            Assert.True((bool)res["err"]);
            // A key mismatch comes back as the gateway's error code 1.
            Assert.Contains("Server respones error: 1", (string)res["errMessage"]);
        }
    }
}
