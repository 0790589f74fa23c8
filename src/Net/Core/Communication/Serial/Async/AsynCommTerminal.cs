/*
 * Runs a serial port in event style. Open and Close switch the port and raise StatusChanged, Send
 * writes bytes one at a time, and the port's DataReceived event hands each received chunk to this
 * class's DataReceived as a new array. Errors are not thrown to the caller; their message text
 * goes out through ExceptionThrown. Incoming bytes pass through one reusable buffer whose size
 * comes from RxBufferLength. The port is fixed to 8 data bits, no parity and one stop bit, and
 * only the name and baud rate are chosen at Open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading;

namespace Net.Core.Communication.Serial.Async
{
    public class AsynCommTerminal : IAsynCommunication 
    {
        private const int RX_BUFFER_LENGTH = 1024;

        private SerialPort serialPort = null;
        private int rxBufferLength = RX_BUFFER_LENGTH;
        /// <summary>
        /// Scratch area for OnDataReceived. Its length caps how many bytes one DataReceived event
        /// can carry.
        /// </summary>
        private byte[] rxBuffer = null;

        public int RxBufferLength 
        {
            set
            {
                // The stored length changes even while the port is open. SetRxBuffer replaces the
                // actual buffer only while the port is closed.
                rxBufferLength = value;
                SetRxBuffer(rxBufferLength);
            }
            get
            {
                return rxBufferLength;
            }
        }

        public bool IsOpen
        {
            get
            {
                return serialPort.IsOpen;
            }
        }

        public AsynCommTerminal()
        {
            serialPort = new SerialPort();
            serialPort.DataBits = 8;
            serialPort.Parity = Parity.None;
            serialPort.StopBits = StopBits.One;
            // Attached once here, so the same handler serves every later Open and Close of this
            // port.
            serialPort.DataReceived += new SerialDataReceivedEventHandler(OnDataReceived);
            SetRxBuffer(rxBufferLength);
        }

        public void Open(int baudRate, string portName)
        {
            try
            {
                // Closing first lets Open be called on an open port to change name or baud rate.
                // In that case Close raises StatusChanged(false) and waits 100 ms before the new
                // StatusChanged(true).
                Close();
                serialPort.PortName = portName;
                serialPort.BaudRate = baudRate;
                serialPort.Open();
                if (StatusChanged != null)
                {
                    if (serialPort.IsOpen) StatusChanged(true);
                }
            }
            catch (Exception ex)  
            { 
                // A missing or busy port reaches the caller only through ExceptionThrown, and no
                // StatusChanged(true) is raised.
                ThrowException(ex.Message); 
            }
          
        }

        public void Close()
        {
            try
            {
                // Closing a port that is already closed does nothing: there is no event and no
                // wait.
                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                    if (StatusChanged != null)
                    {
                        if (!serialPort.IsOpen) StatusChanged(false);
                    }
                    //need to wait a while for the status updating of comm
                    SpinWait.SpinUntil(() => false, 100);
                }
            }
            catch(Exception ex){ ThrowException(ex.Message);  }
        }

        public void Send(byte[] buffer, int length) 
        {
            if (serialPort == null || !serialPort.IsOpen)
            {
                // Sending on a closed port is reported through ExceptionThrown instead of being
                // thrown.
                ThrowException("Never open communication port");
            }
            else
            {
                // Pending input is dropped before each send, so any received bytes that
                // OnDataReceived has not yet read are lost.
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();
                // Each byte is written on its own, as given, with a 10 ms pause between writes. A
                // 10-byte command therefore takes at least 100 ms.
                for (int i = 0; i < length; i++)
                {
                    // The lock covers one byte at a time, not the whole buffer.
                    lock (serialPort)
                    {
                        serialPort.Write(buffer, i, 1);
                    }
                    SpinWait.SpinUntil(() => false, 10);
                }
            }
        }

        public void Send(string text)
        {
            // Encoding.ASCII turns characters outside ASCII into '?' before they are sent.
            byte[] buffer = Encoding.ASCII.GetBytes(text);
            Send(buffer, buffer.Length);
        }
        private void SetRxBuffer(int len)
        {
            // Does nothing while the port is open, so the old buffer stays in use.
            if (serialPort != null && !serialPort.IsOpen)
            {
                try
                {
                    if (rxBuffer != null)
                    {
                        Array.Clear(rxBuffer, 0, rxBuffer.Length);
                        rxBuffer = null;
                    }
                    rxBuffer = new byte[len];
                }
                catch (Exception ex)
                {
                    ThrowException(ex.Message);
                }
            }
        }

        /// <summary>
        /// Splits the first length bytes into one-character strings. For example, bytes 0x41 0x54
        /// give "A" and "T".
        /// </summary>
        private string[] ToAsciiStringArray(byte[] buffer, int length)
        {
            List<string> list = new List<string>();
            for (int i = 0; i < length; i ++)
            {
                list.Add(Encoding.ASCII.GetString(new byte[] { buffer[i] }));
            }
            return list.ToArray<string>();
        }

        private void ThrowException(string message)
        {  
            // Messages are dropped when no handler is attached.
            if (ExceptionThrown != null) ExceptionThrown(message);
        }

        #region interface implementation

        public event CommStatusChangedEventHandler StatusChanged;
        public event DataReceivedEventHandler DataReceived;
        public event ExceptionThrownEventHandler ExceptionThrown;
        #endregion


        /// <summary>
        /// SerialPort raises this on a worker thread, not the caller's thread, so DataReceived
        /// handlers also run there.
        /// </summary>
        public void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Ignores events that arrive after Close.
                if (serialPort == null || !serialPort.IsOpen)
                {
                    return;
                }

                // The buffer's own length is read, as RxBufferLength set while open leaves it as
                // it was.
                int length = serialPort.Read(rxBuffer, 0, rxBuffer.Length);
                if (length > 0)
                {
                    // A new array per event lets handlers keep the data while rxBuffer is cleared
                    // and reused. For example, 5 bytes read give a 5-byte array.
                    byte[] buffer = new byte[length];
                    Array.Copy(rxBuffer, buffer, length);
                    Array.Clear(rxBuffer, 0, rxBuffer.Length);

                    if (DataReceived != null)
                    {
                        DataReceived(buffer, length);
                    }
                }
            }
            catch (InvalidOperationException) 
            {
                //disconnect
            }
            catch (Exception ex) 
            {
                ThrowException(ex.Message);
            }
        }
    }
}
