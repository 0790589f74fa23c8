/*
 * Shows text messages one after another as a tool tip on TargetControl, placed at this label's
 * location just below its bottom edge. Show displays a message at once when nothing is showing and
 * the queue is empty; otherwise it appends the message to textContainer, unless an identical text
 * is already waiting. A one-shot timer ends each showing, and its handler clears isShowing, raises
 * StateChanged(false) and shows the next queued message. ShowBalloonMsg raises StateChanged(true)
 * each time a message goes up, so listeners see a true/false pair per message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows.Forms;

namespace Net.UI.Text
{
    public class BalloonInformation : Label
    {
        /// <summary>
        /// Milliseconds a message stays up; 1500 ms less when more messages are waiting behind it.
        /// </summary>
        private const int SHOWN_INTERVAL = 3000;

        #region Inner Class

        public delegate void ToolTipShowCallBack(Control targetObject, ToolTip toolTip, string text, int x, int y, int interval);

        #endregion

        #region Variable


        private ToolTip toolTip;
        /// <summary>
        /// True from the moment a message is shown until its timer elapses.
        /// </summary>
        private bool isShowing;
        /// <summary>
        /// Pending messages in arrival order; the head is removed only after it has been shown, and
        /// Show and the timer handler lock on the list itself.
        /// </summary>
        private List<String> textContainer;

        private int shownInterval;
        private string shownText; 
        private System.Timers.Timer timer; 

        #endregion

        #region Constructor

        public BalloonInformation()
        {
            this.InitializeInheritor();
        }

        #endregion

        #region Public Method

        public void Show(string text)
        {
            if (!this.isShowing && this.textContainer.Count <= 0)
            {
                this.ShowBalloonMsg(text);
            }
            else
            {
                lock (this.textContainer)
                {
                    // Duplicates are checked only against waiting texts, so a text equal to the
                    // one now on screen can be queued and shown again.
                    if (!this.CheckRedundance(text))
                    {
                        this.textContainer.Add(text);
                    }
                }
            }
        } 

        #endregion

        #region Property 

        [Description("選擇要顯示的目標控制項。"), Category("Valnotia")]
        public Control TargetControl { get; set; }

        [Description("決定顯示在工具提示上的圖示。"), Category("Valnotia")]
        public ToolTipIcon ToolTipIcon
        {
            get
            {
                return this.toolTip.ToolTipIcon;
            }
            set
            {
                this.toolTip.ToolTipIcon = value;
            }
        }

        [Description("決定顯示的時間。"), Category("Valnotia")]
        public int ShownInterval
        {
            get
            {
                return this.shownInterval;
            }
            // ShowBalloonMsg recomputes shownInterval on every show, so a value set here is
            // replaced by the next message.
            set
            {
                this.shownInterval = value;
            }
        } 
        #endregion

        #region Event

        [Description("發生在氣泡訊息狀態改變時。"), Category("Valnotia")]
        public event StateChangedEventHandler StateChanged;
        public delegate void StateChangedEventHandler(Boolean isStart); 

        #endregion

        #region Private UI Mehod

        //Initialize Varible and UI.
        private void InitializeInheritor()
        {
            this.toolTip = new ToolTip();
            this.toolTip.ToolTipIcon = ToolTipIcon.Info;
            // No initial delay and no animation or fading, so the tip appears as soon as Show is
            // called on it.
            this.toolTip.InitialDelay = 0;
            this.toolTip.ReshowDelay = 100;
            this.toolTip.ShowAlways = false;
            this.toolTip.IsBalloon = false;
            this.toolTip.UseAnimation = false;
            this.toolTip.UseFading = false;

            this.textContainer = new List<string>();

            this.timer = new System.Timers.Timer();
            // AutoReset false makes the timer fire once per message; ShowBalloonMsg restarts it
            // for each one.
            this.timer.AutoReset = false;
            this.timer.Interval = BalloonInformation.SHOWN_INTERVAL;
            this.timer.Elapsed += this.OnTimerElapsed;
            // Elapsed runs on a thread-pool thread unless SynchronizingObject is non-null, in
            // which case it is marshalled to that object's thread.
            this.timer.SynchronizingObject = this.TargetControl; 
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.timer.Dispose();
                this.toolTip.Dispose();
            }
            base.Dispose(disposing);
        }

        //Change Method
        private void ShowBalloonMsg(string text)
        {
            // Without a target nothing is shown, isShowing stays false and the timer is not
            // started, so the text is dropped.
            if (this.TargetControl == null)
            {
                return;
            }

            // From the timer handler the shown text is still at index 0, so Count > 1 means others
            // wait behind it: with three queued, the first stays up 1500 ms. From Show the queue
            // is empty and the full 3000 ms applies.
            this.shownInterval = this.textContainer.Count > 1 ? BalloonInformation.SHOWN_INTERVAL - 1500 : BalloonInformation.SHOWN_INTERVAL;
            this.shownText = this.CreateShownText(text);

            // The tip goes at the label's Location plus its Height, in TargetControl's client
            // coordinates.
            ToolTipShow(this.TargetControl, this.toolTip, this.shownText, this.Location.X, this.Location.Y + this.Height, this.shownInterval);

            this.isShowing = true;
            this.StateChangedCallback(isShowing);
            this.timer.Interval = this.shownInterval;
            this.timer.Start();
        }

        private static void ToolTipShow(Control targetObject, ToolTip toolTip, string text, int x, int y, int interval)
        {
            if (targetObject == null || toolTip == null)
            {
                return;
            }

            // Any exception from invoking or showing is swallowed, so the caller still marks the
            // message as showing and starts the timer.
            try
            { 

                // Invoke runs this same method again on the target's thread, where InvokeRequired
                // is false and the else branch shows the tip.
                if (targetObject.InvokeRequired)
                { 

                    ToolTipShowCallBack c = new ToolTipShowCallBack(ToolTipShow);
                    targetObject.Invoke(c, new Object[] { targetObject, toolTip, text, x, y, interval }); 
                }
                else
                {
                    // RemoveAll clears any tip still up before the new one is shown.
                    toolTip.RemoveAll();
                    toolTip.Show(text, targetObject, x, y, interval);
                }
            }
            catch
            {
            }
        }

        private string CreateShownText(string text)
        {
            // With an icon set, the text gets a trailing " \n ", e.g. "Saved" becomes "Saved \n ";
            // with ToolTipIcon.None it is shown as given.
            return string.Format(this.toolTip.ToolTipIcon == ToolTipIcon.None ? "{0}" : "{0} \n ", text);
        }

        /// <summary>
        /// Exact, case-sensitive comparison against every waiting text; Show calls it under the
        /// list lock.
        /// </summary>
        private Boolean CheckRedundance(string text)
        {
            Boolean isFound = false;
            for (int i = 0; i < this.textContainer.Count; ++i)
            {
                if (string.Equals(this.textContainer[i], text))
                {
                    isFound = true;
                    break;
                }
            }
            return isFound;
        }

        private void StateChangedCallback(Boolean isStart)
        {
            if (this.StateChanged != null)
            {
                this.StateChanged(isStart);
            }
        }


        #endregion

        #region Event Handler

        private void OnTimerElapsed(Object sender, EventArgs args)
        {
            // Cleared before the next message is shown, so StateChanged(false) here comes before
            // that message's StateChanged(true).
            this.isShowing = false;
            this.StateChangedCallback(isShowing);



            if (this.textContainer.Count > 0)
            {
                this.ShowBalloonMsg(this.textContainer[0]);
                // Show adds to the list on the UI thread under this lock. It is not held while
                // the tip is shown, which waits for that thread.
                lock (this.textContainer)
                {
                    // Removed only after ShowBalloonMsg, so that the Count check there still
                    // counts the message being shown.
                    this.textContainer.RemoveAt(0);
                }
            }
        }

        #endregion
    }
}
