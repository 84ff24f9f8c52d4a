// Stand-in for the NewProgressBar library's ProgressBarWithTransparentLabel: a progress bar with a
// label drawn over it, in a colour for each state. Mono has no taskbar progress, so ShowInTaskbar
// and ContainerControl are kept and not used further.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NewProgressBar
{
    public class ProgressBarWithTransparentLabel : Control
    {
        public enum ProgressBarState
        {
            Normal,
            Pause,
            Error
        }

        private string label = "";

        private double minimum, maximum = 100, value;

        private ProgressBarState state = ProgressBarState.Normal;

        public ProgressBarWithTransparentLabel()
        {
            DoubleBuffered = true;
        }

        public string Label
        {
            get { return label; }
            set { label = value; Changed(); }
        }

        public double SetValue
        {
            get { return value; }
            set { this.value = value; Changed(); }
        }

        public double Minimum
        {
            get { return minimum; }
            set { minimum = value; Changed(); }
        }

        public double Maximum
        {
            get { return maximum; }
            set { maximum = value; Changed(); }
        }

        public ProgressBarState State
        {
            get { return state; }
            set { state = value; Changed(); }
        }

        public bool ShowInTaskbar { get; set; }

        public Form ContainerControl { get; set; }

        // Form1 sets these from worker threads too, so the repaint is handed to the control's thread.
        private void Changed()
        {
            if (IsHandleCreated)
            {
                BeginInvoke((MethodInvoker)Invalidate);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            double range = maximum - minimum;
            double part = range > 0 ? Math.Max(0, Math.Min(1, (value - minimum) / range)) : 0;
            Color fill = state == ProgressBarState.Error ? Color.IndianRed
                : state == ProgressBarState.Pause ? Color.Goldenrod : Color.MediumSeaGreen;
            using (Brush brush = new SolidBrush(fill))
            {
                e.Graphics.FillRectangle(brush, 0, 0, (int)(Width * part), Height);
            }
            TextRenderer.DrawText(e.Graphics, label, Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
        }
    }
}
