/*
 * Draws a grid, axis labels and one polyline per visible channel into a window whose geometry
 * comes from a shared GraphicsParameter. While running (isPause false), AddData feeds the channels
 * and each paint draws a down-sampled copy of the data, starting from a random offset. While
 * paused, each paint draws every raw sample, and a drag down and to the right zooms into the
 * dragged box for a single paint. Whenever Parameter raises InformationChanged, the pens, brushes
 * and resampling buffers are rebuilt and every channel is re-initialised. Channels are saved to
 * and loaded from XML through ChannelStorageSet.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Linq;

using System.Xml.Serialization;
using System.IO;

namespace Net.UI.View.Oscilloscope
{
    [ToolboxBitmap("Net.UI.View.Oscilloscope.OscilloscopePanel.bmp")]
    internal class OscilloscopePanel : UserControl
    {
        /******************* Variables for Resampling curve ***********************/
        private Random resamplingRnd = new Random();
        /// <summary>
        /// Start index inside the resampling interval; a new one is picked on every draw of every
        /// channel.
        /// </summary>
        private int resamplingIndex;

        /// <summary>
        /// Shared output buffer of WindowResamplingPoints ints, reused for each channel in turn;
        /// null when that count is zero.
        /// </summary>
        private int[] resamples;
        /// <summary>
        /// Point buffer that matches resamples one for one; only its first dataLen entries are
        /// valid after each conversion.
        /// </summary>
        private Point[] resamplingPoints;
        /***************************************************************/

        /***************** Variables for Ploting *********************/
        private Color[] autoColors;

        /// <summary>
        /// A channel's position in this list is the index used by AddData, SetChannel, GetChannel
        /// and the saved storage Index.
        /// </summary>
        private List<Channel> channels = new List<Channel>();

        /// <summary>
        /// InitializeCustom replaces this instance with one that has the InformationChanged handler
        /// attached.
        /// </summary>
        public GraphicsParameter Parameter = new GraphicsParameter();

        /// <summary>
        /// Read only in OnLoad, so channels added after load keep whatever pen they already have.
        /// </summary>
        public bool AutoChannelColor { get; set; } = true;

        /// <summary>
        /// Scratch loop and coordinate fields shared by all drawing methods; none of those methods
        /// calls another while inside its own loop over them.
        /// </summary>
        private int i;
        private int j;
        private int x;
        private int y;
        private string strValue;
        /// <summary>
        /// Fills the whole canvas; rebuilt from CanvasWidth and CanvasHeight on each
        /// InformationChanged.
        /// </summary>
        private Rectangle recBackground;

        /// <summary>
        /// Drawing objects owned by this panel; they are disposed and recreated on each
        /// InformationChanged.
        /// </summary>
        private SolidBrush brushBackground;
        private Pen penFrame;
        private Pen penGrid;
        private Brush brushLabel;

        /// <summary>
        /// Size of the last label text measured, used to right-align or centre that label.
        /// </summary>
        private SizeF dimFont;
        /**************************************************************/


        /***************** Zoom In Variables *********************/
        private bool isPause = true;
        /// <summary>
        /// Drag state: set on mouse down while paused, promoted to dragging by any mouse move, and
        /// read on mouse up.
        /// </summary>
        private bool isMouseDown = false;
        private bool isDragging = false;
        /// <summary>
        /// Set by a valid drag; it lasts for one paint and is then cleared by PaintRawDataCurve.
        /// </summary>
        private bool isZoomIn = false;

        /// <summary>
        /// Drag corners in panel pixels; the down point is the top-left and the up point the
        /// bottom-right of the zoom box.
        /// </summary>
        private int xMouseDown;
        private int yMouseDown;
        private int xMouseUp;
        private int yMouseUp;
        /**************************************************************/

        private IContainer components = null;

        /// <summary>
        /// InitializeCustom needs the layout from InitializeComponent and builds the palette, the
        /// Parameter and the mouse hooks.
        /// </summary>
        public OscilloscopePanel()
        {
            InitializeComponent();
            InitializeCustom();
        }

        protected override void OnLoad(EventArgs e)
        {
            // Copies the control size into Parameter before colouring, so channels added before
            // load pick up palette pens.
            this.AssignSize();
            this.AssignAutoColor();

            base.OnLoad(e);
        }

        /// <summary>
        /// When hosted on a form, OnPaint fills the full canvas itself, so the default background
        /// erase is skipped.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (this.ParentForm == null)
            {
                base.OnPaintBackground(e);
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            this.AssignSize();

            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Custom drawing happens only when the panel sits on a form; otherwise the base paint
        /// runs.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.ParentForm != null)
            {
                if (this.isPause)
                {
                    this.PaintRawDataCurve(e.Graphics);
                }
                else
                {
                    this.PaintResamplingCurve(e.Graphics);
                }
            }
            else
            {
                base.OnPaint(e);
            }
        }

        #region Public Methods

        public void AddChannel(Channel channel)
        {
            // Sizes the channel's buffer to the current WindowRawPoints before the channel becomes
            // visible to painting.
            channel.Initialize(this.Parameter.WindowRawPoints);
            this.channels.Add(channel);
        }

        public void AddChannel(Channel[] channels)
        {
            foreach (var channel in channels)
            {
                this.AddChannel(channel);
            }
        }

        /// <summary>
        /// Data is dropped while paused; a bad chIndex throws from the list indexer.
        /// </summary>
        public void AddData(int chIndex, int[] dataArray)
        {
            if (!this.isPause)
            {
                this.channels[chIndex].Input(dataArray);
            }
        }

        public void CalculateParameter()
        {
            this.Parameter.Calculate();
        }

        public void Clear()
        {
            foreach (var channel in this.channels)
            {
                channel.Clear();
            }
        }

        /// <summary>
        /// Clears all channel data before unpausing and returns the new pause state, which is
        /// always false.
        /// </summary>
        public bool Continue()
        {
            this.Clear();

            this.isPause = false;
            return this.isPause;
        }

        public Channel GetChannel(int index)
        {
            return this.channels[index];
        }

        public Channel[] GetChannels()
        {
            return this.channels.ToArray();
        }

        public bool LoadFrom(string filePath)
        {
            // FileMode.Open throws if the file does not exist; an empty file returns false and
            // leaves the channels untouched.
            using (FileStream fs = new FileStream(filePath, FileMode.Open))
            {
                if (fs.Length > 0)
                {
                    byte[] filebytes = new byte[fs.Length];
                    fs.Read(filebytes, 0, (int)fs.Length);

                    MemoryStream memStream = new MemoryStream(filebytes);

                    XmlSerializer formatter = new XmlSerializer(typeof(ChannelStorageSet));
                    // Each storage Index must name a channel that already exists here; otherwise
                    // CopyStorageToChannel throws after Clear has already run.
                    ChannelStorageSet storageSet = (ChannelStorageSet)formatter.Deserialize(memStream);

                    this.Clear();
                    foreach (var storage in storageSet)
                    {
                        this.CopyStorageToChannel(storage.Index, storage);
                    }

                    // Raised after all channels are filled, so handlers read the loaded Baseline
                    // and Scale values.
                    this.AfterLoadCallback();

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Always returns true. Painting switches to raw data and drag zoom on the next repaint.
        /// </summary>
        public bool Pause()
        {
            this.isPause = true;

           return  this.isPause;
        }

        public void SaveTo(string filePath)
        {
            ChannelStorageSet storageSet = new ChannelStorageSet();
            foreach (var channel in this.channels)
            {
                ChannelStorage storage = new ChannelStorage();
                // IndexOf returns the first match, so a channel object added twice is stored twice
                // with the same Index.
                storage.Index = this.channels.IndexOf(channel);
                storage.Copy(channel);
                storageSet.Add(storage);
            }

            // File.Create overwrites any existing file at filePath.
            using (FileStream fs = File.Create(filePath))
            {
                XmlSerializer formatter = new XmlSerializer(typeof(ChannelStorageSet));
                formatter.Serialize(fs, storageSet);
            }
        }

        /// <summary>
        /// Any exception, including an out-of-range index, is swallowed. The repaint happens only
        /// while paused.
        /// </summary>
        public void SetChannel(int index, int offset, float scale, float gain, bool isVisible)
        {
            try
            {
                this.channels[index].Baseline = offset;
                this.channels[index].Scale = scale;
                this.channels[index].Gain = gain;
                this.channels[index].Visible = isVisible;

                if (this.isPause)
                {
                    this.Refresh();
                }
            }
            catch
            {
                // do nothing
            }
        }
        #endregion

        #region OnLoad Methods
        private void AssignSize()
        {
            this.Parameter.CanvasWidth = this.Width;
            this.Parameter.CanvasHeight = this.Height;
        }

        /// <summary>
        /// The palette has eight colours used in turn; for example, channel index 9 gets colour 1
        /// (9 % 8).
        /// </summary>
        private void AssignAutoColor()
        {
            if (this.AutoChannelColor)
            {
                for (i = 0; i < this.channels.Count; i++)
                {
                    this.channels[i].ColorPen = new Pen(this.autoColors[i % 8]);
                }
            }
        }
        #endregion 


        #region-------------- Private Methods --------------
        #region Callback Methods

        private void AfterLoadCallback()
        {
            if (this.AfterLoad != null)
            {
                this.AfterLoad();
            }
        }

        /// <summary>
        /// Restores data, Baseline and Scale; Gain and Visible are not part of this copy.
        /// </summary>
        private void CopyStorageToChannel(int chIndex, ChannelStorage storage)
        {
            this.channels[chIndex].Input(storage.DataSet.ToArray());
            this.channels[chIndex].Baseline = storage.Baseline;
            this.channels[chIndex].Scale = storage.Scale;
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Fills the eight-colour palette, installs a fresh Parameter with the handler that
        /// rebuilds drawing objects, and hooks the mouse events for zooming.
        /// </summary>
        private void InitializeCustom()
        {
            this.autoColors = new Color[8];
            for (i = 0; i < 8; i++)
            {
                this.autoColors[i] = new Color();
            }
            this.autoColors[0] = Color.FromArgb(255, 255, 0);
            this.autoColors[1] = Color.FromArgb(0, 0, 255);
            this.autoColors[2] = Color.FromArgb(255, 0, 136);
            this.autoColors[3] = Color.FromArgb(0, 255, 0);
            this.autoColors[4] = Color.FromArgb(204, 0, 0);
            this.autoColors[5] = Color.FromArgb(255, 85, 17);
            this.autoColors[6] = Color.FromArgb(153, 0, 153);
            this.autoColors[7] = Color.FromArgb(255, 255, 255);

            this.Parameter = new GraphicsParameter();
            // Attached before Calculate, so that if Calculate raises InformationChanged, the pens,
            // brushes and buffers get built.
            this.Parameter.InformationChanged += new EventHandler(this.GraphicsInfo_InformationChanged);

            this.Parameter.Calculate();

            this.MouseDown += new MouseEventHandler(this.OscilloscopePanel_MouseDown);
            this.MouseUp += new MouseEventHandler(this.OscilloscopePanel_MouseUp);
            this.MouseMove += new MouseEventHandler(this.OscilloscopePanel_MouseMove);

            // The panel starts paused, so AddData ignores input until Continue is called.
            this.isPause = true;
        }

        #endregion

        /// <summary>
        /// Raised only when there is a subscriber; this panel is the sender.
        /// </summary>
        private void ThrowException(string msg)
        {
            if (this.ExceptionThrown != null)
            {
                this.ExceptionThrown(this, msg);
            }
        }

        /// <summary>
        /// Running-mode paint. Any drawing exception is reported through ExceptionThrown instead of
        /// escaping OnPaint.
        /// </summary>
        private void PaintResamplingCurve(Graphics g)
        {
            try
            {
                DrawBackground(g);
                DrawGrid(g);

                DrawLabel(g);

                DrawResamplingCurves(g);

            }
            catch (Exception ex)
            {
                this.ThrowException(string.Format("Oscilloscope Component Exception: {0}", ex.Message));
            }
        }

        private void DrawBackground(Graphics g)
        {
            g.FillRectangle(this.brushBackground, this.recBackground);
        }

        private void DrawGrid(Graphics g)
        {
            DrawFrame(g);
            DrawGridX(g, this.penGrid);
            DrawGridY(g, this.penGrid);
        }

        private void DrawFrame(Graphics g)
        {
            g.DrawLine(this.penFrame,
                new Point(this.Parameter.WindowPixelLeft, this.Parameter.WindowPixelTop),
                new Point(this.Parameter.WindowPixelRight, this.Parameter.WindowPixelTop));

            g.DrawLine(this.penFrame,
                new Point(this.Parameter.WindowPixelLeft, this.Parameter.WindowPixelBottom),
                new Point(this.Parameter.WindowPixelRight, this.Parameter.WindowPixelBottom));

            g.DrawLine(this.penFrame,
                new Point(this.Parameter.WindowPixelLeft, this.Parameter.WindowPixelTop),
                new Point(this.Parameter.WindowPixelLeft, this.Parameter.WindowPixelBottom));

            g.DrawLine(this.penFrame,
                new Point(this.Parameter.WindowPixelRight, this.Parameter.WindowPixelTop),
                new Point(this.Parameter.WindowPixelRight, this.Parameter.WindowPixelBottom));
        }

        private void DrawGridX(Graphics g, Pen pen)
        {
            // Vertical lines every TimeGridPoints pixels, shifted by the left margin, not counting
            // the right edge. For example, a step of 50 in a width of 400 gives 7 lines.
            for (this.i = this.Parameter.TimeGridPoints; this.i < this.Parameter.WindowWidth; this.i += this.Parameter.TimeGridPoints)
            {
                this.x = this.i + this.Parameter.WindowMarginLeft;
                g.DrawLine(pen, new Point(this.x, this.Parameter.WindowPixelTop), new Point(this.x, this.Parameter.WindowPixelBottom));
            }
        }

        private void DrawGridY(Graphics g, Pen pen)
        {
            // Inner horizontal lines only, 1 to AmplitudeGridNumber - 1, because DrawFrame already
            // draws the top and bottom edges.
            for (i = 1; i < this.Parameter.AmplitudeGridNumber; i ++)
            {
                this.y = this.Parameter.ConvertValueToAmplitudePixel(i * this.Parameter.AmplitudeGrid);
                g.DrawLine(pen, new Point(this.Parameter.WindowPixelLeft, this.y), new Point(this.Parameter.WindowPixelRight, this.y));
            }
        }

        private void DrawLabel(Graphics g)
        {
            DrawLabelX(g, this.brushLabel);
            DrawLabelY(g, this.brushLabel);
        }

        private void DrawLabelX(Graphics g, Brush brush)
        {
            j = 1;
            // One label per grid step, including the right edge (<=). The text is j grid units
            // divided by SamplingRate, and it ends at the grid line.
            for (i = this.Parameter.TimeGridPoints; i <= this.Parameter.WindowWidth; i += this.Parameter.TimeGridPoints)
            {
                this.strValue = ((j * this.Parameter.TimeGrid) / this.Parameter.SamplingRate).ToString();
                this.dimFont = g.MeasureString(strValue, this.Parameter.LabelFont);

                this.x = i + this.Parameter.WindowMarginLeft - (int)this.dimFont.Width;

                g.DrawString(strValue, this.Parameter.LabelFont, brush, new PointF(this.x, this.Parameter.WindowPixelBottom));

                j ++;
            }
        }

        private void DrawLabelY(Graphics g, Brush brush)
        {
            // Labels run from 0 to AmplitudeGridNumber inclusive, centred on each line's height
            // and right-aligned 2 pixels left of the window.
            for (i = 0; i <= this.Parameter.AmplitudeGridNumber; i ++)
            {
                this.strValue = (i * this.Parameter.AmplitudeGrid).ToString();
                this.dimFont = g.MeasureString(strValue, this.Parameter.LabelFont);
                this.y = this.Parameter.ConvertValueToAmplitudePixel(i * this.Parameter.AmplitudeGrid) - ((int)this.dimFont.Height / 2);

                g.DrawString(strValue, this.Parameter.LabelFont, brush, new PointF(this.Parameter.WindowMarginLeft - this.dimFont.Width - 2, this.y));
            }
        }

        private void DrawResamplingCurves(Graphics g)
        {
            foreach (var channel in this.channels.Where(a => a.Visible))
            {
                this.DrawGraphCurve(g, channel);
            }
        }

        private void DrawGraphCurve(Graphics g, Channel channel)
        {
            int[] resamplingArray;
            int resamplingLen;

            // A channel with no data, or whose down-sampling fails, is skipped without drawing.
            if (DownSamplingAndScaling(channel, out resamplingArray, out resamplingLen))
            {
                Point[] points = ConvertResampleToPoint(resamplingArray, resamplingLen, channel.IsFullScreen);
                g.DrawLines(channel.ColorPen, points);
            }
        }

        /// <summary>
        /// Resampling after scaling
        /// </summary>
        private bool DownSamplingAndScaling(Channel channel, out int[] outcomePtr, out int outcomeLen)
        {
            try
            {
                int[] dataArray;
                int dataLen;
                channel.GetData(out dataArray, out dataLen);

                if (dataLen <= 0)
                {
                    outcomeLen = 0;
                    outcomePtr = null;
                    return false;
                }

                // A random start in [0, ResamplingInterval) makes successive frames pick different
                // samples from the same interval.
                this.resamplingIndex = this.resamplingRnd.Next(0, this.Parameter.ResamplingInterval);

                this.j = 0;
                // Count = ceil((dataLen - start) / interval). For example, dataLen 10, interval 4
                // and start 2 take indices 2 and 6, so j ends at 2. Going past the buffer length
                // throws, and the catch turns that into false.
                for (i = resamplingIndex; i < dataLen; i += this.Parameter.ResamplingInterval)
                {
                    // The sample is scaled, truncated toward zero, then shifted by Baseline;
                    // DrawZoomInCurve and ScaleRawData use the same formula.
                    this.resamples[j] = ((int)(dataArray[i] * channel.Scale) + channel.Baseline);
                    j++;
                }

                outcomeLen = j;
                outcomePtr = this.resamples;

                return true;
            }
            catch
            {
                // Also reached when resamples is null because WindowResamplingPoints was zero.
                outcomeLen = 0;
                outcomePtr = null;

                return false;
            }
        }

        private Point[] ConvertResampleToPoint(int[] dataArray, int dataLen, bool isFull)
        {
            try
            {

                for (i = 0; i < dataLen; i++)
                {
                    // X comes from the down-sampled index, not the raw index, so Parameter maps
                    // each resample to its pixel column.
                    this.resamplingPoints[i].X = this.Parameter.ConvertDownSampleIndexToTimePixel(i);
                    this.resamplingPoints[i].Y = this.Parameter.ConvertValueToAmplitudePixel(dataArray[i]);
                }

                // Only the points just set are drawn; the rest of the buffer holds older ones.
                return this.resamplingPoints.Take(dataLen).ToArray();
            }
            catch (Exception ex)
            {
                // The null result is passed to DrawLines, which throws; PaintResamplingCurve's
                // catch then reports that too.
                this.ThrowException(string.Format("Oscilloscope Component Exception [ConvertToCanvasPoint]: {0}", ex.Message));

                return null;
            }
        }


        /// <summary>
        /// Paused-mode paint. The zoomed view is drawn only on the paint right after a valid drag.
        /// </summary>
        private void PaintRawDataCurve(Graphics g)
        {
            try
            {
                DrawBackground(g);

                if (this.isZoomIn)
                {

                    DrawZoomInGrid(g);

                    DrawZoomInLabel(g);

                    DrawZoomInCurves(g);

                    // Cleared so that the next repaint, for example one from SetChannel, shows the
                    // full view again.
                    this.isZoomIn = false;
                }
                else
                {
                    DrawGrid(g);

                    DrawLabel(g);

                    DrawRawDataCurves(g);
                }
            }
            catch (Exception ex)
            {
                this.ThrowException(string.Format("Oscilloscope Component Exception: {0}", ex.Message));
            }
        }

        private void DrawRawDataCurves(Graphics g)
        {
            foreach (var channel in this.channels.Where(a => a.Visible))
            {
                this.DrawRawDataCurve(g, channel);
            }
        }

        private void DrawRawDataCurve(Graphics g, Channel channel)
        {
            int[] scaledArray;
            int scaledLen;

            if (ScaleRawData(channel, out scaledArray, out scaledLen))
            {
                Point[] points = ConvertRawDataToPoint(scaledArray, scaledLen);
                g.DrawLines(channel.ColorPen, points);
            }
        }

        private bool ScaleRawData(Channel channel, out int[] outcomePtr, out int outcomeLen)
        {
            int[] dataArray;
            int dataLen;
            channel.GetData(out dataArray, out dataLen);

            if (dataLen <= 0)
            {
                outcomePtr = null;
                outcomeLen = 0;

                return false;
            }

            // A new array on every paint, unlike the running path, which reuses the shared
            // resamples buffer.
            int[] scaledArray = new int[dataLen];

            for (i = 0; i < dataLen; i++)
            {
                scaledArray[i] = (int)(dataArray[i] * channel.Scale) + channel.Baseline;
            }

            outcomePtr = scaledArray;
            outcomeLen = dataLen;

            return true;
        }

        private Point[] ConvertRawDataToPoint(int[] dataArray, int dataLen)
        {
            Point[] points = new Point[dataLen];

            for (i = 0; i < dataLen; i++)
            {
                points[i] = new Point();
                // Maps the raw sample index to a pixel column, so each stored sample gets its own
                // point.
                points[i].X = this.Parameter.ConvertRealSampleIndexToTimePixel(i);
                points[i].Y = this.Parameter.ConvertValueToAmplitudePixel(dataArray[i]);
            }

            return points;
        }

        private void DrawZoomInGrid(Graphics g)
        {
            DrawFrame(g);
            DrawZoomInGridX(g, this.penGrid);
            DrawZoomInGridY(g, this.penGrid);
        }

        private void DrawZoomInGridX(Graphics g, Pen pen)
        {
            // Half the normal spacing, so the zoomed grid has twice as many vertical lines.
            int zoomTime = this.Parameter.TimeGridPoints / 2;
            for (this.i = zoomTime; this.i < this.Parameter.WindowWidth; this.i += zoomTime)
            {
                this.x = this.i + this.Parameter.WindowMarginLeft;
                g.DrawLine(pen, new Point(this.x, this.Parameter.WindowPixelTop), new Point(this.x, this.Parameter.WindowPixelBottom));
            }
        }

        private void DrawZoomInGridY(Graphics g, Pen pen)
        {
            // 1.5 times as many horizontal lines at 1/1.5 the value step, truncated. For example,
            // 4 lines at step 100 become 6 lines at step 66.
            int zoomAmpNum = (int)(this.Parameter.AmplitudeGridNumber * 1.5F);
            int zoomAmpScale = (int)(this.Parameter.AmplitudeGrid / 1.5F);
            for (i = 1; i < zoomAmpNum; i++)
            {
                this.y = this.Parameter.ConvertValueToAmplitudePixel(i * zoomAmpScale);
                g.DrawLine(pen, new Point(this.Parameter.WindowPixelLeft, this.y),
                        new Point(this.Parameter.WindowPixelRight, this.y));
            }
        }

        private void DrawZoomInLabel(Graphics g)
        {
            DrawZoomInLabelX(g, this.brushLabel);
            DrawZoomInLabelY(g, this.brushLabel);
        }

        private void DrawZoomInLabelX(Graphics g, Brush brush)
        {
            int zoomDataIndex = 0;
            int zoomDataLen = 0;

            if (PixelToRawDataIndex(this.xMouseDown, this.xMouseUp, out zoomDataIndex, out zoomDataLen))
            {
                // Label value in samples = start + j * (zoomDataLen / (TimeGridNumber * 2)), using
                // integer division, then divided by SamplingRate. For example, start 100, length
                // 500 and TimeGridNumber 10 give a step of 25, so the first label is 125 /
                // SamplingRate.
                int zoomTimeNum = this.Parameter.TimeGridNumber * 2;
                int zoomTime = this.Parameter.TimeGridPoints / 2;
                int startTime = zoomDataIndex;
                int zoomTimeScale = zoomDataLen / zoomTimeNum;

                this.j = 1;
                float zoomPerLabel = 0;
                for (this.i = zoomTime; this.i <= this.Parameter.WindowWidth; this.i += zoomTime)
                {
                    zoomPerLabel = (float)((startTime + this.j * zoomTimeScale)) / this.Parameter.SamplingRate;
                    this.strValue = string.Format("{0:0.0000}", zoomPerLabel);
                    this.dimFont = g.MeasureString(strValue, this.Parameter.LabelFont);

                    this.x = this.i + this.Parameter.WindowMarginLeft - (int)this.dimFont.Width;

                    g.DrawString(strValue, this.Parameter.LabelFont, brush, new PointF(this.x, this.Parameter.WindowPixelBottom));
                    this.j++;
                }
            }
        }

        private void DrawZoomInLabelY(Graphics g, Brush brush)
        {
            int zoomAmpNum = (int)(this.Parameter.AmplitudeGridNumber * 1.5F);
            int zoomAmpScale = (int)(this.Parameter.AmplitudeGrid / 1.5F);
            int zoomDataIndex = 0;
            int zoomDataLen = 0;

            if (PixelToRawDataIndex(this.xMouseDown, this.xMouseUp, out zoomDataIndex, out zoomDataLen))
            {
                int maxAmp = 0;
                int minAmp = 0;
                if (GetZoomInAmplitudeRange(this.yMouseDown, this.yMouseUp, out maxAmp, out minAmp))
                {
                    // The step is an integer division, so labels can fall short of maxAmp. They
                    // sit on the same rows as DrawZoomInGridY's lines.
                    int zoomPerAmp = (maxAmp - minAmp) / zoomAmpNum;

                    for (i = 0; i <= zoomAmpNum; i++)
                    {
                        this.strValue = string.Concat(minAmp + zoomPerAmp * i);
                        this.dimFont = g.MeasureString(strValue, this.Parameter.LabelFont);

                        this.y = this.Parameter.ConvertValueToAmplitudePixel(i * zoomAmpScale) - ((int)this.dimFont.Height / 2);

                        g.DrawString(strValue, this.Parameter.LabelFont, brush, new PointF(this.Parameter.WindowMarginLeft - this.dimFont.Width - 2, this.y));
                    }
                }
            }
        }

        private void DrawZoomInCurves(Graphics g)
        {
            foreach (var channel in this.channels.Where(a => a.Visible))
            {
                this.DrawZoomInCurve(g, channel);
            }
        }

        private void DrawZoomInCurve(Graphics g, Channel channel)
        {
            int[] dataArray;
            int dataLen;
            channel.GetData(out dataArray, out dataLen);

            if (dataLen > 0)
            {
                int zoomDataIndex = 0;
                int zoomDataLen = 0;
                if (PixelToRawDataIndex(this.xMouseDown, this.xMouseUp, out zoomDataIndex, out zoomDataLen))
                {
                    // Scaled copy of the selected raw slice; a selection reaching past dataLen
                    // throws, and PaintRawDataCurve's catch reports it.
                    int[] zoomDataArray = GetZoomInRawData(dataArray, channel, zoomDataIndex, zoomDataLen);

                    int maxAmp;
                    int minAmp;
                    if (GetZoomInAmplitudeRange(this.yMouseDown, this.yMouseUp, out maxAmp, out minAmp))
                    {
                        float zoomTimeScaleRatio = GetZoomInTimeScaleRatio(zoomDataLen);
                        float zoomAmpScaleRatio = GetZoomInAmplitudeScaleRatio(maxAmp, minAmp);

                        Point[] zoomInPoints = new Point[zoomDataLen];
                        int amp = 0;
                        int botLine = 0;
                        int topLine = maxAmp - minAmp;
                        int canvasBottomY = this.Parameter.WindowHeight + this.Parameter.WindowMarginTop;

                        for (i = 0; i < zoomDataLen; i++)
                        {
                            // Shifts each value relative to minAmp and clamps it to [0, maxAmp -
                            // minAmp], so values outside the dragged band lie along the bottom or
                            // top edge.
                            amp = zoomDataArray[i] - minAmp;
                            amp = amp < botLine ? botLine : amp;
                            amp = amp > topLine ? topLine : amp;

                            zoomInPoints[i] = new Point();
                            // Spreads the zoomLen points across WindowWidth; Y is measured upward
                            // from the window's bottom pixel row.
                            zoomInPoints[i].X = this.Parameter.WindowMarginLeft + (int)(zoomTimeScaleRatio * i);
                            zoomInPoints[i].Y = (int)(canvasBottomY - amp * zoomAmpScaleRatio);
                        }

                        g.DrawLines(channel.ColorPen, zoomInPoints);
                    }
                }
            }
        }

        /// <summary>
        /// Clamps the drag to the window, then converts its pixel span to sample counts. For
        /// example, with margin 40, down at 140, up at 240 and 2 samples per pixel, this gives
        /// index 200 and length 200. A zero or negative width returns false.
        /// </summary>
        private bool PixelToRawDataIndex(int beginX, int endX, out int zoomDataIndex, out int zoomDataLen)
        {
            float timeScale = this.Parameter.SamplesPerPixel;
            beginX = beginX < this.Parameter.WindowMarginLeft ? this.Parameter.WindowMarginLeft : beginX;
            endX = endX > this.Parameter.WindowPixelRight ? this.Parameter.WindowPixelRight : endX;
            zoomDataIndex = (int)((beginX - this.Parameter.WindowMarginLeft) * timeScale);
            zoomDataLen = (int)((endX - beginX) * timeScale);

            return zoomDataLen > 0; // Is Zoom Data OK?
        }

        private int[] GetZoomInRawData(int[] rawDataPtr, Channel channel, int zoomDataIndex, int zoomDataLen)
        {
            int[] zoomDataArray = new int[zoomDataLen];

            j = 0;
            for (i = zoomDataIndex; i < (zoomDataIndex + zoomDataLen); i++)
            {
                zoomDataArray[j] = (int)(rawDataPtr[i] * channel.Scale) + channel.Baseline;
                j++;
            }

            return zoomDataArray;
        }

        private float GetZoomInTimeScaleRatio(int dataLen)
        {
            return (float)this.Parameter.WindowWidth / dataLen;
        }

        private bool GetZoomInAmplitudeRange(int beginY, int endY, out int maxAmp, out int minAmp)
        {
            // Converts pixel rows above the window bottom into amplitude units. For example,
            // height 200 over a 0..1000 scale gives 0.2 px/unit, so with margin 20 a y of 70 gives
            // (220 - 70) / 0.2 = 750. The top of the drag gives max and the bottom gives min.
            float ampScale = (float)this.Parameter.WindowHeight / (this.Parameter.AmplitudeScaleMax - this.Parameter.AmplitudeScaleMin);
            maxAmp = (int)((this.Parameter.WindowHeight + this.Parameter.WindowMarginTop - beginY) / ampScale);
            minAmp = (int)((this.Parameter.WindowHeight + this.Parameter.WindowMarginTop - endY) / ampScale);
            maxAmp = maxAmp > this.Parameter.AmplitudeScaleMax ? this.Parameter.AmplitudeScaleMax : maxAmp;
            minAmp = minAmp < this.Parameter.AmplitudeScaleMin ? this.Parameter.AmplitudeScaleMin : minAmp;

            return maxAmp > minAmp; // Is Zoom Data OK?
        }
        private float GetZoomInAmplitudeScaleRatio(int maxAmp, int minAmp)
        {
            // Pixels per amplitude unit inside the zoom band; DrawZoomInCurve calls it only after
            // max > min is confirmed.
            return (float)this.Parameter.WindowHeight / (maxAmp - minAmp);
        }

        /******************************************* Event Handlers ************************************************/

        private void GraphicsInfo_InformationChanged(object sender, EventArgs e)
        {
            // Drops the old buffers and disposes the old GDI objects before rebuilding them from
            // the new Parameter values.
            if (this.resamples != null)
            {
                this.resamples = null;
            }

            if (this.resamplingPoints != null)
            {
                this.resamplingPoints = null;
            }

            if (this.brushBackground != null)
            {
                this.brushBackground.Dispose();
                this.brushBackground = null;
            }

            if (this.penFrame != null)
            {
                this.penFrame.Dispose();
                this.penFrame = null;
            }

            if (this.penGrid != null)
            {
                this.penGrid.Dispose();
                this.penGrid = null;
            }

            if (this.brushLabel != null)
            {
                this.brushLabel.Dispose();
                this.brushLabel = null;
            }

            GC.Collect();

            this.recBackground = new Rectangle(0, 0, this.Parameter.CanvasWidth, this.Parameter.CanvasHeight);
            this.brushBackground = new SolidBrush(this.Parameter.BackgroundColor);
            this.penFrame = new Pen(this.Parameter.WindowFrameColor);
            this.penGrid = new Pen(this.Parameter.WindowFrameColor);
            // Custom dash: 2 units drawn, then 4 units skipped.
            this.penGrid.DashPattern = new float[] { 2, 4 };
            this.penGrid.DashStyle = DashStyle.Custom;
            this.brushLabel = new SolidBrush(this.Parameter.LabelColor);

            // With zero resampling points the buffers stay null, so running-mode curves are not
            // drawn.
            if (this.Parameter.WindowResamplingPoints > 0)
            {
                this.resamples = new int[this.Parameter.WindowResamplingPoints];
                this.resamplingPoints = new Point[this.Parameter.WindowResamplingPoints];

                for (i = 0; i < this.Parameter.WindowResamplingPoints; i++)
                {
                    this.resamplingPoints[i] = new Point();
                }
            }

            // Every channel is re-initialised with the new WindowRawPoints each time the
            // parameters change.
            foreach (var channel in this.channels)
            {
                channel.Initialize(this.Parameter.WindowRawPoints);
            }
        }

        private void OscilloscopePanel_MouseDown(object sender, MouseEventArgs e)
        {
            // A drag can start only while paused, and the first press is kept until mouse up
            // resets isMouseDown.
            if (this.isPause)
            {
                if (!this.isMouseDown)
                {
                    this.xMouseDown = e.X;
                    this.yMouseDown = e.Y;

                    this.isMouseDown = true;
                }
            }
        }

        private void OscilloscopePanel_MouseMove(object sender, MouseEventArgs e)
        {
            // At least one move event between press and release is needed for the release to count
            // as a drag.
            this.isDragging = this.isPause && this.isMouseDown;
        }

        private void OscilloscopePanel_MouseUp(object sender, MouseEventArgs e)
        {
            if (this.isDragging)
            {
                this.xMouseUp = e.X;
                this.yMouseUp = e.Y;
                int xOffset = e.X - this.xMouseDown;
                int yOffset = e.Y - this.yMouseDown;

                // Zooms only for a drag right and down. Any other direction clears the flag, so
                // the refresh below shows the normal view.
                if (xOffset >= 0 && yOffset >= 0)
                {
                    this.isZoomIn = true;
                }
                else
                {
                    this.isZoomIn = false;
                }

                this.Refresh();
            }

            // Reset after every release, so the next press starts a new drag.
            this.isMouseDown = false;
            this.isDragging = false;
        }

        #endregion


        #region Events

        public event ExceptionThrownEventHandler ExceptionThrown;
        /// <summary>
        /// Raised by LoadFrom once loaded data has been copied into the channels.
        /// </summary>
        public event AfterLoadEventHandler AfterLoad;
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Double buffering is enabled here.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // OscilloscopePanel
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.DoubleBuffered = true;
            this.Name = "OscilloscopePanel";
            this.ResumeLayout(false);
        }
    }
}
