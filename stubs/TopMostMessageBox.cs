// Stand-in for the TopMostMessageBox library: a message box that stays above other windows.
using System.Windows.Forms;

namespace TopMostMessageBox
{
    public static class TopMostMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            using (Form topmost = new Form { TopMost = true })
            {
                return MessageBox.Show(topmost, text, caption, buttons);
            }
        }
    }
}
