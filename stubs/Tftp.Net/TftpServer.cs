// Stand-in for the Tftp.Net server (Tftp.Net is not served by NuGet): the members that the FCT
// program's TFTPServer calls, doing real TFTP over UDP as RFC 1350 has it: read and write
// requests, 512-byte blocks, ACKs, retransmission on time-out and ERROR packets. Each transfer
// runs from a port of its own and closes its stream when it ends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tftp.Net
{
    public delegate void TftpServerEventHandler(ITftpTransfer transfer, EndPoint client);
    public delegate void TftpEventHandler(ITftpTransfer transfer);
    public delegate void TftpProgressHandler(ITftpTransfer transfer, TftpTransferProgress progress);
    public delegate void TftpErrorHandler(ITftpTransfer transfer, TftpTransferError error);

    public enum TftpTransferMode { netascii, octet, mail }

    /// <summary>Bare declarations of the command types the excerpts name.</summary>
    internal interface ITftpCommand { void Visit(ITftpCommandVisitor visitor); }
    internal interface ITftpCommandVisitor { void OnOptionAcknowledgement(OptionAcknowledgement command); }
    internal class TransferOption { }

    internal class ReadRequest : ReadOrWriteRequest
    {
        public const ushort OpCode = 1;
        public ReadRequest(string filename, TftpTransferMode mode) : base(OpCode, filename, mode, new TransferOption[0]) { }
    }

    internal class WriteRequest : ReadOrWriteRequest
    {
        public const ushort OpCode = 2;
        public WriteRequest(string filename, TftpTransferMode mode) : base(OpCode, filename, mode, new TransferOption[0]) { }
    }

    public class TftpErrorPacket : TftpTransferError
    {
        public static readonly TftpErrorPacket FileNotFound = new TftpErrorPacket(1, "File not found");
        public static readonly TftpErrorPacket AccessViolation = new TftpErrorPacket(2, "Access violation");
        public static readonly TftpErrorPacket FileAlreadyExists = new TftpErrorPacket(6, "File already exists");

        public TftpErrorPacket(ushort errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public ushort ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }

        public override string ToString() { return ErrorCode + " - " + ErrorMessage; }
    }

    public class TftpTransferProgress
    {
        public TftpTransferProgress(long transferredBytes, long totalBytes)
        {
            TransferredBytes = transferredBytes;
            TotalBytes = totalBytes;
        }

        public long TransferredBytes { get; private set; }
        /// <summary>The stream's length, or 0 where it is not known.</summary>
        public long TotalBytes { get; private set; }

        public override string ToString() { return TransferredBytes + "/" + TotalBytes + " bytes"; }
    }

    public interface ITftpTransfer
    {
        event TftpProgressHandler OnProgress;
        event TftpEventHandler OnFinished;
        event TftpErrorHandler OnError;

        string Filename { get; }

        void Start(Stream data);
        void Cancel(TftpErrorPacket reason);
    }

    public class TftpServer : IDisposable
    {
        public const int DEFAULT_SERVER_PORT = 69;

        private readonly IPEndPoint localEndPoint;
        private UdpClient socket;

        public event TftpServerEventHandler ReadRequested;
        public event TftpServerEventHandler WriteRequested;

        public TftpServer() : this(IPAddress.Any, DEFAULT_SERVER_PORT) { }

        public TftpServer(IPAddress localAddress, int port)
        {
            localEndPoint = new IPEndPoint(localAddress, port);
        }

        /// <summary>
        /// Starts listening for requests; a server already running goes on as it is.
        /// </summary>
        public void Start()
        {
            if (socket != null)
                return;
            socket = new UdpClient(localEndPoint);
            Thread thread = new Thread(Listen) { IsBackground = true, Name = "TFTP server" };
            thread.Start();
        }

        /// <summary>
        /// Stops listening and closes the server's socket.
        /// </summary>
        public void Dispose()
        {
            if (socket != null)
                socket.Close();
        }

        private void Listen()
        {
            while (true)
            {
                IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
                byte[] packet;
                try { packet = socket.Receive(ref client); }
                catch (SocketException) { continue; }
                catch (ObjectDisposedException) { return; }

                ReadOrWriteRequest request;
                try { request = TftpPacket.ParseRequest(packet); }
                catch (TftpParserException) { continue; }

                TftpTransfer transfer = new TftpTransfer(request, client, localEndPoint.Address);
                TftpServerEventHandler handler = request is ReadRequest ? ReadRequested : WriteRequested;
                if (handler != null)
                    handler(transfer, client);
            }
        }
    }

    internal static class TftpPacket
    {
        public const ushort Data = 3;
        public const ushort Ack = 4;
        public const ushort Error = 5;
        public const int BlockSize = 512;

        public static ReadOrWriteRequest ParseRequest(byte[] packet)
        {
            try
            {
                TftpStreamReader reader = new TftpStreamReader(new MemoryStream(packet));
                ushort opCode = reader.ReadUInt16();
                string filename = ReadString(reader);
                // Only the opcode, file name and mode are read. Option pairs after them, such as
                // blksize or tsize, are dropped and no OACK is sent, so blocks are always 512
                // bytes. Tftp.Net instead negotiates these options.
                TftpTransferMode mode = (TftpTransferMode)Enum.Parse(typeof(TftpTransferMode), ReadString(reader), true);
                if (opCode == ReadRequest.OpCode)
                    return new ReadRequest(filename, mode);
                if (opCode == WriteRequest.OpCode)
                    return new WriteRequest(filename, mode);
                throw new TftpParserException("Not a request: opcode " + opCode);
            }
            catch (TftpParserException) { throw; }
            catch (Exception e) { throw new TftpParserException(e); }
        }

        public static string ReadString(TftpStreamReader reader)
        {
            List<byte> text = new List<byte>();
            for (byte b = reader.ReadByte(); b != 0; b = reader.ReadByte())
                text.Add(b);
            return Encoding.ASCII.GetString(text.ToArray());
        }

        public static byte[] Create(ushort opCode, ushort number, byte[] data)
        {
            return new[] { (byte)(opCode >> 8), (byte)opCode, (byte)(number >> 8), (byte)number }.Concat(data).ToArray();
        }

        public static byte[] CreateError(TftpErrorPacket error)
        {
            return Create(Error, error.ErrorCode, Encoding.ASCII.GetBytes(error.ErrorMessage + "\0"));
        }
    }

    /// <summary>
    /// One transfer, answered from a new port (its transfer ID) on a thread of its own.
    /// </summary>
    internal class TftpTransfer : ITftpTransfer
    {
        private const int TIMEOUT = 1000; // mS, before a packet is sent again
        private const int RETRIES = 5;

        private readonly ReadOrWriteRequest request;
        private readonly IPEndPoint client;
        private readonly UdpClient socket;
        private Stream stream;
        private long transferred;

        public TftpTransfer(ReadOrWriteRequest request, IPEndPoint client, IPAddress localAddress)
        {
            this.request = request;
            this.client = client;
            socket = new UdpClient(new IPEndPoint(localAddress, 0));
            socket.Client.ReceiveTimeout = TIMEOUT;
        }

        public event TftpProgressHandler OnProgress;
        public event TftpEventHandler OnFinished;
        public event TftpErrorHandler OnError;

        public string Filename { get { return request.Filename; } }

        public void Start(Stream data)
        {
            stream = data;
            Thread thread = new Thread(request is ReadRequest ? (ThreadStart)Send : Receive) { IsBackground = true, Name = "TFTP " + Filename };
            thread.Start();
        }

        public void Cancel(TftpErrorPacket reason)
        {
            Send(TftpPacket.CreateError(reason));
            Close();
        }

        /// <summary>Serves a read request: DATA blocks, each sent until its ACK comes.</summary>
        private void Send()
        {
            try
            {
                ushort block = 0;
                byte[] data;
                do
                {
                    data = new TftpStreamReader(stream).ReadBytes(TftpPacket.BlockSize);
                    block++;
                    if (!Exchange(TftpPacket.Create(TftpPacket.Data, block, data), TftpPacket.Ack, block))
                        return;
                    Progress(data.Length);
                } while (data.Length == TftpPacket.BlockSize);
                Finish();
            }
            catch (Exception e) { Fail(new NetworkError(e)); }
        }

        /// <summary>Serves a write request: each DATA block written, then ACKed.</summary>
        private void Receive()
        {
            try
            {
                ushort block = 0;
                byte[] ack = TftpPacket.Create(TftpPacket.Ack, 0, new byte[0]);
                while (true)
                {
                    byte[] packet = null;
                    if (!Exchange(ack, TftpPacket.Data, (ushort)(block + 1), p => packet = p))
                        return;
                    block++;
                    stream.Write(packet, 4, packet.Length - 4);
                    ack = TftpPacket.Create(TftpPacket.Ack, block, new byte[0]);
                    Progress(packet.Length - 4);
                    if (packet.Length - 4 < TftpPacket.BlockSize)
                        break;
                }
                Send(ack);
                Finish();
            }
            catch (Exception e) { Fail(new NetworkError(e)); }
        }

        /// <summary>
        /// Sends a packet until the client answers with the expected opcode and number, sending
        /// it again after each time-out. An ERROR from the client or too many time-outs end the
        /// transfer with OnError.
        /// </summary>
        private bool Exchange(byte[] packet, ushort expectedOpCode, ushort expectedNumber, Action<byte[]> received = null)
        {
            for (int attempt = 0; attempt <= RETRIES; attempt++)
            {
                Send(packet);
                DateTime deadline = DateTime.UtcNow.AddMilliseconds(TIMEOUT);
                while (DateTime.UtcNow < deadline)
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] reply;
                    try { reply = socket.Receive(ref from); }
                    catch (SocketException) { break; }
                    if (!from.Equals(client) || reply.Length < 4)
                        continue;
                    TftpStreamReader reader = new TftpStreamReader(new MemoryStream(reply));
                    ushort opCode = reader.ReadUInt16(), number = reader.ReadUInt16();
                    if (opCode == TftpPacket.Error)
                    {
                        Fail(new TftpErrorPacket(number, TftpPacket.ReadString(reader)));
                        return false;
                    }
                    if (opCode == expectedOpCode && number == expectedNumber)
                    {
                        received?.Invoke(reply);
                        return true;
                    }
                }
            }
            Fail(new NetworkError(new TimeoutException("No answer from " + client + " after " + RETRIES + " retries")));
            return false;
        }

        private void Send(byte[] packet)
        {
            socket.Send(packet, packet.Length, client);
        }

        private void Progress(int length)
        {
            transferred += length;
            OnProgress?.Invoke(this, new TftpTransferProgress(transferred, stream.CanSeek ? stream.Length : 0));
        }

        private void Finish()
        {
            Close();
            OnFinished?.Invoke(this);
        }

        private void Fail(TftpTransferError error)
        {
            Close();
            OnError?.Invoke(this, error);
        }

        private void Close()
        {
            if (stream != null)
                stream.Dispose();
            socket.Close();
        }
    }
}
