/*
 * Draws an on/off switch as a stretched picture and keeps its state in isSwitchON. A click on the
 * picture goes through PerformClick, which flips the state, swaps the on or off image and raises
 * StateChanged. SetStatus sets the state directly but raises the same event, while GetStatus only
 * reads it. Resizing the control resizes the picture to fill it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms; 

namespace Net.UI.Option
{
    public class SinglePoleSwitch : UserControl
    {
        #region Inner Class

        public delegate void StateChangedEventHandler(Object sender, Boolean isON); 

        #endregion

        #region Variable

        /// <summary>
        /// Starts false, matching the SwitchOFF image set in InitializeComponent.
        /// </summary>
        private Boolean isSwitchON = false;

        #endregion

        public SinglePoleSwitch()
        {
            this.InitializeComponent();
            this.pictureBox1.Cursor = Cursors.Hand;
            this.pictureBox1.Click += this.PictureBox1_Click;
            this.SizeChanged += this.SinglePoleSwitch_SizeChanged;
        }

        [Description("執行按鍵動作。"), Category("Valnotia")]
        public void PerformClick()
        {
            this.isSwitchON = !this.isSwitchON;
            this.pictureBox1.Image = this.isSwitchON ? Net.UI.Properties.Resources.SwitchON : Net.UI.Properties.Resources.SwitchOFF;
            this.ChangeStateCallback(this.isSwitchON);
        }

        [Description("直接設定按鍵狀態。"), Category("Valnotia")]
        public void SetStatus(Boolean isON)
        {
            this.isSwitchON = isON;
            this.pictureBox1.Image = this.isSwitchON ? Net.UI.Properties.Resources.SwitchON : Net.UI.Properties.Resources.SwitchOFF;
            this.ChangeStateCallback(this.isSwitchON);
        }

        [Description("取得設定按鍵狀態。"), Category("Valnotia")]
        public Boolean GetStatus()
        {
            return this.isSwitchON;
        }


        [Description("發生在按鍵狀態改變時。"), Category("Valnotia")]
        public event StateChangedEventHandler StateChanged;
        private void ChangeStateCallback(Boolean isON)
        {
            if (this.StateChanged != null)
            {
                // The sender is this control, not the inner picture box that was clicked.
                this.StateChanged(sender: this, isON: isON);
            }
        }

        private void PictureBox1_Click(Object sender, EventArgs e)
        {
            this.PerformClick();
        }

        private void SinglePoleSwitch_SizeChanged(Object sender, EventArgs e)
        {
            // With StretchImage set in InitializeComponent, the image scales to the whole control,
            // e.g. 280 by 100 after doubling the default 140 by 50.
            this.pictureBox1.Width = this.Width;
            this.pictureBox1.Height = this.Height;
        }

        #region Override Method
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        } 

        #endregion

        #region Component

        private System.ComponentModel.IContainer components = null;
        private PictureBox pictureBox1;
        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::Net.UI.Properties.Resources.SwitchOFF;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(140, 50);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // SinglePoleSwitch
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pictureBox1);
            this.Name = "SinglePoleSwitch";
            this.Size = new System.Drawing.Size(140, 50);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
