/*
 * Wraps a Tftp.Net server so that TFTP clients can read files under RootDir and write new files
 * there, and reports each transfer step through StateChanged with the file name. Each request
 * passes a check that its path lies inside RootDir and an existence check before a file stream is
 * opened and handed to the transfer. Progress, errors and completion are then relayed. Start and
 * Stop can be repeated on one instance.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;

using Tftp.Net;

namespace MELSAVEL.CSU3.FCT.Controller.TFTP
{
    public class TFTPServer
    {
        public delegate void StateChangedEventHandler(TFTPState state, string fileName, string message);

        public event StateChangedEventHandler StateChanged;

        private TftpServer _server = null;
        /// <summary>
        /// The default endpoint is every local address on the standard TFTP port. Stop rebuilds the
        /// inner server on this endpoint, so the address-and-port constructor overwrites it, and
        /// Stop then rebuilds on that address and port.
        /// </summary>
        private IPEndPoint _localEndPoint = new IPEndPoint(IPAddress.Any, TftpServer.DEFAULT_SERVER_PORT);

        public string RootDir { get; set; }

        public TFTPServer()
        {
            this._server = new TftpServer();
            this._server.ReadRequested += Server_ReadRequested;
            this._server.WriteRequested += Server_WriteRequested;
        }

        public TFTPServer(IPAddress localAddress, int port)
        {
            this._server = new TftpServer(localAddress, port);
            this._server.ReadRequested += Server_ReadRequested;
            this._server.WriteRequested += Server_WriteRequested;
            this._localEndPoint = new IPEndPoint(localAddress, port);
        }

        /// <summary>
        /// Returns false and leaves the server idle while RootDir is null or empty, since every
        /// request path is built from it.
        /// </summary>
        public bool Start()
        {
            if (string.IsNullOrEmpty(this.RootDir))
                return false;

            this._server.Start();
            return true;
        }

        /// <summary>
        /// Closes the server's socket. A stopped Tftp.Net server does not start again, so a new
        /// one on the same address waits for the next Start.
        /// </summary>
        public void Stop()
        {
            this._server.Dispose();
            this._server = new TftpServer(this._localEndPoint.Address, this._localEndPoint.Port);
            this._server.ReadRequested += Server_ReadRequested;
            this._server.WriteRequested += Server_WriteRequested;
        }

        private void Server_WriteRequested(ITftpTransfer transfer, EndPoint client)
        {
            // The client's file name is joined to RootDir and the full path is then checked for
            // the RootDir prefix with its separator. This rejects names such as "..\x" that
            // resolve outside the directory, or into a sibling whose name begins with RootDir's.
            string fileName = Path.Combine(this.RootDir, transfer.Filename);

            if (!new FileInfo(fileName).FullName.StartsWith(this.RootDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
            {
                CancelTransfer(transfer, TftpErrorPacket.AccessViolation);
            }
            else if (File.Exists(fileName))
            {
                CancelTransfer(transfer, TftpErrorPacket.FileAlreadyExists);
            }
            else
            {
                OutputTransferStatus(TFTPState.WriteRequest, transfer, "Accepting write request from " + client);

                // CreateNew throws if the file exists by now, so an existing file is never
                // overwritten, even one that appeared after the check above.
                var stream = new FileStream(fileName, FileMode.CreateNew);
                StartTransfer(transfer, stream);
            }
        }

        private void Server_ReadRequested(ITftpTransfer transfer, EndPoint client)
        {
            string fileName = Path.Combine(this.RootDir, transfer.Filename);
            FileInfo file = new FileInfo(fileName);

            // Same prefix check as for writes. With RootDir "C:\tftp\" the prefix is "C:\tftp\"
            // with a single separator, because the trailing one is trimmed before one is added,
            // and the case-insensitive compare accepts "c:\TFTP\boot.img".
            if (!file.FullName.StartsWith(this.RootDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
                CancelTransfer(transfer, TftpErrorPacket.AccessViolation);
            else if (!file.Exists)
                CancelTransfer(transfer, TftpErrorPacket.FileNotFound);
            else
            {
                OutputTransferStatus(TFTPState.ReadRequest, transfer, "Accepting request from " + client);

                Stream stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read);
                StartTransfer(transfer, stream);
            }
        }

        /// <summary>
        /// Handlers are attached before Start, so no progress, error or finish event of this
        /// transfer is missed.
        /// </summary>
        private void StartTransfer(ITftpTransfer transfer, Stream stream)
        {
            transfer.OnProgress += transfer_OnProgress;
            transfer.OnError += transfer_OnError;
            transfer.OnFinished += transfer_OnFinished;

            transfer.Start(stream);
        }

        private void transfer_OnError(ITftpTransfer transfer, TftpTransferError error)
        {
            OutputTransferStatus(TFTPState.Error, transfer, "Error: " + error);
        }

        private void transfer_OnFinished(ITftpTransfer transfer)
        {
            OutputTransferStatus(TFTPState.Finished, transfer, "Finished");
        }

        private void transfer_OnProgress(ITftpTransfer transfer, TftpTransferProgress progress)
        {
            OutputTransferStatus(TFTPState.InProgress, transfer, "Progress " + progress);
        }

        /// <summary>
        /// The reason is reported first and then sent to the client as the TFTP error packet.
        /// </summary>
        private void CancelTransfer(ITftpTransfer transfer, TftpErrorPacket reason)
        {
            OutputTransferStatus(TFTPState.Cancelling, transfer, "Cancelling transfer: " + reason.ErrorMessage);
            transfer.Cancel(reason);
        }

        /// <summary>
        /// Every status goes out with the transfer's own file name, which is the name the client
        /// sent, not the joined path.
        /// </summary>
        private void OutputTransferStatus(TFTPState state, ITftpTransfer transfer, string message)
        {
            this.StateChanged?.Invoke(state, transfer.Filename, message);
        }
    }
}
