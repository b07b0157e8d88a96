/*
 * Offers each FTP operation as an async call that takes a request object and returns a response
 * carrying err and errMessage. Each call runs on a task-pool thread, creates a new IFTPClient from
 * the request's isSFTP flag and getConf(), runs one operation, copies isLastOperationOk and
 * lastExceptMsg into the response, and disposes the client. All calls except createDir and
 * deleteDir also catch other exceptions into the response. fileOrDirList parses the detailed
 * listing with the one LxDirParser into directory names, file names and parsed entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using fanuc_cmd;

namespace ftp_cmd
{
    public class FtpClientApi
    {
        /// <summary>
        /// Created once and reused by every fileOrDirList call on this instance.
        /// </summary>
        LxDirParser _dirParser = null;
        public FtpClientApi()
        {
            _dirParser = new LxDirParser();
        }
        /// <summary>
        /// 根据条件获取一个可供操作的ftp/sftp客户端
        /// </summary>
        /// <param name="isSFTP"></param>
        /// <param name="conf"></param>
        /// <returns></returns>
        public IFTPClient _GetFtpClient(bool isSFTP, FtpClientConf conf)
        {
            // Both branches build an FtpClient; isSFTP only decides the useSSL argument, which
            // sets EnableSsl on every request.
            IFTPClient _ftpClient = null;
            if (isSFTP)
            {
                _ftpClient = new FtpClient(conf, true);
            }
            else
            {
                _ftpClient = new FtpClient(conf, false);
            }
            return _ftpClient;
        }


        /// <summary>
        /// StartNew keeps the blocking FtpWebRequest calls off the caller's thread, and
        /// ConfigureAwait(false) lets the await resume on any thread. There is no try here, so an
        /// exception from getConf or client construction faults the returned task instead of
        /// setting resp.err.
        /// </summary>
        public async Task<BaseResponse> createDir(DirRequest req)
        {
            return await Task.Factory.StartNew(() =>
            {
                BaseResponse resp = new BaseResponse();
                // Disposing closes any stream or response the operation left open, even when it
                // failed.
                using (IFTPClient ftp = _GetFtpClient(req.isSFTP, req.getConf()))
                {
                    ftp.createDirectory(req.directory);
                    if (!ftp.isLastOperationOk)
                    {
                        resp.err = true;
                        resp.errMessage = ftp.lastExceptMsg;
                    }
                }
                return resp;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// As in createDir, a failed command shows in the response, but an exception outside the
        /// command faults the task.
        /// </summary>
        public async Task<BaseResponse> deleteDir(DirRequest req)
        {
            return await Task.Factory.StartNew(() =>
            {
                BaseResponse resp = new BaseResponse();
                using (IFTPClient ftp = _GetFtpClient(req.isSFTP, req.getConf()))
                {
                    ftp.deleteDir(req.directory);
                    if (!ftp.isLastOperationOk)
                    {
                        resp.err = true;
                        resp.errMessage = ftp.lastExceptMsg;
                    }
                }
                return resp;
            }).ConfigureAwait(false);
        }

        public async Task<fileOrDirListResp> fileOrDirList(DirRequest req)
        {
            return await Task.Factory.StartNew(() =>
            {
                fileOrDirListResp resp = new fileOrDirListResp();
                try
                {
                    using (IFTPClient ftp = _GetFtpClient(req.isSFTP, req.getConf()))
                    {
                        // Holds one LIST line per element plus a trailing empty element. An empty
                        // directory gives { "" } with isLastOperationOk true, so the result is
                        // empty arrays with err false.
                        string[] listDetail = ftp.directoryListDetailed(req.directory);
                        // A failed listing skips parsing and reports the client's exception text.
                        if (ftp.isLastOperationOk && listDetail != null)
                        {
                            List<string> direcList = new List<string>();
                            List<string> fileList = new List<string>();
                            List<LxDirInfo> lxDirList = new List<LxDirInfo>();
                            for (int i = 0; i < listDetail.Length; i++)
                            {
                                // Blank entries, including the empty element after the last "|",
                                // are skipped before parsing.
                                var line = listDetail[i].Trim();
                                if (line.Length == 0)
                                { continue; }
                                // beDir decides which name list gets the entry. Every parsed line
                                // also goes into rawData, in listing order.
                                var dirInfo = _dirParser.Parse(line);
                                if (dirInfo.beDir)
                                {
                                    direcList.Add(dirInfo.FileOrDirName);
                                }
                                else
                                {
                                    fileList.Add(dirInfo.FileOrDirName);
                                }
                                lxDirList.Add(dirInfo);
                            }
                            resp.direcList = direcList.ToArray();
                            resp.fileList = fileList.ToArray();
                            resp.rawData = lxDirList.ToArray();
                        }
                        else
                        {
                            resp.err = true;
                            resp.errMessage = ftp.lastExceptMsg;
                        }
                    }
                }
                catch (Exception e) { resp.err = true; resp.errMessage = e.Message; WaLogger.Instance.Error(e.Message); }
                // Returned as a value; the catch above covers failures in getConf, client
                // construction, parsing and disposal.
                return resp;
            }).ConfigureAwait(false);
        }


        public async Task<BaseResponse> uploadFile(UpDownRequest req)
        {
            return await Task.Factory.StartNew(() =>
            {
                BaseResponse resp = new BaseResponse();
                try
                {
                    using (IFTPClient ftp = _GetFtpClient(req.isSFTP, req.getConf()))
                    {
                        // The file's existence is checked before connecting, so a missing file is
                        // answered "File not exist".
                        if (!File.Exists(req.localFile))
                        {
                            resp.err = true;
                            resp.errMessage = "File not exist";
                        }
                        else
                        {
                            // Reached only when the local file exists, so a missing file never
                            // causes a connection.
                            ftp.upload(req.remoteFile, req.localFile);
                            if (!ftp.isLastOperationOk)
                            {
                                resp.err = true;
                                resp.errMessage = ftp.lastExceptMsg;
                            }
                        }
                    }
                }
                catch (Exception e) { resp.err = true; resp.errMessage = e.Message; WaLogger.Instance.Error(e.Message); }
                return resp;
            }).ConfigureAwait(false);
        }

        public async Task<BaseResponse> downloadFile(UpDownRequest req)
        {
            return await Task.Factory.StartNew(() =>
            {
                BaseResponse resp = new BaseResponse();
                try
                {
                    using (IFTPClient ftp = _GetFtpClient(req.isSFTP, req.getConf()))
                    {
                        ftp.download(req.remoteFile, req.localFile);
                        if (!ftp.isLastOperationOk)
                        {
                            resp.err = true;
                            resp.errMessage = ftp.lastExceptMsg;
                        }
                        // The local file is checked only when the transfer reported no error, so
                        // an FTP error message is not replaced by "File not exist".
                        if (!resp.err && !File.Exists(req.localFile))
                        {
                            resp.err = true;
                            resp.errMessage = "File not exist";
                        }
                    }
                }
                catch (Exception e) { resp.err = true; resp.errMessage = e.Message; WaLogger.Instance.Error(e.Message); }
                return resp;
            }).ConfigureAwait(false);
        }

        public async Task<BaseResponse> rename(RenameRequest req)
        {
            return await Task.Factory.StartNew(() =>
            {
                BaseResponse resp = new BaseResponse();
                try
                {
                    using (IFTPClient ftp = _GetFtpClient(req.isSFTP, req.getConf()))
                    {
                        // oldName is appended to host after "/", while newName goes unchanged into
                        // RenameTo.
                        ftp.rename(req.oldName, req.newName);
                        if (!ftp.isLastOperationOk)
                        {
                            resp.err = true;
                            resp.errMessage = ftp.lastExceptMsg;
                        }
                    }
                }
                catch (Exception e) { resp.err = true; resp.errMessage = e.Message; WaLogger.Instance.Error(e.Message); }
                return resp;
            }).ConfigureAwait(false);
        }

        public async Task<BaseResponse> deleteFile(DelFileRequese req)
        {
            return await Task.Factory.StartNew(() =>
            {
                BaseResponse resp = new BaseResponse();
                try
                {
                    using (IFTPClient ftp = _GetFtpClient(req.isSFTP, req.getConf()))
                    {
                        // Sends DELE for the remote path; a directory path goes through deleteDir
                        // instead.
                        ftp.delete(req.remoteFile);
                        if (!ftp.isLastOperationOk)
                        {
                            resp.err = true;
                            resp.errMessage = ftp.lastExceptMsg;
                        }
                    }
                }
                catch (Exception e) { resp.err = true; resp.errMessage = e.Message; WaLogger.Instance.Error(e.Message); }
                return resp;
            }).ConfigureAwait(false);
        }

    }
}
