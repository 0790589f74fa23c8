/*
 * Names the stages of a YModem transfer, from WaitHello to Finish.
 */
namespace MELSAVEL.CSU3.FCT.Controller.YModem
{
    internal enum YModemStage
    {
        Body,
        EOF,
        EOT,
        Finish,
        NullPathName,
        PathName,
        Silence,
        WaitHello
    }

    
}
