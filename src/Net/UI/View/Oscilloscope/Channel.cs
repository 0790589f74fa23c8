using System;
using System.Drawing;

namespace Net.UI.View.Oscilloscope
{
    /// <summary>
    /// One trace of the oscilloscope: a window of the latest raw samples and how to draw them.
    /// A new channel draws as is: scale 1, gain 1, baseline 0, visible.
    /// </summary>
    public class Channel
    {
        private WindowRingBuffer ringBuffer = new WindowRingBuffer();
        private int[] window = new int[0];
        private int windowLen;

        public int Baseline { get; set; }

        public float Scale { get; set; } = 1F;

        public float Gain { get; set; } = 1F;

        public bool Visible { get; set; } = true;

        public Pen ColorPen { get; set; } = new Pen(Color.Yellow);

        /// <summary>
        /// True once the window has filled; until then the samples are right-aligned.
        /// </summary>
        public bool IsFullScreen { get; private set; }

        public void Initialize(int rawPoints)
        {
            this.ringBuffer.Initialize(rawPoints);
            this.window = new int[rawPoints];
            this.windowLen = rawPoints;
            this.IsFullScreen = false;
        }

        public void Input(int[] dataArray)
        {
            this.IsFullScreen = this.ringBuffer.Input(dataArray, out this.window, out this.windowLen);
        }

        public void Clear()
        {
            this.ringBuffer.Clear();
            Array.Clear(this.window, 0, this.window.Length);
            this.IsFullScreen = false;
        }

        /// <summary>
        /// The window, oldest sample first.
        /// </summary>
        public void GetData(out int[] dataArray, out int dataLen)
        {
            dataArray = this.window;
            dataLen = this.windowLen;
        }
    }
}
