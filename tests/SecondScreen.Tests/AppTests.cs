using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Quavilor.SecondScreen.Tests
{
    public class AppTests
    {
        /// <summary>
        /// Starts the program as the README does and talks to it as the UI app: one JSON line per
        /// message on standard input, one per answer on standard output.
        /// </summary>
        [Fact]
        public void AnswersRequestsReportsBadLinesAndExitsWhenInputCloses()
        {
            var start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SecondScreen.exe"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };

            using (var program = Process.Start(start))
            {
                program.ErrorDataReceived += (sender, e) => { };
                program.BeginErrorReadLine();

                program.StandardInput.WriteLine("{\"Method\":\"NoSuchMethod\"}");
                program.StandardInput.WriteLine("not json");
                program.StandardInput.WriteLine("{\"Method\":\"IsSecondScreenConnected\"}");
                program.StandardInput.Close();

                Assert.True(program.WaitForExit(30000), "The program did not exit when its input closed");

                var answers = program.StandardOutput.ReadToEnd();
                JObject noSuchMethod = null, malformed = null, connected = null;
                foreach (var line in answers.Split('\n'))
                {
                    if (line.Trim().Length == 0)
                    {
                        continue;
                    }

                    var message = JObject.Parse(line);
                    if ((string)message["Method"] == "NoSuchMethod") noSuchMethod = message;
                    if (message["Method"] == null && message["Error"] != null) malformed = message;
                    if ((string)message["Method"] == "IsSecondScreenConnected") connected = message;
                }

                Assert.NotNull(noSuchMethod?["Error"]);
                Assert.NotNull(malformed);
                Assert.False((bool)connected["Result"]);
            }
        }
    }
}
