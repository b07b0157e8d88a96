/*
 * Turns FtpClient operations into tasks that return serializable result objects. Each method runs
 * its work through Task.Factory.StartNew, creates a new FtpClient for the shared config and calls
 * one operation. It then maps isLastOperationOk and lastExceptMsg onto err and errMessage. Because
 * every call has its own client, no failure state carries over between calls. Messages taken from
 * the client hold the full exception text, while exceptions caught here keep only their Message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Net.Sockets;

namespace fanuc_cmd
{
    public class FtpClientApi
    {
        private FanucConfig _config;
        public FtpClientApi(FanucConfig config)
        {
            this._config = config;
        }

        /// <summary>
        /// This method has no try block, unlike most others here. FtpClient catches its own
        /// failures, but an exception raised in this lambda itself, such as from a null req,
        /// surfaces from the awaited task instead of as an error response.
        /// </summary>
        public async Task<BaseResponse> createDir(DirRequest req)
        {
            return await Task.Factory.StartNew(() =>
            {
                BaseResponse res = new BaseResponse();
                FtpClient client = new FtpClient(_config);
                client.createDirectory(req.directory);
                if (!client.isLastOperationOk)
                {
                    res.err = true;
                    res.errMessage = client.lastExceptMsg;
                }
                return res;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Like createDir, this has no try block of its own and relies on FtpClient reporting
        /// failure through its flag.
        /// </summary>
        public async Task<BaseResponse> deleteDir(DirRequest req)
        {
            return await Task.Factory.StartNew(() =>
            {
                BaseResponse res = new BaseResponse();
                FtpClient client = new FtpClient(_config);
                client.deleteDir(req.directory);
                if (!client.isLastOperationOk)
                {
                    res.err = true;
                    res.errMessage = client.lastExceptMsg;
                }
                return res;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Splits the listing by beDir into direcList and fileList, keeping the listing order, and
        /// also returns the raw LxDirInfo entries. When the listing fails, all three arrays stay
        /// null.
        /// </summary>
        public async Task<fileOrDirListResp> fileOrDirList(DirRequest req)
        {
            return await Task.Factory.StartNew(() =>
            {
                fileOrDirListResp res = new fileOrDirListResp();
                try
                {
                    FtpClient client = new FtpClient(_config);
                    var list = client.directoryListDetailed(req.directory);
                    if (client.isLastOperationOk && list != null)
                    {
                        List<string> direcList = new List<string>();
                        List<string> fileList = new List<string>();
                        foreach (var item in list)
                        {
                            if (item.beDir)
                            {
                                direcList.Add(item.FileOrDirName);
                            }
                            else
                            {
                                fileList.Add(item.FileOrDirName);
                            }
                        }
                        res.direcList = direcList.ToArray();
                        res.fileList = fileList.ToArray();
                        res.rawData = list.ToArray();
                    }
                    else
                    {
                        // The client's message is used here because directoryListDetailed catches
                        // its own exceptions and only sets the flag.
                        res.err = true;
                        res.errMessage = client.lastExceptMsg;
                    }
                }
                catch (Exception ex)
                {
                    res.err = true;
                    res.errMessage = ex.Message;
                    WaLogger.Instance.Error(ex.Message);
                }
                return res;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The local file is checked before any request, so a missing file yields "File not exist"
        /// without a connection.
        /// </summary>
        public async Task<BaseResponse> uploadFile(UpDownRequest req)
        {
            return await Task.Factory.StartNew(() =>
            {
                BaseResponse res = new BaseResponse();
                try
                {
                    FtpClient client = new FtpClient(_config);
                    if (!File.Exists(req.localFile))
                    {
                        res.err = true;
                        res.errMessage = "File not exist";
                        return res;
                    }
                    client.upload(req.remoteFile, req.localFile);
                    if (!client.isLastOperationOk)
                    {
                        res.err = true;
                        res.errMessage = client.lastExceptMsg;
                    }
                }
                catch (Exception ex)
                {
                    res.err = true;
                    res.errMessage = ex.Message;
                    WaLogger.Instance.Error(ex.Message);
                }
                return res;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// After a reported success, the local file's existence is checked, so a download that left
        /// no file still ends as an error.
        /// </summary>
        public async Task<BaseResponse> downloadFile(UpDownRequest req)
        {
            return await Task.Factory.StartNew(() =>
            {
                BaseResponse res = new BaseResponse();
                try
                {
                    FtpClient client = new FtpClient(_config);
                    client.download(req.remoteFile, req.localFile);
                    if (!client.isLastOperationOk)
                    {
                        res.err = true;
                        res.errMessage = client.lastExceptMsg;
                    }
                    // The err test keeps the client's own message from being replaced by the
                    // generic one.
                    if (!res.err && !File.Exists(req.localFile))
                    {
                        res.err = true;
                        res.errMessage = "File not exist";
                    }
                }
                catch (Exception ex)
                {
                    res.err = true;
                    res.errMessage = ex.Message;
                    WaLogger.Instance.Error(ex.Message);
                }
                return res;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// FtpClient.rename always reports failure, so this always returns err set to true.
        /// </summary>
        public async Task<BaseResponse> rename(RenameRequest req)
        {
            return await Task.Factory.StartNew(() =>
            {
                BaseResponse res = new BaseResponse();
                try
                {
                    FtpClient client = new FtpClient(_config);
                    client.rename(req.oldName, req.newName);
                    if (!client.isLastOperationOk)
                    {
                        res.err = true;
                        res.errMessage = client.lastExceptMsg;
                    }
                }
                catch (Exception ex)
                {
                    res.err = true;
                    res.errMessage = ex.Message;
                    WaLogger.Instance.Error(ex.Message);
                }
                return res;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes one remote program; the path is split into folder and name inside
        /// FtpClient.delete.
        /// </summary>
        public async Task<BaseResponse> deleteFile(DelFileRequese req)
        {
            return await Task.Factory.StartNew(() =>
            {
                BaseResponse res = new BaseResponse();
                try
                {
                    FtpClient client = new FtpClient(_config);
                    client.delete(req.remoteFile);
                    if (!client.isLastOperationOk)
                    {
                        res.err = true;
                        res.errMessage = client.lastExceptMsg;
                    }
                }
                catch (Exception ex)
                {
                    res.err = true;
                    res.errMessage = ex.Message;
                    WaLogger.Instance.Error(ex.Message);
                }
                return res;
            }).ConfigureAwait(false);
        }

    }
}
