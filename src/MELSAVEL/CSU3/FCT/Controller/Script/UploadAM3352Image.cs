/*
 * Boots a TI AM3352 board from images served over TFTP by following its serial console through a
 * polled state machine. StepOver is called repeatedly; it starts the TFTP server, sends keystrokes
 * and commands, and enforces a timeout for each wait. PushReceivedData passes console text to
 * CheckHintStrings, which advances the state when the expected boot messages appear. The path goes
 * from the autoboot prompt, through the "=>" bootloader prompt and the TFTP download, to the
 * kernel start and finally the "Starting LIGHTTPD" line. Transitions go through SetOpState, so
 * nothing can revive a stopped script.
 */
using System;
using System.Linq;
using System.Timers;
using System.Diagnostics;

using MELSAVEL.CSU3.FCT.Model;

namespace MELSAVEL.CSU3.FCT.Controller.Script
{
    public class UploadAM3352Image : ScriptBase, IScript
    {
        private enum OpState
        {
            AtBootMode,
            Downloaded,
            Downloading,
            Finished,
            GotStopAutobootHint_AC,
            GotStopAutobootHint_DC,
            Initialization,
            GotStartingKernelHint,
            Terminated,
            Wait4BootMode,
            Wait4Download,
            Wait4StopAutobootHint,
            Wait4StartingKernelHint,
            Wait4StartedKernelHint,
        }

        /// <summary>
        /// Each limit applies to one wait state and is measured from the last restart of
        /// _timeoutCounter. The download-finish limit is counted from the AtBootMode step, so it
        /// also covers the wait for the download hint.
        /// </summary>
        private const int WAIT_STOP_AUTOBOOT_HINT = 10000; // mS, 10 s
        private const int WAIT_INTO_BOOT_MODE = 5000; // mS, 5 s
        private const int WAIT_DOWNLOAD_HINT = 20000; // mS, 20 s
        private const int WAIT_DOWNLOAD_FINISH = 240000; // mS, 240 s
        private const int WAIT_STARTING_KERNEL_HINT = 120000; // mS, 120 s
        private const int WAIT_STARTED_KERNEL_HINT = 60000; // mS, 60 s

        private TFTP.TFTPServer _server = null;
        private OpState _state;
        private Stopwatch _timeoutCounter = null;

        /// <summary>
        /// Relays TFTP server status as "[file] message" lines, except while Downloading, when
        /// these messages are dropped.
        /// </summary>
        private void Server_StateChanged(TFTP.TFTPState state, string fileName, string message)
        {
            if (this._state != OpState.Downloading) {
                PostMessageCallback(this, string.Format("[{0}] {1}\n", fileName, message), true);
            }
        }

        public UploadAM3352Image()
        {
            this.AllowExecute = true;
            this.Content = "Upload TI AM3352 image (package) via TFTP";
            this.Name = "TI AM3352 image";

            this._server = new TFTP.TFTPServer();
            this._server.StateChanged += Server_StateChanged;

            this._timeoutCounter = new Stopwatch();

            Initialize();
        }

        /// <summary>
        /// TargetDir must be set before this call. The constructor's own call copies a null
        /// TargetDir, and the Initialization step ends the run with Terminated while RootDir is
        /// empty.
        /// </summary>
        public void Initialize()
        {
            this._server.RootDir = this.TargetDir;
            this._state = OpState.Initialization;
        }

        public void PushReceivedData(byte[] dataArray)
        {
            string text = ConvertByteToAsciiString(dataArray, dataArray.Length);
            CheckHintStrings(text);

            // Hints are checked before the text is echoed, so the state may already have moved on
            // when the message is posted.
            PostMessageCallback(null, text, false);
        }

        public ScriptResult StepOver(object[] param)
        {
            if (!this.AllowExecute)
                return ScriptResult.Finished;

            switch (this._state)
            {
                case OpState.AtBootMode:
                    // Download
                    TransmitDataCallback(this, TerminalCommand.TftpDownload());
                    // The download hint must arrive within WAIT_DOWNLOAD_HINT of the download
                    // command being sent.
                    this._timeoutCounter.Stop();
                    this._timeoutCounter.Reset();
                    this._timeoutCounter.Start();

                    SetOpState(OpState.Wait4Download);
                    return ScriptResult.NextStep;

                case OpState.Downloaded:
                    // The board has its images; the TFTP server's socket is closed until the next
                    // run starts it again.
                    this._server.Stop();
                    this._timeoutCounter.Stop();
                    this._timeoutCounter.Reset();
                    this._timeoutCounter.Start();

                    SetOpState(OpState.Wait4StartingKernelHint);
                    return ScriptResult.NextStep;

                case OpState.Downloading:
                    if (this._timeoutCounter.ElapsedMilliseconds >= WAIT_DOWNLOAD_FINISH)
                    {
                        this._server.Stop();
                        return ScriptResult.TimeOut;
                    }

                    return ScriptResult.NextStep;

                case OpState.GotStartingKernelHint:
                    this._timeoutCounter.Stop();
                    this._timeoutCounter.Reset();
                    this._timeoutCounter.Start();

                    SetOpState(OpState.Wait4StartedKernelHint);
                    return ScriptResult.NextStep;

                // The "abort autoboot" variant is answered with two spaces; the "stop autoboot"
                // variant below is answered with one Enter.
                case OpState.GotStopAutobootHint_AC:
                    TransmitDataCallback(this, TerminalCommand.Space());
                    TransmitDataCallback(this, TerminalCommand.Space());
                    this._timeoutCounter.Stop();
                    this._timeoutCounter.Reset();
                    this._timeoutCounter.Start();

                    SetOpState(OpState.Wait4BootMode);
                    return ScriptResult.NextStep;

                case OpState.GotStopAutobootHint_DC:
                    TransmitDataCallback(this, TerminalCommand.Enter());
                    this._timeoutCounter.Stop();
                    this._timeoutCounter.Reset();
                    this._timeoutCounter.Start();

                    SetOpState(OpState.Wait4BootMode);
                    return ScriptResult.NextStep;

                case OpState.Initialization:
                    // Start would also refuse an empty root, but checking here ends the run before
                    // any timer or console wait begins.
                    if (string.IsNullOrEmpty(this._server.RootDir))
                        return ScriptResult.Terminated;

                    this._server.Start();

                    this._timeoutCounter.Stop();
                    this._timeoutCounter.Reset();
                    this._timeoutCounter.Start();

                    SetOpState(OpState.Wait4StopAutobootHint);
                    
                    PostMessageCallback(this, "Running TFTP server for directory: " + this._server.RootDir, true);

                    return ScriptResult.NextStep;

                // Enter is sent once the web server line has appeared; the state stays Finished,
                // so a further StepOver sends Enter again.
                case OpState.Finished:
                    TransmitDataCallback(this, TerminalCommand.Enter());
                    return ScriptResult.Finished;

                case OpState.Wait4BootMode:
                    if (this._timeoutCounter.ElapsedMilliseconds >= WAIT_INTO_BOOT_MODE)
                    {
                        this._server.Stop();
                        return ScriptResult.TimeOut;
                    }

                    return ScriptResult.NextStep;

                case OpState.Wait4Download:
                    if (this._timeoutCounter.ElapsedMilliseconds >= WAIT_DOWNLOAD_HINT)
                    {
                        this._server.Stop();
                        return ScriptResult.TimeOut;
                    }

                    return ScriptResult.NextStep;

                case OpState.Wait4StopAutobootHint:
                    if (this._timeoutCounter.ElapsedMilliseconds >= WAIT_STOP_AUTOBOOT_HINT)
                    {
                        this._server.Stop();
                        return ScriptResult.TimeOut;
                    }

                    return ScriptResult.NextStep;

                // The earlier waits stop the TFTP server when they time out, but the kernel waits
                // have no need to, because the server was already stopped at Downloaded.
                case OpState.Wait4StartingKernelHint:
                    if (this._timeoutCounter.ElapsedMilliseconds >= WAIT_STARTING_KERNEL_HINT)
                        return ScriptResult.TimeOut;

                    return ScriptResult.NextStep;

                case OpState.Wait4StartedKernelHint:
                    if (this._timeoutCounter.ElapsedMilliseconds >= WAIT_STARTED_KERNEL_HINT)
                        return ScriptResult.TimeOut;

                    return ScriptResult.NextStep;

                default:
                    return ScriptResult.Terminated;
            }
        }

        /// <summary>
        /// Marks the script Terminated, so StepOver returns Terminated, and stops the server;
        /// Initialize is the only way out of Terminated.
        /// </summary>
        public void Stop()
        {
            this._state = OpState.Terminated;
            this._server.Stop();
        }

        /// <summary>
        /// Only the hint for the current wait state is looked for; text that arrives in any other
        /// state changes nothing.
        /// </summary>
        private void CheckHintStrings(string text)
        {
            switch (this._state)
            {
                case OpState.Wait4BootMode:
                    // Got the bootloader prompt
                    if (text.Contains("=>"))
                        SetOpState(OpState.AtBootMode);
                    break;

                case OpState.Wait4Download:
                    if (text.Contains("Using cpsw device"))
                        SetOpState(OpState.Downloading);
                    break;

                case OpState.Downloading:
                    if (text.Contains("resetting ..."))
                        SetOpState(OpState.Downloaded);
                    break;

                case OpState.Wait4StartingKernelHint:
                    if (text.Contains("Starting kernel"))
                        SetOpState(OpState.GotStartingKernelHint);
                    break;

                case OpState.Wait4StartedKernelHint:
                    if (text.Contains("Starting LIGHTTPD"))
                        SetOpState(OpState.Finished);
                    break;

                case OpState.Wait4StopAutobootHint:
                    // If one chunk holds both phrases, "stop autoboot" wins and Enter is sent.
                    if (text.Contains("stop autoboot"))
                        SetOpState(OpState.GotStopAutobootHint_DC);
                    else if (text.Contains("abort autoboot"))
                        SetOpState(OpState.GotStopAutobootHint_AC);
                    break;
            }
        }

        /// <summary>
        /// Every change is ignored once Stop has set Terminated, so a hint that arrives from the
        /// receive path after Stop cannot restart the sequence.
        /// </summary>
        private void SetOpState(OpState state)
        {
            if (this._state != OpState.Terminated)
                this._state = state;
        }
    }
}
