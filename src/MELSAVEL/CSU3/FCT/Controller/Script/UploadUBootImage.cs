/*
 * Uploads the "u-boot.img" file from TargetDir to a device over YModem as one script of polled
 * steps. The caller calls StepOver repeatedly, and each call either moves to the next state or
 * checks a timeout. YModemProtocolHandler events move the state along from the other side. It
 * reports Uploading, Finish and failure states, so _state is written both by StepOver and by the
 * event handler. One Stopwatch measures whichever wait is current: 45 s for the device's first
 * request, then 180 s for the transfer itself.
 */
using MELSAVEL.CSU3.FCT.Controller.XModem;
using MELSAVEL.CSU3.FCT.Controller.YModem;
using System;
using System.Diagnostics;
using System.IO;

namespace MELSAVEL.CSU3.FCT.Controller.Script
{
    public class UploadUBootImage : ScriptBase, IScript
    {
        #region Fields

        private string _filePath;

        /// <summary>
        /// Created once in the constructor. Its three events are the only way upload progress,
        /// state changes and outgoing bytes reach this script.
        /// </summary>
        private YModemProtocolHandler _yModem;

        /// <summary>
        /// Written by StepOver through SetOpState and written directly by YModem_StateUpdated, so a
        /// handler event can change the state between two StepOver calls.
        /// </summary>
        private OpState _state;

        /// <summary>
        /// Shared by both wait phases and restarted from zero when each phase begins, so
        /// ElapsedMilliseconds always measures the current phase only.
        /// </summary>
        private Stopwatch _timeoutCounter;

        #endregion Fields

        #region Methods - Private

        private const string FILE_NAME = "u-boot.img";

        /// <summary>
        /// 45 * 1000 = 45000 ms. The Wait4Request poll still returns NextStep at 44999 ms and
        /// returns Terminated from 45000 ms on.
        /// </summary>
        private const int WAIT_REQUEST_TIMEOUT = 45 * 1000;
        /// <summary>
        /// 180000 ms, measured from the Uploading event rather than from the start of the request
        /// wait.
        /// </summary>
        private const int WAIT_UPLOADED = 180 * 1000;
        private const int WAIT_FINISH_HINT = 10 * 1000;

        /// <summary>
        /// Maps handler states onto script states. Uploading starts the transfer timeout, Finish
        /// completes the script, and the five failure states terminate it. Any other state is only
        /// logged by name.
        /// </summary>
        private void YModem_StateUpdated(XModemUploadState state)
        {
            if (state == XModemUploadState.Uploading)
            {
                // Stop, Reset and Start restart the timer at zero, so time spent waiting for the
                // request is not charged against the 180 s upload budget.
                _timeoutCounter.Stop();
                _timeoutCounter.Reset();
                _timeoutCounter.Start();
                _state = OpState.Uploading;

                PostMessageCallback(this, "Uploading...\n", false);
            }
            else if (state == XModemUploadState.Finish)
            {
                _timeoutCounter.Stop();
                _timeoutCounter.Reset();
                // The next StepOver call sees Uploaded and returns Finished, which ends the
                // script.
                _state = OpState.Uploaded;
                PostMessageCallback(this, "Upload finished.\n", false);

                // Clears the progress display after a completed transfer.
                ChangeProgressCallback(this, 0);
            }
            else if (state == XModemUploadState.Cancel
                || state == XModemUploadState.OverRange
                || state == XModemUploadState.WaitForRequestTimeout
                || state == XModemUploadState.WaitForResponseTimeout
                || state == XModemUploadState.RetryFailed)
            {
                // StepOver has no case for Terminated, so every later call falls through to its
                // final return Terminated. SetOpState also refuses to leave this state.
                _state = OpState.Terminated;
                PostMessageCallback(this, "Terminated: " + Enum.GetName(typeof(XModemUploadState), state) + "\n", false);
            }
            else
            {
                PostMessageCallback(this, Enum.GetName(typeof(XModemUploadState), state) + "\n", false);
            }
        }

        private void YModem_ProgressChanged(int val)
        {
            ChangeProgressCallback(this, val);
        }

        private void YModem_TransmitData(byte[] dataArray)
        {
            TransmitDataCallback(this, dataArray);
        }

        #endregion Methods - Private
        #region Methods - Public

        public UploadUBootImage()
        {

            AllowExecute = true;
            Content = "Upload U boot image (*.img) via YModem";
            Name = "U boot image";


            // All handlers are attached before Initialize, so events raised during the first
            // StepOver already reach this script.
            _yModem = new YModemProtocolHandler();
            _yModem.ProgressChanged += YModem_ProgressChanged;
            _yModem.StateUpdated += YModem_StateUpdated;
            _yModem.TransmitData += YModem_TransmitData;

            _timeoutCounter = new Stopwatch();

            // LoadFile makes the first StepOver call open the image file.
            Initialize();
        }

        private void _yModem_PostMessage(string message, bool hasNewLine)
        {
            PostMessageCallback(this, message, hasNewLine);
        }

        public void Initialize()
        {
            _state = OpState.LoadFile;
        }

        /// <summary>
        /// Incoming bytes go to the YModem handler first. Bytes the handler does not accept are
        /// echoed to the output as ASCII, with null as the sender.
        /// </summary>
        public void PushReceivedData(byte[] dataArray)
        {
            // Post to _yModem, if fail to handled by _yModem, show in output window anyway
            if (!_yModem.PushReceivedData(dataArray))
            {
                string message = ConvertByteToAsciiString(dataArray, dataArray.Length);
                PostMessageCallback(null, message, false);
            }
        }

        /// <summary>
        /// Must be called repeatedly. LoadFile and ToUpload each take one call, and the wait states
        /// return NextStep until their timeout runs out or an event changes the state.
        /// </summary>
        public ScriptResult StepOver(object[] param)
        {
            if (!AllowExecute) return ScriptResult.Finished;

            switch (_state)
            {
                case OpState.LoadFile:

                    _filePath = Path.Combine(TargetDir, FILE_NAME);

                    if (_yModem.OpenFile(_filePath))
                    {
                        SetOpState(OpState.ToUpload);
                        return ScriptResult.NextStep;
                    }
                    else
                    {
                        // A file that fails to open leaves _state at LoadFile, so another StepOver
                        // call tries to open it again.
                        return ScriptResult.Terminated;
                    }

                case OpState.ToUpload:

                    // Wait for the recognizable C(43h) command then send image
                    PostMessageCallback(this, "Waiting for requirement 'C'...\n", true);

                    // If Upload succeeds, the timer starts counting the 45 s wait for the device's
                    // 'C' request. The Uploading event later replaces Wait4Request.
                    if (_yModem.Upload())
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

                    // The transfer is still running, so this only checks the 180 s budget.
                    // Completion comes from the Finish event, not from here.
                    return (_timeoutCounter.ElapsedMilliseconds < WAIT_UPLOADED) ? ScriptResult.NextStep : ScriptResult.Terminated;

                case OpState.Uploaded:

                    return ScriptResult.Finished;

                case OpState.Wait4Request:

                    return (_timeoutCounter.ElapsedMilliseconds < WAIT_REQUEST_TIMEOUT) ? ScriptResult.NextStep : ScriptResult.Terminated;
            }

            // Reached for Terminated and for any state without a case.
            return ScriptResult.Terminated;
        }

        public void Stop()
        {
            _yModem.Stop();
        }

        /// <summary>
        /// Terminated is final here: once it is set, no other state can replace it through this
        /// method.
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

            Wait4Request,
        }

        #endregion Nested Types

    }
}
