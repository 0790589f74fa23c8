/*
 * Presents the serial ports found on the machine in a drop-down list headed by an "OFF" entry, and
 * reports each user selection through CommPortOptionChanged as the selected text plus a flag that
 * is false only for "OFF". The list is filled once at construction with "OFF" selected. It is
 * rebuilt from SerialPort.GetPortNames each time it opens, with the selection handler detached
 * during the rebuild. SerialPortParam is a plain holder for the name, baud rate, data bits, parity
 * and stop bits of one port.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows.Forms;
using System.Drawing;

namespace Net.UI.Option
{
    [ToolboxBitmap("Net.UI.Option.SerialPortOption.bmp")]
    public class SerialPortOption : ComboBox
    { 
        /// <summary>
        /// Raised with the selected item's text and whether that text differs from "OFF"; with no
        /// subscriber a selection is simply dropped.
        /// </summary>
        public event CommPortOptionChangedEventHandler CommPortOptionChanged;

        #region Component

        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Constructor / Destructor / Dispose

        public SerialPortOption()
        {
            this.InitializeComponent();

            // DropDownList keeps the user from typing a name that is not in the list.
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            this.DropDown += this.CommOption_DropDown;
            this.SelectedIndexChanged += this.CommOption_SelectedIndexChanged;

            // Passing true selects "OFF" at index 0; any report raised by that reaches no
            // subscriber, since none can be attached before the constructor returns.
            this.InitializeCommOption(true);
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


        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }

        #region UI Callback

        private void CommOption_DropDown(Object sender, EventArgs e)
        {
            // Rebuilt on every drop-down so newly attached ports appear. The port selected before,
            // if still listed, is selected again without being reported again.
            object selected = this.SelectedItem;
            // Detached first because clearing and refilling the items changes the selected index.
            this.SelectedIndexChanged -= this.CommOption_SelectedIndexChanged;
            this.InitializeCommOption(false);
            this.SelectedItem = selected;
            this.SelectedIndexChanged += this.CommOption_SelectedIndexChanged;
        }

        private void CommOption_SelectedIndexChanged(Object sender, EventArgs e)
        {
            string portName = (string)this.SelectedItem;
            // The comparison is exact and case-sensitive, so only the "OFF" entry yields false.
            this.ChangeCommPortOptionCallback(portName, !string.Equals(portName, "OFF"));
        }

        /// <summary>
        /// "OFF" is always index 0 and ports follow in the order GetPortNames returns; with no
        /// ports found the list holds only "OFF". The flag is true only from the constructor, since
        /// the drop-down refresh restores the selection itself.
        /// </summary>
        private void InitializeCommOption(bool isInitialized)
        {
            this.Items.Clear();
            this.Items.Add("OFF");
            this.Items.AddRange(SerialPort.GetPortNames());

            if (isInitialized)
            {
                this.SelectedIndex = 0;
            }
        }

        #endregion

        #region Callback

        private void ChangeCommPortOptionCallback(string portName, bool isOpen)
        {
            if (this.CommPortOptionChanged != null)
            {
                this.CommPortOptionChanged(portName, isOpen);
            }
        }

        #endregion

        #region Component Inititalize

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container(); 
        } 

        #endregion
    }

    /// <summary>
    /// Filled by SerialPortParamSetting from its combo boxes and passed out through its
    /// SettingChanged event.
    /// </summary>
    public class SerialPortParam
    { 
        public Net.Core.Communication.Serial.SerialBaudRate BaudRate { get; set; }
        public Net.Core.Communication.Serial.SerialDataBits DataBits { get; set; }
        public string Name { get; set; }
        public Net.Core.Communication.Serial.SerialParity Parity { get; set; }
        public Net.Core.Communication.Serial.SerialStopBits StopBits { get; set; }
    }
}
