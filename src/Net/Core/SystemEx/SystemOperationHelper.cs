/*
 * Restarts the device through SetSystemPowerState, and changes the IP address through IPHelper. If
 * asked, it schedules that restart on a background thread after a delay. The delay is kept in a
 * static field that ModifyIP writes and the reboot thread reads.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Net.Core.SystemEx
{
    public class SystemOperationHelper
    {
        #region Pubilc Filed

        [DllImport("kernel32.dll", EntryPoint = "SetSystemPowerState")]
        private static extern int SetSystemPowerState(
            char[] psState,    //Power Status S0,S1,etc.
            int StateFlags,    //Reboot, ShutDown, WakeUp
            int Options);    //Without Prompt

        private const int POWER_STATE_RESET = 0x00800000;    //Restart

        /// <summary>
        /// Shared by every call, so each ModifyIP call with a reboot request replaces the delay for
        /// the next thread to read it.
        /// </summary>
        private static int rebootDelayTime = 10;

        #endregion Pubilc Filed

        #region Public Method
        /// <summary>
        /// Reset Windows OS
        /// </summary>
        public static void WarmReset()
        {
            SetSystemPowerState(null, POWER_STATE_RESET, 0);
        }

        public static string GetIpAddress()
        {
            return IPHelper.GetIPAddress();
        }

        public static bool ModifyIP(string targetIP, bool isReboot, int rebootDelay)
        {
            string currentIP = IPHelper.GetIPAddress();
            // Returns false without changing anything when the address is already the target.
            if (!currentIP.Equals(targetIP))
            {
                if (IPHelper.SetIPAddress(targetIP))
                {
                    if (IPHelper.SetSubnetMask("255.255.255.0"))
                    {
                        if (isReboot)
                        {
                            rebootDelayTime = rebootDelay;
                            Thread rebootThread = new Thread(RebootThread_DoWork);
                            rebootThread.IsBackground = true;
                            // The thread is a background thread, so if the process exits before
                            // the delay ends, no restart takes place.
                            rebootThread.Start();
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        private static void RebootThread_DoWork()
        {
            // The delay is given in seconds, so a delay of 10 waits 10000 ms.
            Thread.Sleep(1000 * rebootDelayTime); //wait for UI close
            WarmReset();
        }

        /// <summary>
        /// Check operation system is 64bit version.
        /// </summary>
        /// <returns></returns>
        public static bool CheckOSis64Bit()
        {
            // True when IntPtr is 8 bytes wide, as it is in a 64-bit process.
            return 8 == IntPtr.Size;
        }
        #endregion Public Method
    }
}
