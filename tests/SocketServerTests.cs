/*
 * Drives a SocketServer over loopback TCP with raw client sockets. Clients connect, send, get
 * replies and broadcasts, disconnect and have their slot indexes handed out and reused, and then
 * Close shuts the connections and the listener. A second test checks that Listen rejects port
 * zero. The server's event handlers run on its own threads, so each one puts an "index text"
 * string into a blocking queue. The test thread takes these strings in order and waits at most 5
 * seconds for each.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Net.Core.Communication.Scoket;
using Xunit;

namespace Embedded.Tests
{
    public class SocketServerTests
    {
        /// <summary>
        /// Binding port 0 lets the OS pick an unused port. The listener is then stopped so the
        /// server under test can bind that same number.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// One TCP Receive can return fewer bytes than asked, so this loops until length bytes have
        /// come, placing each read after the last. The 5 second timeout turns a reply that never
        /// comes into a SocketException instead of a hang.
        /// </summary>
        private static string Receive(Socket client, int length)
        {
            byte[] buffer = new byte[length];
            int count = 0;
            client.ReceiveTimeout = 5000;
            while (count < length) count += client.Receive(buffer, count, length - count, SocketFlags.None);
            return Encoding.ASCII.GetString(buffer);
        }

        [Fact]
        public void ServesClientsAndReusesFreedSlots()
        {
            SocketServer server = new SocketServer("test");
            BlockingCollection<string> events = new BlockingCollection<string>();
            server.ConnectionStatusNotifid += (sender, type) => events.Add(((SocketAgent)sender).Index + " " + type);
            server.DataReceived += (sender, data) => events.Add(((SocketAgent)sender).Index + " " + Encoding.ASCII.GetString(data));
            string item;
            int port = FreePort();
            Assert.True(server.Listen(new SocketServerEntry("127.0.0.1", port)));

            Socket first = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            first.Connect(IPAddress.Loopback, port);
            Assert.True(events.TryTake(out item, 5000)); Assert.Equal("0 Connect", item);
            first.Send(Encoding.ASCII.GetBytes("hello"));
            Assert.True(events.TryTake(out item, 5000)); Assert.Equal("0 hello", item);
            // Slot 0 is the index that the Connect event reported for this client.
            server.Send(0, "reply");
            Assert.Equal("reply", Receive(first, 5));
            server.Broadcast("all");
            Assert.Equal("all", Receive(first, 3));

            first.Close();
            Assert.True(events.TryTake(out item, 5000)); Assert.Equal("0 Disconnect", item);
            Socket second = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            second.Connect(IPAddress.Loopback, port);
            // The slot for the next client was chosen when the first one came, so the second
            // client takes a new slot and the third reuses the freed one.
            Assert.True(events.TryTake(out item, 5000)); Assert.Equal("1 Connect", item);
            Socket third = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            third.Connect(IPAddress.Loopback, port);
            Assert.True(events.TryTake(out item, 5000)); Assert.Equal("0 Connect", item);

            server.Close();
            // A zero-byte read means the server closed its side of the client that is still open.
            // The refused connect below shows that its listener is gone too.
            Assert.Equal(0, second.Receive(new byte[1]));
            Assert.Throws<SocketException>(() => new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp).Connect(IPAddress.Loopback, port));
        }

        [Fact]
        public void ListenRefusesABadEntry()
        {
            SocketServer server = new SocketServer("test");
            NotificationType? last = null;
            server.ListeningNotified += (sender, type) => last = type;
            Assert.False(server.Listen(new SocketServerEntry("127.0.0.1", 0)));
            Assert.Equal(NotificationType.CanNotStartServer, last);
        }
    }
}
