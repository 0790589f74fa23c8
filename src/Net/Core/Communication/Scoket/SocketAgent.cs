using System;
using System.Net.Sockets;
using System.Threading;

namespace Net.Core.Communication.Scoket
{
    /// <summary>
    /// Serves one accepted client of a SocketServer. The slot is free while AgentSocket is null,
    /// so the server reuses it for the next client.
    /// </summary>
    public class SocketAgent
    {
        /// <summary>
        /// 客戶端無資料的閒置時間（秒），逾時則斷線
        /// </summary>
        private const int IDLE_TIMEOUT_SECONDS = 60;
        private const int RX_BUFFER_LENGTH = 8192;

        private readonly object keyLock = new object();

        public SocketAgent(int index)
        {
            Index = index;
        }

        public int Index { get; private set; }

        public string ParentName { get; set; }

        public bool IdleTerminateEnable { get; set; }

        public Socket AgentSocket { get; private set; }

        public bool IsConnecting
        {
            get
            {
                Socket socket = AgentSocket;
                return socket != null && socket.Connected;
            }
        }

        public event ConnectionStatusNotifidHandler ConnectionStatusNotifid;
        public event DataReceivedHandler DataReceived;
        public event ExceptionMessageThrownHandler ExceptionMessageThrown;

        /// <summary>
        /// Takes the accepted client and receives from it on a thread of its own.
        /// </summary>
        public void AssignAgent(Socket socket)
        {
            AgentSocket = socket;
            if (ConnectionStatusNotifid != null)
                ConnectionStatusNotifid(this, NotificationType.Connect);
            Thread receiveThread = new Thread(ReceiveProc);
            receiveThread.IsBackground = true;
            receiveThread.Start(socket);
        }

        public void SendData(byte[] dataArray)
        {
            try
            {
                AgentSocket.Send(dataArray);
            }
            catch (Exception ex)
            {
                ThrowException(ex.Message);
            }
        }

        /// <summary>
        /// Closes the client and frees the slot.
        /// </summary>
        public void Close()
        {
            Release(AgentSocket, NotificationType.Disconnect);
        }

        private void ReceiveProc(object state)
        {
            Socket socket = (Socket)state;
            byte[] buffer = new byte[RX_BUFFER_LENGTH];
            NotificationType reason = NotificationType.Disconnect;
            try
            {
                while (true)
                {
                    if (IdleTerminateEnable && !socket.Poll(IDLE_TIMEOUT_SECONDS * 1000000, SelectMode.SelectRead))
                    {
                        reason = NotificationType.ClientTimeout;
                        break;
                    }
                    int length = socket.Receive(buffer);
                    // A client that closes its end reads as zero bytes.
                    if (length == 0)
                        break;
                    byte[] dataArray = new byte[length];
                    Array.Copy(buffer, dataArray, length);
                    if (DataReceived != null)
                        DataReceived(this, dataArray);
                }
            }
            catch (Exception ex)
            {
                // A socket closed by Close makes Receive throw; only other errors are reported.
                if (AgentSocket == socket)
                    ThrowException(ex.Message);
            }
            Release(socket, reason);
        }

        private void Release(Socket socket, NotificationType notificationType)
        {
            lock (keyLock)
            {
                if (socket == null || AgentSocket != socket)
                    return;
                AgentSocket = null;
            }
            try
            {
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            socket.Close();
            if (ConnectionStatusNotifid != null)
                ConnectionStatusNotifid(this, notificationType);
        }

        private void ThrowException(string message) { if (ExceptionMessageThrown != null) ExceptionMessageThrown(this, message); }
    }
}
