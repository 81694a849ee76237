/*
 * Runs the built SecondScreen.exe under mono as a child process and checks its line-based JSON
 * protocol end to end, writing requests to its standard input and reading answers from its
 * standard output. The first test sends all its requests, closes input at once and reads the whole
 * output after the program exits. The second reads answers as they arrive and waits for particular
 * method names, so it can interleave several connect and disconnect cycles. Both tests depend on a
 * closed standard input making the program exit within 30 seconds.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Quavilor.SecondScreen.Tests
{
    public class AppTests
    {
        /// <summary>
        /// Starts the program as the README does and talks to it as the UI app: one JSON line per
        /// message on standard input, one per answer on standard output.
        /// </summary>
        static Process StartProgram()
        {
            var start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SecondScreen.exe"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };

            var program = Process.Start(start);
            // Standard error is redirected, so it must be read. An empty handler with asynchronous
            // reading drains the pipe, so the program cannot stall on a full error buffer.
            program.ErrorDataReceived += (sender, e) => { };
            program.BeginErrorReadLine();
            return program;
        }

        [Fact]
        public void AnswersRequestsReportsBadLinesAndExitsWhenInputCloses()
        {
            using (var program = StartProgram())
            {
                // Three requests go in: an unknown method, a line that is not JSON, and a real
                // query. The answers are matched by their content, not their position, so their
                // order does not matter.
                program.StandardInput.WriteLine("{\"Method\":\"NoSuchMethod\"}");
                program.StandardInput.WriteLine("not json");
                program.StandardInput.WriteLine("{\"Method\":\"IsSecondScreenConnected\"}");
                program.StandardInput.Close();

                // Closing input is the only exit signal sent. If the program has not exited after
                // 30 s, the test fails instead of hanging.
                Assert.True(program.WaitForExit(30000), "The program did not exit when its input closed");

                var answers = program.StandardOutput.ReadToEnd();
                JObject noSuchMethod = null, malformed = null, connected = null;
                foreach (var line in answers.Split('\n'))
                {
                    // ReadToEnd returns everything at once, and splitting on '\n' leaves an empty
                    // piece after the final newline, which must be skipped before parsing.
                    if (line.Trim().Length == 0)
                    {
                        continue;
                    }

                    var message = JObject.Parse(line);
                    if ((string)message["Method"] == "NoSuchMethod") noSuchMethod = message;
                    // The answer to the non-JSON line is the only one with an Error but no Method,
                    // because the program could not read which method was asked.
                    if (message["Method"] == null && message["Error"] != null) malformed = message;
                    if ((string)message["Method"] == "IsSecondScreenConnected") connected = message;
                }

                Assert.NotNull(noSuchMethod?["Error"]);
                Assert.NotNull(malformed);
                // If no IsSecondScreenConnected answer was found, connected is null and this line
                // throws a NullReferenceException rather than an assertion message.
                Assert.False((bool)connected["Result"]);
            }
        }

        /// <summary>A disconnect stops SecondScreenService; the program must live on and answer.</summary>
        [Fact]
        public void AnswersAfterTabletDisconnects()
        {
            using (var program = StartProgram())
            {
                // Answers arrive on a reader thread and are queued here. next takes them in order
                // and discards any whose Method differs, so an event from an earlier step cannot
                // satisfy a later wait.
                var messages = new BlockingCollection<JObject>();
                program.OutputDataReceived += (sender, e) =>
                {
                    if (!string.IsNullOrWhiteSpace(e.Data)) messages.Add(JObject.Parse(e.Data));
                };
                program.BeginOutputReadLine();
                Func<string, JObject> next = method =>
                {
                    JObject message;
                    // The 30 s limit applies to each take, so a stream of unrelated answers can
                    // stretch the total wait beyond 30 s.
                    while (messages.TryTake(out message, 30000))
                    {
                        if ((string)message["Method"] == method) return message;
                    }
                    throw new TimeoutException("No " + method + "; the program has exited: " + program.HasExited);
                };

                for (int i = 0; i < 3; i++)
                {
                    // In JSON the escaped id reads
                    // \\?\DISPLAYMIRRORING#WiFiDirect#fa:12:34:56:78:01. There are three
                    // connect/disconnect cycles, and the sleeps give the program time to settle
                    // between steps.
                    program.StandardInput.WriteLine("{\"Method\":\"StartSecondScreen\",\"id\":\"\\\\\\\\?\\\\DISPLAYMIRRORING#WiFiDirect#fa:12:34:56:78:01\",\"name\":\"\",\"connectionType\":0,\"isExclusiveRun\":false}");
                    next("OnConnected");
                    Thread.Sleep(1000);
                    program.StandardInput.WriteLine("{\"Method\":\"Disconnect\",\"force\":false}");
                    next("OnDisconnected");
                    Thread.Sleep(2000);
                }

                // After the third disconnect the program must still answer, report no connection,
                // and then exit once its input closes.
                program.StandardInput.WriteLine("{\"Method\":\"IsSecondScreenConnected\"}");
                Assert.False((bool)next("IsSecondScreenConnected")["Result"]);
                program.StandardInput.Close();
                Assert.True(program.WaitForExit(30000));
            }
        }
    }
}
