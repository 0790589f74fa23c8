/*
 * Runs a TFTPServer on a free loopback port, with the folder of a temporary image as its root, and
 * talks to it through a small TFTP client built on UdpClient. The test reads and writes files and
 * checks the error codes for paths outside the root, missing files and existing files. It also
 * checks the state events raised, and uses IsClosed to see Stop release the port and Start bind it
 * again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MELSAVEL.CSU3.FCT.Controller.TFTP;
using Xunit;

namespace Embedded.Tests
{
    public class TftpServerTests
    {
        /// <summary>
        /// A TFTP client: reads (opcode 1) or writes (opcode 2) a file, and throws with the code
        /// of an ERROR packet.
        /// </summary>
        private static byte[] Transfer(int port, ushort opCode, string name, byte[] data = null)
        {
            using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                client.Client.ReceiveTimeout = 5000;
                IPEndPoint server = new IPEndPoint(IPAddress.Loopback, port);
                // The request is bytes 0 and the opcode, then the file name and the mode "octet",
                // each ended by a zero byte.
                byte[] request = new byte[] { 0, (byte)opCode }.Concat(Encoding.ASCII.GetBytes(name + "\0octet\0")).ToArray();
                client.Send(request, request.Length, server);
                List<byte> read = new List<byte>();
                // Reads expect DATA blocks numbered from 1, while writes first expect the server's
                // ACK of block 0.
                for (int block = opCode == 1 ? 1 : 0; ; block++)
                {
                    // Receive rewrites server with the address the reply came from, so later
                    // packets go to the port the server answers from rather than the one it
                    // listens on.
                    byte[] packet = client.Receive(ref server);
                    if (packet[1] == 5)
                        throw new InvalidOperationException("TFTP error " + packet[3]);
                    // Byte 1 is the low byte of the opcode, 3 for DATA or 4 for ACK, and bytes 2
                    // and 3 are the block number, high byte first.
                    Assert.Equal(new[] { (byte)(opCode == 1 ? 3 : 4), (byte)(block >> 8), (byte)block }, packet.Skip(1).Take(3));
                    if (opCode == 1)
                    {
                        read.AddRange(packet.Skip(4));
                        client.Send(new byte[] { 0, 4, packet[2], packet[3] }, 4, server);
                        // A full DATA packet is 4 header bytes plus 512 data bytes, so a shorter
                        // one is the last.
                        if (packet.Length < 516)
                            return read.ToArray();
                    }
                    else
                    {
                        // Take a 1024-byte upload. ACK 0 sends bytes 0 to 511 as block 1, and ACK
                        // 1 sends bytes 512 to 1023 as block 2. ACK 2 sends an empty block 3,
                        // since 1024 is not above 1024, and ACK 3 returns because 1536 is.
                        if (block * 512 > data.Length)
                            return null;
                        byte[] chunk = data.Skip(block * 512).Take(512).ToArray();
                        byte[] packetOut = new byte[] { 0, 3, (byte)((block + 1) >> 8), (byte)(block + 1) }.Concat(chunk).ToArray();
                        client.Send(packetOut, packetOut.Length, server);
                    }
                }
            }
        }

        /// <summary>
        /// A request to a closed port is refused at once; a server, which answers from a port of
        /// its own that this connected client does not hear, leaves it to time out.
        /// </summary>
        internal static bool IsClosed(int port)
        {
            using (UdpClient client = new UdpClient())
            {
                client.Client.ReceiveTimeout = 2000;
                client.Connect(IPAddress.Loopback, port);
                byte[] request = new byte[] { 0, 1 }.Concat(Encoding.ASCII.GetBytes("none\0octet\0")).ToArray();
                client.Send(request, request.Length);
                IPEndPoint from = null;
                try { client.Receive(ref from); }
                catch (SocketException e) { return e.SocketErrorCode == SocketError.ConnectionRefused; }
                return false;
            }
        }

        [Fact]
        public void ServesFilesUnderItsRootAndRefusesOthers()
        {
            string root = Path.GetDirectoryName(ModemTests.TempFile("zimage", 1300));
            byte[] image = File.ReadAllBytes(Path.Combine(root, "zimage"));
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            TFTPServer server = new TFTPServer(IPAddress.Loopback, port) { RootDir = root };
            List<string> states = new List<string>();
            server.StateChanged += (state, fileName, message) => { lock (states) states.Add(state + " " + fileName); };
            Assert.True(server.Start());
            // Starting a running server again still returns true.
            Assert.True(server.Start());

            // Another reader holds the image open, as a second client reading it at once would.
            using (File.OpenRead(Path.Combine(root, "zimage")))
                Assert.Equal(image, Transfer(port, 1, "zimage"));
            byte[] upload = image.Take(1024).ToArray();
            Transfer(port, 2, "log.bin", upload);
            // This waits up to 3 seconds for the upload's Finished event before reading the file
            // back.
            System.Threading.SpinWait.SpinUntil(() => { lock (states) return states.Contains("Finished log.bin"); }, 3000);
            Assert.Equal(upload, File.ReadAllBytes(Path.Combine(root, "log.bin")));

            // These are standard TFTP error codes: 2 is access violation, 1 is file not found and
            // 6 is file already exists.
            Assert.Equal("TFTP error 2", Assert.Throws<InvalidOperationException>(() => Transfer(port, 1, "../outside")).Message);
            Assert.Equal("TFTP error 2", Assert.Throws<InvalidOperationException>(() => Transfer(port, 2, "../outside", upload)).Message);
            // A sibling folder whose name begins with the root's name lies outside the root too.
            string sibling = root + "-other";
            Directory.CreateDirectory(sibling);
            File.WriteAllBytes(Path.Combine(sibling, "secret"), upload);
            string climb = "../" + Path.GetFileName(sibling) + "/";
            Assert.Equal("TFTP error 2", Assert.Throws<InvalidOperationException>(() => Transfer(port, 1, climb + "secret")).Message);
            Assert.Equal("TFTP error 2", Assert.Throws<InvalidOperationException>(() => Transfer(port, 2, climb + "log.bin", upload)).Message);
            Assert.False(File.Exists(Path.Combine(sibling, "log.bin")));
            Assert.Equal("TFTP error 1", Assert.Throws<InvalidOperationException>(() => Transfer(port, 1, "missing")).Message);
            Assert.Equal("TFTP error 6", Assert.Throws<InvalidOperationException>(() => Transfer(port, 2, "zimage", upload)).Message);
            // The refused overwrite left the image unchanged.
            Assert.Equal(image, File.ReadAllBytes(Path.Combine(root, "zimage")));
            // The handler runs on server threads, so states is read under the same lock. Each
            // listed state and name must have been raised at least once.
            lock (states)
                Assert.Subset(new HashSet<string>(states), new HashSet<string> { "ReadRequest zimage", "InProgress zimage", "Finished zimage", "WriteRequest log.bin", "Cancelling ../outside", "Cancelling missing" });

            // Stop closes the socket, and Start serves again.
            Assert.False(IsClosed(port));
            server.Stop();
            Assert.True(IsClosed(port));
            Assert.True(server.Start());
            Assert.Equal(image, Transfer(port, 1, "zimage"));
            server.Stop();

            // A server built without a RootDir does not start, even though Stop has freed the
            // port.
            Assert.False(new TFTPServer(IPAddress.Loopback, port).Start());
        }
    }
}
