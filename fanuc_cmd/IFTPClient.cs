using System.Collections.Generic;

namespace fanuc_cmd
{
    /// <summary>
    /// What the FANUC tools' clients offer. Each call records its result in isLastOperationOk and
    /// lastExceptMsg instead of throwing.
    /// </summary>
    public interface IFTPClient
    {
        bool isLastOperationOk { get; set; }
        string lastExceptMsg { get; set; }
        void download(string remoteFile, string localFile);
        void upload(string remoteFile, string localFile);
        void delete(string deleteFile);
        void deleteDir(string deleteFile);
        void rename(string currentFileNameAndPath, string newFileName);
        void createDirectory(string newDirectory);
        bool testConnection();
        List<LxDirInfo> directoryListDetailed(string directory);
    }

    /// <summary>
    /// The action a tool's command line asks for.
    /// </summary>
    public enum FtpClientApiType
    {
        None,
        fileOrDirList,
        uploadFile,
        downloadFile,
        deleteFile,
        deleteDir,
        createDir,
        rename,
        compareTwoFiles
    }

    /// <summary>
    /// One entry of a folder listing.
    /// </summary>
    public class LxDirInfo
    {
        public bool beDir { get; set; }
        public string AccessUser { get; set; }
        public string AccessGroup { get; set; }
        public string AccessOther { get; set; }
        public string AccessAlter { get; set; }
        public int LinkCount { get; set; }
        public string OwnerUser { get; set; }
        public string OwnerGroup { get; set; }
        public long FileSize { get; set; }
        public string Date { get; set; }
        public string FileOrDirName { get; set; }
        public string Remark { get; set; }
    }
}
