/*
 * Calls the FTPService singleton through IFTPService against pyftpdlib, blocking on each returned
 * task's Result. Connect registers a session under a connectID in Connects; every other call names
 * that id, and Disconnect removes it. Any call with an unknown id reports the same error message.
 */
using System.IO;
using cnc_ftp;
using Xunit;

namespace tests
{
    /// <summary>
    /// FTPService's operations as its host calls them, through IFTPService, against pyftpdlib.
    /// </summary>
    [Collection("peers")]
    public class FtpServiceTests
    {
        private readonly Peers _peers;
        /// <summary>
        /// The singleton's Connects map is shared by every test that uses this service.
        /// </summary>
        private readonly IFTPService _service = FTPService.Instance;

        public FtpServiceTests(Peers peers)
        {
            _peers = peers;
        }

        private string ConnectAs(string password)
        {
            var res = _service.Connect(new ConnectRequest() { host = "ftp://127.0.0.1:" + Peers.FtpPort, username = "user", password = password }).Result;
            // Returns the session id on success or the error message on failure, so one helper
            // serves both connect tests.
            return res.err ? res.errMessage : res.connectID;
        }

        [Fact]
        public void ConnectsListsTransfersRenamesDeletesAndDisconnects()
        {
            var id = ConnectAs("pass");
            Assert.True(FTPService.Instance.Connects.ContainsKey(id));
            Assert.False(_service.createDir(new DirRequest() { connectID = id, directory = "svc" }).Result.err);
            // The nested folder is created under svc, which must already exist.
            Assert.False(_service.createDir(new DirRequest() { connectID = id, directory = "svc/sub" }).Result.err);
            var local = _peers.Path2("svc.nc");
            File.WriteAllText(local, "O7\nM30\n");
            Assert.False(_service.uploadFile(new UpDownRequest() { connectID = id, localFile = local, remoteFile = "svc/a b.nc" }).Result.err);
            // A local file that does not exist is refused with "File not exist".
            Assert.Equal("File not exist", _service.uploadFile(new UpDownRequest() { connectID = id, localFile = local + ".none", remoteFile = "svc/x.nc" }).Result.errMessage);

            var list = _service.fileOrDirList(new DirRequest() { connectID = id, directory = "svc" }).Result;
            Assert.False(list.err);
            Assert.Equal(new[] { "a b.nc" }, list.fileList);
            // Files and folders come back as separate string arrays of bare names.
            Assert.Equal(new[] { "sub" }, list.direcList);

            var copy = _peers.Path2("svc.copy");
            Assert.False(_service.downloadFile(new UpDownRequest() { connectID = id, localFile = copy, remoteFile = "svc/a b.nc" }).Result.err);
            Assert.Equal("O7\nM30\n", File.ReadAllText(copy));
            // The new name has a leading slash while the old one has none; both forms refer to the
            // same folder.
            Assert.False(_service.rename(new RenameRequest() { connectID = id, oldName = "svc/a b.nc", newName = "/svc/c.nc" }).Result.err);
            Assert.False(_service.deleteFile(new DelFileRequese() { connectID = id, remoteFile = "svc/c.nc" }).Result.err);
            // sub goes first so that svc is empty when it is removed.
            Assert.False(_service.deleteDir(new DirRequest() { connectID = id, directory = "svc/sub" }).Result.err);
            Assert.False(_service.deleteDir(new DirRequest() { connectID = id, directory = "svc" }).Result.err);
            Assert.False(Directory.Exists(_peers.Path2("ftp", "svc")));

            Assert.False(_service.Disconnect(new DisconnRequest() { connectID = id }).Result.err);
            // Disconnect removes the id from Connects.
            Assert.False(FTPService.Instance.Connects.ContainsKey(id));
        }

        [Fact]
        public void AWrongPasswordCannotConnect()
        {
            // The connect error names the host it tried, scheme and port included.
            Assert.Equal("Cannot connect to FTP(ftp://127.0.0.1:" + Peers.FtpPort + ")", ConnectAs("wrong"));
        }

        [Fact]
        public void AnUnknownConnectionIsNamed()
        {
            // Every operation reports the same text for an unknown id, even when the rest of the
            // request is empty.
            const string expected = "Cannot find the connection: nobody";
            Assert.Equal(expected, _service.fileOrDirList(new DirRequest() { connectID = "nobody", directory = "/" }).Result.errMessage);
            Assert.Equal(expected, _service.createDir(new DirRequest() { connectID = "nobody", directory = "d" }).Result.errMessage);
            Assert.Equal(expected, _service.deleteDir(new DirRequest() { connectID = "nobody", directory = "d" }).Result.errMessage);
            Assert.Equal(expected, _service.uploadFile(new UpDownRequest() { connectID = "nobody" }).Result.errMessage);
            Assert.Equal(expected, _service.downloadFile(new UpDownRequest() { connectID = "nobody" }).Result.errMessage);
            Assert.Equal(expected, _service.rename(new RenameRequest() { connectID = "nobody" }).Result.errMessage);
            Assert.Equal(expected, _service.deleteFile(new DelFileRequese() { connectID = "nobody" }).Result.errMessage);
        }
    }
}
