/*
 * Carries out file operations on a FANUC control through FocasWrapper, and serves as the
 * IFTPClient used by FtpClientApi. Each operation first sets isLastOperationOk to true. It splits
 * the remote path into a directory, which is resolved against _config.Root by _getPath, and a file
 * name. It then calls Init and Connect with the configured IP and Port, makes one native call, and
 * ends with Free. Failures are thrown inside the method and caught there, so callers learn of them
 * through isLastOperationOk and lastExceptMsg, not through exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using fanuc_cmd;

namespace fanuc_dri_cmd
{
    /// <summary>
    /// 使用FocasWrapper.dll 操作FANUC机床的NC文件
    /// </summary>
    public class FtpClient : IFTPClient
    {
        private FanucConfig _config;
        /// <summary>
        /// Outcome of the most recent call on this instance, reset to true at the start of each
        /// operation.
        /// </summary>
        public bool isLastOperationOk { get; set; }
        /// <summary>
        /// Full exception text, stack trace included, of the last failure; a later success leaves
        /// it unchanged.
        /// </summary>
        public string lastExceptMsg { get; set; }

        public FtpClient(FanucConfig config)
        {
            this._config = config;
        }
        private bool _debug()
        {
            return Program.debugFile;
        }
        /// <summary>
        /// 将NC文件放入指定文件夹内
        /// 根目录为_config.Root
        /// </summary>
        /// <param name="remoteFile">FANUC机床NC文件路径</param>
        /// <param name="localFile">下载目标路径</param>
        public void download(string remoteFile, string localFile)
        {
            isLastOperationOk = true;
            try
            {
                // The last '/' is used if there is one, even when a '\' comes after it; '\' is
                // searched only when there is no '/'.
                int localIndex = localFile.LastIndexOf("/");
                if (localIndex < 0) { localIndex = localFile.LastIndexOf("\\"); }
                int remoteIndex = remoteFile.LastIndexOf("/");
                if (remoteIndex < 0) { remoteIndex = remoteFile.LastIndexOf("\\"); }
                // With no separator the whole path is the file name, and remoteDir becomes "/",
                // which _getPath reduces to Root alone.
                if (remoteIndex < 0) { remoteIndex = 0; }
                string destLocalDir = localIndex >= 0 ? localFile.Substring(0, localIndex) + "/" : "";
                string remoteDir = remoteFile.Substring(0, remoteIndex) + "/";
                // Example: remoteFile "prog/O1234" gives remoteIndex 4, remoteDir "prog/" and
                // remoteFilename "O1234". With localFile "C:\out\X", the file is saved as
                // "C:\out/O1234": the remote name is kept, and the local name is ignored.
                string remoteFilename = remoteFile.Substring(remoteIndex).TrimStart('/', '\\');
                FocasWrapper.Init(_config.IP, (uint)_config.Port);
                int conn = FocasWrapper.Connect();
                if (conn != 0)
                {
                    if (destLocalDir.Length > 0)
                    {
                        // Creates any missing folders on the local path before the native call
                        // writes the file.
                        Directory.CreateDirectory(destLocalDir);
                    }
                    // A non-zero return is the control's error code.
                    int ret = FocasWrapper.DownloadNC(_getPath(remoteDir) + remoteFilename, destLocalDir + remoteFilename);
                    if (ret != 0)
                    {
                        throw new Exception("Cannot download " + remoteFile + ", error " + ret);
                    }
                }
                else
                {
                    throw new Exception("Cannot connect to " + _config.IP);
                }
            }
            catch (Exception e)
            {
                isLastOperationOk = false;
                lastExceptMsg = e.ToString();
                WaLogger.Instance.Error(lastExceptMsg);
            }
            finally
            {
                FocasWrapper.Free();
            }
        }

        /// <summary>
        /// Drops one leading separator and joins the rest to Root with nothing between them. For
        /// example, Root "A/" and path "/prog/" give "A/prog/", so the separator between the two
        /// must come from Root.
        /// </summary>
        private string _getPath(string path)
        {
            if (path.Length > 0)
            {
                if (path[0] == '/' || path[0] == '\\')
                {
                    path = path.Substring(1);
                }
            }
            return _config.Root + path;
        }

        /// <summary>
        /// 上传本地文件到机床内
        /// 根目录为_config.Root
        /// </summary>
        public void upload(string remoteFile, string localFile)
        {
            isLastOperationOk = true;
            try
            {
                // Checked before connecting, so a missing local file never opens a connection.
                if (!File.Exists(localFile))
                {
                    throw new Exception("The file " + localFile + " dose not exist");
                }
                int remoteIndex = remoteFile.LastIndexOf("/");
                if (remoteIndex < 0) { remoteIndex = remoteFile.LastIndexOf("\\"); }
                if (remoteIndex < 0) { remoteIndex = 0; }
                // Only the directory part of remoteFile is passed on; its file-name part is not
                // used.
                var remoteDir = remoteFile.Substring(0, remoteIndex) + "/";

                FocasWrapper.Init(_config.IP, (uint)_config.Port);
                int conn = FocasWrapper.Connect();
                if (conn != 0)
                {
                    // A non-zero return is the control's error code.
                    int ret = FocasWrapper.UploadNC(localFile, _getPath(remoteDir));
                    if (ret != 0)
                    {
                        throw new Exception("Cannot upload " + localFile + ", error " + ret);
                    }
                }
                else
                {
                    throw new Exception("Cannot connect to " + _config.IP);
                }
            }
            catch (Exception e)
            {
                isLastOperationOk = false;
                lastExceptMsg = e.ToString();
                WaLogger.Instance.Error(lastExceptMsg);
            }
            finally
            {
                FocasWrapper.Free();
            }
        }

        /// <summary>
        /// 删除单个文件
        /// 根目录为_config.Root
        /// </summary>
        public void delete(string deleteFile)
        {
            isLastOperationOk = true;
            try
            {
                int remoteIndex = deleteFile.LastIndexOf("/");
                if (remoteIndex < 0) { remoteIndex = deleteFile.LastIndexOf("\\"); }
                if (remoteIndex < 0) { remoteIndex = 0; }
                var remoteDir = deleteFile.Substring(0, remoteIndex) + "/";
                // Same split as in download; the native delete gets Root, the directory and the
                // file name joined.
                var remoteFilename = deleteFile.Substring(remoteIndex).TrimStart('/', '\\');
                FocasWrapper.Init(_config.IP, (uint)_config.Port);
                int conn = FocasWrapper.Connect();
                if (conn != 0)
                {
                    // A non-zero return is the control's error code.
                    int ret = FocasWrapper.MNCDel(_getPath(remoteDir) + remoteFilename);
                    if (ret != 0)
                    {
                        throw new Exception("Cannot delete " + deleteFile + ", error " + ret);
                    }
                }
                else
                {
                    throw new Exception("Cannot connect to " + _config.IP);
                }
            }
            catch (Exception e)
            {
                isLastOperationOk = false;
                lastExceptMsg = e.ToString();
                WaLogger.Instance.Error(lastExceptMsg);

            }
            finally
            {
                FocasWrapper.Free();
            }
        }

        /// <summary>
        /// 删除文件夹
        /// FANUC 机床不支持
        /// </summary>
        public void deleteDir(string deleteFile)
        {
            isLastOperationOk = true;
            try
            {
                throw new Exception("FANUC does not support this feature");
            }
            catch (Exception e)
            {
                isLastOperationOk = false;
                lastExceptMsg = e.ToString();
                WaLogger.Instance.Error(lastExceptMsg);
            }
        }

        /// <summary>
        /// 重命名文件/文件夹
        /// FANUC 机床不支持
        /// </summary>
        public void rename(string currentFileNameAndPath, string newFileName)
        {
            isLastOperationOk = true;
            try
            {
                throw new Exception("FANUC does not support this feature");
            }
            catch (Exception e)
            {
                isLastOperationOk = false;
                lastExceptMsg = e.ToString();
                WaLogger.Instance.Error(lastExceptMsg);
            }
        }

        /// <summary>
        /// 新建文件夹
        /// FANUC 机床不支持
        /// </summary>
        public void createDirectory(string newDirectory)
        {
            isLastOperationOk = true;
            try
            {
                throw new Exception("FANUC does not support this feature");
            }
            catch (Exception e)
            {
                isLastOperationOk = false;
                lastExceptMsg = e.ToString();
                WaLogger.Instance.Error(e.ToString());
            }
        }

        /// <summary>
        /// 测试连接
        /// </summary>
        public bool testConnection()
        {
            return true;
        }

        /// <summary>
        /// 获取目录文件/文件夹详细数据
        /// 根目录为_config.Root
        /// </summary>
        public List<LxDirInfo> directoryListDetailed(string directory)
        {
            isLastOperationOk = true;
            var res = new List<LxDirInfo>();
            try
            {
                FocasWrapper.Init(_config.IP, (uint)_config.Port);
                int conn = FocasWrapper.Connect();
                if (conn != 0)
                {
                    int count = FocasWrapper.ListNCProgram(_getPath(directory));
                    // One 255-character buffer is reused for every field; each call overwrites it,
                    // so each value is copied out with ToString before the next call.
                    StringBuilder buff = new StringBuilder(255);
                    for (int i = 0; i < count; ++i)
                    {
                        FocasWrapper.MNCTime(i, buff, buff.Capacity);
                        string time = buff.ToString();
                        FocasWrapper.MNCName(i, buff, buff.Capacity);
                        string prog_name = buff.ToString();
                        FocasWrapper.MNCRmk(i, buff, buff.Capacity);
                        string prog_remark = buff.ToString();
                        var isdir = FocasWrapper.MNCIsDir(i) == 1;
                        FocasWrapper.MNCSize(i, buff, buff.Capacity);
                        string prog_size = buff.ToString();
                        long prog_size_long = 0;
                        // A size that does not parse as a long is recorded as 0.
                        long.TryParse(prog_size, out prog_size_long);
                        res.Add(new LxDirInfo()
                        {
                            FileOrDirName = prog_name,
                            FileSize = prog_size_long,
                            Date = time,
                            Remark = prog_remark,
                            beDir = isdir
                        });
                    }
                }
                else
                {
                    throw new Exception("Cannot connect to " + _config.IP);
                }
            }
            catch (Exception e)
            {
                isLastOperationOk = false;
                lastExceptMsg = e.ToString();
                WaLogger.Instance.Error(e.ToString());
            }
            finally
            {
                FocasWrapper.Free();
            }
            return res;
        }
    }
}
