using System;
using Microsoft.Win32;

/// <summary>
/// Helpers every program shares. Compiled into each project, so it stays internal.
/// </summary>
internal static class Util
{
    /// <summary>
    /// The SCADA node registers itself under this key when it is installed.
    /// </summary>
    public static bool isInstallSCADA()
    {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SCADA\Node", false))
        {
            return key != null;
        }
    }

    /// <summary>
    /// The folder of the running exe, with a trailing separator.
    /// </summary>
    public static string GetCurrentDir()
    {
        return AppDomain.CurrentDomain.BaseDirectory;
    }

    /// <summary>
    /// Standard output carries the tools' one JSON line to the caller.
    /// </summary>
    public static void ConsoleWrite(string line)
    {
        Console.WriteLine(line);
        Console.Out.Flush();
    }
}
