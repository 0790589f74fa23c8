/*
 * Provides request-and-reply serial exchanges on one SerialPort. A caller writes a frame and gets
 * the reply bytes back as a new array, either once a given count has arrived or after a fixed
 * wait. Every exchange and every Close runs under the static keyLock, so only one of them proceeds
 * at a time across all instances. Missed replies are counted, and after 50 misses in a row, if
 * TxSilenceEnable is set, exchanges are refused for about a second while stray input is drained.
 * Open, Close and their failures are reported as SyncCommStatus values through StatusChanged, and
 * three overridable hooks let subclasses act around opening and closing.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Diagnostics;

namespace Net.Core.Communication.Serial.Sync
{
    public class SyncCommProvider : ISyncCommunication
    {
        /// <summary>
        /// A port name of exactly "OFF" makes the parameterless Open report WrongName instead of
        /// opening.
        /// </summary>
        private const string NO_SPECIFY_COM_NAME_TXT = "OFF";
        private const int RX_BUFFER_LENGTH = 256; // 7Byte = 70mS, 20Byte = 200mS @ 1Byte = 10mS (9600BPS)
        /// <summary>
        /// Number of misses after which the counter returns to zero and, if enabled, silence
        /// begins.
        /// </summary>
        private const int RX_TIMEOUT_COUNT_MAX = 50;
        /// <summary>
        /// Default milliseconds for both exchange styles: the reply deadline in ExpectedReceived
        /// and the fixed pause in SendWaitTimeReceive.
        /// </summary>
        private const int SYNC_TIME = 30;
        private const int TX_SILENCE_TIME = 1000; //1 second between two talking process

        public event CommStatusChangedEventHandler StatusChanged;
        protected SerialPort serialPort;
        /// <summary>
        /// Kept equal to rxBuffer.Length by Initialize and SetRxBufferSize. CopyBuffer and
        /// TxSilenceProcess use it to cap a single read.
        /// </summary>
        protected int rxBufferLen;
        protected byte[] rxBuffer;
        protected int syncTime;
        /// <summary>
        /// Static and made once, so every instance shares the same lock object.
        /// </summary>
        protected static readonly object keyLock = new object();
        /// <summary>
        /// Counts consecutive exchanges that got no reply. Any successful copy resets it, and so
        /// does Open.
        /// </summary>
        private int timeoutCount;
        private Stopwatch rxWaitingPeriodWatchdog;
        private Stopwatch txSilencePeriodWatchdog;
        /// <summary>
        /// Off by default, so the counter wraps at 50 without any silence.
        /// </summary>
        private bool txSilenceEnable;
        /// <summary>
        /// While true, exchanges return false at once and only drain input. TxSilenceProcess clears
        /// it once TX_SILENCE_TIME has passed.
        /// </summary>
        private bool isTxSilence;
        #region For Single Thread Sync Communcation

        public bool IsOpen
        {
            get
            {
                return serialPort.IsOpen;
            }
        }

        public bool TxSilenceEnable
        {
            set
            {
                txSilenceEnable = value;
            }
            get
            {
                return txSilenceEnable;
            }
        }

        public SyncCommProvider()
        {
            Initialize(SYNC_TIME, 8, Parity.None, StopBits.One);
        }

        public SyncCommProvider(int syncTime)
        {
            Initialize(syncTime, 8, Parity.None, StopBits.One);
        }

        public SyncCommProvider(int dataBits, Parity parity, StopBits stopBits)
        {
            Initialize(SYNC_TIME, dataBits, parity, stopBits);
        }

        public void ChangeBaudRate(int baudRate)
        {
            // Drops pending bytes in both directions first, so nothing sent or received at the old
            // rate mixes with traffic at the new rate.
            serialPort.DiscardInBuffer();
            serialPort.DiscardOutBuffer();
            serialPort.BaudRate = baudRate;
        }

        /// <summary>
        /// Replaces the buffer that reads are copied through. The port's own ReadBufferSize is not
        /// changed.
        /// </summary>
        public void SetRxBufferSize(int size)
        {
            if (rxBuffer != null)
            {
                rxBuffer = null;
                GC.Collect();
            }
            rxBufferLen = size;
            rxBuffer = new byte[rxBufferLen];
        }

        public void SetSyncTime(int syncTime)
        {
            this.syncTime = syncTime;
        }

        public void SetParameter(string portName, int baudRate, int dataBits, Parity parity, StopBits stopBits)
        {
            // Only stores settings. The parameterless Open later uses the name and baud rate set
            // here.
            serialPort.PortName = portName;
            serialPort.BaudRate = baudRate;
            serialPort.DataBits = dataBits;
            serialPort.Parity = parity;
            serialPort.StopBits = stopBits;
        }

        /// <summary>
        /// The base version only reports Opened, and overrides replace that report.
        /// </summary>
        protected virtual void DoSometingAfterCommOpened(string portName, int baudRate)
        { 
            //For different implementation after comm port opened
            ChangeStatusCallback(SyncCommStatus.Opened);
        }

        /// <summary>
        /// Close ignores the return value.
        /// </summary>
        protected virtual bool DoSometingBeforeCommClosed()
        {
            //For different implementation before comm port closed
            return true;
        }

        protected virtual void DoSometingAfterCommClosed()
        {
            //For different implementation after comm port closed
            ChangeStatusCallback(SyncCommStatus.Closed);
        }

        protected void ChangeStatusCallback(SyncCommStatus status)
        {
            if (StatusChanged != null)
            {
                StatusChanged(status);
            }
        }

        private void Initialize(int syncTime, int dataBits, Parity parity, StopBits stopBits)
        {
            serialPort = new SerialPort();
            serialPort.DataBits = dataBits;
            serialPort.Parity = parity;
            serialPort.StopBits = stopBits;
            serialPort.Handshake = Handshake.None;
            // These 500 ms timeouts limit each Read and Write call on the port.
            serialPort.ReadTimeout = 500;
            serialPort.WriteTimeout = 500;
            serialPort.ReadBufferSize = RX_BUFFER_LENGTH;
            rxBufferLen = RX_BUFFER_LENGTH;
            rxBuffer = new byte[rxBufferLen];
            this.syncTime = syncTime;

            rxWaitingPeriodWatchdog = new Stopwatch();
            txSilencePeriodWatchdog = new Stopwatch();
            timeoutCount = 0;
            txSilenceEnable = false;
            isTxSilence = false;
        }

        private bool ValidateComName()
        {
            return (!string.Equals(serialPort.PortName, NO_SPECIFY_COM_NAME_TXT));
        }

        public void Open(string portName, int baudRate)
        {
            try
            {
                // Closing first makes reopening with new settings work, and it runs the close
                // hooks for an open port.
                Close();
                timeoutCount = 0;
                serialPort.PortName = portName;
                serialPort.BaudRate = baudRate;
                serialPort.Open();

                //need to wait a while for the status updating of comm
                SpinWait.SpinUntil(() => false, 5);

                // If the port still reads as closed after the short wait, InUse is reported.
                if (serialPort.IsOpen)
                {
                    DoSometingAfterCommOpened(portName, baudRate);
                }
                else
                {
                    ChangeStatusCallback(SyncCommStatus.InUse);
                }
            }
            catch (System.IO.IOException) { ChangeStatusCallback(SyncCommStatus.NotExist); }
            catch (System.UnauthorizedAccessException) { ChangeStatusCallback(SyncCommStatus.InUse); }
            catch (Exception) { ChangeStatusCallback(SyncCommStatus.Others); }
        }

        public void Open()
        {
            // For example, after SetParameter("OFF", ...) this reports WrongName and leaves the
            // port as it was.
            if (ValidateComName())
            {
                Open(serialPort.PortName, serialPort.BaudRate);
            }
            else 
            {
                ChangeStatusCallback(SyncCommStatus.WrongName);
            }
        }

        public bool Close()
        {
            // Holding keyLock makes Close wait for any running exchange, or for a
            // HalfSyncCommHandler read in progress, to finish.
            lock (keyLock)
            {
                // Runs even when the port is already closed.
                DoSometingBeforeCommClosed();

                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                  
                    //need to wait a while for the status updating of comm
                    SpinWait.SpinUntil(() => false, 5);
                 
                    if (!serialPort.IsOpen)
                    {
                        DoSometingAfterCommClosed();
                        return true;
                    }
                    // False only when the port still reads as open after closing and waiting. A
                    // port that was already closed gives true.
                    return false;
                }
            }
            return true;
        }


        public bool SendExpectedLengthReceive(byte[] txBuffer, int txLength, int expectLength, out byte[] receivedBuffer)
        {
            // Without isAlwaysGet, a short reply counts as a failure and receivedBuffer stays
            // null.
            return SendExpectedLengthReceive(txBuffer, txLength, expectLength, out receivedBuffer, false);
        }


        /// <summary>
        /// Returns false without sending when the port is closed or silence is active. Otherwise it
        /// returns true only when a reply came back.
        /// </summary>
        public bool SendExpectedLengthReceive(byte[] txBuffer, int txLength, int expectLength, out byte[] receivedBuffer, bool isAlwaysGet)
        {
            bool result = false;
            receivedBuffer = null;
            lock (keyLock)
            {
                if (serialPort.IsOpen)
                {
                    if (isTxSilence)
                    {
                        TxSilenceProcess();
                        return false; //forcing abort for next tx cmd since wait rx
                    }

                    // Clearing input first keeps stale bytes from being read as the start of this
                    // reply.
                    serialPort.DiscardInBuffer();
                    serialPort.DiscardOutBuffer();
                    serialPort.Write(txBuffer, 0, txLength);
                    // Waits in 1 ms steps until the output buffer is empty, so the reply deadline
                    // starts after the frame has left it.
                    while (serialPort.BytesToWrite > 0)
                    {
                        SpinWait.SpinUntil(() => false, 1);
                    }
                    result = ExpectedReceived(expectLength, out receivedBuffer, isAlwaysGet);
                }
                else
                {
                    // A closed port costs a 5 ms pause inside the lock, and the method returns
                    // false.
                    SpinWait.SpinUntil(() => false, 5);
                }
            }
            return result;
        }

        /// <summary>
        /// Busy-waits without sleeping, checking the deadline before the byte count. For example,
        /// with syncTime 30 and expectLength 7, seven bytes present within 30 ms give a 7-byte
        /// array; otherwise the attempt is a miss.
        /// </summary>
        private bool ExpectedReceived(int expectLength, out byte[] receivedBuffer, bool isAlwaysGet)
        {
            bool result = false;
            receivedBuffer = null;

            rxWaitingPeriodWatchdog.Reset();
            rxWaitingPeriodWatchdog.Start();
            while (true)
            {
                if (rxWaitingPeriodWatchdog.ElapsedMilliseconds >= syncTime)
                {
                    timeoutCount += 1;
                    if (timeoutCount >= RX_TIMEOUT_COUNT_MAX)
                    {
                        timeoutCount = 0;
                        if (txSilenceEnable)
                        {
                            isTxSilence = true;
                            txSilencePeriodWatchdog.Reset();
                            txSilencePeriodWatchdog.Start();
                        }
                    }
                    break;
                }
                // Bytes beyond expectLength stay in the port, and the next exchange discards them
                // before sending.
                if (serialPort.BytesToRead >= expectLength)
                {
                    CopyExpectedLengthBuffer(expectLength, out receivedBuffer);
                    result = true;
                    break;
                }
            }
            rxWaitingPeriodWatchdog.Stop();

            // With isAlwaysGet, a partial reply after the deadline counts as success. For example,
            // 4 of 7 bytes give a 4-byte array, and CopyBuffer resets the miss count raised above.
            if (!result && isAlwaysGet && serialPort.BytesToRead > 0)
            {
                CopyBuffer(out receivedBuffer);
                result = true;
            }
            return result;
        }
    
        private void CopyBuffer(out byte[] receivedBuffer)
        { 
            Array.Clear(rxBuffer, 0, rxBufferLen);
            // Reads at most rxBufferLen bytes. For example, 300 waiting bytes with a 256-byte
            // buffer give 256 and leave 44 in the port.
            int readByteCnt = serialPort.BytesToRead < rxBufferLen ? serialPort.BytesToRead : rxBufferLen;
            int len = serialPort.Read(rxBuffer, 0, readByteCnt);
            receivedBuffer = new byte[len];
            Array.Copy(rxBuffer, receivedBuffer, len);
            timeoutCount = 0;
        }

        private void CopyExpectedLengthBuffer(int expectedLen, out byte[] receivedBuffer)
        {
            Array.Clear(rxBuffer, 0, rxBufferLen);
            // Read can return fewer bytes than asked, and the array then takes that shorter
            // length.
            int len = serialPort.Read(rxBuffer, 0, expectedLen);
            receivedBuffer = new byte[len];
            Array.Copy(rxBuffer, receivedBuffer, len);
            timeoutCount = 0;
        }

        private void TxSilenceProcess()
        {
            // Drains only what is available now, up to one buffer's worth per call.
            if (serialPort.BytesToRead > 0)
            {
                int readByteCnt = serialPort.BytesToRead < rxBufferLen ? serialPort.BytesToRead : rxBufferLen;
                Array.Clear(rxBuffer, 0, rxBufferLen); //make sure there not any unexpeced data
                serialPort.Read(rxBuffer, 0, readByteCnt); // to clear the buffer of comm port
            }
            // Silence ends on the first exchange attempt made 1000 ms or more after it began, and
            // that attempt still returns false.
            if (txSilencePeriodWatchdog.ElapsedMilliseconds >= TX_SILENCE_TIME)
            {
                isTxSilence = false;
                txSilencePeriodWatchdog.Stop();
            }
        }

        /// <summary>
        /// Sends, waits a fixed syncTime, then returns whatever has arrived by then, whatever its
        /// length.
        /// </summary>
        public bool SendWaitTimeReceive(byte[] sendBuffer, int length, out byte[] receivedBuffer)
        {
            bool result = false;
            receivedBuffer = null;
            lock (keyLock)
            {
                if (serialPort.IsOpen)
                {
                    if (isTxSilence)
                    {
                        TxSilenceProcess();
                        return false; //forcing abort for next tx cmd since wait rx
                    }

                    serialPort.DiscardInBuffer();
                    serialPort.DiscardOutBuffer();
                    // There is no wait for output to drain here, so syncTime counts from the Write
                    // call.
                    serialPort.Write(sendBuffer, 0, length);
                    SpinWait.SpinUntil(() => false, syncTime);
                    result = WaitThenReceived(out receivedBuffer);
                }
                else
                {
                    SpinWait.SpinUntil(() => false, 5);
                }
            }
            return result;
        }

        private bool WaitThenReceived(out byte[] receivedBuffer)
        {
            bool result = false;
            receivedBuffer = null;
            
            if (serialPort.IsOpen)
            {
                // Any byte count above zero is success. For example, one byte of a longer reply
                // comes back as a one-byte array.
                if (serialPort.BytesToRead > 0)
                {
                    CopyBuffer(out receivedBuffer);
                    result = true;
                }
                else
                {
                    timeoutCount += 1;
                    if (timeoutCount >= RX_TIMEOUT_COUNT_MAX)
                    {
                        timeoutCount = 0;
                        // Silence starts here only when enabled, and as in ExpectedReceived its
                        // period is measured from now.
                        isTxSilence = txSilenceEnable;
                        txSilencePeriodWatchdog.Reset();
                        txSilencePeriodWatchdog.Start();
                    }
                }
            }
            // The scratch buffer is wiped after each attempt. receivedBuffer is a separate copy,
            // so this does not affect it.
            Array.Clear(rxBuffer, 0, rxBufferLen);
            return result;
        }

        #endregion
    }
}
