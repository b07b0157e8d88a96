/*
 * Hosts a JSON-over-HTTP service that performs FTP or SFTP operations for remote callers through
 * FtpClient. Connect tests the credentials with a throwaway client. On success it records a
 * ServConn under a new GUID in a dictionary reached through the FTPService.Instance singleton, and
 * returns the GUID as connectID. Every other operation looks that ID up, checks its state, opens a
 * fresh client from the stored settings for that call only and disposes it. The client's
 * isLastOperationOk and lastExceptMsg become err and errMessage. Disconnect removes the entry, and
 * each operation runs its work on a task from Task.Factory.StartNew.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using ftp_cmd;

namespace cnc_ftp
{
    /// <summary>
    /// One registered connection: the credentials from Connect plus an FtpClientConf built from
    /// them once and reused for every client opened for this connection. CreateTime holds UTC ticks
    /// at construction.
    /// </summary>
    public class ServConn
    {
        private FtpClientConf _conf;

        public bool IsSFTP { get; private set; }
        public string ConnectID { get; private set; }
        public string Username { get; private set; }
        public string Password { get; private set; }
        public string Host { get; private set; }
        public long CreateTime { get; private set; }
        /// <summary>
        /// Set to Connected by Connect before registration and to Disconnected by Disconnect;
        /// operations throw unless it is Connected.
        /// </summary>
        public FtpConnectState ConnectState { get; set; }
        public FtpClientConf FtpConf { get { return _conf; } }

        public ServConn(string connID, 
            string user, string pass, string host, bool isSFTP)
        {
            this.ConnectID = connID;
            this.Username = user;
            this.Password = pass;
            this.Host = host;
            this.IsSFTP = isSFTP;
            _conf = new FtpClientConf() { user = this.Username, pass = this.Password, host = this.Host };
            this.ConnectState = FtpConnectState.Disconnected;
            this.CreateTime = DateTime.UtcNow.Ticks;
        }
    }

    public class FTPService : IFTPService
    {
        private static object _lock = new object();
        private static volatile FTPService _instance = null;
        /// <summary>
        /// Registered connections keyed by connectID. It is concurrent so that handlers on
        /// different threads can add, look up and remove entries.
        /// </summary>
        private ConcurrentDictionary<string, ServConn> _connects;
        private ServiceHost _selfHost;

        /// <summary>
        /// Created lazily with double-checked locking; the field is volatile so a thread that skips
        /// the lock sees a fully built object. WCF builds its own FTPService objects from the type
        /// given in Start, each with its own empty _connects, so every handler goes through
        /// Instance.Connects to share one table.
        /// </summary>
        public static FTPService Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new FTPService();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Builds a new client for each operation, passing the SFTP flag to FtpClient as its second
        /// constructor argument; callers dispose the client with using.
        /// </summary>
        public IFTPClient _GetFtpClient(bool isSFTP, FtpClientConf conf)
        {
            IFTPClient ret = null;
            if (isSFTP)
            {
                ret = new FtpClient(conf, true);
            }
            else {
                ret = new FtpClient(conf, false);
            }
            return ret;
        }

        public FTPService()
        {
            _connects = new ConcurrentDictionary<string, ServConn>();
        }

        public ConcurrentDictionary<string, ServConn> Connects { get { return this._connects; } }

        /// <summary>
        /// An unknown connectID gives err with the ID in the message. Unlike the listing and file
        /// operations, this has no catch, so an exception from AssertFtpConnected or the client
        /// faults the returned task instead of becoming an err response.
        /// </summary>
        public async Task<BaseResponse> createDir(DirRequest req)
        {
            return await Task.Factory.StartNew<BaseResponse>(() =>
            {
                BaseResponse ret = new BaseResponse();
                ServConn serConn = null;
                if (FTPService.Instance.Connects.TryGetValue(req.connectID, out serConn))
                {
                    AssertFtpConnected(serConn);
                    using (var cli = _GetFtpClient(serConn.IsSFTP, serConn.FtpConf))
                    {
                        cli.createDirectory(req.directory);
                        if (!cli.isLastOperationOk)
                        {
                            ret.err = true;
                            ret.errMessage = cli.lastExceptMsg;
                        }
                    }
                }
                else {
                    ret.err = true;
                    ret.errMessage = "Cannot find the connection: " + req.connectID;
                }
                return ret;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Same flow and error handling as createDir, but it calls deleteDir on the client.
        /// </summary>
        public async Task<BaseResponse> deleteDir(DirRequest req)
        {
            return await Task.Factory.StartNew<BaseResponse>(() =>
            {
                BaseResponse ret = new BaseResponse();
                ServConn serConn = null;
                if (FTPService.Instance.Connects.TryGetValue(req.connectID, out serConn))
                {
                    AssertFtpConnected(serConn);
                    using (var cli = _GetFtpClient(serConn.IsSFTP, serConn.FtpConf))
                    {
                        cli.deleteDir(req.directory);
                        if (!cli.isLastOperationOk)
                        {
                            ret.err = true;
                            ret.errMessage = cli.lastExceptMsg;
                        }
                    }
                }
                else {
                    ret.err = true;
                    ret.errMessage = "Cannot find the connection: " + req.connectID;
                }
                return ret;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The credentials are checked with testConnection before anything is stored, so a failed
        /// test leaves no entry behind. On success, the password stays in memory in the ServConn
        /// for later calls.
        /// </summary>
        public async Task<ConnectResponse> Connect(ConnectRequest req)
        {
            return await Task.Factory.StartNew<ConnectResponse>(() =>
            {
                ConnectResponse response = new ConnectResponse();
                FtpClientConf conf = new FtpClientConf()
                {
                    host = req.host,
                    user = req.username,
                    pass = req.password
                };
                using (var cli = _GetFtpClient(req.isSFTP, conf))
                {
                    if (!cli.testConnection())
                    {
                        response.err = true;
                        response.errMessage = "Cannot connect to FTP(" + req.host + ")";
                    }
                    else
                    {
                        var serConn = new ServConn(Guid.NewGuid().ToString(), req.username, req.password, req.host, req.isSFTP);
                        serConn.ConnectState = FtpConnectState.Connected;
                        bool tryAddOk = false;
                        // Makes up to 7 TryAdd attempts, sleeping 40 ms after each failure:
                        // tryCon-- > 0 runs the body with 7, 6, and so on down to 1, so the worst
                        // case waits 280 ms before reporting busy. TryAdd returns false when the
                        // key is already present.
                        int tryCon = 7;
                        while (tryCon-- > 0)
                        {
                            if (FTPService.Instance.Connects.TryAdd(serConn.ConnectID, serConn))
                            {
                                tryAddOk = true;
                                break;
                            }
                            Thread.Sleep(40);
                        }
                        if (!tryAddOk)
                        {
                            response.err = true;
                            response.errMessage = "Service is busy. try again";
                        }
                        else
                        {
                            response.connectID = serConn.ConnectID;
                        }
                    }
                }
                return response;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// An unknown connectID is not an error: the response comes back with err false.
        /// </summary>
        public async Task<BaseResponse> Disconnect(DisconnRequest req)
        {
            return await Task.Factory.StartNew<BaseResponse>(() =>
            {
                BaseResponse rep = new BaseResponse();
                if (FTPService.Instance.Connects.ContainsKey(req.connectID))
                {
                    bool tryRemOk = false;
                    int tryCon = 7;
                    while (tryCon-- > 0)
                    {
                        ServConn oldOne = null;
                        // TryRemove fails if another call removed the ID after ContainsKey; then
                        // all 7 attempts fail and busy is reported. The removed entry is marked
                        // Disconnected, so code still holding that object sees it as disconnected.
                        if (FTPService.Instance.Connects.TryRemove(req.connectID, out oldOne))
                        {
                            oldOne.ConnectState = FtpConnectState.Disconnected;
                            tryRemOk = true;
                            break;
                        }
                        Thread.Sleep(40);
                    }
                    if (!tryRemOk)
                    {
                        rep.err = true;
                        rep.errMessage = "Service is busy. try again";
                    }
                }
                return rep;
            }).ConfigureAwait(false);
        }


        /// <summary>
        /// Throws with the host and user in the message; in operations that have a catch, this text
        /// becomes errMessage.
        /// </summary>
        private void AssertFtpConnected(ServConn connect)
        {
            if (connect.ConnectState != FtpConnectState.Connected)
            {
                throw new Exception("Ftp not connected. host:" + connect.Host +" user:" + connect.Username);
            }
        }

        /// <summary>
        /// Lists a directory with directoryListDetailed and sorts the names into directories and
        /// files; rawData is left unset. A null list or a failed client operation yields err with
        /// the client's message.
        /// </summary>
        public async Task<fileOrDirListResp> fileOrDirList(DirRequest req)
        {
            return await Task.Factory.StartNew<fileOrDirListResp>(() =>
            {
                fileOrDirListResp ret = new fileOrDirListResp();
                try
                {
                    ServConn serConn = null;
                    if (FTPService.Instance.Connects.TryGetValue(req.connectID, out serConn))
                    {
                        AssertFtpConnected(serConn);
                        using (var cli = _GetFtpClient(serConn.IsSFTP, serConn.FtpConf))
                        {
                            var strList = cli.directoryListDetailed(req.directory);
                            if (cli.isLastOperationOk && strList != null)
                            {
                                List<string> dirNameList = new List<string>();
                                List<string> fileNameList = new List<string>();
                                
                                for (int i = 0; i < strList.Length; i++)
                                {
                                    bool beDir = false;
                                    int markCounter = 0;
                                    // Splits on single spaces, so runs of spaces leave empty
                                    // fields; only non-empty fields count toward positions.
                                    var fieldArr = strList[i].Split(' ');
                                    if (fieldArr.Length > 0)
                                    {
                                        // A leading d marks a directory; every other line, links
                                        // included, is filed as a file.
                                        if (fieldArr[0].Length > 0 && fieldArr[0][0] == 'd')
                                            beDir = true;
                                        string remark = "";
                                        string remarkSp = "";
                                        int fieldCounter = 0;
                                        for (int j = 0; j < fieldArr.Length; j++ )
                                        {
                                            // The group is a listing line's fourth field; the size,
                                            // the date and then the name follow it.
                                            if (fieldArr[j].Length > 0)
                                                markCounter++;
                                            // From the group field on, fieldCounter counts
                                            // non-empty fields and stops at 6: group is 1, size is
                                            // 2 and the next three fields are 3 to 5, so the sixth
                                            // is the first word of the name. Every field after
                                            // that, empty ones included, is appended after a
                                            // single space, which restores runs of spaces inside a
                                            // name: fields a, "", b rebuild "a  b".
                                            if (markCounter >= 4)
                                            {
                                                if (fieldArr[j].Length > 0 && fieldCounter <= 5)
                                                    fieldCounter++;
                                                if (fieldCounter > 5)
                                                {
                                                    remark += remarkSp + fieldArr[j];
                                                    remarkSp = " ";
                                                }
                                            }
                                        }
                                        // Lines with fewer than nine non-empty fields, such as a
                                        // "total 12" header, leave remark empty and are dropped.
                                        if (remark.Length > 0)
                                        {
                                            if (beDir)
                                                dirNameList.Add(remark);
                                            else
                                                fileNameList.Add(remark);
                                        }
                                    }
                                }

                                ret.direcList = dirNameList.ToArray();
                                ret.fileList = fileNameList.ToArray();
                            }
                            else
                            {
                                ret.err = true;
                                ret.errMessage = cli.lastExceptMsg;
                            }
                        }
                    }
                    else
                    {
                        ret.err = true;
                        ret.errMessage = "Cannot find the connection: " + req.connectID;
                    }
                }
                catch (Exception e)
                {
                    // Any exception, including a failed state check, is returned as err with its
                    // message and logged.
                    ret.err = true;
                    ret.errMessage = e.Message;
                    WaLogger.Instance.Error(e.Message);
                }
                return ret;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The local file is checked before the client is called; a missing file gives err "File
        /// not exist" without any transfer attempt. The client's upload takes the remote path first
        /// and the local path second.
        /// </summary>
        public async Task<BaseResponse> uploadFile(UpDownRequest req)
        {
            return await Task.Factory.StartNew<BaseResponse>(() =>
            {
                BaseResponse ret = new BaseResponse();
                try
                {
                    ServConn serConn = null;
                    if (FTPService.Instance.Connects.TryGetValue(req.connectID, out serConn))
                    {
                        AssertFtpConnected(serConn);
                        using (var cli = _GetFtpClient(serConn.IsSFTP, serConn.FtpConf))
                        {
                            if (!File.Exists(req.localFile))
                            {
                                ret.err = true;
                                ret.errMessage = "File not exist";
                            }
                            else
                            {
                                cli.upload(req.remoteFile, req.localFile);
                                if (!cli.isLastOperationOk)
                                {
                                    ret.err = true;
                                    ret.errMessage = cli.lastExceptMsg;
                                }
                            }
                        }
                    }
                    else
                    {
                        ret.err = true;
                        ret.errMessage = "Cannot find the connection: " + req.connectID;
                    }
                }
                catch (Exception e)
                {
                    ret.err = true;
                    ret.errMessage = e.Message;
                    WaLogger.Instance.Error(e.Message);
                }
                return ret;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// After a download the client reports as successful, the local file must exist, otherwise
        /// err is set. A client error is kept as it is, and the existence check is then skipped.
        /// </summary>
        public async Task<BaseResponse> downloadFile(UpDownRequest req)
        {
            return await Task.Factory.StartNew<BaseResponse>(() =>
            {
                BaseResponse ret = new BaseResponse();
                try
                {
                    ServConn serConn = null;
                    if (FTPService.Instance.Connects.TryGetValue(req.connectID, out serConn))
                    {
                        AssertFtpConnected(serConn);
                        using (var cli = _GetFtpClient(serConn.IsSFTP, serConn.FtpConf))
                        {
                            cli.download(req.remoteFile, req.localFile);
                            if (!cli.isLastOperationOk) {
                                ret.err = true;
                                ret.errMessage = cli.lastExceptMsg;
                            }
                            if (!ret.err && !File.Exists(req.localFile))
                            {
                                ret.err = true;
                                ret.errMessage = "File not exist";
                            }
                        }
                    }
                    else
                    {
                        ret.err = true;
                        ret.errMessage = "Cannot find the connection: " + req.connectID;
                    }
                }
                catch (Exception e)
                {
                    ret.err = true;
                    ret.errMessage = e.Message;
                    WaLogger.Instance.Error(e.Message);
                }
                return ret;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Renames through the client; an unknown ID or a failed state check is returned as err
        /// rather than thrown.
        /// </summary>
        public async Task<BaseResponse> rename(RenameRequest req)
        {
            return await Task.Factory.StartNew<BaseResponse>(() =>
            {
                BaseResponse ret = new BaseResponse();
                try
                {
                    ServConn serConn = null;
                    if (FTPService.Instance.Connects.TryGetValue(req.connectID, out serConn))
                    {
                        AssertFtpConnected(serConn);
                        using (var cli = _GetFtpClient(serConn.IsSFTP, serConn.FtpConf))
                        {
                            cli.rename(req.oldName, req.newName);
                            if (!cli.isLastOperationOk) {
                                ret.err = true;
                                ret.errMessage = cli.lastExceptMsg;
                            }
                        }
                    }
                    else
                    {
                        ret.err = true;
                        ret.errMessage = "Cannot find the connection: " + req.connectID;
                    }
                }
                catch (Exception e)
                {
                    ret.err = true;
                    ret.errMessage = e.Message;
                    WaLogger.Instance.Error(e.Message);
                }
                return ret;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes req.remoteFile through the client, using the same lookup and error handling as
        /// rename.
        /// </summary>
        public async Task<BaseResponse> deleteFile(DelFileRequese req)
        {
            return await Task.Factory.StartNew<BaseResponse>(() =>
            {
                BaseResponse ret = new BaseResponse();
                try
                {
                    ServConn serConn = null;
                    if (FTPService.Instance.Connects.TryGetValue(req.connectID, out serConn))
                    {
                        AssertFtpConnected(serConn);
                        using (var cli = _GetFtpClient(serConn.IsSFTP, serConn.FtpConf))
                        {
                            cli.delete(req.remoteFile);
                            if (!cli.isLastOperationOk)
                            {
                                ret.err = true;
                                ret.errMessage = cli.lastExceptMsg;
                            }
                        }
                    }
                    else
                    {
                        ret.err = true;
                        ret.errMessage = "Cannot find the connection: " + req.connectID;
                    }
                }
                catch (Exception e)
                {
                    ret.err = true;
                    ret.errMessage = e.Message;
                    WaLogger.Instance.Error(e.Message);
                }
                return ret;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Opens a self-hosted WCF endpoint at serviceAddr. Any failure while building or opening
        /// the host is only logged, so the program keeps running without the service.
        /// </summary>
        public void Start(string serviceAddr)
        {
            try
            {
                WebHttpBinding binding = new WebHttpBinding();
                // The host creates service objects from the type, not from this instance, so any
                // state the handlers need is reached through Instance.
                this._selfHost = new ServiceHost(typeof(FTPService));
                ServiceEndpoint endpoint = this._selfHost.AddServiceEndpoint(typeof(IFTPService), binding, serviceAddr);
                endpoint.EndpointBehaviors.Add(new WebHttpBehavior());
                //如果没有设置WebHttpBehavior属性的情况下，终结点将采用Xml格式进行响应。此外，WebMessageBodyStyle的默认值是Bare
                WebHttpBehavior ep = endpoint.Behaviors.Find<WebHttpBehavior>();
                if (ep != null)
                {
                    // JSON is the default for outgoing messages, and bare bodies carry the objects
                    // without a wrapper element. Automatic format selection lets a request's
                    // Accept header or content type choose XML or JSON for the reply.
                    ep.DefaultOutgoingRequestFormat = WebMessageFormat.Json;
                    ep.DefaultOutgoingResponseFormat = WebMessageFormat.Json;
                    ep.DefaultBodyStyle = WebMessageBodyStyle.Bare;
                    ep.AutomaticFormatSelectionEnabled = true;
                }
                else
                {
                    var wHttpBH = new WebHttpBehavior();
                    wHttpBH.DefaultOutgoingRequestFormat = WebMessageFormat.Json;
                    wHttpBH.DefaultOutgoingResponseFormat = WebMessageFormat.Json;
                    wHttpBH.DefaultBodyStyle = WebMessageBodyStyle.Bare;
                    wHttpBH.AutomaticFormatSelectionEnabled = true;
                    endpoint.Behaviors.Add(wHttpBH);
                }

                this._selfHost.Open();
            }
            catch (Exception e)
            {
                WaLogger.Instance.Error(e.Message);
            }
        }
    }
}
