/*
 * Runs a TCP server that accepts clients one at a time on a background thread and hands each
 * connection to a SocketAgent held in a shared list. Listen stores the endpoint, tears down any
 * earlier listener through Close, then binds and starts the accept chain. In that chain,
 * ServerWaitAccept picks or creates an agent, records its index in socketAgentIndex and starts a
 * thread; that thread's ServerWaitAcceptProc accepts one socket, assigns it and calls
 * ServerWaitAccept again. Agent events are forwarded to this server's events, and Send and
 * Broadcast address agents by list index. Close stops every agent, clears the list and closes the
 * listening socket, which ends the pending Accept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace Net.Core.Communication.Scoket
{
    public class SocketServer
    {
        #region 建構/解構

        /// <summary>
        /// Listening socket; null whenever the server is not listening, set by Listen and released
        /// by DestroySocket or by the failure path in Listen.
        /// </summary>
        private Socket majorSocket;
        /// <summary>
        /// Host and port used for binding; created once in the public constructor and overwritten
        /// field by field on each Listen call.
        /// </summary>
        private SocketServerEntry socketConfiguration;
        /// <summary>
        /// Index of the agent reserved for the next accepted client; ServerWaitAccept writes it
        /// before starting the accept thread that reads it, and the chain starts the next thread
        /// only after that one has used the value.
        /// </summary>
        private int socketAgentIndex;

        /// <summary>
        /// 為了序列化還是必需要讓它有無參數的建構函數，若是無則外部無法呼叫new，將產生被Protected等級保護的效果
        /// 於序列化時會需要用到
        /// </summary>
        private SocketServer() { }

        public SocketServer(string name)
        {
            Name = name;
            socketAgentList = new List<SocketAgent>();
            socketConfiguration = new SocketServerEntry("127.0.0.1", 9000);
        }

        /// <summary>
        /// Order matters: agents are closed first, then the list is cleared under the lock, and
        /// only then is the listening socket closed, so an accept thread woken by a late client
        /// finds the list empty and rejects it by the index check.
        /// </summary>
        public void Close()
        {
            for (int i = 0; i < socketAgentList.Count; i++)
            {
                socketAgentList[i].Close();
            }
            // The condition is never true, so this blocks the calling thread for 500 ms before the
            // list is cleared.
            SpinWait.SpinUntil(() => false, 500);
            lock (socketAgentList)
            {
                socketAgentList.Clear();
            }
            DestroySocket();
        }

        /// <summary>
        /// Release Socket Class
        /// </summary>
        private void DestroySocket()
        {
            // Runs only when a listening socket exists, so a second call does nothing and
            // StopListening is raised once.
            if (majorSocket != null)
            {
                try
                {
                    majorSocket.Close();
                    majorSocket.Dispose();
                }
                catch (Exception ex)
                {
                    // A failure while closing is reported through ExceptionMessageThrown rather
                    // than thrown, and the field is still cleared below.
                    ThrowException(this, ex.Message);
                }

                majorSocket = null;

                if (ListeningNotified != null)
                    ListeningNotified(this, NotificationType.StopListening);
            }
        }

        #endregion

        #region 屬性

        /// <summary>
        /// Copied into each agent's ParentName when SearchAgentServer creates the agent.
        /// </summary>
        public string Name { get; internal set; }

        #endregion

        #region 字段

        /// <summary>
        /// Shared between the caller's thread and accept threads; additions, clearing and snapshots
        /// lock the list itself. A position here is the index given to the agent's constructor and
        /// used by Send, and agents are removed only when Close clears the whole list, so indexes
        /// stay stable while listening.
        /// </summary>
        readonly List<SocketAgent> socketAgentList = null;

        #endregion

        #region 函數

        /// <summary>
        /// Returns a copy taken under the lock, so callers can iterate it while agents are added.
        /// </summary>
        public SocketAgent[] GetAgents()
        {
            lock (this.socketAgentList)
            {
                return this.socketAgentList.ToArray();
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached; errors caught in this class are reported this
        /// way instead of propagating.
        /// </summary>
        private void ThrowException(object sender, string message) { if (ExceptionMessageThrown != null) ExceptionMessageThrown(sender, message); }

        #endregion

        #region 事件

        /// <summary>
        /// 當伺服器開始監聽時觸發事件
        /// </summary>
        public event ListeningNotifiedHandler ListeningNotified;
        /// <summary>
        /// 當連線狀態改變時觸發的事件
        /// </summary>
        public event ConnectionStatusNotifidHandler ConnectionStatusNotifid;
        /// <summary>
        /// 當接收到Client傳送的資料時觸發的事件
        /// </summary>
        public event DataReceivedHandler DataReceived;
        /// <summary>
        /// 當功能函數中發生錯誤，向上層拋出錯誤訊息
        /// </summary>
        public event ExceptionMessageThrownHandler ExceptionMessageThrown;

        /// <summary>
        /// Forwards agent events unchanged, so handlers receive the sender the agent passed rather
        /// than this server.
        /// </summary>
        private void OnConnectNotified(object sender, NotificationType notificationType) { if (ConnectionStatusNotifid != null) ConnectionStatusNotifid.Invoke(sender, notificationType); }
        private void OnDataReceived(object sender, byte[] dataArray) { if (DataReceived != null) DataReceived.Invoke(sender, dataArray); }
        private void OnExceptionMessageThrown(object sender, string message) { ThrowException(sender, message); }
        #endregion

        #region 監聽

        /// <summary>
        /// 在指定端口監聽。成功返回true，反之返回false
        /// </summary>
        public bool Listen(SocketServerEntry socketServerEntry)
        {
            // Stays false on every failure path, which makes CanNotStartServer fire below.
            bool canListen = false;

            // Copied into the existing configuration object, so later changes to the caller's
            // entry do not affect this server.
            socketConfiguration.LocalHost = socketServerEntry.LocalHost;
            socketConfiguration.ListeningPort = socketServerEntry.ListeningPort;

            // With an empty host or a port of zero or less nothing is closed: the current listener
            // and agents keep running and the call returns false.
            if (CheckConfiguration())
            {
                // Releases agents and any previous listening socket before the port is bound
                // again.
                Close();

                try
                {
                    majorSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // IPAddress.Parse accepts only a numeric address, so a host name such as
                    // "localhost" throws here and the catch turns it into a false result.
                    majorSocket.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Parse(socketConfiguration.LocalHost), socketConfiguration.ListeningPort));
                    // Up to 10 pending connections can queue while the accept thread is assigning
                    // the previous client.
                    majorSocket.Listen(10);
                    ServerWaitAccept();
                    canListen = true;
                    if (this.ListeningNotified != null)
                        ListeningNotified(this, NotificationType.StartToListen);
                }
                catch (Exception ex)
                {
                    // The socket that failed to bind or listen is closed at once.
                    if (majorSocket != null)
                    {
                        majorSocket.Close();
                        majorSocket = null;
                    }
                    ThrowException(this, ex.Message);
                }

            }

            // Raised both when the configuration check fails and when socket setup throws.
            if (this.ListeningNotified != null && canListen == false)
                ListeningNotified(this, NotificationType.CanNotStartServer);

            return canListen;
        }

        private bool CheckConfiguration()
        {
            return !string.IsNullOrEmpty(socketConfiguration.LocalHost) && socketConfiguration.ListeningPort > 0;
        }

        /// <summary>
        /// 等待用戶的子程序
        /// </summary>
        private void ServerWaitAccept()
        {
            int index = SearchAgentServer();//尋找可用的Agent（負責管理client的識別調度）

            if (index >= 0)
            {
                // Stored before the thread starts so the new thread reads the agent reserved for
                // it.
                this.socketAgentIndex = index;
                Thread serverThread = new Thread(new ThreadStart(ServerWaitAcceptProc));
                serverThread.Start();
            }
        }

        /// <summary>
        /// 尋找可用的Agent（負責管理client的識別調度）
        /// </summary> 
        private int SearchAgentServer()
        {
            // Example: with agents 0 and 2 busy and agent 1 holding a null AgentSocket, returns 1;
            // with three busy agents, creates agent 3 and returns 3.
            int index = -1;
            bool isFound = false;
            for (int i = 0; i < socketAgentList.Count; i++)
            {
                if (socketAgentList[i].AgentSocket == null)
                {
                    index = i;
                    isFound = true;
                    break;
                }
            }
            if (isFound == false)
            {
                // A new agent takes the next index, inherits the server name, has idle termination
                // enabled and forwards its three events through this server.
                index = socketAgentList.Count;
                SocketAgent socketAgent = new SocketAgent(index);
                socketAgent.ParentName = Name;
                socketAgent.IdleTerminateEnable = true;
                socketAgent.ConnectionStatusNotifid += OnConnectNotified;
                socketAgent.DataReceived += OnDataReceived;
                socketAgent.ExceptionMessageThrown += OnExceptionMessageThrown;
                lock (socketAgentList)
                {
                    socketAgentList.Add(socketAgent);
                }
            }
            return index;
        }

        /// <summary>
        /// 等到Cleint接入的程序
        /// </summary>
        private void ServerWaitAcceptProc()
        {
            Socket socket = null;

            // Any exception, such as the one raised when Close or Listen closes the listening
            // socket, leaves socket null, so the thread ends without starting another accept and
            // the chain stops.
            try
            {
                socket = majorSocket.Accept();
            }
            catch (Exception)
            {
            }

            if (socket != null)
            {
                // Assigns the client to the agent chosen by SearchAgentServer before this thread
                // started. A Close or Listen that has cleared the list meanwhile turns it away.
                lock (socketAgentList)
                {
                    if (socketAgentIndex >= socketAgentList.Count)
                    {
                        socket.Close();
                        return;
                    }
                    socketAgentList[socketAgentIndex].AssignAgent(socket);//分配給空閒Agent
                }
                // The next accept thread starts only after a successful assignment, so the chain
                // keeps a single thread waiting in Accept.
                ServerWaitAccept();
            }
        }

        #endregion

        #region 傳送函數

        /// <summary>
        /// Encoding.ASCII replaces each non-ASCII character with '?', so only 7-bit text arrives
        /// intact.
        /// </summary>
        public void Send(int agentIndex, string message) { Send(agentIndex, Encoding.ASCII.GetBytes(message)); }

        public void Send(int agentIndex, byte[] dataArray)
        {
            if (socketAgentList != null)
            {
                // The send is dropped silently when the index is past the end of the list or the
                // agent is not connected; only a failure inside SendData is reported.
                if (agentIndex < socketAgentList.Count &&
                    socketAgentList[agentIndex] != null &&
                    socketAgentList[agentIndex].IsConnecting)
                {
                    try
                    {
                        socketAgentList[agentIndex].SendData(dataArray);
                    }
                    catch (Exception ex)
                    {
                        ThrowException(this, ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Tries each index from 0 to the current count; disconnected agents are skipped by Send,
        /// and a failure on one agent is reported without stopping the rest.
        /// </summary>
        public void Broadcast(string message)
        {
            if (socketAgentList == null) return;

            for (int i = 0; i < socketAgentList.Count; i++)
            {
                Send(i, message);
            }
        }

        /// <summary>
        /// Sends the same bytes unchanged, with the same skipping and error reporting as the string
        /// overload.
        /// </summary>
        public void Broadcast(byte[] dataArray)
        {
            if (socketAgentList == null) return;

            for (int i = 0; i < socketAgentList.Count; i++)
            {
                Send(i, dataArray);
            }
        }

        #endregion
    }
}
