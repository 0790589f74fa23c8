using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace Embedded.Tests
{
    /// <summary>
    /// A socat pty pair: the code under test opens Near, the test plays the far end on Far.
    /// </summary>
    public sealed class PtyPair : IDisposable
    {
        private readonly Process socat;
        private readonly string folder;
        private readonly SerialPort far;

        /// <summary>
        /// nearLink names the near end (a /dev/ttyUSB* name shows in the port lists).
        /// </summary>
        public PtyPair(string nearLink = null)
        {
            folder = Path.Combine(Path.GetTempPath(), "pty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Near = nearLink ?? Path.Combine(folder, "near");
            FarName = Path.Combine(folder, "far");
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Near + " pty,raw,echo=0,link=" + FarName) { UseShellExecute = false });
            SpinWait.SpinUntil(() => File.Exists(Near) && File.Exists(FarName), 5000);
            far = new SerialPort(FarName, 115200) { ReadTimeout = 3000 };
        }

        public string Near { get; private set; }

        public string FarName { get; private set; }

        /// <summary>The far end, opened by the test on first use.</summary>
        public SerialPort Far
        {
            get
            {
                if (!far.IsOpen) far.Open();
                return far;
            }
        }

        /// <summary>
        /// Reads exactly count bytes from the far end.
        /// </summary>
        public byte[] ReadFar(int count)
        {
            byte[] buffer = new byte[count];
            for (int offset = 0; offset < count;)
                offset += Far.Read(buffer, offset, count - offset);
            return buffer;
        }

        public void Dispose()
        {
            far.Close();
            if (!socat.HasExited) socat.Kill();
            socat.WaitForExit();
            File.Delete(Near);
            Directory.Delete(folder, true);
        }
    }
}
