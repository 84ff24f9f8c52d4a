using System;
using System.Windows.Forms;

namespace Patcher
{
    public static class ControlExtensions
    {
        /// <summary>
        /// Runs the action on the control's thread: through Invoke when called from another
        /// thread, else at once.
        /// </summary>
        public static void PerformSafely(this Control target, Action action)
        {
            if (target.InvokeRequired)
            {
                target.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
