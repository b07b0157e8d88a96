/*
 * Runs external command-line tools to browse and change files on a remote FTP, SFTP or CNC site,
 * starting one child process per operation. connect only records the ConnectRequest and sets
 * connectState; nothing contacts the server until an operation runs, and every operation first
 * throws if connect has not succeeded. SetCommand picks which tool line from _cmds is used, and
 * SetRootPath adds an -a root argument. Each operation builds a quoted argument string (root, tool
 * arguments, -c credentials, one operation switch, then the optional -s). It then reads the tool's
 * standard output as JSON into a response and shows a message box when that response reports an
 * error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace cnc_ftp
{
    public class FtpClientApiCmd
    {
        /// <summary>
        /// Becomes Connected only after connect receives a non-null request with a host; disconnect
        /// and a failed connect reset it to Disconnected, and only this class can set it.
        /// </summary>
        public FtpConnectState connectState
        {
            get;
            private set;
        }

        /// <summary>
        /// Prefix of errMessage when tool output does not parse as the response type; the raw
        /// output follows it, so the error box shows exactly what the tool printed.
        /// </summary>
        public const string FailedParseResp = "Cannot parse response string: ";

        private ConnectRequest _conn;
        /// <summary>
        /// Tool command lines, selected by the SetCommand index. Text after the first space is
        /// passed as fixed arguments before -c, so "runtime_cmd.exe -t 2" runs runtime_cmd.exe with
        /// "-t 2 " inserted. Entry i pairs with _descri[i].
        /// </summary>
        private string[] _cmds = { @"ftp_cmd.exe",
                                   @"runtime_cmd.exe -t 0",
                                   @"runtime_cmd.exe -t 1",
                                   @"runtime_cmd.exe -t 2",
                                   @"runtime_cmd.exe -t 3",
                                   @"runtime_cmd.exe -t 4",
                                   @"fanuc_dri_cmd.exe",
                                   @"ftp_cmd.exe" };
        /// <summary>
        /// Display names for describeCommand, parallel to _cmds: both arrays must keep the same
        /// length and order, or the label shown will not match the tool that runs.
        /// </summary>
        private string[] _descri = { @"FTP",
                                   @"CNC Runtime Fanuc",
                                   @"CNC Runtime Mitsubishi",
                                   @"CNC Runtime Heidenhain iTNC530",
                                   @"CNC Runtime Heidehhain TNC640",
                                   @"CNC Runtime Siemens OPC UA",
                                   @"FANUC",
                                   @"SFTP"};

        /// <summary>
        /// Index into _cmds and _descri; it starts at 0, the first ftp_cmd.exe entry.
        /// </summary>
        private int _currentCmdIndex;
        /// <summary>
        /// Remote base directory passed with -a; when it is empty, the argument is left out
        /// entirely.
        /// </summary>
        private string _rootPath = "";

        public FtpClientApiCmd()
        {
            _conn = null;
            connectState = FtpConnectState.Disconnected;
            _currentCmdIndex = 0;
        }

        public void SetRootPath(string path)
        {
            _rootPath = path;
        }

        /// <summary>
        /// Returns the -a argument with a trailing space, or "" when no root is set. The slash is
        /// appended to the field itself, so it is added at most once: "/prog" becomes "/prog/" and
        /// yields -a "/prog/" followed by a space, ready for the next argument.
        /// </summary>
        private string getRootPathPara()
        {
            if (string.IsNullOrEmpty(_rootPath))
                return "";
            if (_rootPath[_rootPath.Length - 1] != '/')
                _rootPath += "/";
            return @"-a """ + escapeArg(_rootPath) + @""" ";
        }

        /// <summary>
        /// Indexes at or past the end of _cmds are ignored, and the previous selection stays in
        /// force.
        /// </summary>
        public void SetCommand(int index)
        {
            if (index < _cmds.Length)
            {
                _currentCmdIndex = index;
            }
        }

        /// <summary>
        /// Splits the selected command line at its first space into the executable and its fixed
        /// arguments: "runtime_cmd.exe -t 0" gives {"runtime_cmd.exe", "-t 0"}, while "ftp_cmd.exe"
        /// gives a one-element array. An out-of-range index falls back to 0 and is stored.
        /// </summary>
        private string[] currentCmdFile()
        {
            if (_currentCmdIndex >= _cmds.Length)
                _currentCmdIndex = 0;
            string path = _cmds[_currentCmdIndex];
            int pos = path.IndexOf(" ");
            if (pos >= 0)
                return new string[] { path.Substring(0, pos), path.Substring(pos + 1) };
            return new string[] { path };
        }

        /// <summary>
        /// Every operation calls this first, so none of them launches a tool or dereferences _conn
        /// without a successful connect.
        /// </summary>
        private void AssertFtpConnected()
        {
            if (this.connectState != FtpConnectState.Connected ||
                this._conn == null)
            {
                throw new Exception("FtpClientApiCmd - Ftp not connected. ");
            }
        }

        /// <summary>
        /// Label of the selected tool; an out-of-range index shows the first entry without changing
        /// _currentCmdIndex.
        /// </summary>
        public string describeCommand()
        {
            int index = _currentCmdIndex;
            if (index >= _descri.Length)
                index = 0;
            return _descri[index];
        }

        /// <summary>
        /// Host of the stored request, or "" when disconnected or when the host is blank.
        /// </summary>
        public string host()
        {
            if (_conn != null && !string.IsNullOrEmpty( _conn.host))
            {
                return _conn.host;
            }
            return "";
        }

        /// <summary>
        /// Stores the request without contacting the server. The caller's request object itself is
        /// kept, and a default username is written back into it. The state becomes Connected when
        /// the request is non-null with a non-empty host, because the username is always filled by
        /// then; a null request or a blank host leaves it Disconnected.
        /// </summary>
        public void connect(ConnectRequest req)
        {
            _conn = req;
            // The runtime and FANUC sites have no user; the tools log in as ftp_cmd does then.
            if (_conn != null && string.IsNullOrEmpty(_conn.username))
                _conn.username = "anonymous";
            if (_conn != null && !string.IsNullOrEmpty(_conn.host) && !string.IsNullOrEmpty(_conn.username))
                connectState = FtpConnectState.Connected;
            else
                connectState = FtpConnectState.Disconnected;
        }

        /// <summary>
        /// Drops the stored request, so later operations throw in AssertFtpConnected.
        /// </summary>
        public void disconnect() {
            _conn = null;
            connectState = FtpConnectState.Disconnected;
        }

        /// <summary>
        /// Returns the SFTP flag with a leading space, appended as the last argument; returns ""
        /// for plain FTP.
        /// </summary>
        private string _ssl()
        {
            return _conn != null && _conn.isSFTP ? " -s" : "";
        }

        /// <summary>
        /// Does no quoting itself; callers wrap the result in double quotes. Null and empty values
        /// are returned unchanged.
        /// </summary>
        private static string escapeArg(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            // A run of n backslashes before a quote becomes 2n backslashes plus an escaped quote,
            // so the program reading the command line gets back the n backslashes and a literal
            // quote.
            value = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled because the caller appends the closing quote:
            // C:\dir\ becomes C:\dir\\ and is read back as C:\dir\ instead of escaping that quote.
            return Regex.Replace(value, @"(\\+)$", @"$1$1");
        }

        /// <summary>
        /// Shows a modal error box over Program.GetForm when the tool reported err; a null response
        /// or a success shows nothing. Callers still return the response, so they see the error as
        /// well.
        /// </summary>
        private void ShowErrorIf(BaseResponse resp)
        {
            if (resp != null && resp.err == true)
                MetroFramework.MetroMessageBox.Show(Program.GetForm, resp.errMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Lists req.directory with the -l switch; the other operations repeat these steps and
        /// differ only in the switch and its value. With command index 1, root "/prog", user u,
        /// password p, host h and directory /a, the process is runtime_cmd.exe with arguments -a
        /// "/prog/" -t 0 -c "u:p@h" -l "/a".
        /// </summary>
        public fileOrDirListResp fileOrDirList(DirRequest req)
        {
            AssertFtpConnected();
            string currDir = Util.GetCurrentDir();
            fileOrDirListResp rjson = null;
            string[] pathAndArg = currentCmdFile();
            string exeTool = "";
            string argTool = "";
            if (pathAndArg.Length > 0) {
                exeTool = pathAndArg[0];
                if (pathAndArg.Length > 1) {
                    argTool = pathAndArg[1] + " ";
                }
            } else {
                throw new Exception("[fileOrDirList]Internal Error.");
            }
            // Only standard output is redirected, because it carries the JSON result; no shell and
            // no console window are used.
            var p = new Process();
            p.StartInfo = new ProcessStartInfo()
            {
                FileName = exeTool,
                Arguments = getRootPathPara() + argTool + @"-c """ + escapeArg(this._conn.toConnString()) + @""" -l """ + escapeArg(req.directory) + @"""" + _ssl(),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
                WorkingDirectory = currDir
            };
            p.Start();
            StreamReader sr = p.StandardOutput;
            string r = "";
            // Output is read to the end before WaitForExit, so a tool that writes more than the
            // pipe buffer cannot block waiting for a reader. Lines are joined with no separator,
            // so JSON spread over several lines still parses.
            while (!sr.EndOfStream)
            {
                r += sr.ReadLine();
            }
            // The exit code is not read; success or failure comes only from the JSON err field.
            p.WaitForExit();
            p.Dispose();
            var s = new JavaScriptSerializer();
            try
            {
                // The raw output is logged before parsing, so it is still recorded when parsing
                // fails.
                WaLogger.Instance.Debug(r);
                rjson = s.Deserialize<fileOrDirListResp>(r);
            }
            catch (Exception)
            {
                // Output that does not parse becomes an error response holding that output, so a
                // parse failure is returned as a response rather than thrown.
                rjson = new fileOrDirListResp(){
                    err = true,
                    errMessage = FailedParseResp + r
                };
            }
            ShowErrorIf(rjson);
            return rjson;

        }

        /// <summary>
        /// Creates req.directory through the tool's -f switch; the output is handled as in
        /// fileOrDirList but is not logged.
        /// </summary>
        public BaseResponse createDir(DirRequest req)
        {
            AssertFtpConnected();
            string currDir = Util.GetCurrentDir();
            BaseResponse rjson = null;
            string[] pathAndArg = currentCmdFile();
            string exeTool = "";
            string argTool = "";
            if (pathAndArg.Length > 0)
            {
                exeTool = pathAndArg[0];
                if (pathAndArg.Length > 1)
                {
                    argTool = pathAndArg[1] + " ";
                }
            }
            else {
                throw new Exception("[fileOrDirList]Internal Error.");
            }
            var p = new Process();
            p.StartInfo = new ProcessStartInfo()
            {
                FileName = exeTool,
                Arguments = getRootPathPara() + argTool  + @"-c """ + escapeArg(this._conn.toConnString()) + @""" -f """ + escapeArg(req.directory) + @"""" + _ssl(),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
                WorkingDirectory = currDir
            };
            p.Start();
            StreamReader sr = p.StandardOutput;
            string r = "";
            while (!sr.EndOfStream)
            {
                r += sr.ReadLine();
            }
            p.WaitForExit();
            p.Dispose();
            var s = new JavaScriptSerializer();
            try
            {
                rjson = s.Deserialize<BaseResponse>(r);
            }
            catch (Exception)
            {
                rjson = new BaseResponse(){
                    err = true,
                    errMessage = FailedParseResp + r
                };
            }
            ShowErrorIf(rjson);
            return rjson;
        }

        /// <summary>
        /// Deletes req.directory through the -e switch.
        /// </summary>
        public BaseResponse deleteDir(DirRequest req)
        {
            AssertFtpConnected();
            string currDir = Util.GetCurrentDir();
            BaseResponse rjson = null;
            string[] pathAndArg = currentCmdFile();
            string exeTool = "";
            string argTool = "";
            if (pathAndArg.Length > 0)
            {
                exeTool = pathAndArg[0];
                if (pathAndArg.Length > 1)
                {
                    argTool = pathAndArg[1] + " ";
                }
            }
            else {
                throw new Exception("[fileOrDirList]Internal Error.");
            }
            var p = new Process();
            p.StartInfo = new ProcessStartInfo()
            {
                FileName = exeTool,
                Arguments = getRootPathPara() + argTool + @"-c """ + escapeArg(this._conn.toConnString()) + @""" -e """ + escapeArg(req.directory) + @"""" + _ssl(),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
                WorkingDirectory = currDir
            };
            p.Start();
            StreamReader sr = p.StandardOutput;
            string r = "";
            while (!sr.EndOfStream)
            {
                r += sr.ReadLine();
            }
            p.WaitForExit();
            p.Dispose();
            var s = new JavaScriptSerializer();
            try
            {
                rjson = s.Deserialize<BaseResponse>(r);
            }
            catch (Exception)
            {
                rjson = new BaseResponse()
                {
                    err = true,
                    errMessage = FailedParseResp + r
                };
            }
            ShowErrorIf(rjson);
            return rjson;

        }

        /// <summary>
        /// Uploads through -u, with the local and remote paths joined by a comma into one quoted
        /// argument, local first: localFile a.nc and remoteFile /prog/a.nc give -u
        /// "a.nc,/prog/a.nc". The local file is not checked here; any problem comes back in the
        /// tool's JSON.
        /// </summary>
        public BaseResponse uploadFile(UpDownRequest req) {
            AssertFtpConnected();
            string currDir = Util.GetCurrentDir();
            BaseResponse rjson = null;
            string[] pathAndArg = currentCmdFile();
            string exeTool = "";
            string argTool = "";
            if (pathAndArg.Length > 0)
            {
                exeTool = pathAndArg[0];
                if (pathAndArg.Length > 1)
                {
                    argTool = pathAndArg[1] + " ";
                }
            }
            else {
                throw new Exception("[fileOrDirList]Internal Error.");
            }
            var p = new Process();
            p.StartInfo = new ProcessStartInfo()
            {
                FileName = exeTool,
                Arguments = getRootPathPara() + argTool + @"-c """ + escapeArg(this._conn.toConnString()) + @""" -u """ + escapeArg(req.localFile + "," + req.remoteFile) + @"""" + _ssl(),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
                WorkingDirectory = currDir
            };
            p.Start();
            StreamReader sr = p.StandardOutput;
            string r = "";
            while (!sr.EndOfStream)
            {
                r += sr.ReadLine();
            }
            p.WaitForExit();
            p.Dispose();
            var s = new JavaScriptSerializer();
            try
            {
                rjson = s.Deserialize<BaseResponse>(r);
            }
            catch (Exception)
            {
                rjson = new BaseResponse()
                {
                    err = true,
                    errMessage = FailedParseResp + r
                };
            }
            ShowErrorIf(rjson);
            return rjson;
        }

        /// <summary>
        /// Downloads through -x, using the same local,remote argument order as uploadFile.
        /// </summary>
        public BaseResponse downloadFile(UpDownRequest req) {
            AssertFtpConnected();
            string currDir = Util.GetCurrentDir();
            BaseResponse rjson = null;
            string[] pathAndArg = currentCmdFile();
            string exeTool = "";
            string argTool = "";
            if (pathAndArg.Length > 0)
            {
                exeTool = pathAndArg[0];
                if (pathAndArg.Length > 1)
                {
                    argTool = pathAndArg[1] + " ";
                }
            }
            else {
                throw new Exception("[fileOrDirList]Internal Error.");
            }
            var p = new Process();
            p.StartInfo = new ProcessStartInfo()
            {
                FileName = exeTool,
                Arguments = getRootPathPara() + argTool + @"-c """ + escapeArg(this._conn.toConnString()) + @""" -x """ + escapeArg(req.localFile + "," + req.remoteFile) + @"""" + _ssl(),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
                WorkingDirectory = currDir
            };
            p.Start();
            StreamReader sr = p.StandardOutput;
            string r = "";
            while (!sr.EndOfStream)
            {
                r += sr.ReadLine();
            }
            p.WaitForExit();
            p.Dispose();
            var s = new JavaScriptSerializer();
            try
            {
                rjson = s.Deserialize<BaseResponse>(r);
            }
            catch (Exception)
            {
                rjson = new BaseResponse()
                {
                    err = true,
                    errMessage = FailedParseResp + r
                };
            }
            ShowErrorIf(rjson);
            return rjson;
        }

        /// <summary>
        /// Deletes req.remoteFile through the -d switch.
        /// </summary>
        public BaseResponse deleteFile(DelFileRequese req) {
            AssertFtpConnected();
            string currDir = Util.GetCurrentDir();
            BaseResponse rjson = null;
            string[] pathAndArg = currentCmdFile();
            string exeTool = "";
            string argTool = "";
            if (pathAndArg.Length > 0)
            {
                exeTool = pathAndArg[0];
                if (pathAndArg.Length > 1)
                {
                    argTool = pathAndArg[1] + " ";
                }
            }
            else {
                throw new Exception("[fileOrDirList]Internal Error.");
            }
            var p = new Process();
            p.StartInfo = new ProcessStartInfo()
            {
                FileName = exeTool,
                Arguments = getRootPathPara() + argTool + @"-c """ + escapeArg(this._conn.toConnString()) + @""" -d """ + escapeArg(req.remoteFile) + @"""" + _ssl(),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
                WorkingDirectory = currDir
            };
            p.Start();
            StreamReader sr = p.StandardOutput;
            string r = "";
            while (!sr.EndOfStream)
            {
                r += sr.ReadLine();
            }
            p.WaitForExit();
            p.Dispose();
            var s = new JavaScriptSerializer();
            try
            {
                rjson = s.Deserialize<BaseResponse>(r);
            }
            catch (Exception)
            {
                rjson = new BaseResponse()
                {
                    err = true,
                    errMessage = FailedParseResp + r
                };
            }
            ShowErrorIf(rjson);
            return rjson;
        }

        /// <summary>
        /// Renames through -r with the single argument oldName,newName; both names are escaped
        /// together as one value.
        /// </summary>
        public BaseResponse rename(RenameRequest req) {
            AssertFtpConnected();
            string currDir = Util.GetCurrentDir();
            BaseResponse rjson = null;
            string[] pathAndArg = currentCmdFile();
            string exeTool = "";
            string argTool = "";
            if (pathAndArg.Length > 0)
            {
                exeTool = pathAndArg[0];
                if (pathAndArg.Length > 1)
                {
                    argTool = pathAndArg[1] + " ";
                }
            }
            else {
                throw new Exception("[fileOrDirList]Internal Error.");
            }
            var p = new Process();
            p.StartInfo = new ProcessStartInfo()
            {
                FileName = exeTool,
                Arguments = getRootPathPara() + argTool + @"-c """ + escapeArg(this._conn.toConnString()) + @""" -r """ + escapeArg(req.oldName + "," + req.newName) + @"""" + _ssl(),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
                WorkingDirectory = currDir
            };
            p.Start();
            StreamReader sr = p.StandardOutput;
            string r = "";
            while (!sr.EndOfStream)
            {
                r += sr.ReadLine();
            }
            p.WaitForExit();
            p.Dispose();
            var s = new JavaScriptSerializer();
            try
            {
                rjson = s.Deserialize<BaseResponse>(r);
            }
            catch (Exception)
            {
                rjson = new BaseResponse()
                {
                    err = true,
                    errMessage = FailedParseResp + r
                };
            }
            ShowErrorIf(rjson);
            return rjson;
        }

        private delegate void InvokeDelegate();
    }
}
