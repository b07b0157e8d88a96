/*
 * Sends request text to the control over TCP as UTF-8 and reads the reply until it ends with
 * "</CNC>" or the peer stops sending. GetResponse opens one connection for each request.
 * NewInstance keeps one connection open that many requests can reuse, passing in this class's send
 * and receive methods. Both parse config.IP with IPAddress.Parse, so it must be a literal address,
 * not a host name.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NDesk.Options;
using System.Windows.Forms;

namespace fanuc_dri_cmd
{
    public class TCPFanuc
    {
        private void sendMsg(string msg, TcpClient tmpTcpClient)
        {
            // Nothing is written when the stream cannot be written to, and the caller is not told.
            NetworkStream stream = tmpTcpClient.GetStream();
            if (stream.CanWrite)
            {
                // Sent as UTF-8, as replies are decoded in receiveMsg.
                byte[] sendBytes = Encoding.UTF8.GetBytes(msg);
                stream.Write(sendBytes, 0, sendBytes.Length);
            }
        }


        private string receiveMsg(TcpClient tmpTcpClient)
        {
            String recvStr = string.Empty;
            byte[] recvBytes = new byte[tmpTcpClient.ReceiveBufferSize];
            // One decoder for the whole reply keeps a multi-byte character split across reads.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(recvBytes.Length)];
            int length = 0;
            NetworkStream stream = tmpTcpClient.GetStream();
            if (stream.CanRead)
            {
                // There is no length prefix: reading goes on until the reply's closing </CNC> has
                // come, so a reply that arrives in delayed pieces is read whole. The buffer's own
                // length is read, as the socket's receive buffer can grow meanwhile.
                do
                {
                    length = stream.Read(recvBytes, 0, recvBytes.Length);
                    recvStr += new string(chars, 0, decoder.GetChars(recvBytes, 0, length, chars, 0));
                } while (length > 0 && !recvStr.TrimEnd().EndsWith("</CNC>", StringComparison.Ordinal));
            }
            // Returns an empty string when the stream cannot be read. If the peer closes the
            // connection before "</CNC>", it returns the partial text.
            return recvStr;
        }

        /// <summary>
        /// 建立一个TCP连接，可重复使用减少建立时间。使用用户请注意Dispose
        /// </summary>
        public TCPFanucInstance NewInstance(FanucConfig config)
        {
            return new TCPFanucInstance(sendMsg, receiveMsg, config);
        }

        /// <summary>
        /// Connects, sends, reads a single reply, and closes. TcpClient.Connect throws when the
        /// connection fails, so that failure reaches the caller as an exception.
        /// </summary>
        public string GetResponse(string reqxml, FanucConfig config)
        {
            IPEndPoint point = new IPEndPoint(IPAddress.Parse(config.IP), config.Port);
            using TcpClient tcp = new TcpClient();
            string resp = "";
            tcp.Connect(point);
            if (tcp.Connected)
            {
                sendMsg(reqxml, tcp);
                resp = receiveMsg(tcp);
            }
            else
            {
                tcp.Close();
                throw new Exception("Cannot connect to " + config.Host);
            }
            tcp.Close();
            return resp;
        }

        /// <summary>
        /// Owns a connected TcpClient from construction until Dispose. Requests on it must not
        /// overlap, because each one writes and then reads on the same stream.
        /// </summary>
        public class TCPFanucInstance : IDisposable
        {
            TcpClient _tcpClient;
            Action<string, TcpClient> _sendMsg;
            Func<TcpClient, string> _receiveMsg;
            private string _host = "";
            public TCPFanucInstance(Action<string, TcpClient> sendMsg, Func<TcpClient, string> receiveMsg, FanucConfig config)
            {
                IPEndPoint point = new IPEndPoint(IPAddress.Parse(config.IP), config.Port);
                _tcpClient = new TcpClient();
                // The client is closed before rethrowing, so a failed connect leaves no open
                // socket behind.
                try { _tcpClient.Connect(point); }
                catch (Exception) { _tcpClient.Close(); throw; }
                _sendMsg = sendMsg;
                _receiveMsg = receiveMsg;
                _host = config.Host;
            }
            public string GetResponse(string reqxml)
            {
                string resp = "";
                // Connected reflects the state as of the last I/O. A peer that has closed may not
                // be seen here and can show up only as an empty or partial reply.
                if (_tcpClient.Connected)
                {
                    _sendMsg(reqxml, _tcpClient);
                    resp = _receiveMsg(_tcpClient);
                }
                else
                {
                    throw new Exception("Cannot connect to " + _host);
                }
                return resp;
            }
            public void Dispose()
            {
                if (_tcpClient != null)
                {
                    _tcpClient.Close();
                }
            }
        }
    }
}
