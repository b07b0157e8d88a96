using System.Text.RegularExpressions;
using fanuc_cmd;

namespace ftp_cmd
{
    /// <summary>
    /// Reads one line of an FTP server's detailed listing in the Unix "ls -l" form, for example
    /// "drwxr-xr-x 2 ftp ftp 4096 Dec 13 10:50 my dir".
    /// </summary>
    public class LxDirParser
    {
        private static readonly Regex _line = new Regex(
            @"^(\S)(\S{3})(\S{3})(\S{3})(\S*)\s+(\d+)\s+(\S+)\s+(\S+)\s+(\d+)\s+(\S+\s+\S+\s+\S+) (.*)$");

        /// <summary>
        /// The name is all after the date, spaces included. A line in another form is kept whole
        /// as the name of a file.
        /// </summary>
        public LxDirInfo Parse(string line)
        {
            var m = _line.Match(line);
            if (!m.Success)
            {
                return new LxDirInfo() { FileOrDirName = line };
            }
            return new LxDirInfo()
            {
                beDir = m.Groups[1].Value == "d",
                AccessUser = m.Groups[2].Value,
                AccessGroup = m.Groups[3].Value,
                AccessOther = m.Groups[4].Value,
                AccessAlter = m.Groups[5].Value,
                LinkCount = int.Parse(m.Groups[6].Value),
                OwnerUser = m.Groups[7].Value,
                OwnerGroup = m.Groups[8].Value,
                FileSize = long.Parse(m.Groups[9].Value),
                Date = m.Groups[10].Value,
                FileOrDirName = m.Groups[11].Value
            };
        }
    }
}
