/*
 * Drives a bootloader console through a chip erase as a polled state machine. The caller calls
 * StepOver repeatedly, and StepOver sends commands and advances the timed states. PushReceivedData
 * feeds console output into CheckHintStrings, which advances the state when hint text appears. The
 * path runs from Idle, through the wait for the autoboot hint, Enter, and the wait for the "=>"
 * prompt, to the erase command and then Erasing until "100% complete" is seen. Both entry points
 * share _state, so a state set by received data is acted on by the next StepOver.
 */
using System;
using System.Linq;
using System.Diagnostics;

using MELSAVEL.CSU3.FCT.Model;

namespace MELSAVEL.CSU3.FCT.Controller.Script
{
    public class EraseChip : ScriptBase, IScript
    {
        private enum OpState
        {
            AtBootloadMode,
            Erased,
            Erasing,
            GotStopAutobootHint,
            Idle,
            SetCommand,
            Terminated,
            WaitingIntoBootloadMode,
            WaitingStopAutobootHint,
        }

        /// <summary>
        /// Only the wait for the autoboot hint is timed, and it is measured from the Idle step,
        /// which restarts the stopwatch.
        /// </summary>
        private const int WAIT_STOP_AUTOBOOT_TIMEOUT = 20000; // mS, 20s

        private Stopwatch _stopwatch = null;
        private OpState _state;

        public EraseChip()
        {
            // The script starts disabled: while AllowExecute is false, StepOver reports Finished
            // at once and sends nothing to the device.
            this.AllowExecute = false;
            this.Content = "Nand erase.chip";
            this.Name = "Erase chip memory";
            this._stopwatch = new Stopwatch();

            Initialize();
        }

        /// <summary>
        /// Returns the machine to Idle so the next StepOver begins the timed wait again; the
        /// stopwatch is restarted there, not here.
        /// </summary>
        public void Initialize()
        {
            this._state = OpState.Idle;
        }

        /// <summary>
        /// Hints are checked before the text is echoed, and each chunk is matched on its own, so a
        /// hint is recognised only when it arrives whole within one chunk.
        /// </summary>
        public void PushReceivedData(byte [] dataArray)
        {
            string text = ConvertByteToAsciiString(dataArray, dataArray.Length);
            CheckHintStrings(text);

            PostMessageCallback(null, text, false);
        }

        public ScriptResult StepOver(object[] param)
        {
            if (!this.AllowExecute)
                return ScriptResult.Finished;

            switch (this._state)
            {
                case OpState.AtBootloadMode:
                    TransmitDataCallback(this, TerminalCommand.EraseMemory());
                    PostMessageCallback(this, "Erasing...\n", true);

                    this._state = OpState.Erasing;
                    return ScriptResult.NextStep;

                case OpState.Erasing:
                    return ScriptResult.NextStep;

                case OpState.Erased:
                    return ScriptResult.Finished;

                case OpState.Idle:
                    this._stopwatch.Stop();
                    this._stopwatch.Reset();
                    this._stopwatch.Start();
                    PostMessageCallback(this, "Waiting for hint 'Press any key to stop autoboot' (20 sec timeout)...\n", true);

                    this._state = OpState.WaitingStopAutobootHint;
                    return ScriptResult.NextStep;

                case OpState.WaitingStopAutobootHint:
                    // Running out of time here ends the script with Terminated rather than
                    // TimeOut.
                    if (this._stopwatch.ElapsedMilliseconds >= WAIT_STOP_AUTOBOOT_TIMEOUT)
                        return ScriptResult.Terminated;

                    return ScriptResult.NextStep;

                case OpState.GotStopAutobootHint:
                    // Got 'Press any key to stop autoboot' hint, send one time <ENTER> to stop autoboot.
                    TransmitDataCallback(this, TerminalCommand.Enter());
                    this._state = OpState.WaitingIntoBootloadMode;
                    return ScriptResult.NextStep;

                case OpState.WaitingIntoBootloadMode:
                    return ScriptResult.NextStep;

                default:
                    // Terminated, set by Stop, and every state without its own case end up here.
                    return ScriptResult.Terminated;
            }
        }

        public void Stop()
        {
            this._state = OpState.Terminated;
        }

        private void CheckHintStrings(string text)
        {
            switch (this._state)
            {
                case OpState.WaitingIntoBootloadMode:
                    if (text.Contains("=>"))
                        this._state = OpState.AtBootloadMode;
                    break;

                case OpState.WaitingStopAutobootHint:
                    if (text.Contains("stop autoboot"))
                    {
                        this._stopwatch.Stop();
                        this._stopwatch.Reset();
                        this._state = OpState.GotStopAutobootHint;
                    }
                    break;

                case OpState.Erasing:
                    // Up to three characters before the last '%' are read. For "Erasing 45% done"
                    // the slice is " 45", which trims to 45. For "7%" the '%' sits at index 1, so
                    // text[0..1] gives "7". A '%' at index 0, or a slice that does not parse,
                    // reports no progress.
                    int pos = text.LastIndexOf("%");
                    if (pos > 0)
                    {
                        string progressText = (pos < 3) ? text.Substring(0, pos) : text.Substring((pos - 3), 3).TrimStart();
                        int progressValue = 0;
                        if (int.TryParse(progressText, out progressValue))
                            ChangeProgressCallback(this, progressValue);
                    }

                    // Device is busy during erasing.
                    if (text.Contains("100% complete"))
                    {
                        this._state = OpState.Erased;
                    }
                    break;
            }
        }
    }
}
