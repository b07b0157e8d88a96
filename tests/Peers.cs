/*
 * An xUnit collection fixture: one instance serves every class in the "peers" collection. The
 * constructor makes a unique temp work folder, copies the registry folder there and sets the
 * environment variables that child tools inherit. It then starts the FTP, FTP-over-TLS and gateway
 * Python servers, waiting for each port to accept connections, and Dispose kills them and deletes
 * the folder. Run starts a tool from the output folder and parses the one JSON object it prints.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Web.Script.Serialization;
using Xunit;

namespace tests
{
    /// <summary>
    /// Starts the peers the programs talk to (the CNC gateway stand-in, the FOCAS stand-in's memory folder, pyftpdlib over FTP and over FTP with TLS) on loopback ports
    /// and points the SCADA-node check at a copy of its registry stand-in. The tools run as
    /// cnc_ftp runs them: by exe name from the output folder.
    /// </summary>
    public class Peers : IDisposable
    {
        /// <summary>
        /// Bin is the test output folder, where the tools' exes sit. Repo is its parent, where the
        /// stubs and tests scripts are found.
        /// </summary>
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string Repo = Path.GetFullPath(Path.Combine(Bin, ".."));
        /// <summary>
        /// A new GUID per run keeps separate runs from sharing files.
        /// </summary>
        public readonly string Work = Path.Combine(Path.GetTempPath(), "cnc_tests_" + Guid.NewGuid().ToString("N"));
        public const int GatewayPort = 19701;
        public const int FtpPort = 12121;
        public const int FtpsPort = 12990;
        private readonly List<Process> _servers = new List<Process>();

        public Peers()
        {
            // Setting the current directory to Bin makes relative paths resolve from the output
            // folder.
            Directory.SetCurrentDirectory(Bin);
            CopyDir(Path.Combine(Repo, "stubs", "registry"), Path.Combine(Work, "registry"));
            // Mono reads its registry from this path, and every child process inherits the
            // variable.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Work, "registry"));
            Directory.CreateDirectory(Path.Combine(Work, "gateway", "CNC_MEM"));
            Directory.CreateDirectory(Path.Combine(Work, "focas", "CNC_MEM", "USER"));
            // fanuc_dri_cmd reads its memory root from here; Run can override it for one child.
            Environment.SetEnvironmentVariable("FOCAS_MEMORY", Path.Combine(Work, "focas"));
            Directory.CreateDirectory(Path.Combine(Work, "ftp"));
            // Serve returns only once the port accepts connections.
            Serve(FtpPort, "tests/ftp_server.py " + FtpPort + " \"" + Path.Combine(Work, "ftp") + "\" user pass");
            // ftp_cmd -s trusts only known certificates: make one and add it to Mono's store.
            var cert = Path.Combine(Work, "cert.pem");
            // A self-signed certificate and its key go into one PEM file. The random organization
            // name gives each run a distinct certificate in the store.
            Exec("openssl", "req -x509 -nodes -newkey rsa:2048 -days 2 -subj /CN=127.0.0.1/O=cnc_tests_" + Guid.NewGuid().ToString("N") + " -keyout \"" + cert + "\" -out \"" + cert + "\"");
            // cert-sync adds the certificate to Mono's user store.
            Exec("cert-sync", "--quiet --user \"" + cert + "\"");
            // The TLS server serves the same folder as the plain one.
            Serve(FtpsPort, "tests/ftp_server.py " + FtpsPort + " \"" + Path.Combine(Work, "ftp") + "\" user pass \"" + cert + "\"");
            Serve(GatewayPort, "stubs/cnc_gateway.py --port " + GatewayPort + " --root \"" + Path.Combine(Work, "gateway") + "\"");
        }

        public string Path2(params string[] parts)
        {
            // Joins the parts under Work; for example, Path2("ftp", "x") gives Work/ftp/x.
            return Path.Combine(Work, Path.Combine(parts));
        }

        public void Serve(int port, string arguments)
        {
            // Python runs in Repo so the relative script paths resolve. The process is recorded at
            // once, so Dispose kills it even if it never starts listening.
            var p = Process.Start(new ProcessStartInfo("/usr/bin/python3", arguments) { UseShellExecute = false, WorkingDirectory = Repo });
            _servers.Add(p);
            // Polls up to 100 times at 100 ms intervals, about 10 seconds; a successful TCP
            // connect means the server is listening.
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) { return; } }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new Exception("peer did not start: " + arguments);
        }

        public static void Exec(string file, string arguments)
        {
            var p = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardError = true });
            // stderr is read to the end before WaitForExit, so a full pipe cannot stall the child.
            // Its text and exit code are not checked.
            p.StandardError.ReadToEnd();
            p.WaitForExit();
        }

        /// <summary>
        /// Runs a tool and returns its one JSON line, parsed.
        /// </summary>
        public static Dictionary<string, object> Run(string exe, string arguments, string envName = null, string envValue = null)
        {
            // Each tool runs by exe name from the output folder, with stdout captured.
            var info = new ProcessStartInfo(exe, arguments) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Bin };
            // The override applies to this child only.
            if (envName != null) info.EnvironmentVariables[envName] = envValue;
            var p = Process.Start(info);
            // The whole output must be exactly one JSON object, or Deserialize throws.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(output);
        }

        private static void CopyDir(string from, string to)
        {
            Directory.CreateDirectory(to);
            // File.Copy does not overwrite, which works here because Work is always a new folder.
            foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(from)) CopyDir(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        public void Dispose()
        {
            // Failures are ignored, for example a server that has already exited.
            foreach (var p in _servers) { try { p.Kill(); p.WaitForExit(); } catch (Exception) { } }
            try { Directory.Delete(Work, true); } catch (Exception) { }
        }
    }

    /// <summary>
    /// Ties the "peers" collection name to the Peers fixture, so every class in it gets the same
    /// instance.
    /// </summary>
    [CollectionDefinition("peers")]
    public class PeersCollection : ICollectionFixture<Peers> { }
}
