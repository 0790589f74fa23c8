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

        /// <summary>
        /// nearLink names the near end (a /dev/ttyUSB* name shows in the port lists).
        /// </summary>
        public PtyPair(string nearLink = null)
        {
            folder = Path.Combine(Path.GetTempPath(), "pty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Near = nearLink ?? Path.Combine(folder, "near");
            string farName = Path.Combine(folder, "far");
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Near + " pty,raw,echo=0,link=" + farName) { UseShellExecute = false });
            SpinWait.SpinUntil(() => File.Exists(Near) && File.Exists(farName), 5000);
            Far = new SerialPort(farName, 115200) { ReadTimeout = 3000 };
            Far.Open();
        }

        public string Near { get; private set; }

        public SerialPort Far { get; private set; }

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
            Far.Close();
            if (!socat.HasExited) socat.Kill();
            socat.WaitForExit();
            File.Delete(Near);
            Directory.Delete(folder, true);
        }
    }
}
