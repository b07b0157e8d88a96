using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using NDesk.Options;
using fanuc_cmd;

namespace fanuc_dri_cmd
{
    /// <summary>
    /// Entry point: the options of runtime_cmd without -t. Output is one JSON line per run, and
    /// errors go to the log.
    /// </summary>
    static class Program
    {
        public static bool debugFile = false;

        [STAThread]
        static void Main(string[] args)
        {
            string root = "";
            string connectStr = null;
            bool show_help = false;
            FtpClientApiType action = FtpClientApiType.None;
            string para = "";

            // Only the part of -c after '@' is used, as host:port. -s is ignored.
            OptionSet cmdParser = new OptionSet() {
                { "a|root=", "root path of the NC programs", v => root = v },
                { "c|config=", "{uri}=username:password@host:port", v => connectStr = v },
                { "s|ssl", "ignored.", v => { } },
                { "l|list=", "list {\"directory\"}", v => { action = FtpClientApiType.fileOrDirList; para = v; } },
                { "u|upload=", "upload {\"localFile,remoteFile\"}.", v => { action = FtpClientApiType.uploadFile; para = v; } },
                { "x|download=", "download {\"localFile,remoteFile\"}.", v => { action = FtpClientApiType.downloadFile; para = v; } },
                { "d|deleteFile=", "delete {\"remoteFile\"}.", v => { action = FtpClientApiType.deleteFile; para = v; } },
                { "e|deleteDir=", "delete {\"directory\"}.", v => { action = FtpClientApiType.deleteDir; para = v; } },
                { "f|createDir=", "create {\"directory\"}.", v => { action = FtpClientApiType.createDir; para = v; } },
                { "r|rename=", "rename {\"oldname,newname\"}.", v => { action = FtpClientApiType.rename; para = v; } },
                { "o|debugFile", "debug to file", v => debugFile = true },
                { "h|help", "show this message and exit", v => show_help = true },
            };

            if (!Util.isInstallSCADA())
            {
                MessageBox.Show("Please install WebAccess(Node) first!");
                return;
            }

            List<string> extra;
            try
            {
                extra = cmdParser.Parse(args);
            }
            catch (OptionException e)
            {
                WaLogger.Instance.Error(e.Message);
                return;
            }
            if (extra.Count > 0)
            {
                WaLogger.Instance.Error("Invalid parameters: {0}", string.Join(",", extra));
            }
            if (show_help || extra.Count > 0)
            {
                fanuc_cmd.Program.ShowHelp(cmdParser);
                return;
            }

            var config = new FanucConfig() { Root = root };
            if (!string.IsNullOrEmpty(connectStr))
            {
                var sp = connectStr.Trim().Split('@');
                if (sp.Length > 1)
                {
                    config.SetHost(sp[1]);
                }
            }

            // None prints nothing.
            var res = Run(new FtpClientApi(config), config, action, para);
            if (res != null)
            {
                Util.ConsoleWrite(new JavaScriptSerializer().Serialize(res));
            }
        }

        static object Run(FtpClientApi clientApi, FanucConfig config, FtpClientApiType action, string para)
        {
            if (action == FtpClientApiType.None)
            {
                return null;
            }
            // The split is on every comma; the order is local first, then remote.
            var fps = para.Split(',');
            if ((action == FtpClientApiType.uploadFile || action == FtpClientApiType.downloadFile || action == FtpClientApiType.rename) && fps.Length < 2)
            {
                var msg = "(" + action + ") wrong parameters :" + para;
                WaLogger.Instance.Error(msg);
                return new BaseResponse() { err = true, errMessage = msg };
            }
            if (!config.Ok())
            {
                return new BaseResponse() { err = true, errMessage = "wrong connection string" };
            }
            switch (action)
            {
                case FtpClientApiType.fileOrDirList:
                    return clientApi.fileOrDirList(new DirRequest() { directory = para }).Result;
                case FtpClientApiType.createDir:
                    return clientApi.createDir(new DirRequest() { directory = para }).Result;
                case FtpClientApiType.deleteDir:
                    return clientApi.deleteDir(new DirRequest() { directory = para }).Result;
                case FtpClientApiType.uploadFile:
                    return clientApi.uploadFile(new UpDownRequest() { localFile = fps[0].Trim(), remoteFile = fps[1].Trim() }).Result;
                case FtpClientApiType.downloadFile:
                    return clientApi.downloadFile(new UpDownRequest() { localFile = fps[0].Trim(), remoteFile = fps[1].Trim() }).Result;
                case FtpClientApiType.rename:
                    return clientApi.rename(new RenameRequest() { oldName = fps[0].Trim(), newName = fps[1].Trim() }).Result;
                default:
                    return clientApi.deleteFile(new DelFileRequese() { remoteFile = para }).Result;
            }
        }
    }
}
