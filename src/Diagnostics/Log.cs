using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Quavilor.SecondScreen.Diagnostics
{
    /// <summary>
    /// Writes one line per call to standard error, which carries the log; standard output carries
    /// only the messages to the UI app.
    /// </summary>
    public static class Log
    {
        public const string ENTER_MARK = "(+)";

        static readonly object writeLock = new object();

        public static void Write(string message, string tag = null, [CallerMemberName] string member = "", [CallerFilePath] string file = "")
        {
            string source = tag ?? (Path.GetFileNameWithoutExtension(file.Replace('\\', '/')) + "." + member);

            lock (writeLock)
            {
                Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{source}] {message}");
            }
        }

        /// <summary>
        /// Keeps the first and last two characters of ids and names in logs and masks the rest,
        /// e.g. "Tablet S1" gives "Ta*****S1". Strings of four characters or fewer are masked
        /// whole.
        /// </summary>
        public static string MaskString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (value.Length <= 4)
            {
                return new string('*', value.Length);
            }

            return value.Substring(0, 2) + new string('*', value.Length - 4) + value.Substring(value.Length - 2);
        }
    }
}
