using System;

namespace ftp_cmd
{
    /// <summary>
    /// What FtpClient offers. Each call records its result in isLastOperationOk and lastExceptMsg
    /// instead of throwing.
    /// </summary>
    public interface IFTPClient : IDisposable
    {
        bool isLastOperationOk { get; set; }
        string lastExceptMsg { get; set; }
        void download(string remoteFile, string localFile);
        void upload(string remoteFile, string localFile);
        void delete(string deleteFile);
        void deleteDir(string deleteFile);
        void rename(string currentFileNameAndPath, string newFileName);
        void createDirectory(string newDirectory);
        string getFileCreatedDateTime(string fileName);
        bool testConnection();
        string getFileSize(string fileName);
        string[] directoryListSimple(string directory);
        string[] directoryListDetailed(string directory);
    }

    /// <summary>
    /// Where and as whom to connect. host carries the scheme and the port ("ftp://host:21"), since
    /// FtpClient builds its URIs as host + "/" + path. cnc_ftp's site list also hands on the
    /// site's protocol (the index of its tool) and root path in it.
    /// </summary>
    public class FtpClientConf
    {
        public string host;
        public string user;
        public string pass;
        public int protocol;
        public string rootPath;
    }
}
