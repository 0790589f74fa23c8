/*
 * Uploads one file over YModem on a BackgroundWorker, taking the receiver's reply bytes through
 * PushReceivedData and handing each outgoing packet to TransmitData. OpenFile must load the file
 * first; Upload then starts the loop. PushReceivedData turns each reply into _uploadState and
 * _ackType, and the loop, polling every 10 ms, answers with the next packet: block 0 with name and
 * size from the CRC builder, 1K data blocks, EOT, then an empty block 0. The two threads meet only
 * through those fields and _stage. The final state (Finish, a timeout, RetryFailed, Cancel or
 * OverRange) goes out through StateUpdated when the worker completes.
 */
using MELSAVEL.CSU3.FCT.Controller.YModem.Mode;
using MELSAVEL.CSU3.FCT.Controller.XModem;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace MELSAVEL.CSU3.FCT.Controller.YModem
{
    public class YModemProtocolHandler
    {
        public delegate void ProgressChangedEventHandler(int val);
        public delegate void StateUpdatedEventHandler(XModemUploadState state);
        public delegate void TransmitDataEventHandler(byte[] dataArray);

        /// <summary>
        /// Raised on the worker thread with the percentage of the file sent before the block now
        /// being built, so the first block reports 0.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;
        /// <summary>
        /// Raised with Uploading from the loop when the first request arrives, and with the final
        /// state from RunWorkerCompleted.
        /// </summary>
        public event StateUpdatedEventHandler StateUpdated;
        /// <summary>
        /// For block 0 and data blocks, the array is a builder's shared buffer, so it is rebuilt
        /// when that builder makes its next packet.
        /// </summary>
        public event TransmitDataEventHandler TransmitData;

        /// <summary>
        /// 45 s for the receiver's first 'C', counted from the start of the loop.
        /// </summary>
        private const int WAIT_REQUEST_TIMEOUT = 45000;
        /// <summary>
        /// 6 s for each reply, counted from the end of each transmit.
        /// </summary>
        private const int WAIT_RESPONSE_TIMEOUT = 6000;
        /// <summary>
        /// _retryCount is reset only when an upload starts, so this caps the NAKs over the whole
        /// upload, not per packet.
        /// </summary>
        private const int RETRY_MAX = 10;

        private BackgroundWorker _mainThread;
        private CRCBuilder _crcPacketBuilder;
        private OneKBuilder _oneKPacketBuilder;
        private XModemUploadState _uploadState;
        private AcknowledgeType _ackType;
        private Stopwatch _timeoutCounter;

        private byte[] _dataArray;
        /// <summary>
        /// Start of the current block in _dataArray.
        /// </summary>
        private int _dataOffset;
        private int _payloadSize;
        /// <summary>
        /// Length of the last block built, which NextPayload adds to the offset; it is 0 at start,
        /// so the first block begins at offset 0.
        /// </summary>
        private int _lastPayloadSize;
        private byte _packetNum;

        private bool _isUploading;
        private YModemStage _stage;

        private int _retryCount;

        /// <summary>
        /// Set by Stop on any thread and read by the loop on each poll; the loop clears it when it
        /// starts, so a Stop before Upload has no effect.
        /// </summary>
        private bool _isManualStop;

        public bool IsUploading { get { return _isUploading; } }

        public YModemProtocolHandler()
        {
            InitializeComponent();
        }

        public bool OpenFile(string filePath)
        {
            // Returns false, leaving the earlier file in place, when the path does not exist.
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // The whole file is held in memory for the blocks.
                    _dataArray = new byte[fs.Length];
                    fs.Read(_dataArray, 0, _dataArray.Length);
                }
                // Block 0 comes from the CRC builder and data blocks from the 1K builder, but each
                // builder keeps its own copy of the name (without directory) and the byte length.
                _crcPacketBuilder.SetFileInfo(Path.GetFileName(filePath), new FileInfo(filePath).Length);
                _oneKPacketBuilder.SetFileInfo(Path.GetFileName(filePath), new FileInfo(filePath).Length);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs on the caller's thread and reads only the first byte, so an empty array throws.
        /// Returns false when no upload is running or the byte does not fit the current state.
        /// </summary>
        public bool PushReceivedData(byte[] dataArray)
        {
            if (!_isUploading) return false;

            bool result = true;
            byte cmd = dataArray[0]; //取出資料

            if (_uploadState == XModemUploadState.WaitForRequest)
            {
                //Waiting for target hello.
                if (cmd == (byte)XModemControlSymbol.C)
                {
                    _ackType = AcknowledgeType.Request;
                    // GotResponse hands control to the loop, which builds the reply packet on its
                    // next poll.
                    _uploadState = XModemUploadState.GotResponse;
                }
                else
                {
                    result = false;
                }
            }
            else if (_uploadState == XModemUploadState.TransmitAndWaitForResponse)
            {
                // _stage, set by the loop when it sent the packet, decides which ACK type a bare
                // ACK byte becomes.
                if (_stage == YModemStage.PathName && cmd == (byte)XModemControlSymbol.ACK)
                {
                    _ackType = AcknowledgeType.ACK_PATHNAME;
                    _uploadState = XModemUploadState.GotResponse;
                }
                else if (_stage == YModemStage.Body && cmd == (byte)XModemControlSymbol.ACK)
                {
                    _ackType = AcknowledgeType.ACK_BODY;
                    _uploadState = XModemUploadState.GotResponse;
                }
                else if (_stage == YModemStage.EOF && cmd == (byte)XModemControlSymbol.ACK)
                {
                    _ackType = AcknowledgeType.ACK_EOF;
                    _uploadState = XModemUploadState.GotResponse;
                }
                else if (_stage == YModemStage.EOT && cmd == (byte)XModemControlSymbol.ACK)
                {
                    _ackType = AcknowledgeType.ACK_EOT;
                    _uploadState = XModemUploadState.GotResponse;
                }
                else if (_stage == YModemStage.NullPathName && cmd == (byte)XModemControlSymbol.ACK)
                {
                    _ackType = AcknowledgeType.ACK_NULL_PATHNAME;
                    _uploadState = XModemUploadState.GotResponse;
                }
                else if (cmd == (byte)XModemControlSymbol.NAK)
                {
                    // NAK and CAN are taken in any stage.
                    _ackType = AcknowledgeType.NAK;
                    _uploadState = XModemUploadState.GotResponse;
                }
                else if (cmd == (byte)XModemControlSymbol.CAN)
                {
                    _ackType = AcknowledgeType.CAN;
                    _uploadState = XModemUploadState.GotResponse;
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                // While the loop has not yet consumed a reply (GotResponse), or after the upload
                // has ended, further bytes are refused.
                result = false;
            }

            // The stage is left to the main loop, the one thread that sets it: a byte that fits no
            // state, such as the receiver's 'C' after block 0, changes nothing.
            return result;
        }

        /// <summary>
        /// Takes effect at the loop's next poll, ending the upload as Cancel.
        /// </summary>
        public void Stop()
        {
            _isManualStop = true;
        }

        /// <summary>
        /// Returns false while a run is in progress; otherwise starts a fresh worker so that
        /// earlier handlers cannot fire twice.
        /// </summary>
        public bool Upload()
        {
            if (!_mainThread.IsBusy)
            {
                InitializeMainThread();
                _mainThread.RunWorkerAsync();
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool CheckOverRange()
        {
            return _dataOffset >= _dataArray.Length;
        }

        /// <summary>
        /// For example, a 2500-byte file gives blocks at offsets 0 and 1024 of 1024 bytes each
        /// (Body), then 452 bytes at 2048 (EOF). For a 2048-byte file, the block at 1024 is already
        /// EOF.
        /// </summary>
        private void CheckEOF()
        {
            bool isEOF = _dataOffset + _oneKPacketBuilder.PayloadSize >= _dataArray.Length;
            _payloadSize = isEOF ? _dataArray.Length - _dataOffset : _oneKPacketBuilder.PayloadSize;
            _lastPayloadSize = _payloadSize;
            _stage = isEOF ? YModemStage.EOF : YModemStage.Body;
        }

        private void CountPacketNum()
        {
            // Wraps from 255 to 0; the first call turns 0 into 1.
            _packetNum = (_packetNum >= 255) ? (byte)0 : (byte)(_packetNum + 1);
        }

        private void InitializeComponent()
        {
            InitializeMainThread();
            _timeoutCounter = new Stopwatch();
            _crcPacketBuilder = new CRCBuilder();
            _oneKPacketBuilder = new OneKBuilder();
            _uploadState = XModemUploadState.Idle;
            _stage = YModemStage.WaitHello;
        }

        /// <summary>
        /// Detaches the old worker's handlers before replacing it.
        /// </summary>
        private void InitializeMainThread()
        {
            if(_mainThread != null)
            {
                _mainThread.DoWork -= MainThread_DoWork;
                _mainThread.RunWorkerCompleted -= MainThread_RunWorkerCompleted;
                _mainThread = null;
            }

            _mainThread = new BackgroundWorker();
            _mainThread.WorkerSupportsCancellation = true;
            _mainThread.DoWork += MainThread_DoWork;
            _mainThread.RunWorkerCompleted += MainThread_RunWorkerCompleted;
        }

        /// <summary>
        /// Advances past the last block, then returns false once the whole file has been covered.
        /// </summary>
        private bool NextPayload()
        {
            _dataOffset += _lastPayloadSize;

            if(CheckOverRange())
            {
                return false;
            }
            else
            {
                CheckEOF(); //檢查檔案的底取得傳送的長度是否是最後的資料
                // Example: offset 1024 of 3000 gives 34.13, rounded to 34.1 and then truncated to
                // 34.
                int progress = (int)Math.Round((double)_dataOffset * 100 / _dataArray.Length, 1);
                ProgressChanged?.Invoke(progress);
                return true;
            }
        }

        private void TransmitDataCallback(byte[] dataArray)
        {
            TransmitData?.Invoke(dataArray);
        }

        private void MainThread_DoWork(object sender, DoWorkEventArgs e)
        {
            _isUploading = true;
            _isManualStop = false;
            _dataOffset = 0;
            _retryCount = 0;
            _lastPayloadSize = 0;
            _packetNum = 0;
            _stage = YModemStage.WaitHello;
            _uploadState = XModemUploadState.WaitForRequest;
            // Restarts the counter so that the 45 s request window begins now.
            _timeoutCounter.Stop();
            _timeoutCounter.Reset();
            _timeoutCounter.Start();

            byte[] dataArray = null;

            // The loop is ended by break; nothing shown here requests cancellation.
            while(_mainThread != null && !_mainThread.CancellationPending)
            {
                if(_uploadState == XModemUploadState.GotResponse)
                {
                    _timeoutCounter.Stop();
                    _timeoutCounter.Reset();
                    // The stage drops to Silence on every reply but a NAK, so one ACK is matched
                    // only once; each packet sent below sets its own stage, and after a NAK the
                    // same packet goes again, its ACK matched under the stage it kept.
                    if (_ackType != AcknowledgeType.NAK)
                        _stage = YModemStage.Silence;

                    // The receiver's 'C' gets block 0 from the 128-byte CRC builder.
                    if (_ackType == AcknowledgeType.Request)
                    {
                        dataArray = _crcPacketBuilder.CreatePathName();
                        _stage = YModemStage.PathName;
                        // Reported only once, because Request is set only in WaitForRequest.
                        StateUpdated?.Invoke(XModemUploadState.Uploading);
                    }
                    else if(_ackType == AcknowledgeType.ACK_PATHNAME || _ackType == AcknowledgeType.ACK_BODY)
                    {
                        // The ACK of block 0 brings the first data block, numbered 1 at offset 0.
                        CountPacketNum();
                        if (NextPayload())
                        {
                            // Example: after block 0 is ACKed, CountPacketNum gives 1 and
                            // NextPayload gives offset 0.
                            dataArray = _oneKPacketBuilder.CreateBody(_dataArray, _dataOffset, _payloadSize, _packetNum);
                        }
                        else
                        {
                            // With a non-empty file, the last block is sent under the EOF stage
                            // and its ACK comes back as ACK_EOF. So this branch is reached only
                            // for an empty file, right after block 0 is ACKed.
                            _uploadState = XModemUploadState.OverRange;
                            break;
                        }
                    }
                    else if(_ackType == AcknowledgeType.ACK_EOF)
                    {
                        // The ACK of the last data block is answered with EOT; a NAK to that EOT
                        // resends it.
                        dataArray = _crcPacketBuilder.CreateEOT();
                        _stage = YModemStage.EOT;
                    }
                    else if(_ackType == AcknowledgeType.ACK_EOT)
                    {
                        // Once EOT is ACKed, the empty block 0 ends the batch.
                        dataArray = _crcPacketBuilder.CreateNullPathName();
                        _stage = YModemStage.NullPathName;
                    }
                    else if(_ackType == AcknowledgeType.ACK_NULL_PATHNAME)
                    {
                        _uploadState = XModemUploadState.Finish;
                        break;
                    }
                    else if(_ackType == AcknowledgeType.NAK)
                    {
                        // dataArray still holds the last packet, and no Create call has changed
                        // its buffer since, so it is resent below after 50 ms.
                        Thread.Sleep(50);
                        _retryCount++;
                        if (_retryCount >= RETRY_MAX)
                        {
                            _uploadState = XModemUploadState.RetryFailed;
                            break;
                        }
                    }
                    else if(_ackType == AcknowledgeType.CAN)
                    {
                        _uploadState = XModemUploadState.Cancel;
                        break;
                    }

                    // The state is set before the transmit so that a reply arriving during the
                    // TransmitData call is accepted. The 6 s timer starts only after the handler
                    // returns.
                    _uploadState = XModemUploadState.TransmitAndWaitForResponse;
                    TransmitDataCallback(dataArray);
                    _timeoutCounter.Start();
                }
                else if(_uploadState == XModemUploadState.WaitForRequest)
                {
                    if(_timeoutCounter.ElapsedMilliseconds >= WAIT_REQUEST_TIMEOUT)
                    {
                        _uploadState = XModemUploadState.WaitForRequestTimeout;
                        break;
                    }
                }
                else if(_uploadState == XModemUploadState.TransmitAndWaitForResponse)
                {
                    if(_timeoutCounter.ElapsedMilliseconds >= WAIT_RESPONSE_TIMEOUT)
                    {
                        _uploadState = XModemUploadState.WaitForResponseTimeout;
                        break;
                    }
                }

                // Checked on every pass, so a Stop ends the loop within one poll, even mid-wait.
                if(_isManualStop)
                {
                    _uploadState = XModemUploadState.Cancel;
                    break;
                }

                // Blocks for about 10 ms between polls.
                Thread.CurrentThread.Join(10);
            }

            // These run only when the loop exits without throwing; e.Result carries the final
            // state to RunWorkerCompleted.
            _isUploading = false;
            _isManualStop = false;
            _timeoutCounter.Stop();
            _timeoutCounter.Reset();
            e.Result = _uploadState;
        }

        /// <summary>
        /// Reports the final state the loop set, such as Finish, Cancel or a timeout. A loop that
        /// threw (a TransmitData handler that failed, say) is reported as Cancel.
        /// </summary>
        private void MainThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleared here as well, because a loop that throws skips the cleanup at the end of
            // DoWork.
            _isUploading = false;
            StateUpdated?.Invoke(e.Error != null ? XModemUploadState.Cancel : (XModemUploadState)e.Result);
        }
    }
}
