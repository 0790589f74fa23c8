/*
 * Delegate that hands over received serial data as an array with a length.
 */
namespace Net.Core.Communication.Serial.Sync
{
    public delegate void DataReceivedEventHandler(byte[] dataArray, int length);
}
