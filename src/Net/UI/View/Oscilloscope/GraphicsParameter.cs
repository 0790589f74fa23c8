using System;
using System.Drawing;

namespace Net.UI.View.Oscilloscope
{
    /// <summary>
    /// The plot's geometry and scales. The settings have defaults; Calculate derives the rest
    /// from the canvas size and raises InformationChanged. At the default canvas the window is
    /// 400 x 200 pixels under a top margin of 10 and right of a left margin of 40, 1000 raw points
    /// at 2.5 samples per pixel, 5 time divisions at 1000 Hz and 4 amplitude divisions of 250.
    /// </summary>
    public class GraphicsParameter
    {
        #region Settings

        public int CanvasWidth { get; set; } = 460;
        public int CanvasHeight { get; set; } = 230;

        public int WindowMarginLeft { get; set; } = 40;
        public int WindowMarginRight { get; set; } = 20;
        public int WindowMarginTop { get; set; } = 10;
        public int WindowMarginBottom { get; set; } = 20;

        public int WindowRawPoints { get; set; } = 1000;

        public int TimeGridNumber { get; set; } = 5;
        public float SamplingRate { get; set; } = 1000F;

        public int AmplitudeGrid { get; set; } = 250;
        public int AmplitudeGridNumber { get; set; } = 4;

        public Font LabelFont { get; set; } = new Font(FontFamily.GenericSansSerif, 7F);
        public Color BackgroundColor { get; set; } = Color.Black;
        public Color WindowFrameColor { get; set; } = Color.DimGray;
        public Color LabelColor { get; set; } = Color.White;

        #endregion

        #region Derived

        public int WindowWidth { get; private set; }
        public int WindowHeight { get; private set; }
        public int WindowPixelLeft { get; private set; }
        public int WindowPixelRight { get; private set; }
        public int WindowPixelTop { get; private set; }
        public int WindowPixelBottom { get; private set; }

        /// <summary>
        /// Raw samples per horizontal pixel.
        /// </summary>
        public float SamplesPerPixel { get; private set; }
        /// <summary>
        /// Every ResamplingInterval-th raw sample is drawn while running.
        /// </summary>
        public int ResamplingInterval { get; private set; }
        public int WindowResamplingPoints { get; private set; }

        /// <summary>
        /// Samples per time division.
        /// </summary>
        public int TimeGrid { get; private set; }
        /// <summary>
        /// Pixels per time division.
        /// </summary>
        public int TimeGridPoints { get; private set; }

        public int AmplitudeScaleMin { get; private set; }
        public int AmplitudeScaleMax { get; private set; }

        #endregion

        public event EventHandler InformationChanged;

        public void Calculate()
        {
            this.WindowWidth = Math.Max(1, this.CanvasWidth - this.WindowMarginLeft - this.WindowMarginRight);
            this.WindowHeight = Math.Max(1, this.CanvasHeight - this.WindowMarginTop - this.WindowMarginBottom);
            this.WindowPixelLeft = this.WindowMarginLeft;
            this.WindowPixelRight = this.WindowMarginLeft + this.WindowWidth;
            this.WindowPixelTop = this.WindowMarginTop;
            this.WindowPixelBottom = this.WindowMarginTop + this.WindowHeight;

            this.SamplesPerPixel = (float)this.WindowRawPoints / this.WindowWidth;
            this.ResamplingInterval = Math.Max(1, (int)this.SamplesPerPixel);
            this.WindowResamplingPoints = (this.WindowRawPoints + this.ResamplingInterval - 1) / this.ResamplingInterval;

            this.TimeGrid = this.WindowRawPoints / this.TimeGridNumber;
            this.TimeGridPoints = Math.Max(1, this.WindowWidth / this.TimeGridNumber);

            this.AmplitudeScaleMin = 0;
            this.AmplitudeScaleMax = this.AmplitudeGrid * this.AmplitudeGridNumber;

            if (this.InformationChanged != null)
            {
                this.InformationChanged(this, EventArgs.Empty);
            }
        }

        public int ConvertValueToAmplitudePixel(int value)
        {
            return this.WindowPixelBottom - (int)((float)(value - this.AmplitudeScaleMin) * this.WindowHeight / (this.AmplitudeScaleMax - this.AmplitudeScaleMin));
        }

        public int ConvertRealSampleIndexToTimePixel(int index)
        {
            return this.WindowPixelLeft + (int)(index / this.SamplesPerPixel);
        }

        public int ConvertDownSampleIndexToTimePixel(int index)
        {
            return this.ConvertRealSampleIndexToTimePixel(index * this.ResamplingInterval);
        }
    }
}
