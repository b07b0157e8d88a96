namespace ftp_cmd
{
    /// <summary>
    /// Carries the connection of one request, taken from the -c text "user:pass@host[:port]".
    /// </summary>
    public class ConnectRequest
    {
        public bool isSFTP;
        private FtpClientConf _conf;
        public FtpClientConf getConf()
        {
            return _conf;
        }

        /// <summary>
        /// The user and password may be empty; the host may not. The password is all after the
        /// first ':' and the host all after the last '@'.
        /// </summary>
        public bool trySetConn(string connectStr)
        {
            if (string.IsNullOrEmpty(connectStr))
            {
                return false;
            }
            int at = connectStr.LastIndexOf('@');
            string cred = at >= 0 ? connectStr.Substring(0, at) : "";
            string host = connectStr.Substring(at + 1).Trim();
            if (host.Length == 0)
            {
                return false;
            }
            int colon = cred.IndexOf(':');
            _conf = new FtpClientConf()
            {
                host = "ftp://" + host,
                user = colon >= 0 ? cred.Substring(0, colon) : cred,
                pass = colon >= 0 ? cred.Substring(colon + 1) : ""
            };
            return true;
        }
    }

    public class DirRequest : ConnectRequest
    {
        public string directory;
    }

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
