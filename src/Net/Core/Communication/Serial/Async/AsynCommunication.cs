/*
 * Event-driven serial port contract: Open with a baud rate and a port name, then Send bytes or
 * text. Received data, changes between open and closed, and error messages all arrive through the
 * three events rather than as return values.
 */
using System.IO.Ports;

namespace Net.Core.Communication.Serial.Async
{
    public delegate void CommStatusChangedEventHandler(bool isOpen);
    public delegate void DataReceivedEventHandler(byte[] buffer, int length);
    public delegate void ExceptionThrownEventHandler(string message);



    public interface IAsynCommunication
    {
        event CommStatusChangedEventHandler StatusChanged;
        event DataReceivedEventHandler DataReceived;
        event ExceptionThrownEventHandler ExceptionThrown;

        void Open(int baudRate, string portName);
        void Close();
        void Send(byte[] sendBuffer, int length);
        void Send(string text);
    }
}
