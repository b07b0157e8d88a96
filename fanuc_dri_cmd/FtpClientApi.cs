/*
 * Exposes FtpClient's file operations as async methods that return response models. Each method
 * runs on a Task.Factory.StartNew task, builds a new FtpClient from the shared _config, and turns
 * isLastOperationOk and lastExceptMsg into err and errMessage. Because every call opens and frees
 * its own native connection, calls share no connection state. ConfigureAwait(false) keeps the
 * continuation off the caller's context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using fanuc_cmd;

namespace fanuc_dri_cmd
{
    public class FtpClientApi
    {
        private FanucConfig _config;
        public FtpClientApi(FanucConfig config)
        {
            this._config = config;
        }

        /// <summary>
        /// 异步：新建文件夹
        /// FANUC 机床不支持
        /// </summary>
        public async Task<BaseResponse> createDir(DirRequest req)
        {
            return await Task.Factory.StartNew<BaseResponse>(() =>
            {
                BaseResponse resModel = new BaseResponse();
                FtpClient client = new FtpClient(_config);
                client.createDirectory(req.directory);
                if (!client.isLastOperationOk)
                {
                    resModel.err = true;
                    resModel.errMessage = client.lastExceptMsg;
                }
                return resModel;
            })
            .ConfigureAwait(false);
        }

        /// <summary>
        /// 异步：删除文件夹
        /// FANUC 机床不支持
        /// </summary>
        public async Task<BaseResponse> deleteDir(DirRequest req)
        {
            return await Task.Factory.StartNew<BaseResponse>(() =>
            {
                BaseResponse resModel = new BaseResponse();
                FtpClient client = new FtpClient(_config);
                client.deleteDir(req.directory);
                if (!client.isLastOperationOk)
                {
                    resModel.err = true;
                    resModel.errMessage = client.lastExceptMsg;
                }
                return resModel;
            })
            .ConfigureAwait(false);
        }

        /// <summary>
        /// 异步：获取目录下文件/文件夹列表
        /// </summary>
        public async Task<fileOrDirListResp> fileOrDirList(DirRequest req)
        {
            return await Task.Factory.StartNew<fileOrDirListResp>(() =>
            {
                fileOrDirListResp resModel = new fileOrDirListResp();
                try
                {
                    FtpClient client = new FtpClient(_config);
                    var data = client.directoryListDetailed(req.directory);
                    // On failure, errMessage holds the client's full exception text, stack trace
                    // included. The outer catch stores only e.Message.
                    if (client.isLastOperationOk && data != null)
                    {
                        List<string> direc = new List<string>();
                        List<string> file = new List<string>();
                        foreach (LxDirInfo fData in data)
                        {
                            if (fData.beDir)
                            {
                                direc.Add(fData.FileOrDirName);
                            }
                            else
                            {
                                file.Add(fData.FileOrDirName);
                            }
                        }
                        resModel.direcList = direc.ToArray();
                        resModel.fileList = file.ToArray();
                        resModel.rawData = data.ToArray();
                    }
                    else
                    {
                        resModel.err = true;
                        resModel.errMessage = client.lastExceptMsg;
                    }
                }
                catch (Exception e)
                {
                    resModel.err = true;
                    resModel.errMessage = e.Message;
                    WaLogger.Instance.Error(e.Message);
                }
                return resModel;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// 异步：上传单个文件
        /// remoteFile:根目录为_config.Root
        /// </summary>
        public async Task<BaseResponse> uploadFile(UpDownRequest req)
        {

            return await Task.Factory.StartNew<BaseResponse>(() =>
            {
                BaseResponse resModel = new BaseResponse();

                try
                {
                    FtpClient client = new FtpClient(_config);
                    if (!File.Exists(req.localFile))
                    {
                        resModel.err = true;
                        resModel.errMessage = "File not exist";
                    }
                    else
                    {
                        client.upload(req.remoteFile, req.localFile);
                        if (!client.isLastOperationOk)
                        {
                            resModel.err = true;
                            resModel.errMessage = client.lastExceptMsg;
                        }
                    }
                }
                catch (Exception e)
                {
                    resModel.err = true;
                    resModel.errMessage = e.Message;
                    WaLogger.Instance.Error(e.Message);
                }
                return resModel;
            })
            .ConfigureAwait(false);
        }

        /// <summary>
        /// 异步：下载单个文件
        /// remoteFile:根目录为_config.Root
        /// </summary>
        public async Task<BaseResponse> downloadFile(UpDownRequest req)
        {
            return await Task.Factory.StartNew<BaseResponse>(() =>
            {
                BaseResponse resModel = new BaseResponse();
                try
                {
                    FtpClient client = new FtpClient(_config);
                    client.download(req.remoteFile, req.localFile);
                    if (!client.isLastOperationOk)
                    {
                        resModel.err = true;
                        resModel.errMessage = client.lastExceptMsg;
                    }
                    // The check passes only when localFile ends in the same name as the remote
                    // file, because that is the name the client saves under.
                    if (!resModel.err && !File.Exists(req.localFile))
                    {
                        resModel.err = true;
                        resModel.errMessage = "File not exist";
                    }
                }
                catch (Exception e)
                {
                    resModel.err = true;
                    resModel.errMessage = e.Message;
                    WaLogger.Instance.Error(e.Message);
                }
                return resModel;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// 异步：重命名文件或文件夹名
        /// FANUC 机床不支持
        /// </summary>
        public async Task<BaseResponse> rename(RenameRequest req)
        {
            return await Task.Factory.StartNew<BaseResponse>(() =>
            {
                BaseResponse resModel = new BaseResponse();
                try
                {
                    FtpClient client = new FtpClient(_config);
                    client.rename(req.oldName, req.newName);
                    if (!client.isLastOperationOk)
                    {
                        resModel.err = true;
                        resModel.errMessage = client.lastExceptMsg;
                    }
                }
                catch (Exception e)
                {
                    resModel.err = true;
                    resModel.errMessage = e.Message;
                    WaLogger.Instance.Error(e.Message);
                }
                return resModel;
            })
            .ConfigureAwait(false);
        }

        /// <summary>
        /// 异步：删除文件
        /// </summary>
        public async Task<BaseResponse> deleteFile(DelFileRequese req)
        {
            return await Task.Factory.StartNew<BaseResponse>(() =>
            {
                BaseResponse resModel = new BaseResponse();
                try
                {
                    FtpClient client = new FtpClient(_config);
                    client.delete(req.remoteFile);
                    if (!client.isLastOperationOk)
                    {
                        resModel.err = true;
                        resModel.errMessage = client.lastExceptMsg;
                    }
                }
                catch (Exception e)
                {
                    resModel.err = true;
                    resModel.errMessage = e.Message;
                    WaLogger.Instance.Error(e.Message);
                }
                return resModel;
            })
            .ConfigureAwait(false);
        }
    }
}
