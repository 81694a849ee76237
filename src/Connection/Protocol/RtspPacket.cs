using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Quavilor.SecondScreen.Diagnostics;
using Quavilor.SecondScreen.Display;

namespace Quavilor.SecondScreen.Connection.Protocol
{
    /// <summary>
    /// An RTSP-style text packet (README): "METHOD * RTSP/1.0", headers with Content-Length (the
    /// body's bytes), an empty line, and the body, one `name: value` line. Lines end with CRLF;
    /// parsing also takes LF.
    /// </summary>
    public class RtspPacket
    {
        const string Target = " * RTSP/1.0";

        static readonly Dictionary<string, Func<string, IRtspBody>> ReceivedBodies = new Dictionary<string, Func<string, IRtspBody>>
        {
            { RotationBody.Parameter, value => new RotationBody((DisplayOrientation)int.Parse(value)) },
            { ScreenSaverBody.Parameter, value => new ScreenSaverBody((ScreenSaverState)Enum.Parse(typeof(ScreenSaverState), value, true)) },
            { MccBody.Parameter, value => new MccBody(bool.Parse(value)) },
            { PlaybackStatusBody.Parameter, value => new PlaybackStatusBody((PlaybackStatus)Enum.Parse(typeof(PlaybackStatus), value, true)) }
        };

        readonly MethodType methodType;

        public RtspPacket(MethodType methodType, IRtspBody body = null)
        {
            this.methodType = methodType;
            Body = body;
        }

        /// <summary>
        /// Parses a whole packet. A parameter that is unknown or has a bad value leaves Body null.
        /// </summary>
        public RtspPacket(string packet)
        {
            Log.Write("(+) " + packet.Replace("\r", "").Replace('\n', ' '));

            string[] parts = packet.Replace("\r", "").Trim().Split(new[] { "\n\n" }, 2, StringSplitOptions.None);
            Enum.TryParse(parts[0].Split(' ')[0].Replace("_", ""), true, out methodType);

            string line = parts.Length > 1 ? parts[1].Split('\n')[0] : "";
            int colon = line.IndexOf(':');
            Func<string, IRtspBody> create;
            if (colon > 0 && ReceivedBodies.TryGetValue(line.Substring(0, colon).Trim(), out create))
            {
                try
                {
                    Body = create(line.Substring(colon + 1).Trim());
                }
                catch (Exception ex)
                {
                    Log.Write("Exception : " + ex.Message);
                }
            }
        }

        public IRtspBody Body { get; }

        public string ToPacket()
        {
            Log.Write("(+)");

            string body = Body == null ? "" : Body.Name + ": " + Body.Value + "\r\n";
            string method = Regex.Replace(methodType.ToString(), "(?<=.)([A-Z])", "_$1").ToUpperInvariant();

            return method + Target + "\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\n\r\n" + body;
        }
    }
}
