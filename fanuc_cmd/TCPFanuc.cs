using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace fanuc_cmd
{
    /// <summary>
    /// Opens one TCP connection per request. The response is read until its closing </CNC> has
    /// come or the gateway closes the connection.
    /// </summary>
    public class TCPFanuc
    {

        private void sendMsg(string msg, TcpClient tmpTcpClient)
        {
            NetworkStream stm = tmpTcpClient.GetStream();
            if (stm.CanWrite)
            {
                // The request is encoded as UTF-8, as the reply is decoded.
                byte[] ba = Encoding.UTF8.GetBytes(msg);
                stm.Write(ba, 0, ba.Length);
            }
        }

        private string receiveMsg(TcpClient tmpTcpClient)
        {
            string resultString = string.Empty;
            int bytesRead = 0;
            byte[] ba = new byte[tmpTcpClient.ReceiveBufferSize];
            // One decoder for the whole reply keeps a multi-byte character split across reads.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(ba.Length)];

            NetworkStream tmpNS = tmpTcpClient.GetStream();
            if (tmpNS.CanRead)
            {
                // Reading goes on until the reply's closing </CNC> has come, so a reply that
                // arrives in delayed pieces is read whole. The buffer's own length is read, as the
                // socket's receive buffer can grow meanwhile.
                do
                {
                    bytesRead = tmpNS.Read(ba, 0, ba.Length);
                    resultString += new string(chars, 0, decoder.GetChars(ba, 0, bytesRead, chars, 0));

                } while (bytesRead > 0 && !resultString.TrimEnd().EndsWith("</CNC>", StringComparison.Ordinal));
            }
            return resultString;
        }

        public TCPFanucInstance NewInstance(FanucConfig config)
        {
            return new TCPFanucInstance(sendMsg, receiveMsg, config);
        }

        public string GetResponse(string reqxml, FanucConfig config)
        {
            string result = "";
            // IPAddress.Parse throws if config.IP is null or a hostname. Callers catch this as an
            // operation failure.
            IPEndPoint ipp = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(config.IP), config.Port);

            using TcpClient tmpTcpClient = new TcpClient();
            // Connect throws on failure, so the else branch is reached only if Connected is false
            // after a successful Connect.
            tmpTcpClient.Connect(ipp);
            if (tmpTcpClient.Connected)
            {
                sendMsg(reqxml, tmpTcpClient);
                result = receiveMsg(tmpTcpClient);
            }
            else
            {
                tmpTcpClient.Close();
                throw new Exception("Cannot connect to " + config.Host);
            }
            tmpTcpClient.Close();
            return result;
        }


        /// <summary>
        /// Keeps one connection open for several requests. Dispose closes it.
        /// </summary>
        public class TCPFanucInstance : IDisposable
        {
            private TcpClient _tcpClient;
            private Action<string, TcpClient> _sendMsg;
            private Func<TcpClient, string> _receiveMsg;
            private string _host = "";
            public TCPFanucInstance(Action<string, TcpClient> sendMsg, Func<TcpClient, string> receiveMsg, FanucConfig config)
            {
                IPEndPoint ipp = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(config.IP), config.Port);
                _tcpClient = new TcpClient();
                try { _tcpClient.Connect(ipp); }
                catch (Exception) { _tcpClient.Close(); throw; }
                _sendMsg = sendMsg;
                _receiveMsg = receiveMsg;
                _host = config.Host;
            }

            public string GetResponse(string reqxml)
            {
                string result = "";

                if (_tcpClient.Connected)
                {
                    _sendMsg(reqxml, _tcpClient);
                    result = _receiveMsg(_tcpClient);
                }
                else
                {
                    throw new Exception("Cannot connect to " + _host);
                }
                return result;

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
