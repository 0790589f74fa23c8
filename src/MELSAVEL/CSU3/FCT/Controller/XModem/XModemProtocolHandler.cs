/*
 * Sends a file to an XModem receiver. OpenFile loads the whole file into memory, and Upload starts
 * a BackgroundWorker that runs the sender loop. PushReceivedData is called with each byte chunk
 * from the receiver; it records the reply as an acknowledgement type and sets the state to
 * GotResponse. The worker polls that shared state every 10 ms, builds the next packet and
 * transmits it through TransmitData, and times out while waiting for the first request or for each
 * reply. Progress goes out through ProgressChanged, and the final state goes out through
 * StateUpdated once the worker completes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;

using MELSAVEL.CSU3.FCT.Controller.XModem.Mode;

namespace MELSAVEL.CSU3.FCT.Controller.XModem
{
    public class XModemProtocolHandler
    {
        /// <summary>
        /// The receiver has 30 s from the worker's start to send its first NAK or 'C'. After that,
        /// each packet or EOT must be answered within 3 s of being sent.
        /// </summary>
        private const int WAIT_REQUEST_TIMEOUT = 30000; // mS, 30s
        private const int WAIT_RESPONSE_TIMEOUT = 3000; // mS, 3s

        public delegate void ProgressChangedEventHandler(int val);

        public event ProgressChangedEventHandler ProgressChanged;

        public delegate void StateUpdatedEventHandler(XModemUploadState state);

        public event StateUpdatedEventHandler StateUpdated;

        public delegate void TransmitDataEventHandler(byte[] dataArray);

        public event TransmitDataEventHandler TransmitData;

        private BackgroundWorker _mainThread = null;
        private IXModemPacketBuilder _packetBuilder = null;
        private XModemUploadState _uploadState = XModemUploadState.Idle;

        private AcknowledgeType _ackType = AcknowledgeType.None;
        private Stopwatch _timeoutCounter = null;
        private byte[] _dataArray = null;
        /// <summary>
        /// _dataOffset and _payloadSize describe the block last built, so a NAK can rebuild it
        /// unchanged; _packetNum starts at 1 for the first block.
        /// </summary>
        private int _dataOffset = 0;
        private int _payloadSize = 0;
        private byte _packetNum = 1;
        private bool _isUploading = false;
        /// <summary>
        /// _isEOF marks that the block in flight is the last one, and _isEOT that the EOT byte is
        /// in flight; PushReceivedData reads them to tell which ACK it has received.
        /// </summary>
        private bool _isEOF = false;
        private bool _isEOT = false;
        private bool _isManualStop = false;

        public bool IsUploading
        {
            get { return this._isUploading; }
        }

        public XModemProtocolHandler(XModemMode mode)
        {
            InitializeComponent();
            InitializePacketBuilder(mode);
        }

        /// <summary>
        /// Runs on the worker thread. Each pass handles one reply when the state is GotResponse and
        /// otherwise checks the timeout of the current wait; it then checks for a manual stop and
        /// sleeps 10 ms. Every break leaves the reason in _uploadState, which becomes the worker's
        /// result.
        /// </summary>
        private void _mainThread_DoWork(object sender, DoWorkEventArgs e)
        {
            this._isUploading = true;
            this._isManualStop = false;
            this._isEOF = false;
            this._isEOT = false;

            this._uploadState = XModemUploadState.WaitForRequest;
            this._timeoutCounter.Stop();
            this._timeoutCounter.Reset();
            this._timeoutCounter.Start();

            while (this._mainThread != null && !this._mainThread.CancellationPending)
            {
                if (this._uploadState == XModemUploadState.GotResponse)
                {
                    // The timer is stopped while the packet is built and restarted only after the
                    // transmit, so the 3 s reply limit counts from the send.
                    this._timeoutCounter.Stop();
                    this._timeoutCounter.Reset();
                    byte[] buff = null;

                    if (this._ackType == AcknowledgeType.Request)
                    {
                        // A request, including a repeated one, restarts the file from block 1 at
                        // offset 0.
                        this._packetNum = 1;
                        this._dataOffset = 0;

                        // Calculate the last payload length
                        CheckEOF();

                        buff = this._packetBuilder.Create(this._dataArray, this._dataOffset, this._payloadSize, this._packetNum);
                        this.StateUpdated?.Invoke(XModemUploadState.Uploading);
                    }
                    else if (this._ackType == AcknowledgeType.ACK_BODY)
                    {
                        // CountPacketNum runs before NextPayload, so the new number goes with the
                        // next block. If NextPayload finds no data left, the loop ends with
                        // OverRange and nothing is sent.
                        CountPacketNum();
                        if (NextPayload())
                        {
                            buff = this._packetBuilder.Create(this._dataArray, this._dataOffset, this._payloadSize, this._packetNum);
                        }
                        else
                        {
                            // Upload finished OR Error

                            this._uploadState = XModemUploadState.OverRange;
                            break;
                        }
                    }
                    else if (this._ackType == AcknowledgeType.ACK_EOF)
                    {
                        // The last block was acknowledged, so the single EOT byte goes next, and
                        // _isEOT makes the following ACK count as ACK_EOT.
                        buff = this._packetBuilder.CreateEOT();
                        this._isEOT = true;
                    }
                    else if (this._ackType == AcknowledgeType.ACK_EOT)
                    {
                        // Upload finished

                        this._isEOF = false;
                        this._isEOT = false;
                        this._uploadState = XModemUploadState.EOT;
                        break;
                    }
                    else if (this._ackType == AcknowledgeType.NAK)
                    {
                        // A NAK of the EOT asks for the EOT again, not for the last block.
                        buff = this._isEOT ? this._packetBuilder.CreateEOT() : this._packetBuilder.Create(this._dataArray, this._dataOffset, this._payloadSize, this._packetNum);
                    }
                    else if (this._ackType == AcknowledgeType.CAN)
                    {
                        // Upload canceled by receiver...

                        this._uploadState = XModemUploadState.Cancel;
                        break;
                    }

                    this._uploadState = XModemUploadState.TransmitAndWaitForResponse;
                    TransmitDataCallback(buff);
                    this._timeoutCounter.Start();
                }
                else if (this._uploadState == XModemUploadState.WaitForRequest)
                {
                    if (this._timeoutCounter.ElapsedMilliseconds >= WAIT_REQUEST_TIMEOUT)
                    {
                        this._uploadState = XModemUploadState.WaitForRequestTimeout;
                        break;
                    }
                }
                else if (this._uploadState == XModemUploadState.TransmitAndWaitForResponse)
                {
                    if (this._timeoutCounter.ElapsedMilliseconds >= WAIT_RESPONSE_TIMEOUT)
                    {
                        this._uploadState = XModemUploadState.WaitForResponseTimeout;
                        break;
                    }
                }

                if (this._isManualStop)
                {
                    this._uploadState = XModemUploadState.Cancel;
                    break;
                }

                // Joining the current thread with a timeout just waits 10 ms, which paces the
                // poll.
                Thread.CurrentThread.Join(10);
            } // end of while

            this._isUploading = false;
            this._isManualStop = false;
            this._timeoutCounter.Stop();
            this._timeoutCounter.Reset();

            // e.Result carries the final state to RunWorkerCompleted, which reports it through
            // StateUpdated.
            e.Result = this._uploadState;
        }

        /// <summary>
        /// A worker that threw (a TransmitData handler that failed, say) has no result: the upload
        /// is reported as Cancel and is no longer running.
        /// </summary>
        private void _mainThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this._isUploading = false;
            XModemUploadState res = (e.Error != null) ? XModemUploadState.Cancel : (XModemUploadState)(e.Result);
            this.StateUpdated?.Invoke(res);
        }

        /// <summary>
        /// Loads the whole file into _dataArray. Upload depends on it, since the worker reads
        /// _dataArray from the first request on. A missing path returns false and keeps any earlier
        /// data.
        /// </summary>
        public bool OpenFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    this._dataArray = new byte[fs.Length];
                    fs.Read(this._dataArray, 0, this._dataArray.Length);
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false while a worker is still running. Otherwise a fresh worker replaces the old
        /// one and the loop starts, resetting its flags and waiting for a request.
        /// </summary>
        public bool Upload()
        {
            if (!this._mainThread.IsBusy)
            {
                InitializeMainThread();
                this._mainThread.RunWorkerAsync();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Only the first byte of each received chunk is read, so the caller must pass a non-empty
        /// array. Returns false while no upload runs; a reply that fits no state is ignored, but
        /// the method still returns true.
        /// </summary>
        public bool PushReceivedData(byte[] dataArray)
        {
            if (!this._isUploading)
                return false;

            byte cmd = dataArray[0];
            // In WaitForRequest only NAK or 'C' starts the upload; any other byte is ignored and
            // the 30 s wait goes on.
            if (this._uploadState == XModemUploadState.WaitForRequest)
            {
                if (cmd == (byte)AcknowledgeType.NAK || cmd == (byte)AcknowledgeType.C)
                {
                    if (this._packetBuilder == null)
                    {
                        // Select a suitable mode by request
                        XModemMode mode = (cmd == (byte)AcknowledgeType.NAK) ? XModemMode.Normal : XModemMode.CRC;
                        InitializePacketBuilder(mode);
                    }

                    this._ackType = AcknowledgeType.Request;
                    this._uploadState = XModemUploadState.GotResponse;
                }
            }
            else if (this._uploadState == XModemUploadState.TransmitAndWaitForResponse)
            {
                // The EOF and EOT checks come before the plain ACK, so the ACK of the last block
                // or of the EOT is told apart from a body ACK; each flag is cleared once used.
                if (this._isEOF && (cmd == (byte)AcknowledgeType.ACK))
                {
                    // EOF Acknowledge
                    this._ackType = AcknowledgeType.ACK_EOF;
                    this._uploadState = XModemUploadState.GotResponse;
                    this._isEOF = false;
                }
                else if (this._isEOT && (cmd == (byte)AcknowledgeType.ACK))
                {
                    // EOT Acknowledge
                    this._ackType = AcknowledgeType.ACK_EOT;
                    this._uploadState = XModemUploadState.GotResponse;
                    this._isEOT = false;
                }
                else if (cmd == (byte)AcknowledgeType.ACK)
                {
                    // ACK Only means transmit successful!
                    this._ackType = AcknowledgeType.ACK_BODY;
                    this._uploadState = XModemUploadState.GotResponse;
                }
                else if (cmd == (byte)AcknowledgeType.NAK)
                {
                    // Send again by NAK
                    this._ackType = AcknowledgeType.NAK;
                    this._uploadState = XModemUploadState.GotResponse;
                }
                else if (cmd == (byte)AcknowledgeType.CAN)
                {
                    // Transmission canceled
                    this._ackType = AcknowledgeType.CAN;
                    this._uploadState = XModemUploadState.GotResponse;
                }
            }

            return true;
        }

        /// <summary>
        /// Only sets a flag; the worker sees it on its next pass, within about 10 ms, and ends with
        /// Cancel.
        /// </summary>
        public void Stop()
        {
            this._isManualStop = true;
        }

        private bool CheckOverRange()
        { // Data Range checking
            return (this._dataOffset >= this._dataArray.Length);
        }

        private void CheckEOF()
        {
            // For a 300-byte file and 128-byte payloads, offsets 0 and 128 give full blocks. At
            // offset 256, 256 + 128 >= 300 sets _isEOF, and the last block holds 44 bytes.
            this._isEOF = (this._dataOffset + this._packetBuilder.PayloadSize) >= this._dataArray.Length;
            this._payloadSize = (this._isEOF) ? this._dataArray.Length - this._dataOffset : this._packetBuilder.PayloadSize;
        }

        private void CountPacketNum()
        { // The sequence is repeated on the 255th block
            // Block numbers run 1, 2, ... 255, 0, 1, ... because the number is a single byte.
            this._packetNum = (byte)((this._packetNum >= 255) ? 0 : this._packetNum + 1);
        }

        private void InitializeComponent()
        {
            InitializeMainThread();
            this._timeoutCounter = new Stopwatch();
            this._uploadState = XModemUploadState.Idle;
        }

        /// <summary>
        /// The old worker's handlers are removed before it is dropped, so events from a replaced
        /// worker no longer reach this handler.
        /// </summary>
        private void InitializeMainThread()
        {
            if (this._mainThread != null)
            {
                this._mainThread.DoWork -= _mainThread_DoWork;
                this._mainThread.RunWorkerCompleted -= _mainThread_RunWorkerCompleted;
                this._mainThread = null;
            }

            this._mainThread = new BackgroundWorker();
            this._mainThread.WorkerSupportsCancellation = true;
            this._mainThread.DoWork += _mainThread_DoWork;
            this._mainThread.RunWorkerCompleted += _mainThread_RunWorkerCompleted;
        }

        private void InitializePacketBuilder(XModemMode mode)
        {
            // The factory picks the builder class for the mode, and the builder fixes PayloadSize
            // for the whole upload.
            this._packetBuilder = XModemPacketFactory.GetInstance().CreateBuilder(mode);
        }

        private bool NextPayload()
        {
            // The offset moves by the full payload size, since every block before the last is
            // full.
            this._dataOffset += this._packetBuilder.PayloadSize;

            // Data Range checking
            if (CheckOverRange())
            {
                // Upload finished OR Error
                return false;
            }
            else
            {
                CheckEOF();

                // Progress is the offset of the block about to be sent. At offset 128 of 300
                // bytes, 128 * 100 / 300 = 42.67, which rounds to 42.7 and is cast to 42.
                int progressval = (int)(Math.Round((double)this._dataOffset * 100 / this._dataArray.Length, 1));
                this.ProgressChanged?.Invoke(progressval);

                return true;
            }
        }

        private void TransmitDataCallback(byte[] dataArray)
        {
            this.TransmitData?.Invoke(dataArray);
        }
    }
}
