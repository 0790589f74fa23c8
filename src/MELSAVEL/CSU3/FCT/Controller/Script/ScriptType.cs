/*
 * Names the four script kinds: chip erase, XModem upload, YModem upload and TFTP server.
 */
namespace MELSAVEL.CSU3.FCT.Controller.Script
{
    /// <summary>
    /// 脚本类型
    /// </summary>
    public enum ScriptType
    {
        EraseChip,
        UploadXModem,
        UploadYModem,
        TFTPServer
    }
}
