/*
 * Holds the local IPv4 address text and port that SocketServer.Listen checks and binds to.
 */
namespace Net.Core.Communication.Scoket
{
    public class SocketServerEntry
    {
        public string LocalHost { get; set; }

        public int ListeningPort { get; set; }

        public SocketServerEntry() { }

        public SocketServerEntry(string localHost, int listeningPort)
        {
            LocalHost = localHost;
            ListeningPort = listeningPort;
        }
    }
}
