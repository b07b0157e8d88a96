using System.Collections.Generic;
using System.Windows.Forms;
using NDesk.Options;

namespace fanuc_cmd
{
    /// <summary>
    /// The command line of fanuc_dri_cmd and ftp_cmd: -c, the actions, -o and -h, as runtime_cmd
    /// reads them. A tool adds its own options to Options before Parse.
    /// </summary>
    public class ToolArgs
    {
        public string connectStr;
        public FtpClientApiType action = FtpClientApiType.None;
        public string para = "";
        public bool debugFile;
        private bool _showHelp;
        public readonly OptionSet Options;

        public ToolArgs()
        {
            Options = new OptionSet() {
                { "c|config=", "{uri}=username:password@host:port", v => connectStr = v },
                { "l|list=", "list {\"directory\"}", v => { action = FtpClientApiType.fileOrDirList; para = v; } },
                { "u|upload=", "upload {\"localFile,remoteFile\"}.", v => { action = FtpClientApiType.uploadFile; para = v; } },
                { "x|download=", "download {\"localFile,remoteFile\"}.", v => { action = FtpClientApiType.downloadFile; para = v; } },
                { "d|deleteFile=", "delete {\"remoteFile\"}.", v => { action = FtpClientApiType.deleteFile; para = v; } },
                { "e|deleteDir=", "delete {\"directory\"}.", v => { action = FtpClientApiType.deleteDir; para = v; } },
                { "f|createDir=", "create {\"directory\"}.", v => { action = FtpClientApiType.createDir; para = v; } },
                { "r|rename=", "rename {\"oldname,newname\"}.", v => { action = FtpClientApiType.rename; para = v; } },
                { "o|debugFile", "debug to file", v => debugFile = true },
                { "h|help", "show this message and exit", v => _showHelp = true },
            };
        }

        /// <summary>
        /// False when the tool must stop: the SCADA node is missing, an option is malformed, or
        /// the help was asked for or an argument was not understood (the help is shown then).
        /// </summary>
        public bool Parse(string[] args)
        {
            if (!Util.isInstallSCADA())
            {
                MessageBox.Show("Please install WebAccess(Node) first!");
                return false;
            }
            List<string> extra;
            try
            {
                extra = Options.Parse(args);
            }
            catch (OptionException e)
            {
                WaLogger.Instance.Error(e.Message);
                return false;
            }
            if (extra.Count > 0)
            {
                WaLogger.Instance.Error("Invalid parameters: {0}", string.Join(",", extra));
            }
            if (_showHelp || extra.Count > 0)
            {
                Program.ShowHelp(Options);
                return false;
            }
            return true;
        }

        /// <summary>
        /// para split on every comma: local first, then remote, or old name, then new name.
        /// </summary>
        public string[] Pair()
        {
            return para.Split(',');
        }

        /// <summary>
        /// The answer to an upload, download or rename whose para has no second part; null
        /// otherwise.
        /// </summary>
        public BaseResponse WrongParameters()
        {
            if ((action == FtpClientApiType.uploadFile || action == FtpClientApiType.downloadFile || action == FtpClientApiType.rename) && Pair().Length < 2)
            {
                var msg = "(" + action + ") wrong parameters :" + para;
                WaLogger.Instance.Error(msg);
                return new BaseResponse() { err = true, errMessage = msg };
            }
            return null;
        }
    }
}
