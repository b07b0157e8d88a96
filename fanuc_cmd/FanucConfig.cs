/*
 * Holds the CNC connection settings: the constructor takes ConnKey and Pwd from defaults or the
 * current user's registry and parses the default Host into IP and Port. Program later sets Root
 * and may call SetHost, and Ok gates every request.
 */
using System;
using Microsoft.Win32;

namespace fanuc_cmd
{
    public class FanucConfig
    {
        private const string DefaultSkyMarsKey = "pmc";

        #region Basic Properties
        public string Root { get; set; } = "";
        public string Host { get; private set; } = "127.0.0.1:9701";
        public string IP { get; private set; }
        public int Port { get; private set; }
        public string ConnKey { get; set; } = "";
        public string Pwd { get; set; } = "";
        #endregion

        public FanucConfig()
        {
            try
            {
                // sky-mars default setting
                ConnKey = DefaultSkyMarsKey;
                Pwd = DefaultSkyMarsKey;
                // The key is opened read-only. When the key is absent, both values keep the
                // default; when a single value is missing, GetValue's second argument supplies the
                // same default.
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey("PMC_SkyMars", false))
                {
                    if (rk != null)
                    {
                        ConnKey = rk.GetValue("API_CONNECTIONKEY", DefaultSkyMarsKey).ToString();
                        Pwd = rk.GetValue("API_PWD", DefaultSkyMarsKey).ToString();
                    }
                }
                SetHost(Host);
            }
            catch (Exception ex)
            {
                WaLogger.Instance.Error(ex.ToString());

            }

        }

        public void SetHost(string host)
        {
            if (!string.IsNullOrEmpty(host))
            {
                Port = 9701;
                int resPort = Port;
                string[] hostPort = host.Split(new char[] { ':' });
                // A host without a port part is reached on the default port.
                IP = hostPort[0].Trim();
                if (hostPort.Length > 1)
                {
                    if (int.TryParse(hostPort[1].Trim(), out resPort))
                    {
                        Port = resPort;
                    }
                }
            }
        }


        /// <summary>
        /// Root and Host need non-whitespace text, but ConnKey and Pwd only need to be non-null, so
        /// empty ones pass.
        /// </summary>
        public bool Ok()
        {
            if (!string.IsNullOrEmpty(Root) && !string.IsNullOrEmpty(Host) && Root.Trim().Length > 0 && Host.Trim().Length > 0 &&
                ConnKey != null && Pwd != null
                )
            {
                return true;
            }
            return false;

        }

    }
}
