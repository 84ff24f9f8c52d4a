/*
 * Shows the options window for two tasks. One button checks the music add-on files under data\WBM
 * against a list fetched from the server, then passes the missing ones to the owning Form1's
 * download queue. Two radio buttons choose "en" or "th" and save the choice to VERSION.CFG. The
 * check runs in a BackgroundWorker whose progress and completion handlers update label2 and
 * button1 on the UI thread. The dialog depends on its Owner being a Form1 and on Form1's static
 * language and version fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Patcher
{
    /// <summary>
    /// The options window that Form1's options button opens: the music add-on download and the
    /// language choice.
    /// </summary>
    public class ConfigDialog : Form
    {
        #region System generated Member Declarations

        private Label label1;

        private Button button1;

        /// <summary>
        /// Status line for the add-on check: progress, failure or completion.
        /// </summary>
        private Label label2;

        private GroupBox groupBox1;

        private Label label3;

        private RadioButton radioButton1;

        private RadioButton radioButton2;

        /// <summary>
        /// Hidden until a language choice has been saved.
        /// </summary>
        private Label label4;

        #endregion System generated Member Declarations

        public ConfigDialog()
        {
            // Must run first: it wires the CheckedChanged handlers and creates the controls that
            // the next lines set.
            InitializeComponent();
            // Texts are set once, from the language already loaded, so choosing another language
            // does not re-translate this dialog.
            this.Text = Lang.Text("OPTIONS_TITLE");
            label1.Text = Lang.Text("OPTIONS_MUSICDL_DESC");
            button1.Text = Lang.Text("DOWNLOADING_LABEL");
            groupBox1.Text = Lang.Text("OPTIONS_LANGTAB_TITLE");
            label3.Text = Lang.Text("OPTIONS_LANGTAB_DESC");
            label4.Text = Lang.Text("OPTIONS_LANG_SAVEDESC");
            // Setting Checked raises radioButton_CheckedChanged, but for "en" or "th" the derived
            // language equals szClientLang, so opening the dialog does not rewrite VERSION.CFG.
            radioButton1.Checked = Form1.szClientLang != "en";
            radioButton2.Checked = Form1.szClientLang == "en";
        }

        // Fetches the add-on list (name,size a line), checks data\WBM against it off the UI thread,
        // and hands what is missing to the owner's download.
        private void button1_Click(object sender, EventArgs e)
        {
            // Kept off until RunWorkerCompleted, so a second click cannot start a second check
            // alongside the first.
            button1.Enabled = false;
            BackgroundWorker bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.DoWork += new DoWorkEventHandler(
            delegate (object o, DoWorkEventArgs args)
            {
                WebClient wc = new WebClient();
                // Skips caches so an updated list on the server is seen at once.
                wc.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                // Trim drops a trailing newline, so no empty last line is split off; "\r?\n"
                // accepts CRLF and LF alike, e.g. "a,10\r\nb,20\n" gives two lines.
                string[] lines = Regex.Split(wc.DownloadString(Form1.szWBMDownloadURL + "WBMList.txt").Trim(), "\r?\n");
                List<string> missing = new List<string>();
                for (int i = 0; i < lines.Length; i++)
                {
                    string[] parts = Regex.Split(lines[i], ",");
                    FileInfo curFile = new FileInfo(Directory.GetCurrentDirectory() + "\\data\\WBM\\" + parts[0]);
                    // A file counts as missing when absent or of another size; a line without a
                    // comma or with a non-numeric size throws, which ends the work with args.Error
                    // set.
                    if (!curFile.Exists || curFile.Length != Convert.ToInt64(parts[1]))
                    {
                        missing.Add(parts[0]);
                    }
                    // Reports a count such as "3/10" after each line; ProgressChanged shows it on
                    // the UI thread.
                    bw.ReportProgress(0, (i + 1) + "/" + lines.Length);
                }
                args.Result = missing;
            });
            bw.ProgressChanged += new ProgressChangedEventHandler(
            delegate (object o, ProgressChangedEventArgs args)
            {
                label2.Text = Lang.Text("OPTIONS_MUSICDL_CHECKING") + " " + args.UserState;
            });
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
            delegate (object o, RunWorkerCompletedEventArgs args)
            {
                button1.Enabled = true;
                // Any exception in DoWork, whether a network or parse failure, lands here, and
                // reading args.Result would rethrow it, so the handler returns first.
                if (args.Error != null)
                {
                    label2.Text = Lang.Text("OPTIONS_MUSICDL_CHECKING_FAIL");
                    return;
                }
                List<string> missing = (List<string>)args.Result;
                if (missing.Count == 0)
                {
                    label2.Text = Lang.Text("OPTIONS_MUSICDL_CHECKING_COMPLETE");
                    return;
                }
                // The cast needs the dialog to have been shown with a Form1 as owner.
                Form1 owner = (Form1)this.Owner;
                // Emptied first so the queue holds only this check's files.
                owner.szPackageFileList.Clear();
                foreach (string szFileName in missing)
                {
                    owner.szPackageFileList.Enqueue(szFileName);
                }
                owner.DoABMFileDownloadTask();
                this.Close();
            });
            bw.RunWorkerAsync();
        }

        // Saves the choice in VERSION.CFG as Form1 writes it; the next start reads it.
        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            string szLang = radioButton2.Checked ? "en" : "th";
            // Switching raises CheckedChanged on both buttons; only the newly checked one gets
            // past this, so the file is written once per change.
            if (!((RadioButton)sender).Checked || szLang == Form1.szClientLang)
            {
                return;
            }
            Form1.szClientLang = szLang;
            // Overwrites the whole file with version, CRLF, language, the two lines Program.Main
            // reads back.
            StreamWriter writeCFG = new StreamWriter(Directory.GetCurrentDirectory() + "\\VERSION.CFG");
            writeCFG.Write(Form1.dwClientVer.ToString() + "\r\n" + Form1.szClientLang);
            writeCFG.Close();
            label4.Visible = true;
        }

        #region System generated

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(360, 48);
            this.label1.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(12, 66);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(120, 24);
            this.button1.TabIndex = 1;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(12, 96);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(360, 32);
            this.label2.TabIndex = 2;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.radioButton1);
            this.groupBox1.Controls.Add(this.radioButton2);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Location = new System.Drawing.Point(12, 134);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(360, 130);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 18);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(344, 32);
            this.label3.TabIndex = 0;
            // 
            // radioButton1
            // 
            this.radioButton1.Location = new System.Drawing.Point(8, 54);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(120, 24);
            this.radioButton1.TabIndex = 1;
            this.radioButton1.Text = "ภาษาไทย";
            this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButton2
            // 
            this.radioButton2.Location = new System.Drawing.Point(136, 54);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(120, 24);
            this.radioButton2.TabIndex = 2;
            this.radioButton2.Text = "English";
            this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(8, 82);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(344, 40);
            this.label4.TabIndex = 3;
            this.label4.Visible = false;
            // 
            // ConfigDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 276);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion System generated
    }
}
