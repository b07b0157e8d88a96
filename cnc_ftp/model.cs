using System.ServiceModel;

namespace cnc_ftp
{
    /// <summary>
    /// 重命名FTP文件或目录请求
    /// </summary>
    public class RenameRequest
    {
        /// <summary>
        /// 连接编号
        /// </summary>
        public string connectID { get; set; }

        /// <summary>
        /// 原文件名称
        /// </summary>
        public string oldName { get; set; }

        /// <summary>
        /// 新文件名称
        /// </summary>
        public string newName { get; set; }
    }

    /// <summary>
    /// 上传或下载文件请求
    /// </summary>
    public class UpDownRequest
    {
        /// <summary>
        /// 连接编号
        /// </summary>
        public string connectID { get; set; }

        /// <summary>
        /// 远程服务器文件
        /// </summary>
        public string remoteFile { get; set; }

        /// <summary>
        /// 本地计算机文件
        /// </summary>
        public string localFile { get; set; }
    }
}
