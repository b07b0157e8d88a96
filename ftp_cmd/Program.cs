/*
 * Reads the shared options plus -s, which selects SFTP, then builds one typed request for the
 * action and fills its connection from -c. The request goes to FtpClientApi, and the response is
 * printed as one JSON line. Nothing is printed when there is no action or parsing stops.
 */
using System;
using System.Web.Script.Serialization;
using fanuc_cmd;

namespace ftp_cmd
{
    static class Program
    {
        public static bool debugFile = false;

        [STAThread]
        static void Main(string[] args)
        {
            var cmd = new ToolArgs();
            bool isSFTP = false;
            // The flag is copied into the request before its connection is set.
            cmd.Options.Add("s|ssl", "with ssl.", v => isSFTP = true);
            if (!cmd.Parse(args))
            {
                return;
            }
            debugFile = cmd.debugFile;

            // None prints nothing.
            var res = Run(new FtpClientApi(), cmd, isSFTP);
            if (res != null)
            {
                Util.ConsoleWrite(new JavaScriptSerializer().Serialize(res));
            }
        }

        static object Run(FtpClientApi clientApi, ToolArgs cmd, bool isSFTP)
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
            var fps = cmd.Pair();
            ConnectRequest req;
            // Chooses the request type. The default covers listing, creating and deleting folders,
            // which all take a DirRequest.
            switch (cmd.action)
            {
                case FtpClientApiType.uploadFile:
                case FtpClientApiType.downloadFile:
                    req = new UpDownRequest() { localFile = fps[0].Trim(), remoteFile = fps[1].Trim() };
                    break;
                case FtpClientApiType.rename:
                    req = new RenameRequest() { oldName = fps[0].Trim(), newName = fps[1].Trim() };
                    break;
                case FtpClientApiType.deleteFile:
                    // The whole para is the remote path, so any commas in it are kept.
                    req = new DelFileRequese() { remoteFile = cmd.para };
                    break;
                default:
                    req = new DirRequest() { directory = cmd.para };
                    break;
            }
            req.isSFTP = isSFTP;
            if (!req.trySetConn(cmd.connectStr))
            {
                return new BaseResponse() { err = true, errMessage = "wrong connection string" };
            }
            // Each cast matches the type the first switch built for the same action.
            switch (cmd.action)
            {
                case FtpClientApiType.fileOrDirList:
                    return clientApi.fileOrDirList((DirRequest)req).Result;
                case FtpClientApiType.createDir:
                    return clientApi.createDir((DirRequest)req).Result;
                case FtpClientApiType.deleteDir:
                    return clientApi.deleteDir((DirRequest)req).Result;
                case FtpClientApiType.uploadFile:
                    return clientApi.uploadFile((UpDownRequest)req).Result;
                case FtpClientApiType.downloadFile:
                    return clientApi.downloadFile((UpDownRequest)req).Result;
                case FtpClientApiType.rename:
                    return clientApi.rename((RenameRequest)req).Result;
                default:
                    return clientApi.deleteFile((DelFileRequese)req).Result;
            }
        }
    }
}
