using System.ServiceModel;
using System.Threading.Tasks;

namespace cnc_ftp
{
    /// <summary>
    /// The REST service FTPService offers: each operation takes a body by POST to
    /// {address}/{operation}; FTPService.Start makes JSON the answers' format.
    /// </summary>
    [ServiceContract]
    public interface IFTPService
    {
        [OperationContract]
        Task<ConnectResponse> Connect(ConnectRequest req);

        [OperationContract]
        Task<BaseResponse> Disconnect(DisconnRequest req);

        [OperationContract]
        Task<fileOrDirListResp> fileOrDirList(DirRequest req);

        [OperationContract]
        Task<BaseResponse> createDir(DirRequest req);

        [OperationContract]
        Task<BaseResponse> deleteDir(DirRequest req);

        [OperationContract]
        Task<BaseResponse> uploadFile(UpDownRequest req);

        [OperationContract]
        Task<BaseResponse> downloadFile(UpDownRequest req);

        [OperationContract]
        Task<BaseResponse> rename(RenameRequest req);

        [OperationContract]
        Task<BaseResponse> deleteFile(DelFileRequese req);
    }
}
