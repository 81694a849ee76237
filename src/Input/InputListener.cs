using System;
using Windows.System.Threading;
using Windows.Win32;
using Quavilor.SecondScreen.Diagnostics;

namespace Quavilor.SecondScreen.Input
{
    /// <summary>
    /// Detects keyboard and mouse input on the PC: once a second it reads the time of the last
    /// input (GetLastInputInfo) and raises Detected when it has changed.
    /// </summary>
    public class InputListener
    {
        ThreadPoolTimer timer;
        uint lastInputTime;

        public event EventHandler<DetectedEventArgs> Detected;

        public void Start()
        {
            Log.Write("(+)");

            Stop();

            lastInputTime = GetLastInputTime();
            timer = ThreadPoolTimer.CreatePeriodicTimer(handler =>
            {
                uint inputTime = GetLastInputTime();
                if (inputTime != lastInputTime)
                {
                    lastInputTime = inputTime;
                    Log.Write("Input detected.");
                    Detected?.Invoke(this, new DetectedEventArgs());
                }
            }, TimeSpan.FromSeconds(1));
        }

        public void Stop()
        {
            Log.Write("(+)");

            timer?.Cancel();
            timer = null;
        }

        static uint GetLastInputTime()
        {
            var info = new LASTINPUTINFO { cbSize = 8 };
            PInvoke.GetLastInputInfo(ref info);
            return info.dwTime;
        }
    }
}
