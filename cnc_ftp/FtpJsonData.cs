/*
 * Data objects carried as JSON between the REST service, its callers and the command-line tools;
 * property and field names are the JSON names.
 */
namespace cnc_ftp
{
    public class ConnectRequest {
        public bool isSFTP;
        public string host;
        public string username;
        public string password;
        public string toConnString() {
            return string.Format("{0}:{1}@{2}", username, password, host);
        }
    }

    /// <summary>
    /// Shared result part: err false with errMessage null means success, and a failure sets err and
    /// a message.
    /// </summary>
    public class BaseResponse {
        public bool err { get; set; }
        public string errMessage { get; set; }

        public BaseResponse()
        {
            this.err = false;
            this.errMessage = null;
        }

    }
    public class ConnectResponse : BaseResponse {
        public string connectID;
    }

    public class DisconnRequest {
        public string connectID;
    }

    public class DirRequest {
        public string connectID { get; set; }
        public string directory { get; set; }
    }

    public class DirResponse : BaseResponse {
        public string[] fileOrDirList { get; set; }
    }

    public class LxDirInfo {  
        public bool beDir { get; set; }
        public string AccessUser { get; set; }
        public string AccessGroup { get; set; }
        public string AccessOther { get; set; }
        public string AccessAlter { get; set; }
        public int LinkCount { get; set; }
        public string OwnerUser { get; set; }
        public string OwnerGroup { get; set; }
        public long FileSize { get; set; }
        public string Date { get; set; }
        public string FileOrDirName { get; set; }
        public string Remark { get; set; }
    }

    /// <summary>
    /// The service fills fileList and direcList; rawData is set only when a tool's JSON supplies
    /// it.
    /// </summary>
    public class fileOrDirListResp : BaseResponse{
        public string[] fileList { get; set; }
        public string[] direcList { get; set; }
        public LxDirInfo[] rawData { get; set; }
    }

    public class DelFileRequese
    {
        public string connectID { get; set; }
        public string remoteFile { get; set; }
    }
}
