/*
 * Lets the user pick a port name, baud rate, data bits, parity and stop bits, and turns a press of
 * the Open/Close button into a SettingChanged event carrying those choices in a SerialPortParam.
 * The control does not open ports itself. The flag it sends is the opposite of isCommOpened, which
 * changes only when the owner calls SetCommStatus, and that call also recolours the status panel
 * and relabels the button. The port list is read from SerialPort.GetPortNames at start and again
 * whenever it drops down. The other lists come from the ListText collections of the Net.Core
 * serial types and are turned back into values by their Parse methods.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;
using System.Linq; 

namespace Net.UI.Option
{
    public class SerialPortParamSetting : UserControl
    {
        #region delegate void

        public delegate void SettingChangedEventHandler(Boolean isOpen, SerialPortParam param);

        #endregion

        #region local varible

        /// <summary>
        /// Last state pushed in through SetCommStatus; it starts false, so the first click asks to
        /// open.
        /// </summary>
        private Boolean isCommOpened;

        #endregion

        #region Components

        private Panel lbStatus;
        private Button btnOpenClose;
        private ComboBox optStopBits;
        private Label label5;
        private ComboBox optParity;
        private Label label4;
        private ComboBox optDataBits;
        private Label label3;
        private ComboBox optBaudRate;
        private Label label2;
        private ComboBox optComName;
        private Label label1;
        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Constructor / Destructor / Dispose

        public SerialPortParamSetting()
        {
            this.InitializeComponent();
            this.InitializeUI();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
         
        #region UI Initialize

        private void InitializeUI()
        {
            this.optComName.DropDown += this.OptComName_DropDown;

            this.optComName.Items.Clear();
            this.optComName.Items.AddRange(SerialPort.GetPortNames());
            // With no ports found nothing is selected, and a click then shows the warning instead
            // of raising the event.
            if (this.optComName.Items.Count > 0)
            {
                this.optComName.SelectedIndex = 0;
            }

            this.optBaudRate.Items.AddRange(Net.Core.Communication.Serial.SerialBaudRate.ListText.ToArray());
            this.optDataBits.Items.AddRange(Net.Core.Communication.Serial.SerialDataBits.ListText.ToArray());
            this.optParity.Items.AddRange(Net.Core.Communication.Serial.SerialParity.ListText.ToArray());
            this.optStopBits.Items.AddRange(Net.Core.Communication.Serial.SerialStopBits.ListText.ToArray());

            // Fixed indexes into each ListText collection; setting SelectedIndex throws
            // ArgumentOutOfRangeException if a collection has fewer entries.
            this.optBaudRate.SelectedIndex = 8;
            this.optDataBits.SelectedIndex = 3;
            this.optParity.SelectedIndex = 0;            
            this.optStopBits.SelectedIndex = 0;

            this.btnOpenClose.Click += this.BtnOpenClose_Click;
        }

        #endregion

        #region UI Callback

        private void OptComName_DropDown(Object sender, EventArgs e)
        {
            // Refilling keeps the port selected before, if it is still listed.
            object selected = this.optComName.SelectedItem;
            this.optComName.Items.Clear();
            this.optComName.Items.AddRange(SerialPort.GetPortNames());
            // Nothing listens to this box's selection changes, so unlike SerialPortOption no
            // handler has to be detached while refilling.
            this.optComName.SelectedItem = selected;
        }

        private void BtnOpenClose_Click(Object sender, EventArgs e)
        {
            // Only the port name is checked; the other four boxes keep the selection from
            // InitializeUI because they are DropDownList boxes and are never refilled.
            string portName = (string)this.optComName.SelectedItem;
            if (String.IsNullOrEmpty(portName))
            {
                MessageBox.Show("\nNot select COM port yet.\n", "Wrong Operation", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            SerialPortParam comPortParam = new SerialPortParam();
            comPortParam.BaudRate = Net.Core.Communication.Serial.SerialBaudRate.Parse((string)this.optBaudRate.SelectedItem);
            comPortParam.DataBits = Net.Core.Communication.Serial.SerialDataBits.Parse((string)this.optDataBits.SelectedItem);
            comPortParam.Name = portName;
            comPortParam.Parity = Net.Core.Communication.Serial.SerialParity.Parse((string)this.optParity.SelectedItem);
            comPortParam.StopBits = Net.Core.Communication.Serial.SerialStopBits.Parse((string)this.optStopBits.SelectedItem);

            // Sending the inverse of isCommOpened makes the button a toggle; two clicks without a
            // SetCommStatus call in between both request the same action.
            this.ChangeSettingCallback(!this.isCommOpened, comPortParam);
        }

        #endregion

        #region Event

        public event SettingChangedEventHandler SettingChanged;

        #endregion

        #region Public Method

        /// <summary>
        /// Call it after the port has actually opened or closed; until then the button keeps its
        /// old label and the next click sends the same request again.
        /// </summary>
        public void SetCommStatus(Boolean isComReady)
        {
            this.isCommOpened = isComReady;
            this.lbStatus.CrossThreadAction(() => this.lbStatus.BackColor = (this.isCommOpened ? System.Drawing.Color.Green : System.Drawing.Color.Gray));
            this.btnOpenClose.CrossThreadAction(() => this.btnOpenClose.Text = (this.isCommOpened ? "Close" : "Open"));
        }

        #endregion

        #region Callback
        private void ChangeSettingCallback(Boolean isOpen, SerialPortParam param)
        {
            if (this.SettingChanged != null)
            {
                this.SettingChanged(isOpen, param);
            }
        }

        #endregion

        #region Component Initialize
        /// <summary>
        /// Designer layout: the status panel and button sit at the left, then name, baud rate, data
        /// bits, parity and stop bits from left to right, each combo box under its label; the panel
        /// starts gray to match a closed port.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbStatus = new Panel();
            this.btnOpenClose = new Button();
            this.optStopBits = new ComboBox();
            this.label5 = new Label();
            this.optParity = new ComboBox();
            this.label4 = new Label();
            this.optDataBits = new ComboBox();
            this.label3 = new Label();
            this.optBaudRate = new ComboBox();
            this.label2 = new Label();
            this.optComName = new ComboBox();
            this.label1 = new Label();
            this.SuspendLayout();
            // 
            // lbStatus
            // 
            this.lbStatus.BackColor = System.Drawing.Color.Gray;
            this.lbStatus.Location = new System.Drawing.Point(5, 6);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(75, 13);
            this.lbStatus.TabIndex = 37;
            // 
            // btnOpenClose
            // 
            this.btnOpenClose.Font = new System.Drawing.Font("Century Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnOpenClose.Location = new System.Drawing.Point(5, 24);
            this.btnOpenClose.Name = "btnOpenClose";
            this.btnOpenClose.Size = new System.Drawing.Size(75, 30);
            this.btnOpenClose.TabIndex = 36;
            this.btnOpenClose.Text = "Open";
            this.btnOpenClose.UseVisualStyleBackColor = true; 
            // 
            // optStopBits
            // 
            this.optStopBits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.optStopBits.Font = new System.Drawing.Font("Century Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.optStopBits.FormattingEnabled = true;
            this.optStopBits.Location = new System.Drawing.Point(500, 25);
            this.optStopBits.Name = "optStopBits";
            this.optStopBits.Size = new System.Drawing.Size(81, 29);
            this.optStopBits.TabIndex = 35;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Century Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.ForeColor = System.Drawing.Color.White;
            this.label5.Location = new System.Drawing.Point(508, 6);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(61, 17);
            this.label5.TabIndex = 34;
            this.label5.Text = "Stop Bits";
            // 
            // optParity
            // 
            this.optParity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.optParity.Font = new System.Drawing.Font("Century Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.optParity.FormattingEnabled = true;
            this.optParity.Location = new System.Drawing.Point(402, 25);
            this.optParity.Name = "optParity";
            this.optParity.Size = new System.Drawing.Size(81, 29);
            this.optParity.TabIndex = 33;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Century Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.ForeColor = System.Drawing.Color.White;
            this.label4.Location = new System.Drawing.Point(420, 6);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(43, 17);
            this.label4.TabIndex = 32;
            this.label4.Text = "Parity";
            // 
            // optDataBits
            // 
            this.optDataBits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.optDataBits.Font = new System.Drawing.Font("Century Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.optDataBits.FormattingEnabled = true;
            this.optDataBits.Location = new System.Drawing.Point(308, 25);
            this.optDataBits.Name = "optDataBits";
            this.optDataBits.Size = new System.Drawing.Size(76, 29);
            this.optDataBits.TabIndex = 31;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Century Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = System.Drawing.Color.White;
            this.label3.Location = new System.Drawing.Point(313, 6);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(65, 17);
            this.label3.TabIndex = 30;
            this.label3.Text = "Data Bits";
            // 
            // optBaudRate
            // 
            this.optBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.optBaudRate.Font = new System.Drawing.Font("Century Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.optBaudRate.FormattingEnabled = true;
            this.optBaudRate.Location = new System.Drawing.Point(201, 25);
            this.optBaudRate.Name = "optBaudRate";
            this.optBaudRate.Size = new System.Drawing.Size(89, 29);
            this.optBaudRate.TabIndex = 29;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Century Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point(208, 6);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(75, 17);
            this.label2.TabIndex = 28;
            this.label2.Text = "Baud Rate";
            // 
            // optComName
            // 
            this.optComName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.optComName.Font = new System.Drawing.Font("Century Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.optComName.FormattingEnabled = true;
            this.optComName.Location = new System.Drawing.Point(93, 25);
            this.optComName.Name = "optComName";
            this.optComName.Size = new System.Drawing.Size(90, 29);
            this.optComName.TabIndex = 27;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Century Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(112, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 17);
            this.label1.TabIndex = 26;
            this.label1.Text = "Name";
            // 
            // SerialPortParamSetting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64))))); 
            this.Controls.Add(this.lbStatus);
            this.Controls.Add(this.btnOpenClose);
            this.Controls.Add(this.optStopBits);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.optParity);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.optDataBits);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.optBaudRate);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.optComName);
            this.Controls.Add(this.label1);
            this.Name = "SerialPortParamSetting";
            this.Size = new System.Drawing.Size(588, 60);
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        #endregion
    }
}
