/*
 * Runs file operations on CNC program memory by exchanging XML over TCP. Each call builds a CNC
 * request with an API name, the ConnKey and a fresh GUID as SendId, and sends it through a new
 * TCPFanuc.GetResponse, which connects to IP and Port and reads until the closing CNC tag. The
 * reply is parsed, and any ErrCode other than "0" throws. No public operation lets an exception
 * escape: each catches it, sets isLastOperationOk to false and keeps the full exception text in
 * lastExceptMsg, so callers must check the flag after every call. Remote paths are split into
 * folder and name, and the folder is prefixed with the configured Root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Xml;

namespace fanuc_cmd
{
    public class FtpClient : IFTPClient
    {
        private FanucConfig _config;
        public FtpClient(FanucConfig config)
        {
            this._config = config;
        }

        private bool _debug()
        {
            return Program.debugFile;
        }

        #region define

        /// <summary>
        /// Each operation resets this to true at its start. lastExceptMsg is never cleared, so it
        /// only describes the current call when this flag is false.
        /// </summary>
        public bool isLastOperationOk { get; set; }
        public string lastExceptMsg { get; set; }


        /// <summary>
        /// At most one leading slash or backslash is dropped before Root is prepended. With Root
        /// "//CNC_MEM/", both "/sub/" and "sub/" give "//CNC_MEM/sub/", while "" or "/" give the
        /// root itself. The path must not be null.
        /// </summary>
        private string _getPath(string path)
        {
            if (path.Length > 0)
            {
                if (path[0] == '/' || path[0] == '\\')
                {
                    path = path.Substring(1);
                }
            }
            return _config.Root + path;
        }

        private string _getuid()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Only ErrCode elements directly under the root CNC element are checked. A reply with no
        /// ErrCode passes, and any other value throws with that code, which the calling operation
        /// then records.
        /// </summary>
        private void _assertResponseOk(XmlDocument xd)
        {
            var nodes = xd.SelectNodes("CNC/ErrCode");
            foreach (XmlNode node in nodes)
            {
                if (node.InnerText != "0")
                {
                    throw new Exception("Server respones error: " + node.InnerText);
                }
            }
        }
        #endregion

        #region implements



        /// <summary>
        /// Sends GET_nc_mem_code for the remote program and writes the NcCode text of the reply to
        /// the local file, creating the local directory first.
        /// </summary>
        public void download(string remoteFile, string localFile)
        {
            isLastOperationOk = true;
            try
            {
                #region path split
                // The forward slash is searched first; a backslash is only looked for when the
                // path has no '/' at all.
                int lp = localFile.LastIndexOf("/");
                if (lp < 0)
                {
                    lp = localFile.LastIndexOf("\\");
                }

                int rp = remoteFile.LastIndexOf("/");
                if (rp < 0)
                {
                    rp = remoteFile.LastIndexOf("\\");
                }
                // Without a separator the index becomes 0. A bare local name then gets an empty
                // directory, and a bare remote name such as "O0001" gives remoteDir "/", so
                // FolderPath is Root itself.
                if (lp < 0)
                {
                    lp = 0;
                }
                if (rp < 0)
                {
                    rp = 0;
                }
                string localDir = lp >= 0 ? localFile.Substring(0, lp) : "";

                // Example: "sub/O0001" gives rp 3, remoteDir "sub/" and remoteName "O0001"; with
                // Root "//CNC_MEM/" the FolderPath is "//CNC_MEM/sub/".
                string remoteDir = remoteFile.Substring(0, rp) + "/";
                // Substring(rp) still starts with the separator, '/' or '\\', which is trimmed.
                string remoteName = remoteFile.Substring(rp).TrimStart('/', '\\');
                #endregion



                // Values are XML-escaped, so a name containing '<' or '&' stays one value.
                string reqxml = string.Format(
                    @"<CNC><API>GET_nc_mem_code</API><ConnKey>{0}</ConnKey><Para><FolderPath>{1}</FolderPath><NcName>{2}</NcName></Para><SendId>{3}</SendId></CNC>",
                    SecurityElement.Escape(_config.ConnKey),
                    SecurityElement.Escape(_getPath(remoteDir)),
                    SecurityElement.Escape(remoteName),
                    _getuid()
                    );
                string res = new TCPFanuc().GetResponse(reqxml, _config);
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(res);
                _assertResponseOk(xd);
                var codeNodes = xd.SelectNodes("CNC/NcCode");
                // Without an NcCode element the whole reply XML is written; when there are
                // several, only the first is used.
                string file_content = res;
                if (codeNodes.Count > 0)
                {
                    file_content = codeNodes.Item(0).InnerText;
                }
                // Only a non-empty directory part is created, and CreateDirectory does nothing
                // when the directory already exists.
                if (localDir.Length > 0)
                {
                    Directory.CreateDirectory(localDir);
                }
                // WriteAllText replaces any existing local file.
                File.WriteAllText(localFile, file_content);
            }
            catch (Exception ex)
            {
                isLastOperationOk = false;
                lastExceptMsg = ex.ToString();
                WaLogger.Instance.Error(lastExceptMsg);
            }
        }

        /// <summary>
        /// Sends the local file's whole text as NcCode with UPLOAD_nc_mem. Unlike download and
        /// listing, this request also carries Pwd.
        /// </summary>
        public void upload(string remoteFile, string localFile)
        {
            isLastOperationOk = true;
            try
            {
                // The file content below is XML-escaped into NcCode.
                if (!File.Exists(localFile))
                {
                    throw new Exception("The file " + localFile + " dose not exist");
                }

                string file_content = File.ReadAllText(localFile);

                int rp = remoteFile.LastIndexOf("/");
                if (rp < 0)
                {
                    rp = remoteFile.LastIndexOf("\\");
                }

                if (rp < 0)
                {
                    rp = 0;
                }

                // The split works as in download, so "O0001" lands in Root under the name "O0001".
                string remoteDir = remoteFile.Substring(0, rp) + "/";
                string remoteName = remoteFile.Substring(rp).TrimStart('/', '\\');

                string reqxml = string.Format(
                    @"<CNC><API>UPLOAD_nc_mem</API><ConnKey>{0}</ConnKey><Para><FolderPath>{1}</FolderPath><NcName>{2}</NcName><NcCode>{3}</NcCode></Para><Pwd>{4}</Pwd><SendId>{5}</SendId></CNC>",
                    SecurityElement.Escape(_config.ConnKey),
                    SecurityElement.Escape(_getPath(remoteDir)),
                    SecurityElement.Escape(remoteName),
                    SecurityElement.Escape(file_content),
                    SecurityElement.Escape(_config.Pwd),
                    _getuid()
                    );
                string res = new TCPFanuc().GetResponse(reqxml, _config);
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(res);
                _assertResponseOk(xd);

            }
            catch (Exception ex)
            {
                isLastOperationOk = false;
                lastExceptMsg = ex.ToString();
                WaLogger.Instance.Error(lastExceptMsg);
            }

        }

        /// <summary>
        /// Deletes one remote program with DEL_nc_mem, splitting the path as upload does and also
        /// sending Pwd.
        /// </summary>
        public void delete(string deleteFile)
        {
            isLastOperationOk = true;
            try
            {
                int rp = deleteFile.LastIndexOf("/");
                if (rp < 0)
                {
                    rp = deleteFile.LastIndexOf("\\");
                }
                if (rp < 0)
                {
                    rp = 0;
                }
                string remoteDir = deleteFile.Substring(0, rp) + "/";
                string remoteName = deleteFile.Substring(rp).TrimStart('/', '\\');
                string reqxml = string.Format(
                    @"<CNC><API>DEL_nc_mem</API><ConnKey>{0}</ConnKey><Para><FolderPath>{1}</FolderPath><NcName>{2}</NcName></Para><Pwd>{3}</Pwd><SendId>{4}</SendId></CNC>",
                    SecurityElement.Escape(_config.ConnKey),
                    SecurityElement.Escape(_getPath(remoteDir)),
                    SecurityElement.Escape(remoteName),
                    SecurityElement.Escape(_config.Pwd),
                    _getuid()
                    );
                string res = new TCPFanuc().GetResponse(reqxml, _config);
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(res);
                _assertResponseOk(xd);
            }
            catch (Exception ex)
            {
                isLastOperationOk = false;
                lastExceptMsg = ex.ToString();
                WaLogger.Instance.Error(lastExceptMsg);
            }
        }

        /// <summary>
        /// This always fails. The thrown exception is caught at once, so the caller sees
        /// isLastOperationOk false and the message in lastExceptMsg.
        /// </summary>
        public void deleteDir(string deleteFile)
        {
            isLastOperationOk = true;
            try
            {
                throw new Exception("FANUC does not support this feature");
            }
            catch (Exception ex)
            {
                isLastOperationOk = false;
                lastExceptMsg = ex.ToString();
                WaLogger.Instance.Error(lastExceptMsg);
            }
        }

        /// <summary>
        /// Like deleteDir, this always reports failure without contacting the endpoint.
        /// </summary>
        public void rename(string currentFileNameAndPath, string newFileName)
        {
            isLastOperationOk = true;
            try
            {
                throw new Exception("FANUC does not support this feature");
            }
            catch (Exception ex)
            {
                isLastOperationOk = false;
                lastExceptMsg = ex.ToString();
                WaLogger.Instance.Error(lastExceptMsg);
            }
        }

        /// <summary>
        /// This also always reports failure, the same way as deleteDir.
        /// </summary>
        public void createDirectory(string newDirectory)
        {
            isLastOperationOk = true;
            try
            {
                throw new Exception("FANUC does not support this feature");
            }
            catch (Exception ex)
            {
                isLastOperationOk = false;
                lastExceptMsg = ex.ToString();
                WaLogger.Instance.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Returns true without opening any connection.
        /// </summary>
        public bool testConnection()
        {
            return true;
        }

        /// <summary>
        /// Lists a remote folder with GET_nc_mem_list. Each NcList element under CNC becomes one
        /// LxDirInfo, and child elements with other names are ignored.
        /// </summary>
        public List<LxDirInfo> directoryListDetailed(string directory)
        {
            isLastOperationOk = true;
            var outList = new List<LxDirInfo>();
            try
            {
                String reqxml = string.Format(
             @"<CNC><API>GET_nc_mem_list</API><ConnKey>{0}</ConnKey><Para><FolderPath>{1}</FolderPath></Para><SendId>{2}</SendId></CNC>",
             SecurityElement.Escape(_config.ConnKey),
             SecurityElement.Escape(_getPath(directory)),
             _getuid()
            );
                string res = new TCPFanuc().GetResponse(reqxml, _config);

                XmlDocument xd = new XmlDocument();
                xd.LoadXml(res);

                _assertResponseOk(xd);

                var nodes = xd.SelectNodes("CNC/NcList");
                foreach (XmlNode node in nodes)
                {
                    LxDirInfo item = new LxDirInfo();

                    foreach (XmlNode atr in node.ChildNodes)
                    {
                        var nodeName = atr.Name;

                        switch (nodeName)
                        {
                            case "NcName":
                                item.FileOrDirName = atr.InnerText ?? "";
                                break;
                            case "Size":
                                int s = 0;
                                // A missing or non-numeric Size gives 0.
                                if (!int.TryParse(atr.InnerText ?? "", out s))
                                {
                                    s = 0;
                                }
                                item.FileSize = s;
                                break;
                            case "DateTime":
                                item.Date = atr.InnerText ?? "";
                                break;
                            case "Remark":
                                item.Remark = atr.InnerText ?? "";
                                break;
                            case "FD":
                                // Any FD value other than exactly "file" marks the entry as a
                                // directory.
                                item.beDir = atr.InnerText != "file";
                                break;
                            default:
                                break;
                        }
                    }
                    outList.Add(item);
                }
            }
            catch (Exception ex)
            {
                // The list built up to the failure is still returned, possibly empty, so callers
                // must check isLastOperationOk rather than the count.
                isLastOperationOk = false;
                lastExceptMsg = ex.ToString();
                WaLogger.Instance.Error(ex.ToString());
            }
            return outList;
        }

     #endregion
    }
}
