/*
 * Reads the shared options plus -a (root) and -s, builds a FanucConfig from the root and the host
 * part of -c, and runs the one requested action through FtpClientApi. The response is printed as
 * one JSON line, and nothing is printed when there is no action or parsing stops.
 */
using System;
using System.Web.Script.Serialization;
using fanuc_cmd;

namespace fanuc_dri_cmd
{
    /// <summary>
    /// Entry point: the options of runtime_cmd without -t. Output is one JSON line per run, and
    /// errors go to the log.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Copied from -o after parsing, so it holds false until then.
        /// </summary>
        public static bool debugFile = false;

        [STAThread]
        static void Main(string[] args)
        {
            var cmd = new ToolArgs();
            string root = "";
            // Only the part of -c after '@' is used, as host:port. -s is ignored.
            cmd.Options.Add("a|root=", "root path of the NC programs", v => root = v);
            cmd.Options.Add("s|ssl", "ignored.", v => { });
            // Parse has already logged or shown why, so the run ends with no output.
            if (!cmd.Parse(args))
            {
                return;
            }
            debugFile = cmd.debugFile;

            var config = new FanucConfig() { Root = root };
            if (!string.IsNullOrEmpty(cmd.connectStr))
            {
                var sp = cmd.connectStr.Trim().Split('@');
                if (sp.Length > 1)
                {
                    config.SetHost(sp[1]);
                }
            }

            // None prints nothing.
            var res = Run(new FtpClientApi(config), config, cmd);
            if (res != null)
            {
                Util.ConsoleWrite(new JavaScriptSerializer().Serialize(res));
            }
        }

        /// <summary>
        /// Checks come in order: no action, then malformed pairs, then the connection; each returns
        /// an error answer before any call is made. .Result blocks until the async call completes.
        /// </summary>
        static object Run(FtpClientApi clientApi, FanucConfig config, ToolArgs cmd)
        {
            if (cmd.action == FtpClientApiType.None)
            {
                return null;
            }
            var wrong = cmd.WrongParameters();
            if (wrong != null)
            {
                return wrong;
            }
            if (!config.Ok())
            {
                return new BaseResponse() { err = true, errMessage = "wrong connection string" };
            }
            // fps[1] is read only for actions that WrongParameters has already confirmed have two
            // parts.
            var fps = cmd.Pair();
            switch (cmd.action)
            {
                case FtpClientApiType.fileOrDirList:
                    return clientApi.fileOrDirList(new DirRequest() { directory = cmd.para }).Result;
                case FtpClientApiType.createDir:
                    return clientApi.createDir(new DirRequest() { directory = cmd.para }).Result;
                case FtpClientApiType.deleteDir:
                    return clientApi.deleteDir(new DirRequest() { directory = cmd.para }).Result;
                case FtpClientApiType.uploadFile:
                    return clientApi.uploadFile(new UpDownRequest() { localFile = fps[0].Trim(), remoteFile = fps[1].Trim() }).Result;
                case FtpClientApiType.downloadFile:
                    return clientApi.downloadFile(new UpDownRequest() { localFile = fps[0].Trim(), remoteFile = fps[1].Trim() }).Result;
                case FtpClientApiType.rename:
                    return clientApi.rename(new RenameRequest() { oldName = fps[0].Trim(), newName = fps[1].Trim() }).Result;
                // Every action not matched above; among those the shown options set, that is
                // deleteFile.
                default:
                    return clientApi.deleteFile(new DelFileRequese() { remoteFile = cmd.para }).Result;
            }
        }
    }
}
