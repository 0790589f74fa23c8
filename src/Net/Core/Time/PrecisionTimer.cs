using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Net.Core.Time
{
    /// <summary>
    /// Provides a multimedia timer that is accurate, has a high resolution, and thread safe.
    /// </summary>
    public class PrecisionTimer : Component
    {
        #region Delegates

        /// <summary>
        /// Represents the method that is called by windows when the timer is elapsed.
        /// </summary>
        private delegate void TimeProcEventHandler(int id, int msg, int user, int param1, int param2);

        private delegate void TickRaisedEventHandler(EventArgs e);

        #endregion Delegates

        #region Fields

        /// <summary>
        /// Handle from timeSetEvent; 0 means Windows refused the timer.
        /// </summary>
        private int id;
        /// <summary>
        /// Filled once by the static constructor and shared by every instance.
        /// </summary>
        private static TimerCaps caps;
        private volatile TimerMode mode;
        private volatile int period;
        private volatile int resolution;
        private volatile bool disposed;
        private ISynchronizeInvoke synchronizingObject;
        /// <summary>
        /// Delegates handed to native code are held in fields so they are not collected while
        /// Windows can still call them.
        /// </summary>
        private TimeProcEventHandler periodicElapsed;
        private TimeProcEventHandler oneShotElapsed;
        private TickRaisedEventHandler tickRaised;

        #endregion Fields

        #region WindowsApi
        [DllImport("winmm.dll", EntryPoint = "timeGetDevCaps")]
        private static extern int timeGetDevCaps(ref TimerCaps caps, int sizeOfTimerCaps);

        [DllImport("winmm.dll", EntryPoint = "timeSetEvent")]
        private static extern int timeSetEvent(int delay, int resolution, TimeProcEventHandler proc, int user, int mode);

        [DllImport("winmm.dll", EntryPoint = "timeKillEvent")]
        private static extern int timeKillEvent(int id);
        #endregion

        #region Constructors

        static PrecisionTimer()
        {
            // Period defaults to the PeriodMin filled in here, so a failed call leaves a default
            // of 0.
            timeGetDevCaps(ref caps, Marshal.SizeOf(caps));
        }

        /// <summary>
        /// Initializes a new instance of the Timer class with the specified IContainer.
        /// </summary>
        /// <param name="container">The IContainer to add Timer to.</param>
        /// <remarks>Required for Windows.Forms Class Composition Designer support.</remarks>
        public PrecisionTimer(IContainer container)
        {
            // The container disposes the timer through Dispose(bool), which stops it.
            container.Add(this);
            InitializeComponent();
            Initialize();
        }

        public PrecisionTimer()
        {
            InitializeComponent();
            Initialize();
        }

        /// <summary>
        /// Stops a running native timer so Windows no longer calls into delegates being collected
        /// with this object.
        /// </summary>
        ~PrecisionTimer()
        {
            if (this.IsRunning)
                PrecisionTimer.timeKillEvent(this.id);
        }

        #endregion Constructors

        #region Public Events

        /// <summary>
        /// Occurs when the Timer has started;
        /// </summary>
        public event EventHandler Started;

        /// <summary>
        /// Occurs when the Timer has stopped;
        /// </summary>
        public event EventHandler Stopped;

        /// <summary>
        /// Occurs when the time period has elapsed.
        /// </summary>
        /// <remarks>Existing support.</remarks>
        public event EventHandler Tick;

        #endregion Public Events

        #region Properties

        /// <summary>
        /// When set, Tick is always queued to that object's thread with BeginInvoke, while Started
        /// and Stopped go through it only when InvokeRequired; when null, Tick runs on the
        /// multimedia timer thread.
        /// </summary>
        public ISynchronizeInvoke SynchronizingObject
        {
            get
            {
                CheckObjectDisposed();
                return this.synchronizingObject;
            }
            set
            {
                CheckObjectDisposed();
                this.synchronizingObject = value;
            }
        }

        public TimerMode Mode
        {
            get
            {
                CheckObjectDisposed();
                return this.mode;
            }
            set
            {
                CheckObjectDisposed();
                // Changing Mode, Period or Resolution while running restarts the timer, raising
                // Stopped then Started.
                this.mode = value;
                CheckRestart();
            }
        }

        public int Period
        {
            get
            {
                CheckObjectDisposed();
                return this.period;
            }
            set
            {
                // Values are milliseconds; negative values throw ArgumentOutOfRangeException and 0
                // is allowed.
                CheckObjectDisposed(value, "Period");
                this.period = value;
                CheckRestart();
            }
        }

        public int Resolution
        {
            get
            {
                CheckObjectDisposed();
                return this.resolution;
            }
            set
            {
                CheckObjectDisposed(value, "Resolution");
                this.resolution = value;
                CheckRestart();
            }
        }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Gets the timer capabilities.
        /// </summary>
        /// <value>The timer capabilities.</value>
        public static TimerCaps Capabilities
        {
            get { return caps; }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Disposes of the Timer.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls do nothing. This hides Component.Dispose, so only calls through a
            // PrecisionTimer reference land here; calls through IDisposable or a container go to
            // Dispose(bool).
            if (this.disposed)
                return;

            if (this.IsRunning)
                Stop();

            this.disposed = true;
        }

        /// <summary>
        /// Starts the event Timer.
        /// </summary>
        /// <remarks>Existing support.</remarks>
        public void Start()
        {
            CheckObjectDisposed();

            // Starting a running timer is ignored and raises no Started.
            if (IsRunning)
                return;

            //Event type = Periodic
            if (Mode == TimerMode.Periodic)
            {
                // (int)mode goes straight to timeSetEvent, so TimerMode values must equal the
                // native mode flags. A zero id, e.g. for a period the device cannot serve, makes
                // Start throw.
                id = timeSetEvent(period, resolution, periodicElapsed, 0, (int)mode);
            }
            else
            {
                id = timeSetEvent(period, resolution, oneShotElapsed, 0, (int)mode);
            }

            //启动成功
            if (id != 0)
            {
                IsRunning = true;
                // From another thread Started is queued to the synchronizing object; otherwise it
                // runs before Start returns.
                if (this.SynchronizingObject != null && this.SynchronizingObject.InvokeRequired)
                    this.SynchronizingObject.BeginInvoke(new TickRaisedEventHandler(StartedCallback), new object[] { EventArgs.Empty });
                else
                    StartedCallback(EventArgs.Empty);
            }
            else
                throw new PrecisionTimerException("Unable to start timer.");
        }


        /// <summary>
        /// Stops the timer.
        /// </summary>
        /// <remarks>Exsiting support.</remarks>
        public void Stop()
        {
            CheckObjectDisposed();
            if (this.IsRunning == false)
                return;

            // Ticks already queued with BeginInvoke can still arrive after Stop.
            timeKillEvent(id);
            this.IsRunning = false;
            if (this.SynchronizingObject != null && this.SynchronizingObject.InvokeRequired)
                this.SynchronizingObject.BeginInvoke(new TickRaisedEventHandler(StoppedCallback), new object[] { EventArgs.Empty });
            else
                StoppedCallback(EventArgs.Empty);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Initializes the timer.
        /// </summary>
        private void Initialize()
        {
            this.mode = TimerMode.Periodic;
            // Defaults: periodic, the shortest period the device allows, 1 ms resolution.
            this.period = Capabilities.PeriodMin;
            this.resolution = 1;
            this.IsRunning = false;
            this.periodicElapsed = new TimeProcEventHandler(PeriodicElapsedCallback);
            this.oneShotElapsed = new TimeProcEventHandler(OneShotElapsedCallback);
            this.tickRaised = new TickRaisedEventHandler(TickRaisedCallback);
        }

        /// <summary>
        /// Called by windows after the specified time has elapsed.
        /// </summary>
        private void PeriodicElapsedCallback(int id, int msg, int user, int param1, int param2)
        {
            //Check if we should syncronize the tick event
            if (synchronizingObject != null)
                synchronizingObject.BeginInvoke(this.tickRaised, new object[] { EventArgs.Empty });
            else
                TickRaisedCallback(EventArgs.Empty);
        }

        /// <summary>
        /// Called by Windows after specified time has elapsed.
        /// </summary>
        private void OneShotElapsedCallback(int id, int msg, int user, int param1, int param2)
        {
            //Check if we should syncronize the tick event
            if (synchronizingObject != null)
            {
                // Tick is only queued here, so IsRunning turns false before the queued Tick is
                // handled.
                synchronizingObject.BeginInvoke(this.tickRaised, new object[] { EventArgs.Empty });
                Stop();
            }
            else
            {
                TickRaisedCallback(EventArgs.Empty);
                // Stop runs on the timer callback thread after Tick returns, which lets the timer
                // be started again.
                Stop();
            }
        }

        /// <summary>
        /// Checks if the timer has been disposed or not.
        /// </summary>
        private void CheckObjectDisposed()
        {
            if (this.disposed)
                throw new ObjectDisposedException("PrecisionTimer");
        }

        private void CheckObjectDisposed(int value, string propertyName)
        {
            if (this.disposed)
                throw new ObjectDisposedException("PrecisionTimer");

            if (value < 0)
                throw new ArgumentOutOfRangeException(propertyName, value, string.Format("Timer {0} out of range.", propertyName));
        }

        /// <summary>
        /// Restarts the timer.
        /// </summary>
        private void CheckRestart()
        {
            // A stopped timer only stores the new value; it takes effect on the next Start.
            if (this.IsRunning)
            {
                Stop();
                Start();
            }
        }
        #endregion Private Methods

        #region Event Invokation

        private void StartedCallback(EventArgs e)
        {
            if (this.Started != null)
                this.Started(this, e);
        }

        private void StoppedCallback(EventArgs e)
        {
            if (this.Stopped != null)
                this.Stopped(this, e);
        }

        private void TickRaisedCallback(EventArgs e)
        {
            if (this.Tick != null)
                this.Tick(this, e);
        }

        #endregion

        #region private code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposing through IDisposable or a container stops the multimedia timer, as
            // Dispose() does.
            if (disposing && this.IsRunning)
            {
                Stop();
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        #region Windows Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
        #endregion
    }
}
