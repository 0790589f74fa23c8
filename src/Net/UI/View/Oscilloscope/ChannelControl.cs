/*
 * One isUpdating flag is shared by the three edit handlers. ShowValue sets it around a
 * programmatic assignment, so the resulting ValueChanged passes through Parameter_Changed
 * silently. A user edit finds the flag false and reports the index from SetIndex with the current
 * offset, gain and check state. The gain box's value fills both gain arguments.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Net.UI.View.Oscilloscope
{
    /// <summary>
    /// The settings of one channel under the plot: its index in the channel's colour, an offset
    /// box, a gain box (the scale the plot draws with) and a visible check box. An edit raises
    /// ParameterChanged; the Set methods only show values.
    /// </summary>
    public class ChannelControl : UserControl
    {
        private int index;
        private bool isUpdating;

        private Label lbIndex;
        private NumericUpDown numOffset;
        private NumericUpDown numGain;
        private CheckBox chkVisible;

        public event ParameterChangedEventHandler ParameterChanged;

        public ChannelControl()
        {
            this.InitializeComponent();
            this.numOffset.ValueChanged += this.Parameter_Changed;
            this.numGain.ValueChanged += this.Parameter_Changed;
            this.chkVisible.CheckedChanged += this.Parameter_Changed;
        }

        public void SetIndex(int index)
        {
            this.index = index;
            // The label is one-based: index 0 shows CH1.
            this.lbIndex.Text = string.Format("CH{0}", index + 1);
        }

        public void SetColor(Color color)
        {
            this.lbIndex.ForeColor = color;
        }

        public void SetOffset(int offset)
        {
            this.ShowValue(this.numOffset, offset);
        }

        public void SetGain(float gain)
        {
            this.ShowValue(this.numGain, (decimal)gain);
        }

        private void ShowValue(NumericUpDown box, decimal value)
        {
            this.isUpdating = true;
            // Clamped because a NumericUpDown throws on a Value outside Minimum..Maximum; a gain
            // of 2500 shows as 1000, and an offset of -200000 shows as -100000.
            box.Value = Math.Max(box.Minimum, Math.Min(box.Maximum, value));
            this.isUpdating = false;
        }

        private void Parameter_Changed(object sender, EventArgs e)
        {
            if (!this.isUpdating && this.ParameterChanged != null)
            {
                float gain = (float)this.numGain.Value;
                this.ParameterChanged(this.index, (int)this.numOffset.Value, gain, gain, this.chkVisible.Checked);
            }
        }

        private void InitializeComponent()
        {
            this.lbIndex = new Label();
            this.numOffset = new NumericUpDown();
            this.numGain = new NumericUpDown();
            this.chkVisible = new CheckBox();
            this.SuspendLayout();
            // 
            // lbIndex
            // 
            this.lbIndex.Location = new Point(0, 0);
            this.lbIndex.Size = new Size(80, 16);
            this.lbIndex.Text = "CH1";
            // 
            // numOffset
            // 
            this.numOffset.Location = new Point(0, 18);
            this.numOffset.Size = new Size(80, 20);
            this.numOffset.Minimum = -100000;
            this.numOffset.Maximum = 100000;
            this.numOffset.Increment = 10;
            // 
            // numGain
            // 
            this.numGain.Location = new Point(0, 42);
            this.numGain.Size = new Size(80, 20);
            this.numGain.DecimalPlaces = 2;
            this.numGain.Minimum = 0;
            this.numGain.Maximum = 1000;
            this.numGain.Increment = 0.1M;
            this.numGain.Value = 1;
            // 
            // chkVisible
            // 
            this.chkVisible.Location = new Point(0, 66);
            this.chkVisible.Size = new Size(80, 20);
            this.chkVisible.ForeColor = Color.White;
            this.chkVisible.Text = "Visible";
            this.chkVisible.Checked = true;
            // 
            // ChannelControl
            // 
            this.BackColor = Color.Black;
            this.Controls.Add(this.lbIndex);
            this.Controls.Add(this.numOffset);
            this.Controls.Add(this.numGain);
            this.Controls.Add(this.chkVisible);
            this.Name = "ChannelControl";
            this.Size = new Size(80, 88);
            this.ResumeLayout(false);
        }
    }
}
