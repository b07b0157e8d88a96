/*
 * Command-line entry point. It parses NDesk options into one action and its parameter, then builds
 * a FanucConfig whose Root comes from the device type or -a and whose IP and Port come from -c. It
 * runs the matching FtpClientApi call, blocks on its Result, and writes the response as JSON
 * through Util.ConsoleWrite. It exits with a message box when Util.isInstallSCADA returns false,
 * and parse errors and leftover arguments end it without JSON output. The file also defines the
 * request types, which carry the config checked by Ok, and the response types, which carry err,
 * errMessage and per-action data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Web;
using System.Web.Script.Serialization;
using System.IO;
using NDesk.Options; //install-package Options
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace fanuc_cmd
{
    public static class Program
    {
        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool AttachConsole(int dwProcessId);

        private const int ATTACH_PARENT_PROCESS = -1;

        /// <summary>
        /// These entries share their index with DEFALT_ROOT_PATH. The range check in Main uses
        /// DEFALT_ROOT_PATH.Length, so both arrays must keep the same number of entries, or
        /// DescriptDeviceType[type] can go out of range.
        /// </summary>
        static string[] DescriptDeviceType = new string[] { "CNC Runtime Fanuc", "CNC Runtime Mitsubishi", "CNC Runtime Heidenhain iTNC530", "CNC Runtime Heidehhain TNC640", "CNC Runtime Siemens OPC UA" };
        /// <summary>
        /// Holds the default Root for each device type 0 to 4; -a replaces it.
        /// </summary>
        public static string[] DEFALT_ROOT_PATH = new string[] { @"//CNC_MEM/", @"//CNC_MEM/", @"TNC:\demo\", @"TNC:\nc_prog\demo\", @"/nckfs/_N_MPF_DIR" };
        /// <summary>
        /// Set by -o and read by FtpClient.
        /// </summary>
        public static bool debugFile = false;

        [STAThread]
        static void Main(string[] args)
        {

            // ATTACH_PARENT_PROCESS attaches to the console of the process that started this one,
            // so console output can reach it. The result is ignored, so a launch without a parent
            // console carries on.
            AttachConsole(ATTACH_PARENT_PROCESS);


            int type = 0;
            string connectStr = null;
            bool show_help = false;
            // Each action option overwrites action and para, so when several are given, only the
            // last one parsed runs. With none, the switch prints nothing.
            FtpClientApiType action = FtpClientApiType.None;
            string para = "";
            List<string> ignorePara = new List<string>();
            string defaultRootPath = "";

            // Only the part of -c after '@' is used, as host:port. -s is collected and ignored.
            OptionSet cmdParser = new OptionSet() {
                { "a|root=", "default root path", v => defaultRootPath = v },
                { "t|type=", "runtime device type", (int v) => type = v },
                { "c|config=", "{uri}=username:password@ftp.xyz.com:21",v=>connectStr=v },
                { "s|ssl", "with ssl.",v=>ignorePara.Add(v) },
                //ftp like functions
                { "l|list=", "list {\"directory\"}",v=>{action=FtpClientApiType.fileOrDirList;para=v;} }, 
                { "u|upload=", "upload {\"localFile,remoteFile\"}.",v=>{action=FtpClientApiType.uploadFile;para=v;} },
                { "x|download=", "download {\"localFile,remoteFile\"}.",v=>{action=FtpClientApiType.downloadFile;para=v;} },
                { "d|deleteFile=", "delete {\"remoteFile\"}.",v=>{action=FtpClientApiType.deleteFile;para=v;} },
                { "e|deleteDir=", "delete {\"directory\"}.",v=>{action=FtpClientApiType.deleteDir;para=v;} },
                { "f|createDir=", "create {\"directory\"}.",v=>{action=FtpClientApiType.createDir;para=v;} },
                { "r|rename=", "rename {\"oldname,newname\"}.",v=>{action=FtpClientApiType.rename;para=v;} },
                //other function
                { "p|compare=", "compare {\"localfile1,localfile2\"}.",v=>{action=FtpClientApiType.compareTwoFiles;para=v;} },
                { "o|debugFile",  "debug to file",v=>debugFile=true},
                { "h|help",  "show this message and exit", 
                   v => show_help = true },
            };

            // This check runs before the arguments are parsed, so even -h needs it to pass.
            if (!Util.isInstallSCADA())
            {
                MessageBox.Show("Please install WebAccess(Node) first!");
                return;
            }


            List<string> extra;
            try
            {
                // Parse returns the arguments it did not consume. Each is logged here and later
                // stops the program with the help text, unless -h was also given.
                extra = cmdParser.Parse(args);

                foreach (string item in extra)
                {
                    WaLogger.Instance.Error("unrecognized option: {0}", item);
                }

            }
            catch (OptionException e)
            {
                // An OptionException, for example from a non-integer -t or an option missing its
                // value, ends the program with a log entry only and nothing on the console.
                string message = "greet: " + e.Message + Environment.NewLine +
                                  "Try `greet --help' for more information." + Environment.NewLine;
                WaLogger.Instance.Error(message);
                return;
            }



            if (show_help)
            {
                ShowHelp(cmdParser);
                return;
            }
            if (extra.Count > 0)
            {
                WaLogger.Instance.Error("Invalid parameters: {0}", string.Join(",", extra.ToArray()));
                ShowHelp(cmdParser);
                return;
            }

            var config = new FanucConfig();

            // A -t outside the list falls back to the first device.
            if (type < 0 || type >= DEFALT_ROOT_PATH.Length)
            {
                type = 0;
            }

            // Example: -t 2 gives the root "TNC:\demo\", while -t 7 is reset to 0 and gives
            // "//CNC_MEM/".
            config.Root = DEFALT_ROOT_PATH[type];
            if (!string.IsNullOrEmpty(defaultRootPath) && defaultRootPath.Length > 0)
            {
                config.Root = defaultRootPath;
            }

            WaLogger.Instance.Debug("runtime_cmd type=" + DescriptDeviceType[type] + " root=" + config.Root);



            if (!string.IsNullOrEmpty(connectStr) && connectStr.Trim().Length > 0)
            {
                var sp = connectStr.Trim().Split(new char[] { '@' });
                if (sp.Length > 1)
                {
                    config.SetHost(sp[1]);
                }
            }

            var jser = new JavaScriptSerializer();

            FtpClientApi clientApi = new FtpClientApi(config);



            switch (action)
            {
                case FtpClientApiType.createDir:
                    {
                        var req = new DirRequest();
                        // trySetConn fails only when config.Ok() is false, and then a fixed "wrong
                        // connection string" response is printed instead of calling the API.
                        if (req.trySetConn(config))
                        {
                            req.directory = para;
                            Util.ConsoleWrite(jser.Serialize(clientApi.createDir(req).Result));
                        }
                        else
                        {
                            Util.ConsoleWrite(jser.Serialize(new BaseResponse() { err = true, errMessage = "wrong connection string" }));
                        }
                    }
                    break;
                case FtpClientApiType.deleteDir:
                    {
                        var req = new DirRequest();
                        if (req.trySetConn(config))
                        {
                            req.directory = para;
                            Util.ConsoleWrite(jser.Serialize(clientApi.deleteDir(req).Result));
                        }
                        else
                        {
                            Util.ConsoleWrite(jser.Serialize(new BaseResponse() { err = true, errMessage = "wrong connection string" }));
                        }
                    }
                    break;
                case FtpClientApiType.fileOrDirList:
                    {
                        var req = new DirRequest();
                        if (req.trySetConn(config))
                        {
                            req.directory = para;
                            Util.ConsoleWrite(jser.Serialize(clientApi.fileOrDirList(req).Result));
                        }
                        else
                        {
                            Util.ConsoleWrite(jser.Serialize(new BaseResponse() { err = true, errMessage = "wrong connection string" }));
                        }
                    }
                    break;
                case FtpClientApiType.uploadFile:
                    {
                        // The local file comes first and the remote file second, as in
                        // "C:\nc\O0001.txt,O0001". Parts after a second comma are ignored, so a
                        // comma inside a path splits it.
                        var fps = para.Split(new char[] { ',' });
                        if (fps.Length < 2)
                        {
                            var msg = "(uploadFile) wrong parameters :" + para;
                            WaLogger.Instance.Error(msg);
                            Util.ConsoleWrite(jser.Serialize(new BaseResponse() { err = true, errMessage = msg }));
                        }
                        else
                        {
                            var req = new UpDownRequest();
                            if (req.trySetConn(config))
                            {
                                req.localFile = fps[0].Trim();
                                req.remoteFile = fps[1].Trim();
                                Util.ConsoleWrite(jser.Serialize(clientApi.uploadFile(req).Result));
                            }
                            else
                            {
                                Util.ConsoleWrite(jser.Serialize(new BaseResponse() { err = true, errMessage = "wrong connection string" }));
                            }
                        }
                    }
                    break;
                case FtpClientApiType.downloadFile:
                    {
                        // Download uses the same order: the local target first and the remote
                        // source second.
                        var fps = para.Split(new char[] { ',' });
                        if (fps.Length < 2)
                        {
                            var msg = "(downloadFile) wrong parameters :" + para;
                            WaLogger.Instance.Error(msg);
                            Util.ConsoleWrite(jser.Serialize(new BaseResponse() { err = true, errMessage = msg }));
                        }
                        else
                        {
                            var req = new UpDownRequest();
                            if (req.trySetConn(config))
                            {
                                req.localFile = fps[0].Trim();
                                req.remoteFile = fps[1].Trim();
                                Util.ConsoleWrite(jser.Serialize(clientApi.downloadFile(req).Result));
                            }
                            else
                            {
                                Util.ConsoleWrite(jser.Serialize(new BaseResponse() { err = true, errMessage = "wrong connection string" }));
                            }
                        }
                    }
                    break;
                case FtpClientApiType.rename:
                    {
                        var fps = para.Split(new char[] { ',' });
                        if (fps.Length < 2)
                        {
                            var msg = "(rename) wrong parameters :" + para;
                            WaLogger.Instance.Error(msg);
                            Util.ConsoleWrite(jser.Serialize(new BaseResponse() { err = true, errMessage = msg }));
                        }
                        else
                        {
                            var req = new RenameRequest();
                            if (req.trySetConn(config))
                            {
                                // The names are passed on, but FtpClient.rename always reports
                                // failure.
                                req.oldName = fps[0].Trim();
                                req.newName = fps[1].Trim();
                                Util.ConsoleWrite(jser.Serialize(clientApi.rename(req).Result));
                            }
                            else
                            {
                                Util.ConsoleWrite(jser.Serialize(new BaseResponse() { err = true, errMessage = "wrong connection string" }));
                            }
                        }
                    }
                    break;
                case FtpClientApiType.deleteFile:
                    {
                        var req = new DelFileRequese();
                        if (req.trySetConn(config))
                        {
                            req.remoteFile = para;
                            Util.ConsoleWrite(jser.Serialize(clientApi.deleteFile(req).Result));
                        }
                        else
                        {
                            Util.ConsoleWrite(jser.Serialize(new BaseResponse() { err = true, errMessage = "wrong connection string" }));
                        }
                    }
                    break;
                case FtpClientApiType.compareTwoFiles:
                    {
                        var fps = para.Split(new char[] { ',' });
                        if (fps.Length < 2)
                        {
                            var msg = "(compareTwoFiles) wrong parameters :" + para;
                            WaLogger.Instance.Error(msg);
                            Util.ConsoleWrite(jser.Serialize(new BaseResponse() { err = true, errMessage = msg }));
                        }
                        else
                        {
                            var res = new CompareResponse();
                            try
                            {
                                // Lines are numbered from 1; a line only the longer file has differs.
                                var lines1 = File.ReadAllLines(fps[0].Trim());
                                var lines2 = File.ReadAllLines(fps[1].Trim());
                                // Example: lines1 {a, b, c} and lines2 {a, x} differ at index 1,
                                // and index 2 exists only in the first, so diffLines is [2, 3].
                                // Lines are compared with string !=, which is ordinal and
                                // case-sensitive.
                                res.diffLines = Enumerable.Range(0, Math.Max(lines1.Length, lines2.Length))
                                    .Where(i => i >= lines1.Length || i >= lines2.Length || lines1[i] != lines2[i])
                                    .Select(i => i + 1).ToArray();
                            }
                            catch (Exception e)
                            {
                                WaLogger.Instance.Error(e.Message);
                                res.err = true;
                                res.errMessage = e.Message;
                            }
                            // The response is printed in both cases; after a read failure,
                            // diffLines stays null.
                            Util.ConsoleWrite(jser.Serialize(res));
                        }
                    }
                    break;
                // None prints nothing.
                default:


                    break;
            }

        }

        /// <summary>
        /// The usage text and option descriptions are written into a memory stream and read back.
        /// The Flush and the reset of Position to 0 are needed, or buffered text would be missing
        /// and the reader would start at the end. The text is logged at debug level and shown in a
        /// message box, not on the console.
        /// </summary>
        public static void ShowHelp(OptionSet p)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (StreamWriter writer = new StreamWriter(memoryStream))
                {
                    writer.WriteLine("Usage: greet [OPTIONS]+ message");
                    writer.WriteLine("Greet a list of individuals with an optional message.");
                    writer.WriteLine("If no message is specified, a generic greeting is used.");
                    writer.WriteLine();
                    writer.WriteLine("Options:");
                    p.WriteOptionDescriptions(writer);
                    writer.Flush();
                    memoryStream.Position = 0;

                    using (StreamReader reader = new StreamReader(memoryStream))
                    {
                        var help = reader.ReadToEnd();
                        WaLogger.Instance.Debug(help);
                        MessageBox.Show(help);
                    }

                }
            }
        }



    }

    /// <summary>
    /// Base of every JSON reply: err stays false and errMessage null until a failure sets them.
    /// </summary>
    public class BaseResponse
    {
        public bool err { get; set; }
        public string errMessage { get; set; }
        public BaseResponse()
        {
            this.err = false;
            this.errMessage = null;
        }

    }

    public class CompareResponse : BaseResponse
    {
        public int[] diffLines { get; set; }

    }

    /// <summary>
    /// Carries the config for one request; trySetConn stores it even when the check fails.
    /// </summary>
    public class ConnectRequest
    {
        private FanucConfig _config;
        public FanucConfig getConf()
        {
            return this._config;
        }

        /// <summary>
        /// Returns false for a null config or one whose Ok() is false.
        /// </summary>
        public bool trySetConn(FanucConfig config)
        {
            this._config = config;
            if (this._config != null && this._config.Ok())
            {
                return true;
            }
            return false;
        }
    }

    public class DirRequest : ConnectRequest
    {
        public string directory;
    }

    /// <summary>
    /// All three arrays stay null when the listing failed.
    /// </summary>
    public class fileOrDirListResp : BaseResponse
    {
        public string[] fileList { get; set; }
        public string[] direcList { get; set; }
        public LxDirInfo[] rawData { get; set; }
    }

    /// <summary>
    /// Main fills these public fields only after trySetConn succeeds; localFile is the path on this
    /// machine.
    /// </summary>
    public class UpDownRequest : ConnectRequest
    {
        public string remoteFile;
        public string localFile;
    }

    public class RenameRequest : ConnectRequest
    {
        public string oldName;
        public string newName;
    }

    public class DelFileRequese : ConnectRequest
    {
        public string remoteFile;
    }
}
