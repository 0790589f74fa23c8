/*
 * Drives a sequence of scripts over one serial port from a form. The constructor wires each
 * script's message, progress and transmit events to the form and adds the script to the procedure
 * view. Start takes the procedures back, gives each the image folder and initializes it. A 10 ms
 * timer then polls the port, hands received bytes to the current script and calls StepOver until
 * the script finishes, fails or is stopped. _scripts and _current are shared by Start, Stop and
 * every tick, and _serialPort is replaced whenever the settings change.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;

using MELSAVEL.CSU3.FCT.Controller.Script;
using Net.UI;
using Net.UI.Option;

namespace MELSAVEL.CSU3.FCT.View
{
    /// <summary>
    /// The station: the serial port, the image folder, the scripts in ScriptType's order, and
    /// a run that steps the enabled scripts one after another.
    /// </summary>
    public class MainForm : Form
    {
        private SerialPort _serialPort = new SerialPort();
        private IScript[] _scripts;
        private int _current;

        public MainForm()
        {
            InitializeComponent();

            foreach (IScript script in new IScript[] { new EraseChip(), new UploadUBootSpl(), new UploadUBootImage(), new UploadAM3352Image() })
            {
                script.PostMessage += Script_PostMessage;
                script.ProgressChanged += Script_ProgressChanged;
                script.TransmitData += Script_TransmitData;
                this.testProcedureView.AddTestProcedure(script);
            }
        }

        private void ParamSetting_SettingChanged(bool isOpen, SerialPortParam param)
        {
            try
            {
                // The old port is closed first, so a failed construct or Open leaves _serialPort
                // closed; reading IsOpen afterwards makes the setting show that failure rather
                // than the requested state.
                _serialPort.Close();
                if (isOpen)
                {
                    _serialPort = new SerialPort(param.Name, param.BaudRate.Value, param.Parity.Value, param.DataBits.Value, param.StopBits.Value);
                    _serialPort.Open();
                }
            }
            catch (Exception ex)
            {
                AppendLog("Serial port: " + ex.Message + Environment.NewLine);
            }
            this.paramSetting.SetCommStatus(_serialPort.IsOpen);
        }

        private void BtnStart_Click(object sender, EventArgs e)
        {
            if (!_serialPort.IsOpen)
            {
                AppendLog("Open the serial port first." + Environment.NewLine);
                return;
            }

            _scripts = this.testProcedureView.GetTestProcedures();
            foreach (IScript script in _scripts)
            {
                script.TargetDir = Path.GetFullPath(this.txtTargetDir.Text);
                script.Initialize();
            }
            _current = 0;
            this.testProcedureView.SelectTestProcedure(_current);
            this.progressBar.Value = 0;
            this.btnStart.Enabled = false;
            AppendLog("Sequence started." + Environment.NewLine);
            this.runTimer.Start();
        }

        private void BtnStop_Click(object sender, EventArgs e)
        {
            if (this.runTimer.Enabled)
            {
                // Acts only while the timer runs, which is only between Start and EndRun, so
                // _scripts is filled and _current is in range.
                _scripts[_current].Stop();
                EndRun("Sequence stopped.");
            }
        }

        private void RunTimer_Tick(object sender, EventArgs e)
        {
            IScript script = _scripts[_current];

            // Polls the port: Mono never raises DataReceived, and polling works everywhere.
            int length = _serialPort.IsOpen ? _serialPort.BytesToRead : 0;
            if (length > 0)
            {
                byte[] dataArray = new byte[length];
                // Read may return fewer bytes than BytesToRead reported, so only the first length
                // bytes are passed to the script.
                length = _serialPort.Read(dataArray, 0, length);
                script.PushReceivedData(dataArray.Take(length).ToArray());
            }

            // Finished moves to the next script for the following tick, or ends the run after the
            // last one; NextStep keeps the same script; any other result ends the run and logs the
            // script name with that result.
            ScriptResult result = script.StepOver();
            if (result == ScriptResult.Finished)
            {
                _current++;
                if (_current < _scripts.Length)
                    this.testProcedureView.SelectTestProcedure(_current);
                else
                    EndRun("Sequence passed.");
            }
            else if (result != ScriptResult.NextStep)
            {
                EndRun(script.Name + ": " + result);
            }
        }

        private void EndRun(string message)
        {
            this.runTimer.Stop();
            this.btnStart.Enabled = true;
            AppendLog(Environment.NewLine + message + Environment.NewLine);
        }

        private void Script_PostMessage(IScript script, string message, bool hasNewLine)
        {
            AppendLog((hasNewLine ? Environment.NewLine : string.Empty) + message);
        }

        private void Script_ProgressChanged(IScript script, int percentage)
        {
            // Clamped to 0..100, the bar's unchanged default range, because a Value outside
            // Minimum..Maximum throws; a percentage of 130 shows as 100.
            this.progressBar.CrossThreadAction(() => this.progressBar.Value = Math.Max(0, Math.Min(100, percentage)));
        }

        private void Script_TransmitData(IScript script, byte[] dataArray)
        {
            if (_serialPort.IsOpen)
                _serialPort.Write(dataArray, 0, dataArray.Length);
        }

        private void AppendLog(string text)
        {
            // Each CR is dropped and each LF becomes the platform newline, so "a\r\nb" and "a\nb"
            // both log as two lines.
            this.txtLog.CrossThreadAction(() => this.txtLog.AppendText(text.Replace("\r", string.Empty).Replace("\n", Environment.NewLine)));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The form owns the port, so it is disposed here along with the designer
                // components.
                _serialPort.Dispose();
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private SerialPortParamSetting paramSetting;
        private Label lbTargetDir;
        private TextBox txtTargetDir;
        private TestProcedureView testProcedureView;
        private Button btnStart;
        private Button btnStop;
        private ProgressBar progressBar;
        private TextBox txtLog;
        private Timer runTimer;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.paramSetting = new SerialPortParamSetting();
            this.lbTargetDir = new Label();
            this.txtTargetDir = new TextBox();
            this.testProcedureView = new TestProcedureView();
            this.btnStart = new Button();
            this.btnStop = new Button();
            this.progressBar = new ProgressBar();
            this.txtLog = new TextBox();
            this.runTimer = new Timer(this.components);
            this.SuspendLayout();
            // 
            // paramSetting
            // 
            this.paramSetting.Location = new System.Drawing.Point(12, 12);
            this.paramSetting.Name = "paramSetting";
            this.paramSetting.SettingChanged += new SerialPortParamSetting.SettingChangedEventHandler(this.ParamSetting_SettingChanged);
            // 
            // lbTargetDir
            // 
            this.lbTargetDir.AutoSize = true;
            this.lbTargetDir.Location = new System.Drawing.Point(12, 84);
            this.lbTargetDir.Name = "lbTargetDir";
            this.lbTargetDir.Text = "Image folder";
            // 
            // txtTargetDir
            // 
            this.txtTargetDir.Location = new System.Drawing.Point(110, 80);
            this.txtTargetDir.Name = "txtTargetDir";
            this.txtTargetDir.Size = new System.Drawing.Size(674, 22);
            // 
            // testProcedureView
            // 
            this.testProcedureView.Location = new System.Drawing.Point(12, 112);
            this.testProcedureView.Name = "testProcedureView";
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(12, 364);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(100, 30);
            this.btnStart.Text = "Start";
            this.btnStart.Click += new EventHandler(this.BtnStart_Click);
            // 
            // btnStop
            // 
            this.btnStop.Location = new System.Drawing.Point(120, 364);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(100, 30);
            this.btnStop.Text = "Stop";
            this.btnStop.Click += new EventHandler(this.BtnStop_Click);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(230, 368);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(554, 22);
            // 
            // txtLog
            // 
            this.txtLog.Location = new System.Drawing.Point(12, 404);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = ScrollBars.Vertical;
            this.txtLog.Size = new System.Drawing.Size(772, 250);
            // 
            // runTimer
            // 
            this.runTimer.Interval = 10;
            this.runTimer.Tick += new EventHandler(this.RunTimer_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(796, 666);
            this.Controls.Add(this.paramSetting);
            this.Controls.Add(this.lbTargetDir);
            this.Controls.Add(this.txtTargetDir);
            this.Controls.Add(this.testProcedureView);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.txtLog);
            this.Name = "MainForm";
            this.Text = "MELSAVEL CSU3 FCT";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
