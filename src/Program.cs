using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Patcher
{
    static class Program
    {
        /// <summary>
        /// Reads VERSION.CFG (version, CRLF, language) as Form1 writes it, then opens the launcher.
        /// An optional first argument replaces the update config address.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string szConfigFile = Directory.GetCurrentDirectory() + "\\VERSION.CFG";
            if (File.Exists(szConfigFile))
            {
                string[] lines = File.ReadAllText(szConfigFile).Split(new string[] { "\r\n" }, StringSplitOptions.None);
                Form1.dwClientVer = Convert.ToInt32(lines[0]);
                Form1.szClientLang = lines[1];
            }
            else
            {
                Form1.bNoCFG = true;
                Form1.CultureLang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                Form1.szClientLang = Form1.CultureLang == "en" ? "en" : "th";
            }
            if (args.Length > 0)
            {
                Form1.szUpdateConfigURL = args[0];
            }

            Application.EnableVisualStyles();
            Application.Run(new Form1(false));
        }
    }
}
