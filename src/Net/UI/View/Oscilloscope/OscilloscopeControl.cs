/*
 * Hosts one OscilloscopePanel, passes its public calls straight through to it, and adds a row of
 * ChannelControl widgets below it. The widgets are built on Load, one for each channel the panel
 * holds at that moment, so channels must be added before the control loads. When a widget's values
 * change, they go back to the panel through SetChannel and the panel is repainted. After the panel
 * loads a file, each widget's offset and gain are reset from the loaded channel values. Panel
 * exceptions are raised again through this control's own ExceptionThrown event.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace Net.UI.View.Oscilloscope
{
    [ToolboxBitmap("Net.UI.View.Oscilloscope.OscilloscopePanel.bmp")]
    public class OscilloscopeControl : UserControl
    {
        /// <summary>
        /// Indexed in parallel with the panel's channel list; stays null if the panel had no
        /// channels when Load ran.
        /// </summary>
        private ChannelControl[] channelControls;

        private OscilloscopePanel oscilloscopePanel;

        private IContainer components = null;

        /***************************** Public Properties *************************/
        public bool AutoChannelColor
        {
            set { this.oscilloscopePanel.AutoChannelColor = value; }
            get { return this.oscilloscopePanel.AutoChannelColor; }
        }

        public GraphicsParameter Parameter
        {
            get { return this.oscilloscopePanel.Parameter; }
        }
        /************************************************************************/

        public OscilloscopeControl()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent, because the panel instance is only created
            // there.
            this.oscilloscopePanel.AfterLoad += new AfterLoadEventHandler(this.OscilloscopePanel_AfterLoad);
            this.oscilloscopePanel.ExceptionThrown += new ExceptionThrownEventHandler(this.OscilloscopePanel_ExceptionThrown);
        }

        /***************************** Public Methods *************************/
        public void AddChannel(Channel channel)
        {
            this.oscilloscopePanel.AddChannel(channel);
        }

        public void AddChannel(Channel[] channels)
        {
            this.oscilloscopePanel.AddChannel(channels);
        }

        public void AddData(int chIndex, int[] dataArray)
        {
            this.oscilloscopePanel.AddData(chIndex, dataArray);
        }

        public void CalculateParameter()
        {
            this.oscilloscopePanel.CalculateParameter();
        }

        public void Clear()
        {
            this.oscilloscopePanel.Clear();
        }
        
        public bool Continue()
        {
            return this.oscilloscopePanel.Continue();
        }

        public Channel GetChannel(int index)
        {
            return this.oscilloscopePanel.GetChannel(index);
        }

        /// <summary>
        /// The panel's bool result is dropped, so a caller cannot tell an empty file (no change)
        /// from a successful load.
        /// </summary>
        public void LoadFrom(string filePath)
        {
            this.oscilloscopePanel.LoadFrom(filePath);
        }

        public bool Pause()
        {
            return this.oscilloscopePanel.Pause();
        }

        /// <summary>
        /// Invalidates only the inner panel; base.Refresh is not called, so this control's own
        /// surface is not repainted here.
        /// </summary>
        public override void Refresh()
        {
            this.oscilloscopePanel.Refresh();
        }

        public void SaveTo(string filePath)
        {
            this.oscilloscopePanel.SaveTo(filePath);
        }

        public void SetChannel(int index, int offset, float scale, float gain, bool isVisible)
        {
            this.oscilloscopePanel.SetChannel(index, offset, scale, gain, isVisible);
        }
        /************************************************************************/

        private void OscilloscopeControl_Load(object sender, EventArgs e)
        {
            Channel[] channels = this.oscilloscopePanel.GetChannels();

            // With zero channels nothing is built and channelControls stays null, which the
            // AfterLoad handler depends on its catch to survive.
            if (channels.Length > 0)
            {
                this.channelControls = new ChannelControl[channels.Length];

                // Widgets run left to right from x = 5 with a 3 pixel gap; for example, widths of
                // 100 give lefts 5, 108, 211.
                int left = 5;
                for (int i = 0; i < channels.Length; i++)
                {
                    this.channelControls[i] = new ChannelControl();
                    this.Controls.Add(this.channelControls[i]);
                    // Every widget sits 2 pixels below the panel's current bottom edge, so this
                    // row does not move if the panel is resized later.
                    this.channelControls[i].Top = this.oscilloscopePanel.Top + this.oscilloscopePanel.Height + 2;
                    this.channelControls[i].Left = left;
                    this.channelControls[i].SetIndex(i);
                    // The colour is read from the channel's pen as it stands at this point, so
                    // later pen changes do not reach the widget.
                    this.channelControls[i].SetColor(channels[i].ColorPen.Color);
                    this.channelControls[i].ParameterChanged += new ParameterChangedEventHandler(this.ChannelControl_ParameterChanged);
                    left = this.channelControls[i].Left + this.channelControls[i].Width + 3;
                }
            }
        }

        /// <summary>
        /// Pushes the edited values into the panel and always repaints, even though SetChannel
        /// itself repaints only while paused.
        /// </summary>
        private void ChannelControl_ParameterChanged(int index, int offset, float scale, float gain, bool isVisible)
        {
            this.oscilloscopePanel.SetChannel(index, offset, scale, gain, isVisible);
            this.oscilloscopePanel.Refresh();
        }

        private void OscilloscopeControl_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the panel full width and leaves 100 pixels below it for the widget row; for
            // example, a 300 pixel high control gives a 200 pixel panel.
            this.oscilloscopePanel.Height = this.Height - 100;
            this.oscilloscopePanel.Width = this.Width;
        }

        private void OscilloscopePanel_AfterLoad()
        {
            Channel[] channels = this.oscilloscopePanel.GetChannels();

            if (channels.Length > 0)
            {
                try
                {
                    for (int i = 0; i < channels.Length; i++)
                    {
                        // The channel's Baseline is shown as the widget offset and its Scale as
                        // the widget gain. If no widgets exist, or there are fewer widgets than
                        // channels, indexing throws and the catch skips the rest of the loop.
                        this.channelControls[i].SetOffset(channels[i].Baseline);
                        this.channelControls[i].SetGain(channels[i].Scale);
                    }
                }
                catch
                {
                    // do nothing
                }
            }

            // Runs whether or not the widget update succeeded.
            this.oscilloscopePanel.Refresh();
        }

        private void OscilloscopePanel_ExceptionThrown(object sender, string message)
        {
            // Raised only when there is a subscriber; the original sender, which is the panel, is
            // passed on.
            if (this.ExceptionThrown != null)
            {
                this.ExceptionThrown(sender, message);
            }
        }
        #region Events

        public event ExceptionThrownEventHandler ExceptionThrown;

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.oscilloscopePanel = new OscilloscopePanel();
            this.SuspendLayout();
            // 
            // oscilloscopePanel
            // 
            this.oscilloscopePanel.AutoChannelColor = true;
            this.oscilloscopePanel.Location = new Point(0, 0);
            this.oscilloscopePanel.Name = "oscilloscopePanel";
            this.oscilloscopePanel.Size = new Size(500, 150);
            this.oscilloscopePanel.TabIndex = 0;
            // 
            // OscilloscopeControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Black;
            this.Controls.Add(this.oscilloscopePanel);
            this.Name = "OscilloscopeControl";
            this.Size = new Size(500, 300);
            this.Load += new EventHandler(this.OscilloscopeControl_Load);
            this.SizeChanged += new EventHandler(this.OscilloscopeControl_SizeChanged);
            this.ResumeLayout(false);
        }
    }
}
