/*
 * Runs one FTP command per method call through FtpWebRequest: download, upload, delete, rename,
 * make or remove a directory, read a file's size or timestamp, list a directory, or probe the
 * connection. Each call builds a new request from host, "/" and a path, applies the same
 * credential, binary, mode, keep-alive, timeout and TLS settings, then reads or writes the data
 * stream and closes what it opened. Most methods do not throw: they set isLastOperationOk to true,
 * catch any exception, set it to false, keep the exception text in lastExceptMsg and log it, so
 * callers check those two properties after each call. The request, response and stream fields hold
 * the latest call's objects, so Dispose can release whatever an interrupted call left open.
 */
using System;
using System.IO;
using System.Net;

namespace ftp_cmd
{
    /// <summary>
    /// Used for FTP and SFTP
    /// </summary>
    public class FtpClient : IFTPClient, IDisposable
    {
        /// <summary>
        /// FTP server will use buffer
        /// </summary>
        int bufferSize = 2048;
        /// <summary>
        /// ftp/sftp server host,not include protocol
        /// </summary>
        private string host;
        /// <summary>
        /// Taken from the configuration; _getNetworkCredential rewrites these fields in place each
        /// time a request is built.
        /// </summary>
        private string user;
        private string pass;

        /// <summary>
        /// <para>PASV FTP Passive Mode</para>
        /// <para>PORT FTP Active Mode</para>
        /// </summary>
        private bool _modeUsePassive;

        /// <summary>
        /// Shared by every method and overwritten on each call. A call that finishes normally sets
        /// ftpRequest to null, while ftpResponse and ftpStream keep pointing at objects that are
        /// already closed. After an exception, they still reference whatever was open, and Dispose
        /// closes those.
        /// </summary>
        FtpWebRequest ftpRequest;
        FtpWebResponse ftpResponse;
        Stream ftpStream;

        /// <summary>
        /// FTP request will use keep alive connection
        /// </summary>
        private bool _keepAlive = true;

        /// <summary>
        /// if true,will use encrypted ftp,aka sftp
        /// </summary>
        private bool _useSSL;
        /// <summary>
        /// FTP request timeout in milliseconds
        /// </summary>
        private int _requestTimeout = 3000;

        /// <param name="conf"></param>
        /// <param name="useSSL">if true,will use encrypted ftp,aka sftp</param>
        public FtpClient(FtpClientConf conf, bool useSSL = false)
        {
            // Only host, user and pass are copied from conf, and a null conf throws
            // NullReferenceException here.
            this.host = conf.host;
            this.user = conf.user;
            this.pass = conf.pass;
            // Decides EnableSsl for every request this instance builds, which turns on TLS for the
            // FTP connection.
            _useSSL = useSSL;
        }
        /// <summary>
        /// 是否打印调试信息
        /// </summary>
        /// <returns></returns>
        private bool _debug()
        {
            // Reads the static Program.debugFile on every call, so a change to it takes effect for
            // the next listing.
            return Program.debugFile;
        }

        /// <summary>
        /// Null or empty user and pass become empty strings, and a user that is empty after
        /// trimming becomes "anonymous". For example, user null with pass null gives anonymous with
        /// an empty password, and user "  " also gives anonymous. The fields keep the normalised
        /// values for later requests.
        /// </summary>
        private ICredentials _getNetworkCredential()
        {
            if (string.IsNullOrEmpty(user))
            { user = ""; }
            if (string.IsNullOrEmpty(pass))
            { pass = ""; }
            if (user.Trim().Length == 0)
            { user = "anonymous"; }
            return new NetworkCredential(user, pass);
        }
        /// <summary>
        /// 最后一条ftp命令是否成功
        /// </summary>
        public bool isLastOperationOk { get; set; }
        /// <summary>
        /// 最后一条ftp命令如果不成功,记录的异常信息
        /// </summary>
        public string lastExceptMsg { get; set; }
        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="remoteFile">远程的文件名字</param>
        /// <param name="localFile">本地存储的文件名字</param>
        public void download(string remoteFile, string localFile)
        {
            // Reset first, so the flag describes only this call; either catch below clears it.
            isLastOperationOk = true;
            try
            {
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + remoteFile);
                ftpRequest.Credentials = _getNetworkCredential();
                // Binary transfer sends bytes unchanged, so no line-ending conversion happens.
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = _modeUsePassive;
                ftpRequest.KeepAlive = _keepAlive;
                ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                // 3000 ms bounds the wait in GetResponse. Reads from the data stream fall under
                // ReadWriteTimeout, which is left at its default.
                ftpRequest.Timeout = _requestTimeout;
                ftpRequest.EnableSsl = _useSSL;
                // A missing remote file or a rejected login throws here, before any local file is
                // created, so a failed request leaves the local path untouched.
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpStream = ftpResponse.GetResponseStream();
                // FileMode.Create truncates an existing local file of that name or creates a new
                // one.
                FileStream localFileStream = new FileStream(localFile, FileMode.Create);
                //将文件以字节序列写入本地文件中
                byte[] byteBuffer = new byte[bufferSize];
                // The inner catch lets the Close calls below still run after a failure
                // mid-transfer. The partial local file then stays on disk and isLastOperationOk is
                // false.
                try
                {
                    // Read returns 0 only at the end of the stream, and any positive count is
                    // written as is. A 5000-byte file could arrive as reads of 2048, 2048 and 904.
                    int bytesRead = ftpStream.Read(byteBuffer, 0, bufferSize);
                    while (bytesRead > 0)
                    {
                        localFileStream.Write(byteBuffer, 0, bytesRead);
                        bytesRead = ftpStream.Read(byteBuffer, 0, bufferSize);
                    }
                }
                catch (Exception ex) { isLastOperationOk = false; lastExceptMsg = ex.ToString(); WaLogger.Instance.Error(lastExceptMsg); }
                // Closed in this order: local file, data stream, then the response that ends the
                // exchange.
                localFileStream.Close();
                ftpStream.Close();
                ftpResponse.Close();
                // Nulling the request tells Dispose there is nothing left to Abort.
                ftpRequest = null;
            }
            catch (Exception ex) { isLastOperationOk = false; lastExceptMsg = ex.ToString(); WaLogger.Instance.Error(lastExceptMsg); }
            return;
        }
        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="remoteFile">远程的文件名字</param>
        /// <param name="localFile">本地的文件</param>
        public void upload(string remoteFile, string localFile)
        {
            isLastOperationOk = true;
            try
            {
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + remoteFile);
                ftpRequest.Credentials = _getNetworkCredential();
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = _modeUsePassive;
                ftpRequest.KeepAlive = _keepAlive;
                ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;
                ftpRequest.Timeout = _requestTimeout;
                ftpRequest.EnableSsl = _useSSL;
                // The local file is opened first, so a missing one fails before the server is asked
                // to store anything, and closed however the transfer ends. Bytes are read from the
                // start until Read returns 0.
                using FileStream localFileStream = new FileStream(localFile, FileMode.Open);
                // For an upload, the response is never read. Closing ftpStream is what completes
                // the transfer.
                ftpStream = ftpRequest.GetRequestStream();
                //将文件以字节序列写入本地文件中
                byte[] byteBuffer = new byte[bufferSize];
                // The first chunk is read outside the inner try, so a local read failure here goes
                // to the outer catch. The loop then writes each chunk and reads the next one until
                // Read returns 0.
                int bytesSent = localFileStream.Read(byteBuffer, 0, bufferSize);
                try
                {
                    while (bytesSent != 0)
                    {
                        ftpStream.Write(byteBuffer, 0, bytesSent);
                        bytesSent = localFileStream.Read(byteBuffer, 0, bufferSize);
                    }
                }
                catch (Exception ex) { isLastOperationOk = false; lastExceptMsg = ex.ToString(); WaLogger.Instance.Error(lastExceptMsg); }
                // Execution reaches these closes even when a write failed inside the inner try.
                // The using declaration disposes localFileStream again when the block ends.
                localFileStream.Close();
                ftpStream.Close();
                ftpRequest = null;
            }
            catch (Exception ex) { isLastOperationOk = false; lastExceptMsg = ex.ToString(); WaLogger.Instance.Error(lastExceptMsg); }
            return;
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="deleteFile">要删除的文件名字</param>
        public void delete(string deleteFile)
        {
            isLastOperationOk = true;
            try
            {
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + deleteFile);
                ftpRequest.Credentials = _getNetworkCredential();
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = _modeUsePassive;
                ftpRequest.KeepAlive = _keepAlive;
                // DELE opens no data connection. GetResponse returns when the server replies and
                // throws a WebException on an error reply.
                ftpRequest.Method = WebRequestMethods.Ftp.DeleteFile;
                ftpRequest.Timeout = _requestTimeout;
                ftpRequest.EnableSsl = _useSSL;
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpResponse.Close();
                ftpRequest = null;
            }
            catch (Exception ex) { isLastOperationOk = false; lastExceptMsg = ex.ToString(); WaLogger.Instance.Error(lastExceptMsg); }
            return;
        }
        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="deleteFile">要删除的文件夹名字</param>
        public void deleteDir(string deleteFile)
        {
            isLastOperationOk = true;
            try
            {
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + deleteFile);
                ftpRequest.Credentials = _getNetworkCredential();
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = _modeUsePassive;
                ftpRequest.KeepAlive = _keepAlive;
                // RMD. Any error reply from the server reaches the catch as a WebException.
                ftpRequest.Method = WebRequestMethods.Ftp.RemoveDirectory;
                ftpRequest.Timeout = _requestTimeout;
                ftpRequest.EnableSsl = _useSSL;
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpResponse.Close();
                ftpRequest = null;
            }
            catch (Exception ex) { isLastOperationOk = false; lastExceptMsg = ex.ToString(); WaLogger.Instance.Error(lastExceptMsg); }
        }
        /// <summary>
        /// 重命名文件
        /// </summary>
        /// <param name="currentFileNameAndPath">当前的文件名字</param>
        /// <param name="newFileName">重命名的名字</param>
        public void rename(string currentFileNameAndPath, string newFileName)
        {
            isLastOperationOk = true;
            try
            {
                // Only the current path is appended to host; the new name below is not.
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + currentFileNameAndPath);
                ftpRequest.Credentials = _getNetworkCredential();
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = _modeUsePassive;
                ftpRequest.KeepAlive = _keepAlive;
                ftpRequest.Method = WebRequestMethods.Ftp.Rename;
                // Passed exactly as given, without host or a "/" prefix.
                ftpRequest.RenameTo = newFileName;
                ftpRequest.Timeout = _requestTimeout;
                ftpRequest.EnableSsl = _useSSL;
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpResponse.Close();
                ftpRequest = null;
            }
            catch (Exception ex) { isLastOperationOk = false; lastExceptMsg = ex.ToString(); WaLogger.Instance.Error(lastExceptMsg); }
            return;
        }
        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="newDirectory">要创建的目录名字</param>
        public void createDirectory(string newDirectory)
        {
            isLastOperationOk = true;
            try
            {
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + newDirectory);
                ftpRequest.Credentials = _getNetworkCredential();
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = _modeUsePassive;
                ftpRequest.KeepAlive = _keepAlive;
                // MKD for the path built above. An error reply from the server ends in the catch
                // with isLastOperationOk false.
                ftpRequest.Method = WebRequestMethods.Ftp.MakeDirectory;
                ftpRequest.Timeout = _requestTimeout;
                ftpRequest.EnableSsl = _useSSL;
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpResponse.Close();
                ftpRequest = null;
            }
            catch (Exception ex)
            {
                isLastOperationOk = false;
                lastExceptMsg = ex.ToString();
                // Logs the same text that lastExceptMsg stores.
                WaLogger.Instance.Error(ex.ToString());
            }
            return;
        }
        /// <summary>
        /// 获取文件日期
        /// </summary>
        /// <param name="fileName">文件名字</param>
        /// <returns></returns>
        public string getFileCreatedDateTime(string fileName)
        {
            isLastOperationOk = true;
            try
            {
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + fileName);
                ftpRequest.Credentials = _getNetworkCredential();
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = _modeUsePassive;
                ftpRequest.KeepAlive = _keepAlive;
                // The server reports the file's last-modified time, and FtpWebResponse exposes it
                // as LastModified.
                ftpRequest.Method = WebRequestMethods.Ftp.GetDateTimestamp;
                ftpRequest.Timeout = _requestTimeout;
                ftpRequest.EnableSsl = _useSSL;
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpStream = ftpResponse.GetResponseStream();
                // The reply's timestamp is in LastModified; the data stream carries nothing.
                StreamReader ftpReader = new StreamReader(ftpStream);
                string fileInfo = null;
                // DateTime.ToString formats with the current culture, so the returned text depends
                // on the machine's locale settings.
                try { fileInfo = ftpResponse.LastModified.ToString(); }
                catch (Exception ex) { isLastOperationOk = false; lastExceptMsg = ex.ToString(); WaLogger.Instance.Error(ex.ToString()); }
                ftpReader.Close();
                ftpStream.Close();
                ftpResponse.Close();
                ftpRequest = null;
                // Null only if formatting threw in the inner catch.
                return fileInfo;
            }
            catch (Exception ex) { isLastOperationOk = false; lastExceptMsg = ex.ToString(); WaLogger.Instance.Error(ex.ToString()); }
            // Reached only through the outer catch, so "" means failure, which isLastOperationOk
            // also shows.
            return "";
        }

        /// <summary>
        /// Lists the server root with LIST and returns true when a reply arrives without an
        /// exception. Unlike the other methods, it leaves isLastOperationOk and lastExceptMsg
        /// unchanged and logs only the exception's Message.
        /// </summary>
        public bool testConnection()
        {
            try
            {
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/");
                ftpRequest.Credentials = _getNetworkCredential();
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = _modeUsePassive;
                // Keep-alive is off for the probe, so its connection is closed after the reply
                // instead of kept for reuse.
                ftpRequest.KeepAlive = false;
                ftpRequest.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                ftpRequest.Timeout = _requestTimeout;
                ftpRequest.EnableSsl = _useSSL;
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                // The listing body is never read; a successful reply is enough.
                ftpResponse.Close();
                ftpRequest = null;
            }
            catch (Exception ex)
            {
                WaLogger.Instance.Error(ex.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 获取文件大小
        /// </summary>
        /// <param name="fileName">文件名字</param>
        /// <returns></returns>
        public string getFileSize(string fileName)
        {
            isLastOperationOk = true;
            try
            {
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + fileName);
                ftpRequest.Credentials = _getNetworkCredential();
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = _modeUsePassive;
                ftpRequest.KeepAlive = _keepAlive;
                // SIZE. FtpWebResponse puts the reported byte count in ContentLength.
                ftpRequest.Method = WebRequestMethods.Ftp.GetFileSize;
                ftpRequest.Timeout = _requestTimeout;
                ftpRequest.EnableSsl = _useSSL;
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpStream = ftpResponse.GetResponseStream();
                StreamReader ftpReader = new StreamReader(ftpStream);
                string fileInfo = null;
                // The reply's size is in ContentLength; the data stream carries nothing.
                try { fileInfo = ftpResponse.ContentLength.ToString(); }
                catch (Exception ex) { isLastOperationOk = false; lastExceptMsg = ex.ToString(); WaLogger.Instance.Error(ex.ToString()); }
                ftpReader.Close();
                ftpStream.Close();
                ftpResponse.Close();
                ftpRequest = null;
                // Returns the count as decimal text, e.g. "5000". ContentLength is -1 when no size
                // is known, which gives "-1".
                return fileInfo;
            }
            catch (Exception ex) { isLastOperationOk = false; lastExceptMsg = ex.ToString(); WaLogger.Instance.Error(ex.ToString()); }
            return "";
        }

        /// <param name="directory"></param>
        /// <returns></returns>
        public string[] directoryListSimple(string directory)
        {
            isLastOperationOk = true;
            try
            {
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + directory);
                ftpRequest.Credentials = _getNetworkCredential();
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = _modeUsePassive;
                ftpRequest.KeepAlive = _keepAlive;
                ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                ftpRequest.Timeout = _requestTimeout;
                ftpRequest.EnableSsl = _useSSL;
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpStream = ftpResponse.GetResponseStream();
                StreamReader ftpReader = new StreamReader(ftpStream);
                string directoryRaw = null;
                try
                {
                    // Peek returns -1 at the end of the stream, and ReadLine drops each line's
                    // CR/LF.
                    while (ftpReader.Peek() != -1)
                    {
                        // directoryRaw starts as null, and null concatenated with a string acts as
                        // empty, so the first line gets no prefix.
                        directoryRaw += ftpReader.ReadLine() + "|";
                    }
                }
                catch (Exception ex) { isLastOperationOk = false; lastExceptMsg = ex.ToString(); WaLogger.Instance.Error(ex.ToString()); }
                // If reading failed partway, the lines read so far are still returned below, with
                // isLastOperationOk false.
                ftpReader.Close();
                ftpStream.Close();
                ftpResponse.Close();
                ftpRequest = null;
                // Null means no line was read. The method then returns { "" } while
                // isLastOperationOk can still be true.
                if (directoryRaw != null)
                {
                    // Logs the whole "|"-joined listing only when Program.debugFile is on.
                    if (_debug())
                    { WaLogger.Instance.Debug(directoryRaw); }
                    try
                    { return directoryRaw.Split("|".ToCharArray()); }
                    catch (Exception ex) { isLastOperationOk = false; lastExceptMsg = ex.ToString(); WaLogger.Instance.Error(ex.ToString()); }
                }
            }
            catch (Exception ex) { isLastOperationOk = false; lastExceptMsg = ex.ToString(); WaLogger.Instance.Error(ex.ToString()); }
            return new string[] { "" };
        }
        /// <param name="directory"></param>
        /// <returns></returns>
        public string[] directoryListDetailed(string directory)
        {
            isLastOperationOk = true;
            try
            {
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + "/" + directory);
                ftpRequest.Credentials = _getNetworkCredential();
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = _modeUsePassive;
                ftpRequest.KeepAlive = _keepAlive;
                ftpRequest.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                ftpRequest.Timeout = _requestTimeout;
                ftpRequest.EnableSsl = _useSSL;
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpStream = ftpResponse.GetResponseStream();
                StreamReader ftpReader = new StreamReader(ftpStream);
                string directoryRaw = null;
                try
                {
                    while (ftpReader.Peek() != -1)
                    {
                        directoryRaw += ftpReader.ReadLine() + "|";
                    }
                }
                catch (Exception ex) { isLastOperationOk = false; lastExceptMsg = ex.ToString(); WaLogger.Instance.Error(ex.ToString()); }
                ftpReader.Close();
                ftpStream.Close();
                ftpResponse.Close();
                ftpRequest = null;
                if (directoryRaw != null)
                {
                    if (_debug())
                    { WaLogger.Instance.Debug(directoryRaw); }
                    try
                    { return directoryRaw.Split("|".ToCharArray()); }
                    catch (Exception ex) { isLastOperationOk = false; lastExceptMsg = ex.ToString(); WaLogger.Instance.Error(ex.ToString()); }
                }
            }
            catch (Exception ex) { isLastOperationOk = false; lastExceptMsg = ex.ToString(); WaLogger.Instance.Error(ex.ToString()); }
            return new string[] { "" };
        }

        /// <summary>
        /// Releases what the last call left open: it closes the stream, then the response, then
        /// aborts a request that is still referenced. Each step has its own try, so one failure
        /// does not stop the next, and failures are only logged as warnings.
        /// </summary>
        public void Dispose()
        {
            try { if (ftpStream != null) { ftpStream.Close(); } }
            catch (Exception e) { WaLogger.Instance.Warn(e.Message); }
            try { if (ftpResponse != null) { ftpResponse.Close(); } }
            catch (Exception e) { WaLogger.Instance.Warn(e.Message); }
            try { if (ftpRequest != null) { ftpRequest.Abort(); } }
            catch (Exception e) { WaLogger.Instance.Warn(e.Message); }

            ftpRequest = null;
        }
    }
}
