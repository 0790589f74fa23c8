/*
 * Extends the sync serial contract with single-byte reads, one reporting success through a bool,
 * and a plain Send.
 */
namespace Net.Core.Communication.Serial.Sync
{
    public interface ISyncCommunicationPlus :ISyncCommunication
    {
        byte ReadByte();
        bool ReadByte(out byte data);
        void Send(byte[] sendBuffer, int length);
    }
}
