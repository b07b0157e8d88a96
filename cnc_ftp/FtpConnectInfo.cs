using ftp_cmd;

namespace cnc_ftp
{
    /// <summary>
    /// One site of the Site Manager, as saved in connections.json. A new site starts as the
    /// Settings boxes do.
    /// </summary>
    public class FtpConnectInfo
    {
        /// <summary>
        /// In the order of the Protocol combo and of FtpClientApiCmd's commands.
        /// </summary>
        public enum Protocol
        {
            FTP,
            RT_Fanuc,
            RT_Mitsubishi,
            RT_Heidenhain_iTNC530,
            RT_Heidehhain_TNC640,
            RT_Siemens_OPC_UA,
            FANUC,
            SFTP
        }

        /// <summary>
        /// Where fanuc_dri_cmd finds the programs of a FANUC control.
        /// </summary>
        const string FanucRootPath = "//CNC_MEM/USER/";

        public string Name { get; set; }
        public string Host { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 21;
        public string User { get; set; } = "";
        public string Password { get; set; } = "";
        public string RootPath { get; set; } = "";
        public Protocol ConnectMode { get; set; } = Protocol.FTP;

        /// <summary>
        /// Index 0-4: the runtime devices' roots, as runtime_cmd's -t picks them; 5: FANUC.
        /// </summary>
        public string GetDefaultRootPath(int index)
        {
            if (index >= 0 && index < fanuc_cmd.Program.DEFALT_ROOT_PATH.Length)
            {
                return fanuc_cmd.Program.DEFALT_ROOT_PATH[index];
            }
            return FanucRootPath;
        }

        /// <summary>
        /// The tools read -c "user:pass@host:port", so the host carries the port.
        /// </summary>
        public FtpClientConf ToFtpClientConf()
        {
            return new FtpClientConf()
            {
                host = Host + ":" + Port,
                user = User,
                pass = Password,
                protocol = (int)ConnectMode,
                rootPath = RootPath
            };
        }
    }

    public enum FtpConnectState
    {
        Connected,
        Disconnected
    }
}
