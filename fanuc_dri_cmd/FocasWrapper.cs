/*
 * Declares the stdcall entry points of the native FocasWrapper.dll. FtpClient calls them in a
 * fixed order: Init with address and port, then Connect, then one listing, transfer or delete
 * call, and finally Free in a finally block. Strings go to native code with the default ANSI
 * marshalling. Text results come back through a StringBuilder that the caller sizes.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace fanuc_dri_cmd
{
    public class FocasWrapper
    {

        /// <summary>
        /// 从FocasWrapper.dll导入方法
        /// </summary>
        [DllImport("FocasWrapper.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "Init")]
        public extern static void Init(string address, uint port);

        /// <summary>
        /// FtpClient treats 0 as a failed connection and any other value as connected.
        /// </summary>
        [DllImport("FocasWrapper.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "Connect")]
        public extern static int Connect();

        /// <summary>
        /// FtpClient reads the result as the entry count. It calls the MNC accessors below only
        /// after this call, with indexes from 0 to count-1; a zero or negative count reads nothing.
        /// </summary>
        [DllImport("FocasWrapper.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ListNCProgram")]
        public extern static int ListNCProgram(string path);

        /// <summary>
        /// Fills buffer with up to len characters; FtpClient passes the buffer's capacity as len.
        /// </summary>
        [DllImport("FocasWrapper.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "MNCRmk")]
        public extern static void MNCRmk(int index, StringBuilder buffer, int len);

        [DllImport("FocasWrapper.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "MNCName")]
        public extern static void MNCName(int index, StringBuilder buffer, int len);

        [DllImport("FocasWrapper.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "MNCTime")]
        public extern static void MNCTime(int index, StringBuilder buffer, int len);

        /// <summary>
        /// FtpClient counts only a return of 1 as a directory.
        /// </summary>
        [DllImport("FocasWrapper.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "MNCIsDir")]
        public extern static int MNCIsDir(int index);

        [DllImport("FocasWrapper.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "MNCGetCurDir")]
        public extern static int MNCGetCurDir(StringBuilder buffer, int len);

        [DllImport("FocasWrapper.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "MNCSetCurDir")]
        public extern static int MNCSetCurDir(string path);

        /// <summary>
        /// FtpClient treats 0 as success and any other value as an error code to report.
        /// </summary>
        [DllImport("FocasWrapper.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DownloadNC")]
        public extern static int DownloadNC(string prgname, string savepath);

        [DllImport("FocasWrapper.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "UploadNC")]
        public extern static int UploadNC(string fileFullPath, string destDir);

        [DllImport("FocasWrapper.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "MNCDel")]
        public extern static int MNCDel(string filename);

        /// <summary>
        /// Each FtpClient operation calls this in its finally block, also after a failed Connect.
        /// </summary>
        [DllImport("FocasWrapper.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "Free")]
        public extern static void Free();

        /// <summary>
        /// FtpClient parses the text as a long and uses 0 when it does not parse.
        /// </summary>
        [DllImport("FocasWrapper.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "MNCSize")]
        public extern static void MNCSize(int index, StringBuilder buffer, int len);



    }
}
