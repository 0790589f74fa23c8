/*
 * Contract for building each YModem packet kind: the path-name header, body packets from a buffer
 * slice, EOT and the null path name; SetFileInfo takes the file name and size.
 */
namespace MELSAVEL.CSU3.FCT.Controller.YModem.Mode
{
    internal interface IYModemPacketBuilder
    {
        int PayloadSize { get; }

        byte[] CreatePathName();
        byte[] CreateBody(byte[] dataArray, int index, int length, byte packetNum);
        byte[] CreateEOT();
        byte[] CreateNullPathName();
        void SetFileInfo(string fileName, long fileSize);
    }
}
