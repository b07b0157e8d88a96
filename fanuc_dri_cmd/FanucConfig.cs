/*
 * Holds the connection settings for a FANUC control. The constructor loads the connection key and
 * password from the current user's registry, falling back to DefaultMelraTixKey, and splits the
 * default Host into IP and Port through SetHost. Callers then set Root. Ok tells whether the
 * settings are complete.
 */
using System;
using Microsoft.Win32;

namespace fanuc_dri_cmd
{
    public class FanucConfig
    {
        private const string DefaultMelraTixKey = "pmc";
        public string Host { get; private set; } = "127.0.0.1:9701";
        public string ConnKey { get; set; } = "";
        public string Pwd { get; set; } = "";
        public string IP { get; private set; }
        public int Port { get; private set; }
        public string Root { get; set; } = "";
        public FanucConfig()
        {
            try
            {
                ConnKey = DefaultMelraTixKey;
                Pwd = DefaultMelraTixKey;
                // The subkey is opened read-only. A missing subkey gives null and leaves both
                // defaults in place, and a single missing value also falls back to the default.
                using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey("PMC_MelraTix", false))
                {
                    if (regKey != null)
                    {
                        this.ConnKey = regKey.GetValue("API_CONNECTIONKEY", DefaultMelraTixKey).ToString();
                        this.Pwd = regKey.GetValue("API_PWD", DefaultMelraTixKey).ToString();
                    }
                }
                SetHost(Host);
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so the object is still built with whatever
                // fields were set before the failure.
                WaLogger.Instance.Error(ex.ToString());
            }
        }

        public void SetHost(string host)
        {
            if (!string.IsNullOrEmpty(host))
            {
                // Port falls back to 9701 when there is no colon or the port text is not a number.
                Port = 9701;
                var tmpPort = Port;
                string[] hostPort = host.Split(':');
                IP = hostPort[0].Trim();
                if (hostPort.Length > 1)
                {
                    if (int.TryParse(hostPort[1].Trim(), out tmpPort))
                    {
                        Port = tmpPort;
                    }
                }
            }
        }

        /// <summary>
        /// Root starts empty, so this stays false until a caller sets a non-blank Root.
        /// </summary>
        public bool Ok()
        {
            if (!string.IsNullOrEmpty(Root) && !string.IsNullOrEmpty(Host) && Root.Trim().Length > 0 && Host.Trim().Length > 0 &&
                ConnKey != null && Pwd != null)
            {
                return true;
            }
            return false;
        }
    }
}
