/*
 * Uploads "u-boot-spl.bin" from TargetDir over XModem in CRC mode as a script of polled steps,
 * then waits for the device to print a "U-Boot" banner. StepOver moves through opening the file,
 * starting the upload, waiting for the request and uploading. The XModemProtocolHandler's
 * StateUpdated event changes _state when the transfer starts, ends with EOT or fails. After EOT,
 * received text that the handler does not consume is checked for "U-Boot", which completes the
 * script. One Stopwatch is restarted at the start of each wait: 29 s for the request, 60 s for the
 * transfer and 10 s for the banner.
 */
using MELSAVEL.CSU3.FCT.Controller.XModem;
using MELSAVEL.CSU3.FCT.Controller.XModem.Mode;
using System;
using System.Diagnostics;
using System.IO;

namespace MELSAVEL.CSU3.FCT.Controller.Script
{
    public class UploadUBootSpl : ScriptBase, IScript
    {
        #region Fields

        private string _filePath;

        /// <summary>
        /// Built in CRC mode. Its events are the only way progress, state changes and outgoing
        /// bytes reach this script.
        /// </summary>
        private XModemProtocolHandler _xModem;

        /// <summary>
        /// Written by StepOver and CheckHintStrings through SetOpState, and written directly by
        /// XModem_StateUpdated.
        /// </summary>
        private OpState _state;

        /// <summary>
        /// Restarted from zero at each phase entry, so each timeout measures only its own phase.
        /// </summary>
        private Stopwatch _timeoutCounter;

        #endregion Fields

        #region Methods - Private

        private const string FILE_NAME = "u-boot-spl.bin";
        /// <summary>
        /// 29000 ms. At 28999 ms the Wait4Request poll returns NextStep, and from 29000 ms on it
        /// returns Terminated.
        /// </summary>
        private const int WAIT_REQUEST_TIMEOUT = 29 * 1000;
        private const int WAIT_UPLOADED = 60 * 1000;
        private const int WAIT_FINISH_HINT = 10 * 1000;

        /// <summary>
        /// Maps handler states onto script states. Unlike the YModem script, EOT does not finish
        /// the script here; it only moves it to Uploaded so the banner check can follow.
        /// </summary>
        private void XModem_StateUpdated(XModemUploadState state)
        {
            if (state == XModemUploadState.Uploading)
            {
                // Restarts the timer so the 60 s transfer budget does not include the request
                // wait.
                _timeoutCounter.Stop();
                _timeoutCounter.Reset();
                _timeoutCounter.Start();
                _state = OpState.Uploading;

                PostMessageCallback(this, "Uploading...\n", false);
            }
            else if (state == XModemUploadState.EOT)
            {
                // Wait for last sequence hint 'U-Boot x.x.xx'
                _state = OpState.Uploaded;
                // Clears the progress display once the transfer has ended.
                ChangeProgressCallback(this, 0);
            }
            else if (state == XModemUploadState.Cancel
                || state == XModemUploadState.OverRange
                || state == XModemUploadState.WaitForRequestTimeout
                || state == XModemUploadState.WaitForResponseTimeout)
            {
                // Terminated has no StepOver case, so later calls fall through to return
                // Terminated. SetOpState keeps it from being replaced.
                _state = OpState.Terminated;
                PostMessageCallback(this, "Terminated: " + Enum.GetName(typeof(XModemUploadState), state) + "\n", false);
            }
            else
            {
                PostMessageCallback(this, Enum.GetName(typeof(XModemUploadState), state) + "\n", false);
            }
        }

        private void XModem_ProgressChanged(int val)
        {
            ChangeProgressCallback(this, val);
        }

        private void XModem_TransmitData(byte[] dataArray)
        {
            TransmitDataCallback(this, dataArray);
        }

        #endregion Methods - Private
        #region Methods - Public

        public UploadUBootSpl()
        {
            AllowExecute = true;
            Content = "Upload U boot spl (*.bin) via XModem";
            Name = "U boot spl";

            // CRC mode selects which XModem variant the handler uses. All handlers are attached
            // before Initialize runs.
            _xModem = new XModemProtocolHandler(XModemMode.CRC);
            _xModem.ProgressChanged += XModem_ProgressChanged;
            _xModem.StateUpdated += XModem_StateUpdated;
            _xModem.TransmitData += XModem_TransmitData;

            _timeoutCounter = new Stopwatch();

            Initialize();
        }

        public void Initialize()
        {
            _state = OpState.LoadFile;
        }

        /// <summary>
        /// Bytes go to the XModem handler first. Leftover bytes are decoded as ASCII, checked for
        /// the banner and echoed to the output with a null sender.
        /// </summary>
        public void PushReceivedData(byte[] dataArray)
        {
            // Post to _xModem, if fail to handled by _xModem, show in output window anyway
            if (!_xModem.PushReceivedData(dataArray))
            {
                string message = ConvertByteToAsciiString(dataArray, dataArray.Length);
                // Must run before the echo so the banner can finish the script on the same data.
                // It has an effect only while in Wait4FinishHint.
                CheckHintStrings(message);
                PostMessageCallback(null, message, false);
            }
        }

        /// <summary>
        /// Called repeatedly. Each call either makes one state transition or checks the timeout of
        /// the current wait.
        /// </summary>
        public ScriptResult StepOver(object[] param)
        {
            if (!AllowExecute) return ScriptResult.Finished;

            switch (_state)
            {
                case OpState.Finished:

                    return ScriptResult.Finished;

                case OpState.LoadFile:

                    _filePath = Path.Combine(TargetDir, FILE_NAME);

                    if (_xModem.OpenFile(_filePath))
                    {
                        SetOpState(OpState.ToUpload);
                        return ScriptResult.NextStep;
                    }
                    else
                    {
                        // The state stays at LoadFile, so another call retries opening the file.
                        return ScriptResult.Terminated;
                    }

                case OpState.ToUpload:

                    // Wait for the recognizable C(43h)/NAK(15h) command then send image
                    PostMessageCallback(this, "Waiting for requirement 'C' (30 sec timeout)...\n", true);

                    // Once Upload is accepted, the timer measures the 29 s wait for the request
                    // until the Uploading event replaces Wait4Request.
                    if (_xModem.Upload())
                    {
                        _timeoutCounter.Stop();
                        _timeoutCounter.Reset();
                        _timeoutCounter.Start();
                        SetOpState(OpState.Wait4Request);
                        return ScriptResult.NextStep;
                    }
                    else
                    {
                        return ScriptResult.Terminated;
                    }

                case OpState.Uploading:

                    // Only checks the transfer budget. The EOT event, not this poll, moves the
                    // state to Uploaded.
                    return (_timeoutCounter.ElapsedMilliseconds < WAIT_UPLOADED) ? ScriptResult.NextStep : ScriptResult.Terminated;

                case OpState.Uploaded:

                    // Wait for last sequence hint 'U-Boot x.x.xx'
                    SetOpState(OpState.Wait4FinishHint);
                    _timeoutCounter.Stop();
                    _timeoutCounter.Reset();
                    _timeoutCounter.Start();
                    PostMessageCallback(this, "Upload finished.\n", false);
                    return ScriptResult.NextStep;

                case OpState.Wait4FinishHint:

                    // Terminated at 10000 ms unless CheckHintStrings has already set Finished.
                    return (_timeoutCounter.ElapsedMilliseconds < WAIT_FINISH_HINT) ? ScriptResult.NextStep : ScriptResult.Terminated;

                case OpState.Wait4Request:

                    return (_timeoutCounter.ElapsedMilliseconds < WAIT_REQUEST_TIMEOUT) ? ScriptResult.NextStep : ScriptResult.Terminated;
            }

            // Terminated and any state without a case end here.
            return ScriptResult.Terminated;
        }

        public void Stop()
        {
            _xModem.Stop();
        }

        /// <summary>
        /// Any chunk containing "U-Boot" counts as the banner. Text split across two received
        /// chunks is not joined before the check.
        /// </summary>
        private void CheckHintStrings(string text)
        {
            if (_state == OpState.Wait4FinishHint)
            {
                if (text.Contains("U-Boot"))
                {
                    SetOpState(OpState.Finished);
                }
            }
        }

        /// <summary>
        /// Terminated is final: once set, this method never replaces it.
        /// </summary>
        private void SetOpState(OpState state)
        {
            if (_state != OpState.Terminated)
            {
                _state = state;
            }
        }

        #endregion Methods - Public

        #region Nested Types

        private enum OpState
        {
            Finished,
            LoadFile,
            Terminated,
            ToUpload,
            Uploading,
            Uploaded,
            Wait4FinishHint,
            Wait4Request,
        }

        #endregion Nested Types

    }
}
