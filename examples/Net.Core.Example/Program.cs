/*
 * Wires a serial handler and a socket server to the console, printing each status change and each
 * received block of bytes as ASCII text. The serial line opens at 115200 baud and the server
 * listens on loopback. Both stay open until Enter is read, and then they are closed, the server
 * first.
 */
using System;
using System.Text;
using Net.Core.Communication.Scoket;
using Net.Core.Communication.Serial.Sync;

namespace Net.Core.Example
{
    /// <summary>
    /// Opens a serial line and a socket server and prints what each receives, until Enter.
    /// Usage: Net.Core.Example.exe PORT [TCP-PORT]
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            string portName = args.Length > 0 ? args[0] : "/dev/ttyUSB9";
            // A second argument that is not an integer makes int.Parse throw before anything is
            // opened.
            int tcpPort = args.Length > 1 ? int.Parse(args[1]) : 9000;

            HalfSyncCommHandler serial = new HalfSyncCommHandler();
            serial.StatusChanged += status => Console.WriteLine("serial {0}: {1}", portName, status);
            serial.DataReceived += (buffer, length) => Console.WriteLine("serial received: {0}", Encoding.ASCII.GetString(buffer, 0, length));
            serial.Open(portName, 115200);

            SocketServer server = new SocketServer("example");
            server.ListeningNotified += (sender, type) => Console.WriteLine("server: {0}", type);
            // The sender is cast to SocketAgent, so Index is the number of the server slot serving
            // that client.
            server.ConnectionStatusNotifid += (sender, type) => Console.WriteLine("client {0}: {1}", ((SocketAgent)sender).Index, type);
            server.DataReceived += (sender, data) => Console.WriteLine("client {0} sent: {1}", ((SocketAgent)sender).Index, Encoding.ASCII.GetString(data));
            server.Listen(new SocketServerEntry("127.0.0.1", tcpPort));

            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
            server.Close();
            serial.Close();
        }
    }
}
