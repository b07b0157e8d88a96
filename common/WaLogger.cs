using System;
using System.IO;
using System.Reflection;

/// <summary>
/// Appends dated lines to a log file beside the exe, named after it. Never writes to standard
/// output, which carries the tools' JSON answer.
/// </summary>
internal class WaLogger
{
    public static readonly WaLogger Instance = new WaLogger();
    private static readonly object _lock = new object();
    private readonly string _file;

    private WaLogger()
    {
        var entry = Assembly.GetEntryAssembly();
        _file = Path.Combine(Util.GetCurrentDir(), (entry != null ? entry.GetName().Name : "cnc") + ".log");
    }

    public void Debug(string message) { Write("DEBUG", message); }
    public void Warn(string message) { Write("WARN", message); }
    public void Error(string message) { Write("ERROR", message); }
    public void Error(string format, params object[] args) { Write("ERROR", string.Format(format, args)); }

    private void Write(string level, string message)
    {
        try
        {
            lock (_lock)
            {
                File.AppendAllText(_file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message + Environment.NewLine);
            }
        }
        catch (Exception)
        {
            // A log that cannot be written must not stop the work.
        }
    }
}
