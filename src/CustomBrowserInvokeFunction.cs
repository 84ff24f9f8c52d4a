using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Patcher
{
    /// <summary>
    /// Set as webBrowser1.ObjectForScripting, so that the notice page's script can call the
    /// launcher through window.external.
    /// </summary>
    [ComVisible(true)]
    public class CustomBrowserInvokeFunction
    {
        public void RunGameFB(string szAuthKey)
        {
            Application.OpenForms.OfType<Form1>().First().RunGameFB(szAuthKey);
        }
    }
}
