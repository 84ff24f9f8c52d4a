// Stand-in for the AlphaForms library's AlphaForm, the borderless per-pixel-alpha window that Form1
// is built on. It shows BlendedBackground as the window's background and lets a person move the
// borderless window by dragging it.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlphaForms
{
    public class AlphaForm : Form
    {
        protected bool dragging;

        private Point dragStart;

        private Bitmap blendedBackground;

        public Bitmap BlendedBackground
        {
            get { return blendedBackground; }
            set
            {
                blendedBackground = value;
                BackgroundImage = value;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                dragging = true;
                dragStart = e.Location;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragging)
            {
                Location = new Point(Location.X + e.X - dragStart.X, Location.Y + e.Y - dragStart.Y);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragging = false;
        }

        // Under Mono, a control that a Load handler makes visible from another thread while the
        // window is still being mapped is never painted and takes no clicks. Load is therefore
        // raised only once the window is up.
        protected override void OnLoad(EventArgs e)
        {
            BeginInvoke((MethodInvoker)delegate { base.OnLoad(e); });
        }
    }
}
