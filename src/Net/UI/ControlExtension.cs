using System;
using System.Windows.Forms;

namespace Net.UI
{
    public static class ControlExtension
    {
        /// <summary>
        /// Runs the action on the control's thread, invoking when called from another thread.
        /// </summary>
        public static void CrossThreadAction(this Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
