/*
 * Adds a background reader to SyncCommProvider. Once the port opens, a BackgroundWorker loops
 * until cancelled, reads any arrived bytes under the shared keyLock and raises DataReceived with
 * them. The base Open and Close call the three overrides here, which start the worker after
 * opening and cancel it before closing. The worker itself reports Opened when it starts and Closed
 * when it ends, in place of the base class. Each chunk is copied into one of two alternating
 * buffers, so a handler's array stays unchanged until two reads later.
 */
using System;
using System.ComponentModel;

namespace Net.Core.Communication.Serial.Sync
{
    public class HalfSyncCommHandler : SyncCommProvider
    {
        private const int RX_BUFFER_LENGTH = 8192;

        public event DataReceivedEventHandler DataReceived;

        private byte[] recvBuffer0;
        private byte[] recvBuffer1;
        /// <summary>
        /// Either 0 or 1. It flips after each chunk to choose the buffer for the next one.
        /// </summary>
        private ushort recvBufferIndex;

        private BackgroundWorker readThread;
        /// <summary>
        /// Volatile because the worker thread writes it and Close and Open read it on the caller's
        /// thread.
        /// </summary>
        private volatile bool keepReading;

        public HalfSyncCommHandler()
        {
            // Replaces the 256-byte buffer that the base constructor made, so a single read can
            // take up to 8192 bytes.
            SetRxBufferSize(RX_BUFFER_LENGTH);
            recvBuffer0 = new byte[RX_BUFFER_LENGTH];
            recvBuffer1 = new byte[RX_BUFFER_LENGTH];
            recvBufferIndex = 0;

            readThread = new BackgroundWorker();
            readThread.WorkerSupportsCancellation = true;
            readThread.DoWork += new DoWorkEventHandler(ReadThread_DoWork);
            readThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ReadThread_RunWorkerCompleted);
        }

        protected override void DoSometingAfterCommOpened(string portName, int baudRate)
        {
            // keepReading is set only once the worker runs, so this guard keeps a second
            // RunWorkerAsync from starting while the first reader is still active. A reader
            // cancelled by a close just before is still active here, or has just started the next
            // one as it completed.
            if (!keepReading && !readThread.IsBusy)
            {
                readThread.RunWorkerAsync(portName);
            }
        }

        /// <summary>
        /// Only requests cancellation. The worker may still be in its loop when the base Close
        /// closes the port, and Closed is raised later from RunWorkerCompleted.
        /// </summary>
        protected override bool DoSometingBeforeCommClosed()
        {
            if (keepReading)
            {
                readThread.CancelAsync();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Left empty so the base Close does not report Closed; the worker reports it when it
        /// finishes.
        /// </summary>
        protected override void DoSometingAfterCommClosed()
        {
        }


        private void DataReceivedCallback(byte[] dataArray, int length)
        {
            if (DataReceived != null)
            {
                DataReceived(dataArray, length);
            }
        }

        private void ReadThread_DoWork(object sender, DoWorkEventArgs e)
        {
            keepReading = true;
            ChangeStatusCallback(SyncCommStatus.Opened);
            // Polls BytesToRead continuously, with no pause between checks.
            while (!readThread.CancellationPending)
            {
                if (serialPort.BytesToRead > 0)
                {
                    // keyLock is static and also guards the base class's exchanges and Close, so a
                    // read here never overlaps them.
                    lock (keyLock)
                    {
                        try
                        {
                            // Reads up to 8192 bytes, the size rxBuffer was given in the
                            // constructor.
                            int length = serialPort.Read(rxBuffer, 0, RX_BUFFER_LENGTH);
                            if (length > 0)
                            {
                                CopyToDoubleBuffer(rxBuffer, length);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            // The completion handler does not read this result.
            e.Result = e.Argument;
        }

        private void CopyToDoubleBuffer(byte[] dataArray, int length)
        {
            // For example, the first chunk goes to recvBuffer0, the second to recvBuffer1 and the
            // third back to recvBuffer0.
            if (recvBufferIndex == 0)
            {
                Array.Copy(dataArray, 0, recvBuffer0, 0, length);
                // The handler runs on the worker thread while keyLock is held.
                DataReceivedCallback(recvBuffer0, length);
            }
            else
            {
                Array.Copy(dataArray, 0, recvBuffer1, 0, length);
                DataReceivedCallback(recvBuffer1, length);
            }
            recvBufferIndex ^= 1;
        }

        private void ReadThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            keepReading = false;
            // For this class, Closed is reported here instead of from the base Close.
            ChangeStatusCallback(SyncCommStatus.Closed);
            // The port was opened again while this reader was ending, so the new session gets
            // its reader now.
            if (serialPort.IsOpen && !readThread.IsBusy)
            {
                readThread.RunWorkerAsync(serialPort.PortName);
            }
        }

    }
}
