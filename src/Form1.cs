/*
 * Runs a launcher window that fetches a JSON update configuration, then decides between a launcher
 * self-update, a chain of incremental patch archives, or a file-by-file package check against a
 * gzip list, and finally enables the start button. Form1_Load starts init on a thread-pool
 * delegate, init calls RunPatch, and RunPatch calls GetUpdateConfig, whose completion runs
 * DoPatchUpdateJSONTask. That task either queues patch zips through downloadFile and DownloadFile,
 * extracting each with UnzipAllToCurrentDirectory as it lands, or hands off to
 * DoPackageFileCheckTask. Every path ends in DoAllCompleteEvent, which can chain a CRCCheck pass
 * on first install or start the countdown that launches a self-updater. Versions, base URLs,
 * queues, the shared retry counter and the dwFirstInstall stage all live in fields that these
 * asynchronous callbacks read and change in turn, and UI changes go through Invoke because most of
 * the work runs off the UI thread.
 */
using AlphaForms;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NewProgressBar;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using TopMostMessageBox;
using Patcher.Properties;
using Ini;
using System.Globalization;
using ICSharpCode.SharpZipLib.Zip;
using System.Runtime.CompilerServices;

namespace Patcher
{
    public class Form1 : AlphaForm
    {
        #region Custom Member Declarations

        /// <summary>
        /// Called with the local file name after each file in a download batch finishes and before
        /// that file leaves the queue. The patch flow uses it to extract each archive straight
        /// after its download.
        /// </summary>
        public delegate void DownloadOneFileCompleteEvent(string szFileName);

        /// <summary>
        /// Called once, when DownloadFile finds the shared queue empty.
        /// </summary>
        public delegate void DownloadTaskCompleteEvent();

        /// <summary>
        /// Called from the extraction worker's completion handler, only when extraction raised no
        /// error.
        /// </summary>
        public delegate void UnZipTaskCompleteEvent();

        /// <summary>
        /// Client language code. It is appended to the update-config request and the notice page
        /// query, shown upper-cased in the title label, and written as the second line of
        /// VERSION.CFG.
        /// </summary>
        public static string szClientLang;

        /// <summary>
        /// Running launcher version, parsed with System.Version and compared with PATCHERVERSION
        /// from the config. For example, "1.04" against "1.05" compares as -1, which triggers the
        /// launcher download.
        /// </summary>
        public static string szVersion = "1.04";

        public static string TextTitle = "WIA Launcher Ver " + szVersion;

        /// <summary>
        /// Gates the start, repair and options buttons. It is set true only at the end of
        /// DoAllCompleteEvent and cleared whenever a patch, repair, game start or extra download
        /// begins.
        /// </summary>
        public static bool bStartButtonState = false;

        public static string CultureLang;

        public static string PatcherLang;

        /// <summary>
        /// When true, DoPackageFileCheckTask goes straight to completion and the repair button
        /// stays inert. It is set by the constructor and by any PACKAGEUSE value other than true.
        /// </summary>
        public static bool bNoPackageUpdate = false;

        /// <summary>
        /// Comes from the config's SERVICE key. False leaves the launcher in the maintenance state
        /// with the start button disabled.
        /// </summary>
        public static bool bService = false;

        /// <summary>
        /// Installed client version, where 0 means nothing is installed yet. It raises the
        /// free-space threshold and selects the first-install path. It is updated after each
        /// applied patch archive and whenever package entries are processed.
        /// </summary>
        public static int dwClientVer = 0;

        /// <summary>
        /// Decompressed package list text, kept so CRCCheck can re-verify files without downloading
        /// it again. Lines are split on CRLF. The first line carries the version in its second
        /// comma field, and each later line holds path, size, hex CRC and a flag.
        /// </summary>
        public static string Pkglistdata = null;

        public static bool bNoCFG = false;

        /// <summary>
        /// Set once the flow reaches a final state, either patch complete or maintenance.
        /// </summary>
        public static bool bAllComplete = false;

        /// <summary>
        /// The two halves of each progress bar's label. ProgBarA and ProgBarB join them with a
        /// space.
        /// </summary>
        private string szProgAText1, szProgAText2, szProgBText1, szProgBText2;

        /// <summary>
        /// UTC ticks at the last speed-label refresh, used to throttle refreshes to every half
        /// second.
        /// </summary>
        private long dwStartTick;

        /// <summary>
        /// Number of half-second refreshes since the current file started downloading. The speed
        /// estimate is derived from it.
        /// </summary>
        private int dwElapsed;

        /// <summary>
        /// Last percentage shown on progressBar1. Downloads, extraction and CRC checking all write
        /// it.
        /// </summary>
        private int dwPGB1;

        /// <summary>
        /// dwFirstInstall works as a stage: 1 means a full package install is under way, and 2
        /// means the post-install or repair CRC verification has begun. dwRetryCount is shared by
        /// config, package-list and file download retries.
        /// </summary>
        private int dwServerVer, dwFirstInstall, dwRetryCount;

        /// <summary>
        /// Launcher version the server expects. The self-update comparison needs it, so
        /// PATCHERVERSION must be present in the config.
        /// </summary>
        private string szPatcherVer;

        /// <summary>
        /// Seconds left before SelfUpdate.exe starts. timer1 decrements it once per second.
        /// </summary>
        private int timeout;

        /// <summary>
        /// Most recent free-space reading in bytes. It is -1 when no ready drive matched, which
        /// falls below every threshold used here.
        /// </summary>
        private long lFreeSpace;

        /// <summary>
        /// Set once the user confirms exit. The download progress handler then stops touching the
        /// UI.
        /// </summary>
        public bool bIsBeingExit;

        /// <summary>
        /// Prefix of patch archive names. Its length is also used to cut the version back out of a
        /// downloaded file name.
        /// </summary>
        private string szGameCode = "WIA";

        /// <summary>
        /// Registry location whose VERSION value records the installed client version.
        /// </summary>
        public static string szRegistryKey = "HKEY_CURRENT_USER\\Software\\WIA";

        /// <summary>
        /// Base of the update-config request. The client language code is appended as the lang
        /// value.
        /// </summary>
        public static string szUpdateConfigURL = "https://wia.launcher.example/wiapatch/UpdateConfig.php?lang=";

        /// <summary>
        /// Command-line argument passed to the game executable on a normal start. A T3HASH key in
        /// the config replaces it.
        /// </summary>
        public static string szT3Hash = "WORLD_IN_AUDITION_GAME";

        /// <summary>
        /// Base URL for DoABMFileDownloadTask. The files it fetches are stored under data\WBM.
        /// </summary>
        public static string szWBMDownloadURL = "http://wia.launcher.example:12500/Data/";

        /// <summary>
        /// Base of the notice page. The patchver and lang query values are appended to it.
        /// </summary>
        private string szNoticeURL = "http://wia.launcher.example/th/GameLauncher/";

        /// <summary>
        /// Holds whichever base URL was swapped out while retries alternate between mirrors.
        /// </summary>
        public static string szPATHURLtmp;

        /// <summary>
        /// Active base for patch, launcher and package downloads. Retries may swap it with
        /// szPATHURL2.
        /// </summary>
        public static string szPATHURL;

        /// <summary>
        /// Initial base URL, copied into szPATHURL by RunPatch.
        /// </summary>
        public static string szPATHURL1;

        /// <summary>
        /// Alternate mirror taken from the config's URL2 key.
        /// </summary>
        public static string szPATHURL2;

        /// <summary>
        /// The INI path is resolved against the current directory at construction time.
        /// </summary>
        private Ini.IniFile ini = new Ini.IniFile(Directory.GetCurrentDirectory() + "\\Config.ini");

        //Update Config;
        private string JSONUpdateConfig;

        /// <summary>
        /// Package list path relative to szPATHURL. Its content is gzip-compressed.
        /// </summary>
        private const string szPackageURL = "package/PackageInfo.ini";

        /// <summary>
        /// Prefix added to every package entry queued for download, so those files are fetched from
        /// package/ under the base URL.
        /// </summary>
        public static string szPackageFile = "package/";

        /// <summary>
        /// Auto-reset signal that UnzipAllToCurrentDirectory waits on. Each Set releases exactly
        /// one wait, so every extraction blocks its caller until that extraction's completion
        /// handler has run.
        /// </summary>
        AutoResetEvent UnZipDoneEvent = new AutoResetEvent(false);

        /// <summary>
        /// Options dialog, reused until it has been disposed.
        /// </summary>
        ConfigDialog config;
        //Update Config;

        private Queue<string> _downloadUrls = new Queue<string>();

        /// <summary>
        /// Patch archive names between the client and server versions, queued in ascending version
        /// order.
        /// </summary>
        private Queue<string> szPatchFileList = new Queue<string>();

        /// <summary>
        /// Package entry paths to download. The same queue is reused for the launcher zip and for
        /// DoABMFileDownloadTask.
        /// </summary>
        public Queue<string> szPackageFileList = new Queue<string>();

        /// <summary>
        /// Version numbers, as strings, for which the server offers patch archives.
        /// </summary>
        private IList<string> PatchList;

        /// <summary>
        /// Unit names indexed by the power of 1024 that SizeSuffix computes.
        /// </summary>
        private static readonly string[] SizeSuffixes =
            { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        /// <summary>
        /// filecount is the size of the current batch. downloaded is the 1-based position of the
        /// file in progress and is rolled back before each retry.
        /// </summary>
        private int filecount, downloaded;

        /// <summary>
        /// Makes sure the document mouse-move handler is attached only once.
        /// </summary>
        private bool IsAssigned;

        #endregion Custom Member Declarations

        #region System generated Member Declarations

        private System.ComponentModel.IContainer components;

        private WebBrowser webBrowser1;

        private PictureBox pictureBox1;

        private PictureBox pictureBox2;

        private ProgressBarWithTransparentLabel progressBar1;

        private ProgressBarWithTransparentLabel progressBar2;

        private Label label6;

        private Label label7;

        private Label label8;

        /// <summary>
        /// One-second WinForms timer that drives the self-update restart countdown.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private PictureBox pictureBox5;
        private PictureBox pictureBox3;

        #endregion System generated Member Declarations

        private class State
        {
            public CultureInfo Result { get; set; }
        }

        #region Custom Functions

        /// <summary>
        /// Reads the whole file into memory and returns its CRC32 as a signed int. Callers compare
        /// key.ToString("X") with the list's hex text. If the file cannot be opened because of an
        /// IOException, the bar is paused and the user is asked: Yes retries the open and No
        /// requests exit and returns 0.
        /// </summary>
        private int NewAuditionGenerateHash(string szFileName)
        {
            FileStream fs = null;

            int convResult = 0;
            while (true)
            {
                try
                {
                    fs = File.OpenRead(szFileName);
                }
                catch (IOException)
                {
                    progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Pause;
                    if (MessageBox.Show(Lang.Text("CRC_ERR_MAKHASH", szFileName), "File is open in another program",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly) == DialogResult.No)
                    {
                        Application.Exit();
                        return convResult;
                    }
                    progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Normal;
                    continue;
                }
                break;
            }
            var data = new byte[fs.Length];
            fs.Read(data, 0, data.Length);
            fs.Close();
            // The cast keeps the bit pattern. A CRC of 0x9ABCDEF0 becomes a negative int, yet
            // ToString("X") still prints "9ABCDEF0", so the comparison works on the unsigned hex
            // form, upper-case and without leading zeros.
            convResult = (int)CRC32.ParallelCRC.Compute(data);
            data = null;
            return convResult;
        }

        /// <summary>
        /// Matches a drive by exact Name, such as "C:\", which is the form Path.GetPathRoot returns
        /// for a local path. Returns -1 when no ready drive matches.
        /// </summary>
        private long GetTotalFreeSpace(string driveName)
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady && drive.Name == driveName)
                {
                    return drive.TotalFreeSpace;
                }
            }
            return -1;
        }

        /// <summary>
        /// Lang.init has to run first because init uses Lang.Text immediately. BeginInvoke runs
        /// init on a thread-pool thread so the network work never blocks the UI thread.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            Lang.init();
            MethodInvoker initInvoker = init;
            initInvoker.BeginInvoke(null, initInvoker);
        }
        /// <summary>
        /// Runs off the UI thread, so control changes go through Invoke. A zero client version
        /// marks a first install (dwFirstInstall = 1) and demands 4294967296 bytes (4 GiB) free or
        /// ends with an error. Otherwise 209715200 bytes (200 MiB) is only a warning threshold.
        /// </summary>
        private void init()
        {
            this.Invoke((MethodInvoker)delegate
            {
                ProgBarA(3, Lang.Text("CHECKING_PATCH"));
                this.Text = TextTitle;
                pictureBox1.Visible = true;
                pictureBox2.Visible = true;
                pictureBox5.Visible = true;
                label6.Visible = true;
                label7.Visible = true;
                label8.Visible = true;
                progressBar1.Visible = true;
                progressBar2.Visible = true;
            });

            this.Invoke((MethodInvoker)delegate
            {
                if (dwClientVer != 0)
                {
                    label6.Text = Lang.Text("TITLE_TEXT", szVersion, dwClientVer.ToString(), szClientLang.ToUpper());
                }
                else
                {
                    label6.Text = Lang.Text("TITLE_INSTALL_TEXT", szVersion, dwClientVer.ToString(), szClientLang.ToUpper());
                    dwFirstInstall = 1;
                }
            });

            if (dwClientVer == 0)
            {
                lFreeSpace = GetTotalFreeSpace(Path.GetPathRoot(Environment.CurrentDirectory));
                if (lFreeSpace < 4294967296)
                {
                    MessageBox.Show(Lang.Text("DRIVE_SPACE_NOT_ENOUGH1", Path.GetPathRoot(Environment.CurrentDirectory)),
                        "Drive space not enough.", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    Application.Exit();
                }
            }
            else
            {
                lFreeSpace = GetTotalFreeSpace(Path.GetPathRoot(Environment.CurrentDirectory));
                if (lFreeSpace < 209715200)
                {
                    MessageBox.Show(Lang.Text("DRIVE_SPACE_NOT_ENOUGH2", Path.GetPathRoot(Environment.CurrentDirectory)),
                        "Drive space not enough.", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
            }
            RunPatch();
        }

        /// <summary>
        /// Uses a cheap bracket test before parsing, after trimming whitespace. For example, "
        /// {\"A\":1} " is parsed and accepted, while "abc" is rejected without any parse. Parse
        /// failures are written to the console and return false.
        /// </summary>
        private bool IsValidJson(string strInput)
        {
            strInput = strInput.Trim();
            if ((strInput.StartsWith("{") && strInput.EndsWith("}")) || //For object
            (strInput.StartsWith("[") && strInput.EndsWith("]"))) //For array
            {
                try
                {
                    JToken.Parse(strInput);
                    return true;
                }
                catch (JsonReaderException jex)
                {
                    //Exception in parsing json
                    Console.WriteLine(jex.Message);
                    return false;
                }
                catch (Exception ex) //some other exception
                {
                    Console.WriteLine(ex.ToString());
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Parses the config on a BackgroundWorker. Each key overrides its field only when
        /// JsonExtensions.IsNullOrEmpty reports it present, so absent keys leave the built-in
        /// defaults. The completion handler then picks maintenance, self-update, incremental
        /// patches or a package check.
        /// </summary>
        private void DoPatchUpdateJSONTask()
        {
            BackgroundWorker bw = new BackgroundWorker();

            // this allows our worker to be cancelled
            bw.WorkerSupportsCancellation = true;

            // what to do in the background thread
            bw.DoWork += new DoWorkEventHandler(
            delegate (object o, DoWorkEventArgs args)
            {
                if (!this.IsValidJson(JSONUpdateConfig))
                {
                    // Cancelling routes the completion handler into the invalid-JSON branch, which
                    // shows the notice page and an error but does not retry.
                    args.Cancel = true;
                    return;
                }
                dynamic array = JsonConvert.DeserializeObject(JSONUpdateConfig);
                //Service Section
                if (!JsonExtensions.IsNullOrEmpty((JToken)array.SERVICE))
                {
                    bService = array.SERVICE;
                }
                //Game Code Section
                if (!JsonExtensions.IsNullOrEmpty((JToken)array.GAMECODE))
                {
                    szGameCode = array.GAMECODE;
                }
                //Notice URL                
                if (!JsonExtensions.IsNullOrEmpty((JToken)array.NOTICEURL))
                {
                    szNoticeURL = array.NOTICEURL;
                }
                //WBM URL
                if (!JsonExtensions.IsNullOrEmpty((JToken)array.WBMURL))
                {
                    szWBMDownloadURL = array.WBMURL;
                }

                //Server URL
                if (!JsonExtensions.IsNullOrEmpty((JToken)array.URL))
                {
                    szPATHURL = array.URL;
                }
                if (!JsonExtensions.IsNullOrEmpty((JToken)array.URL2))
                {
                    szPATHURL2 = array.URL2;
                }

                //T3 Hash
                if (!JsonExtensions.IsNullOrEmpty((JToken)array.T3HASH))
                {
                    szT3Hash = array.T3HASH;
                }
                //Package USE
                if (!JsonExtensions.IsNullOrEmpty((JToken)array.PACKAGEUSE))
                {
                    // Any present value other than true, false included, disables package updates.
                    // A missing key leaves the flag as the constructor set it.
                    if (array.PACKAGEUSE != true)
                    {
                        bNoPackageUpdate = true;
                    }
                }
                //Patch List
                if (!JsonExtensions.IsNullOrEmpty((JToken)array.PATCHLIST))
                {
                    // For example, a PATCHLIST of ["101","102"] becomes a list of those two
                    // strings, which the code then checks by exact string match.
                    PatchList = array.PATCHLIST.ToObject<List<string>>();
                }
                //Patcher Version              
                if (!JsonExtensions.IsNullOrEmpty((JToken)array.PATCHERVERSION))
                {
                    szPatcherVer = array.PATCHERVERSION;
                }
                //Client Version
                if (!JsonExtensions.IsNullOrEmpty((JToken)array.VERSION))
                {
                    dwServerVer = Convert.ToInt32(array.VERSION);
                }
            });

            // what to do when worker completes its task 
            // (notice the different arguments)
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
            delegate (object o, RunWorkerCompletedEventArgs args)
            {
                //If JSON Data invalid
                if (args.Cancelled)
                {
                    ProgBarA(3, Lang.Text("JSON_INVALID"));
                    ProgBarB(3, "");
                    this.Invoke((MethodInvoker)delegate {
                        label7.Visible = false;
                        label8.Visible = false;
                    });
                    progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Error;
                    this.Invoke((MethodInvoker)delegate {
                        webBrowser1.Navigate(szNoticeURL + "?patchver=" + dwClientVer + "&lang=" + szClientLang);
                        webBrowser1.ScrollBarsEnabled = true;
                        webBrowser1.ObjectForScripting = new CustomBrowserInvokeFunction(); // Use this to allow calls to your app from the browser
                    });
                    TopMostMessageBox.TopMostMessageBox.Show(Lang.Text("JSON_INVALID_MSGBOX"), "Error", MessageBoxButtons.OK);
                    return;
                }
                // the error will be in args.Error
                if(args.Error != null)
                {
                    TopMostMessageBox.TopMostMessageBox.Show(Lang.Text("JSON_ERROR", args.Error.Message), "Error", MessageBoxButtons.OK);
                    Application.Exit();
                }
                else
                {

                    this.Invoke((MethodInvoker)delegate
                    {
                        progressBar1.SetValue = 100;
                        progressBar2.SetValue = 100;
                        label7.Text = "100%";

                        webBrowser1.Navigate(szNoticeURL + "?patchver=" + dwClientVer + "&lang=" + szClientLang);

                        webBrowser1.ObjectForScripting = new CustomBrowserInvokeFunction(); // Use this to allow calls to your app from the browser
                    });

                    //Check Server Mode
                    if (!bService)
                    {
                        this.Invoke((MethodInvoker)delegate
                        {
                            label7.Visible = false;
                            label8.Visible = false;
                            bAllComplete = true;
                            ProgBarA(3, Lang.Text("MAINTENANCE_LABEL"));
                            ProgBarB(3, "");
                            progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Pause;
                        });
                    }
                    else
                    {
                        szPatchFileList.Clear();
                        Version launcherver = new Version(szPatcherVer);
                        Version curver = new Version(szVersion);
                        // A result of 1 or 0 means the running launcher is the same as or newer
                        // than the server's. For example, 1.04 against 1.03 gives 1, while 1.04
                        // against 1.05 gives -1 and downloads the launcher.
                        int result = curver.CompareTo(launcherver);
                        //If Self Update is not Needed
                        if (result == 1 || result == 0)
                        {
                            //Check Patch Exits
                            if (!PatchList.Contains(dwServerVer.ToString()))
                            {
                                this.Invoke((MethodInvoker)delegate
                                {
                                    label7.Visible = false;
                                    label8.Visible = false;
                                    bAllComplete = true;
                                    ProgBarA(3, Lang.Text("MAINTENANCE_LABEL"));
                                    ProgBarB(3, "");
                                    progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Pause;
                                });
                                return;
                            }
                            //Version Check
                            if (dwClientVer == dwServerVer)
                            {
                                DoPackageFileCheckTask();
                            }
                            else if (dwClientVer > dwServerVer)
                            {
                                DoPackageFileCheckTask();
                            }
                            else if (dwClientVer == 0)
                            {
                                DoPackageFileCheckTask();
                            }
                            else if (dwClientVer < dwServerVer)
                            {
                                // size is the number of version steps. For example, client 100 and
                                // server 103 give size 3, so versions 101, 102 and 103 are each
                                // looked up.
                                int size = dwServerVer - dwClientVer;
                                // When the client is older than one below the lowest available
                                // patch, the archives cannot bridge the gap. With a minimum of
                                // 101, client 99 fails 99 < 100 and gets a full package install,
                                // while client 100 patches incrementally.
                                if (dwClientVer < PatchList.Min(v => Int32.Parse(v)) - 1)
                                {
                                    dwFirstInstall = 1;
                                    DoPackageFileCheckTask();
                                }
                                else
                                {
                                    for (int i = 0; i < size; i++)
                                    {
                                        if (PatchList.Contains((dwClientVer + i + 1).ToString()))
                                        {
                                            // The version is padded to five digits, so version 101
                                            // becomes the prefix followed by "00101.zip".
                                            szPatchFileList.Enqueue(szGameCode + (dwClientVer + i + 1).ToString("00000") +".zip");
                                        }
                                        else if (!PatchList.Contains((dwClientVer + i + 1).ToString()))
                                        {
                                            // A version missing from PATCHLIST queues no archive
                                            // and only updates the label.
                                            this.Invoke((MethodInvoker)delegate
                                            {
                                                ProgBarA(3, Lang.Text("SKIPPATCH_LABEL"));
                                            });
                                        }
                                        else
                                        {
                                            szPatchFileList.Clear();
                                            break;
                                        }
                                    }
                                    // Each archive is extracted as soon as it downloads, through
                                    // the per-file callback. After the last one, the package check
                                    // starts three seconds later.
                                    downloadFile(szPatchFileList, () =>
                                    {
                                        this.Invoke((MethodInvoker)delegate
                                        {
                                            ProgBarA(3, Lang.Text("CHECKINGFILE_LABEL"));
                                        });

                                        //Start Check timer
                                        new System.Threading.Timer((e) =>
                                        {
                                            DoPackageFileCheckTask();
                                        }, null, 3000, Timeout.Infinite);
                                    }
                                    , (string szFileName) =>
                                    {
                                        this.Invoke((MethodInvoker)delegate
                                        {
                                            ProgBarA(1, Lang.Text("PATCHINSTALL_LABEL"));
                                        });

                                        // The download callback blocks here until extraction
                                        // finishes, because UnzipAllToCurrentDirectory waits on
                                        // UnZipDoneEvent. As a result, archives are applied
                                        // strictly in queue order.
                                        UnzipAllToCurrentDirectory(Directory.GetCurrentDirectory() + "\\" + szFileName, () =>
                                        {
                                            // Takes the five digits after the prefix. With a
                                            // three-character prefix, "ABC00101.zip" yields
                                            // "00101", which converts to 101.
                                            int dwPatchVer = Convert.ToInt32(szFileName.Substring(szGameCode.Length, 5));
                                            dwClientVer = dwPatchVer;
                                            // The version is recorded in the registry and in
                                            // VERSION.CFG (version, CRLF, language) after every
                                            // archive, so a run that stops midway starts from the
                                            // last applied version.
                                            Registry.SetValue(szRegistryKey, "VERSION", dwPatchVer);
                                            StreamWriter writeCFG = new StreamWriter(Directory.GetCurrentDirectory() + "\\VERSION.CFG");
                                            writeCFG.Write(dwPatchVer.ToString() + "\r\n" + szClientLang);
                                            writeCFG.Close();
                                            File.Delete(Directory.GetCurrentDirectory() + "\\" + szFileName);
                                            this.Invoke((MethodInvoker)delegate
                                            {
                                                ProgBarA(1, Lang.Text("PATCHINSTALL_LABEL"));
                                            });
                                        });
                                    }
                                    , null);
                                }
                            }
                            else
                            {
                                progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Error;
                                TopMostMessageBox.TopMostMessageBox.Show("Invalid version!! Client is newer than server!!", "Error", MessageBoxButtons.OK);
                                Application.Exit();
                            }
                        }
                        else
                        {
                            // Launcher self-update: the single zip is fetched from the active base
                            // URL and unpacked two seconds after it finishes.
                            szPackageFileList.Enqueue("/WIALauncher.zip");
                            downloadFile(szPackageFileList, () =>
                            {
                                new System.Threading.Timer((e) =>
                                {
                                    DoUnpackNewPatcher();
                                }, null, 2000, Timeout.Infinite);
                            }, null, null);
                        }
                    }
                }

            });

            // kick off asynchronous operation
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Extracts the launcher archive into the current directory and deletes it.
        /// DoAllCompleteEvent then finds WIALauncher.ex_, if the archive supplied one, and starts
        /// the restart countdown.
        /// </summary>
        private void DoUnpackNewPatcher()
        {

            UnzipAllToCurrentDirectory(Directory.GetCurrentDirectory() + "\\WIALauncher.zip", () =>
            {
                File.Delete(Directory.GetCurrentDirectory() + "\\WIALauncher.zip");
                DoAllCompleteEvent();
            });
        }

        /// <summary>
        /// Downloads whatever szPackageFileList holds from szWBMDownloadURL into data\WBM,
        /// disabling the buttons first. It sets control images directly, so it belongs on the UI
        /// thread, and the queue must be filled beforehand.
        /// </summary>
        public void DoABMFileDownloadTask()
        {
            bStartButtonState = false;
            pictureBox2.Image = Lang.startbtn_4;
            pictureBox5.Image = Lang.repairbtn_3;
            pictureBox3.Image = Lang.optionsbtn_3;
            downloadFile(szPackageFileList, () =>
            {
                DoAllCompleteEvent();
            }, null, szWBMDownloadURL);
        }

        /// <summary>
        /// Fetches and opens the gzip package list in a worker, retrying across mirrors. The
        /// completion handler queues every entry that is missing, has the wrong size, or has a
        /// wrong CRC where its flag column is "1". It then downloads the queue and either re-reads
        /// the config (first install with differing versions) or completes.
        /// </summary>
        private void DoPackageFileCheckTask()
        {
            if (bNoPackageUpdate)
            {
                DoAllCompleteEvent();
                return;
            }
            GZipStream pinfoGzStream = null;
            Stream pinfoStream = null;
            BackgroundWorker bw = new BackgroundWorker();
            bw.WorkerSupportsCancellation = true;
            bw.DoWork += new DoWorkEventHandler(
            delegate (object o, DoWorkEventArgs args)
            {
                WebClient wc = new WebClient();
                // NoCacheNoStore keeps every attempt from being served a stale list.
                wc.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                while (true)
                {
                    try
                    {
                        pinfoStream = wc.OpenRead(szPATHURL + szPackageURL);
                    }
                    catch
                    {
                        // Odd retry counts switch to URL2 and save the current base in
                        // szPATHURLtmp, while even counts restore it. Counts 1 to 4 alternate
                        // mirror 2, original, mirror 2, original; count 5 asks the user, and Yes
                        // resets the count to 0.
                        dwRetryCount++;
                        if (dwRetryCount >= 5)
                        {
                            progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Error;
                            if (MessageBox.Show(Lang.Text("PACKAGEFILECHECK_ERROR"), "Unable to Check Files",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly) == DialogResult.No)
                            {
                                progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Normal;
                                // Rethrowing ends the worker with args.Error set, and the
                                // completion handler then finishes without checking files.
                                throw;
                            }
                            progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Normal;
                            dwRetryCount = 0;
                        }
                        else if (dwRetryCount % 2 == 1)
                        {
                            szPATHURLtmp = szPATHURL;
                            szPATHURL = szPATHURL2;
                            ProgBarA(1, Lang.Text("DOWNLOADING_LABEL") + " #2..");
                        }
                        else
                        {
                            szPATHURL = szPATHURLtmp;
                            szPATHURLtmp = szPATHURL2;
                            ProgBarA(1, Lang.Text("DOWNLOADING_LABEL") + " #1..");
                        }
                        continue;
                    }
                    break;
                }
                while (true)
                {
                    try
                    {
                        // Constructing the GZipStream only wraps the response stream.
                        // Decompression happens when the completion handler reads it.
                        pinfoGzStream = new GZipStream(pinfoStream, CompressionMode.Decompress);
                    }
                    catch
                    {
                        progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Error;
                        if (MessageBox.Show(Lang.Text("PACKAGEFILECHECK_ERROR2"), "Unable to Check Files",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly) == DialogResult.No)
                        {
                            progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Normal;
                            throw;
                        }
                        progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Normal;
                        continue;
                    }
                    break;
                }
            });

            // what to do when worker completes its task 
            // (notice the different arguments)
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
            delegate (object o, RunWorkerCompletedEventArgs args)
            {
                if (args.Cancelled)
                {
                    DoAllCompleteEvent();
                    return;
                }
                // the error will be in args.Error
                if (args.Error != null)
                {
                    DoAllCompleteEvent();
                    return;
                }
                int dwPackageVer = 0;
                bool bFirstLine = false;

                StreamReader reader = new StreamReader(pinfoGzStream);
                try
                {
                    // Reading the stream performs the decompression. A failure shows an error and
                    // requests exit.
                    Pkglistdata = reader.ReadToEnd();
                }
                catch
                {
                    progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Error;
                    TopMostMessageBox.TopMostMessageBox.Show(Lang.Text("PACKAGEINFO_ERROR"), "Error", MessageBoxButtons.OK);
                    Application.Exit();
                }
                // The text is split on CRLF exactly. A trailing CRLF leaves an empty last element.
                string[] lines = Regex.Split(Pkglistdata, "\r\n"); //Raw Package Info List

                szPackageFileList.Clear(); //Make Sure Clear
                for (int j = 0; j < lines.Length; j++)
                {
                    string line = lines[j];
                    string[] parts = Regex.Split(line, ",");
                    if (bFirstLine == false)
                    {
                        try
                        {
                            // The version must be the second comma field of the first line. For
                            // example, a first line "x,105" yields 105.
                            dwPackageVer = Convert.ToInt32(parts[1]); //Version MUST Always 2nd Item
                        }
                        catch
                        {
                            TopMostMessageBox.TopMostMessageBox.Show("PackageInfo.ini Error!", "Error", MessageBoxButtons.OK);
                            Application.Exit();
                        }
                        bFirstLine = true;
                    }
                    else
                    {
                        // Entries are processed only when the list's version equals the server's,
                        // or during a first install whose versions still differ. dwClientVer takes
                        // the list's version, and that value is later recorded as installed.
                        if (dwPackageVer == dwServerVer || ((dwFirstInstall == 1) && (dwClientVer != dwServerVer)))
                        {
                            dwClientVer = dwPackageVer;
                            FileInfo curFile = new FileInfo(Directory.GetCurrentDirectory() + parts[0]);
                            if (curFile.Exists)
                            {
                                long size = curFile.Length;
                                // The second field is the expected size in bytes. A size mismatch
                                // queues the file without hashing it. An equal size triggers
                                // hashing only when the fourth field is "1" and the third is not
                                // "0".
                                long patchsize = Convert.ToInt64(parts[1]);
                                if (size != patchsize)
                                {
                                    parts[0].Replace("\\", "/");
                                    // For example, the entry "\data\a.bin" is queued as
                                    // "package/\data\a.bin". DownloadFile later turns the URL into
                                    // "package/data/a.bin" and keeps "\data\a.bin" as the local
                                    // path.
                                    szPackageFileList.Enqueue(szPackageFile + parts[0]);
                                }
                                else
                                {
                                    if (parts[3] == "1" && parts[2] != "0")
                                    {
                                        int key = NewAuditionGenerateHash(Directory.GetCurrentDirectory() + parts[0]);

                                        if (key.ToString("X") != parts[2])
                                        {
                                            parts[0].Replace("\\", "/");
                                            szPackageFileList.Enqueue(szPackageFile + parts[0]);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The empty element left by a trailing CRLF points FileInfo at the
                                // directory itself, which does not exist as a file, and its empty
                                // path is skipped here.
                                if (!String.IsNullOrEmpty(parts[0]))
                                {
                                    parts[0].Replace("\\", "/");
                                    szPackageFileList.Enqueue(szPackageFile + parts[0]);
                                }
                            }
                        }
                    }
                }
                reader.Close();
                if (szPackageFileList.Count == 0)
                {
                    DoAllCompleteEvent();
                    return;
                }
                downloadFile(szPackageFileList, () =>
                {
                    // After a first-install package download, the version can still trail the
                    // server, so the config is fetched again to apply the remaining patches.
                    if ((dwFirstInstall == 1) && (dwClientVer != dwServerVer))
                    {
                        GetUpdateConfig();
                    }
                    else
                    {
                        DoAllCompleteEvent();
                    }
                }, null, null);
            });

            // kick off asynchronous operation
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Re-verifies every listed file against the cached Pkglistdata, which must already be set.
        /// It deletes each file whose CRC differs from a non-"0" value and counts missing files.
        /// Any bad file sends control back to DoPackageFileCheckTask to re-download; otherwise it
        /// re-reads the config (stage 2 with differing versions) or completes.
        /// </summary>
        private void CRCCheck()
        {
            BackgroundWorker bw = new BackgroundWorker();

            // what to do in the background thread
            bw.DoWork += new DoWorkEventHandler(
            delegate (object o, DoWorkEventArgs args)
            {
                string text;
                int convResult;
                int NumOfBad = 0;
                string[] lines = Regex.Split(Pkglistdata, "\r\n"); //Raw Package Info List
                int LineCount = lines.Length;
                bool bFirstLine = false;
                string[] parts;

                this.Invoke((MethodInvoker)delegate
                {
                    ProgBarA(1, Lang.Text("CRCCHECK_LABEL"));
                    ProgBarA(2, "");
                });

                for (var j = 0; j < LineCount; j++)
                {
                    // Takes a per-iteration copy of the index for the Invoke delegate.
                    int jj = j;
                    text = lines[j];
                    if (text == "")
                    {
                        continue;
                    }

                    //First line is Version info
                    if (bFirstLine == false)
                    {
                        bFirstLine = true;
                        continue;
                    }
                    parts = Regex.Split(text, ",");

                    this.Invoke((MethodInvoker)delegate {
                        // For example, with 11 lines and j = 4, (5 * 100) / 10 gives 50%. Results
                        // above 100 are capped.
                        dwPGB1 = ((jj + 1) * 100) / (LineCount - 1);
                        if (dwPGB1 > 100)
                        {
                            progressBar1.SetValue = 100;
                            label7.Text = "100%";
                        }
                        else
                        {
                            progressBar1.SetValue = dwPGB1;
                            label7.Text = dwPGB1 + "%";
                        }
                        ProgBarA(2, "(" + (jj+1) + "/" + (LineCount-1) + ")");
                    });

                    bool bFile = File.Exists(Directory.GetCurrentDirectory() + parts[0]);

                    this.Invoke((MethodInvoker)delegate { ProgBarB(3, parts[0]); });
                    if (bFile == true)
                    {
                        if(parts[2] != "0")
                        {
                            convResult = NewAuditionGenerateHash(Directory.GetCurrentDirectory() + parts[0]);

                            if (convResult.ToString("X") != parts[2])
                            {
                                // Deleting a mismatched file makes the next package check see it
                                // as missing and queue it for download.
                                File.Delete(Directory.GetCurrentDirectory() + parts[0]);
                                NumOfBad++;
                            }
                        }
                    }
                    else
                    {
                        NumOfBad++;
                    }

                }
                args.Result = NumOfBad;
            });

            // what to do when worker completes its task 
            // (notice the different arguments)
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
            delegate (object o, RunWorkerCompletedEventArgs args)
            {
                // Any bad file means another download round. The repair and first-install flows
                // loop until every file verifies.
                int NumOfBad = (int)args.Result;
                if (NumOfBad > 0)
                {
                    DoPackageFileCheckTask();
                    return;
                }
                else
                {
                    //First Install Call
                    if ((dwFirstInstall == 2) && (dwClientVer != dwServerVer))
                    {
                        GetUpdateConfig();
                    }
                    else
                    {
                        DoAllCompleteEvent();
                    }
                    return;
                }
            });
            // kick off asynchronous operation
            bw.RunWorkerAsync();
        }

        /* szProgBText1 은 파일 경로를 표시합니다. 작업 내용 (다운로드 중... 등등...)
         * szProgBText2 는 어떤 상세 정보를 보여줄 필요가 있을 때 표시합니다
         * (예를 들자면, 현재 파일 검사 중인가 아니면 패치 파일 다운로드 중인가... 등등)
         */
        private void DoAllCompleteEvent()
        {
            // The existence of WIALauncher.ex_ takes priority over everything else and starts the
            // restart countdown instead of finishing. On a first install, the version is recorded
            // first. With package updates on, stage 2 then runs CRCCheck, which returns here with
            // the first-install block skipped. Only after that is update.ini removed and the
            // buttons enabled.
            FileInfo CurrentFile = new FileInfo(Directory.GetCurrentDirectory() + "\\WIALauncher.ex_");

            //WIALauncher.ex_ is Launcher Update File, Force Restart
            if (CurrentFile.Exists)
            {
                RunGame(1); //Restart for Self Update
                return;
            }

            if (dwFirstInstall == 1)
            {
                Registry.SetValue(szRegistryKey, "VERSION", dwClientVer);
                StreamWriter writeCFG = new StreamWriter(Directory.GetCurrentDirectory() + "\\VERSION.CFG");
                writeCFG.Write(dwClientVer.ToString() + "\r\n" + szClientLang);
                writeCFG.Close();
            }

            if ((dwFirstInstall == 1) && (!bNoPackageUpdate))
            {
                // Moving to stage 2 stops this first-install block from running again when
                // CRCCheck calls back into this method.
                dwFirstInstall = 2;
                szPackageFileList.Clear();
                CRCCheck();
                return;
            }

            // File.Delete does not throw when the file is absent, so this succeeds whether or not
            // update.ini exists.
            File.Delete(Directory.GetCurrentDirectory() + "\\update.ini");
            bAllComplete = true;
            this.Invoke((MethodInvoker)delegate
            {
                label7.Visible = false;
                label8.Visible = false;
                progressBar2.ShowInTaskbar = false;
                ProgBarA(3, Lang.Text("PATCHCOMPLETE_LABEL", dwClientVer.ToString()));
                ProgBarB(3, "");
                pictureBox2.Image = Lang.startbtn_1;
                pictureBox3.Image = Lang.optionsbtn_1;
                if (bNoPackageUpdate)
                {
                    pictureBox5.Image = Lang.repairbtn_3;
                }
                else
                {
                    pictureBox5.Image = Lang.repairbtn_1;
                }
            });
            // Set after the UI update, so the buttons respond only once their enabled images are
            // showing.
            bStartButtonState = true;
        }

        /// <summary>
        /// Copies through a 2048-byte buffer until Read returns 0 and returns the total number of
        /// bytes copied.
        /// </summary>
        public static long StreamCopyTo(Stream source, Stream destination)
        {
            //Buffer for Copy
            byte[] buffer = new byte[2048];

            int read;
            long total = 0;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, read);
                total += read;
            }
            return total;
        }

        /// <summary>
        /// Any failure deletes the partial destination file and returns false. The gzip source is
        /// deleted only after success, and only when asked.
        /// </summary>
        public static bool UncompressGzip(string szGzipFile, string szDestFile, bool bDeleteGzipFile = true)
        {
            FileInfo info = new FileInfo(szGzipFile);

            try
            {
                using (FileStream fs = info.OpenRead())
                {
                    using (FileStream decompressedFileStream = File.Create(szDestFile))
                    {
                        using (GZipStream decompressionStream = new GZipStream(fs, CompressionMode.Decompress))
                        {
                            StreamCopyTo(decompressionStream, decompressedFileStream);
                        }
                    }
                }
            }
            catch
            {
                File.Delete(szDestFile);
                return false;
            }
            if (bDeleteGzipFile)
            {
                File.Delete(szGzipFile);
            }
            return true;
        }

        /// <summary>
        /// Type 0 disables the start button, then on a thread-pool thread starts wia.exe from the
        /// current directory with szT3Hash as its argument. It exits the launcher even if the start
        /// failed, after showing the error. Type 1 starts the self-update countdown, and any other
        /// value does nothing.
        /// </summary>
        public void RunGame(int type)
        {
            //0 For run game file
            //1 For self update restart
            if(type == 0)
            {
                pictureBox2.Invoke((MethodInvoker)delegate
                {
                    bStartButtonState = false;
                    pictureBox2.Image = Lang.startbtn_4;
                });

                MethodInvoker fileExecutionInvoker = delegate
                {
                    try
                    {
                        string filePath = Directory.GetCurrentDirectory() + "\\wia.exe";
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = filePath,
                            WorkingDirectory = Directory.GetCurrentDirectory(),
                            Arguments = szT3Hash
                        });
                    }
                    catch (Exception err)
                    {
                        TopMostMessageBox.TopMostMessageBox.Show(err.Message, "Error", MessageBoxButtons.OK);
                    }
                    Application.Exit();
                };
                fileExecutionInvoker.BeginInvoke(null, null);
            }
            else if(type == 1)
            {
                // Starting from 4, the ticks show 3, 2, 1 and 0, and the fifth tick reaches -1 and
                // launches the updater, about five seconds in all.
                timeout = 4;
                this.Invoke((MethodInvoker)delegate
                {
                    ProgBarB(3, "");
                    timer1.Start();
                });
            }
        }

        /// <summary>
        /// Works like RunGame(0) but passes the caller's key to the game instead of szT3Hash.
        /// </summary>
        public void RunGameFB(string szAuthKey)
        {
            pictureBox2.Invoke((MethodInvoker)delegate
            {
                bStartButtonState = false;
                pictureBox2.Image = Lang.startbtn_4;
            });
            MethodInvoker fileExecutionInvoker = delegate
            {
                try
                {
                    string filePath = Directory.GetCurrentDirectory() +"\\wia.exe";
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = filePath,
                        WorkingDirectory = Directory.GetCurrentDirectory(),
                        Arguments = szAuthKey
                    });
                }
                catch (Exception err)
                {
                    TopMostMessageBox.TopMostMessageBox.Show(err.Message, "Error", MessageBoxButtons.OK);
                }
                Application.Exit();
            };
            fileExecutionInvoker.BeginInvoke(null, null);
        }

        /// <summary>
        /// When the countdown drops below zero, the timer stops, SelfUpdate.exe is started with
        /// "-patcherupdate", and the launcher exits even if the start failed. Until then, each tick
        /// shows the seconds remaining.
        /// </summary>
        private void timer1_Tick_1(object sender, EventArgs e)
        {
            timeout = timeout - 1;

            if (timeout < 0)
            {
                timer1.Stop();
                MethodInvoker fileExecutionInvoker = delegate
                {
                    try
                    {
                        string filePath = Directory.GetCurrentDirectory() +"\\SelfUpdate.exe";
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = filePath,
                            WorkingDirectory = Directory.GetCurrentDirectory(),
                            Arguments = "-patcherupdate"
                        });
                    }
                    catch
                    {

                    }
                    Application.Exit();
                };
                fileExecutionInvoker.BeginInvoke(null, null);
            }
            else
            {
                this.Invoke((MethodInvoker)delegate
                {
                    ProgBarA(3, Lang.Text("SELFUPDATE_RESTARTING_LABEL", timeout.ToString()));
                });
            }
        }

        /// <summary>
        /// iType 1 sets the main text, 2 sets the detail text, and 3 sets the main text and clears
        /// the detail. Any other value only refreshes the label from the current halves.
        /// </summary>
        private void ProgBarA(int iType, string szText)
        {
            if (iType == 1)
            {
                szProgAText1 = szText;
            }
            else if (iType == 2)
            {
                szProgAText2 = szText;
            }
            else if (iType == 3)
            {
                szProgAText1 = szText;
                szProgAText2 = "";
            }
            this.PerformSafely(() => progressBar1.Label = szProgAText1 + " " + szProgAText2);
        }

        private void ProgBarB(int iType, string szText)
        {
            if (iType == 1)
            {
                szProgBText1 = szText;
            }
            else if (iType == 2)
            {
                szProgBText2 = szText;
            }
            else if (iType == 3)
            {
                szProgBText1 = szText;
                szProgBText2 = "";
            }
            this.PerformSafely(() => progressBar2.Label = szProgBText1 + " " + szProgBText2);
        }

        /// <summary>
        /// Opens the archive once with ZipFile only to count entries for the progress bar. A worker
        /// then streams the entries with ZipInputStream into the current directory. The caller
        /// stays blocked on UnZipDoneEvent until the completion handler has run
        /// UnZipFinishTaskEvent.
        /// </summary>
        private void UnzipAllToCurrentDirectory(string szZipFileName, UnZipTaskCompleteEvent UnZipFinishTaskEvent)
        {
            ZipFile zipFile = null;
            long dwInZipCount = 0;
            long dwProgValue = 0;
            string szFilePath = Directory.GetCurrentDirectory();
            // Sets the code page SharpZipLib uses to decode entry names.
            ZipConstants.DefaultCodePage = 850;
            try
            {
                zipFile = new ZipFile(szZipFileName);
                dwInZipCount = zipFile.Count;
            }
            catch (Exception err)
            {
                MessageBox.Show(Lang.Text("UNZIP_ERROR", err.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                Application.Exit();
            }
            finally
            {
                if (zipFile != null)
                {
                    zipFile.Close();
                }
            }

            this.Invoke((MethodInvoker)delegate
            {
                progressBar1.SetValue = 0;
                label7.Text = "0%";
            });

            // what to do in the background thread
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(
            delegate (object o, DoWorkEventArgs args)
            {
                using (ZipInputStream zipStream = new ZipInputStream(System.IO.File.OpenRead(szZipFileName)))
                {
                    ZipEntry theEntry;
                    while ((theEntry = zipStream.GetNextEntry()) != null)
                    {
                        string directoryName = Path.GetDirectoryName(theEntry.Name);
                        string fileName = Path.GetFileName(theEntry.Name);

                        // Skips any entry whose full path, resolved against the current directory,
                        // falls outside it, such as "..\x.dll". Skipped entries do not advance the
                        // progress count.
                        if (!Path.GetFullPath(Path.Combine(szFilePath, theEntry.Name)).StartsWith(szFilePath + Path.DirectorySeparatorChar))
                        {
                            continue;
                        }
                        if (directoryName.Length > 0)
                        {
                            // Relative paths are resolved against the process current directory,
                            // which is the same directory as szFilePath.
                            Directory.CreateDirectory(directoryName);
                        }
                        if (fileName != String.Empty)
                        {
                            this.Invoke((MethodInvoker)delegate
                            {
                                ProgBarB(3, Lang.Text("FILE_LABEL") + " " +fileName);
                            });
                            // A write failure asks the user: Yes repeats the write of this entry,
                            // and No requests exit.
                            while (true)
                            {
                                try
                                {
                                    using (FileStream streamWriter = File.Create(theEntry.Name))
                                    {
                                        int size = 2048;
                                        byte[] data = new byte[2048];
                                        while (true)
                                        {
                                            size = zipStream.Read(data, 0, data.Length);
                                            if (size > 0)
                                            {
                                                streamWriter.Write(data, 0, size);
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    break;
                                }
                                catch (Exception err)
                                {
                                    progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Pause;
                                    if (MessageBox.Show(Lang.Text("UNZIP_ERROR2", err.Message), "Extract Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly) == DialogResult.No)
                                    {
                                        Application.Exit();
                                    }
                                    progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Normal;
                                }
                            }
                        }
                        dwProgValue++;
                        this.Invoke((MethodInvoker)delegate
                        {
                            // For example, 3 of 12 entries gives 25%. An archive with no entries
                            // never enters the loop, so this division never sees a zero count.
                            dwPGB1 = Convert.ToInt32((dwProgValue * 100) / dwInZipCount);
                            if (dwPGB1 > 100)
                            {
                                progressBar1.SetValue = 100;
                                label7.Text = "100%";
                            }
                            else
                            {
                                progressBar1.SetValue = dwPGB1;
                                label7.Text = dwPGB1 + "%";
                            }
                        });
                    }
                }

            });
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
            delegate (object o, RunWorkerCompletedEventArgs args)
            {
                if (args.Error != null)
                {
                    MessageBox.Show(Lang.Text("UNZIP_ERROR", args.Error.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    Application.Exit();
                }
                else
                {
                    UnZipFinishTaskEvent();
                }
                // Set after the callback, so the blocked caller resumes only once the
                // post-extraction work is done.
                UnZipDoneEvent.Set();
            });
            bw.RunWorkerAsync();
            UnZipDoneEvent.WaitOne();
        }

        /// <summary>
        /// Appends the given names to the shared _downloadUrls without emptying the caller's queue,
        /// since foreach does not dequeue. The counters are reset, and each file gets 100 units on
        /// progressBar2, so three files give a maximum of 300. DownloadFile then fetches the files
        /// one at a time.
        /// </summary>
        private void downloadFile(IEnumerable<string> urls, DownloadTaskCompleteEvent AllCompleteCallback, DownloadOneFileCompleteEvent OneFileCompleteCallback, string mainurl)
        {
            foreach (string url in urls)
            {
                _downloadUrls.Enqueue(url);
            }
            downloaded = 0;
            filecount = _downloadUrls.Count; // 몇개의 파일을 다운로드 해와야하는지 저장...
            this.Invoke((MethodInvoker)delegate
            {
                progressBar2.Maximum = filecount * 100;
                ProgBarA(1, Lang.Text("DOWNLOADING_LABEL"));
            });
            DownloadFile(AllCompleteCallback, OneFileCompleteCallback, mainurl);
        }

        /// <summary>
        /// The exponent is the floor of log base 1024. For example, 1536 gives mag 1 and 1536 /
        /// 1024 = "1.5KB", and 1048576 gives "1MB". Negative values recurse with a minus sign.
        /// </summary>
        private static string SizeSuffix(Int64 value)
        {
            if (value < 0) { return "-" + SizeSuffix(-value); }
            if (value == 0) { return "0 bytes"; }

            int mag = (int)Math.Log(value, 1024);
            decimal adjustedSize = (decimal)value / (1L << (mag * 10));

            return string.Format("{0:0.##}{1}", adjustedSize, SizeSuffixes[mag]);
        }

        /// <summary>
        /// Downloads the config asynchronously. The first two failures retry at once, and from the
        /// third the user is asked, Yes retrying and No exiting. The counter is not reset here, so
        /// every later failure asks again. A success is decoded as UTF-8 and parsed.
        /// </summary>
        private void GetUpdateConfig()
        {
            this.Invoke((MethodInvoker)delegate
            {
                ProgBarA(1, Lang.Text("CHECKINGPATCHLIST_LABEL"));
            });
            WebClient wQry = new WebClient()
            {
                CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore),
                Credentials = CredentialCache.DefaultCredentials
            };
            wQry.DownloadDataCompleted += delegate (object s, DownloadDataCompletedEventArgs e)
            {
                if (e.Error != null)
                {
                    dwRetryCount++;
                    if (dwRetryCount >= 3)
                    {
                        if (MessageBox.Show(Lang.Text("CHECKINGPATCHLIST_ERROR", e.Error.Message), "Unable to get configuration file",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly) == DialogResult.No)
                        {
                            Application.Exit();
                        }
                        else
                        {
                            GetUpdateConfig();
                        }
                    }
                    else
                    {
                        GetUpdateConfig();
                        return;
                    }
                }
                else
                {
                    byte[] result = e.Result;
                    JSONUpdateConfig = Encoding.UTF8.GetString(result);
                    DoPatchUpdateJSONTask();
                }
            };
            var URL = new Uri(szUpdateConfigURL + szClientLang);
            wQry.DownloadDataAsync(URL);
        }

        /// <summary>
        /// Peeks at the queue head and removes it only after a successful download, so each retry
        /// fetches the same file again after downloaded is rolled back. The target file is opened
        /// first to prove it is writable, then the asynchronous download is started. An empty queue
        /// runs AllCompleteCallback.
        /// </summary>
        private void DownloadFile(DownloadTaskCompleteEvent AllCompleteCallback, DownloadOneFileCompleteEvent OneFileCompleteCallback, string WbmMainurl)
        {
            if (_downloadUrls.Count != 0)
            {
                downloaded++;
                WebClient wc = new WebClient();
                FileStream fs = null;
                string url = null;
                if(WbmMainurl == null)
                {
                    url = szPATHURL + _downloadUrls.Peek();
                }
                else
                {
                    url = WbmMainurl + _downloadUrls.Peek();
                }
                // The name is taken before separators are normalized. For example,
                // ".../package/\data\a.bin" gives "\data\a.bin", so the local path keeps the
                // package subfolders.
                string FileName = url.Substring(url.LastIndexOf("/") + 1, url.Length - url.LastIndexOf("/") - 1);

                string fileLocalPath;
                if(WbmMainurl == null)
                {
                    fileLocalPath = Directory.GetCurrentDirectory() +"\\" + FileName;
                }
                else
                {
                    fileLocalPath = Directory.GetCurrentDirectory() + "\\data\\WBM\\" + FileName;
                }
                
                // "package/\data\a.bin" becomes "package/data/a.bin" for the request.
                url = url.Replace("/\\", "/").Replace("\\", "/");

                dwStartTick = DateTime.UtcNow.Ticks;
                dwElapsed = 0;
                this.Invoke((MethodInvoker)delegate
                {
                    if (FileName == "WIALauncher.zip")
                    {
                        ProgBarA(1, Lang.Text("SELFUPDATE_LABEL", szPatcherVer));
                        ProgBarA(2, "");
                    }
                    else if (FileName == "\\SCRIPT\\PackageInfo.BIN")
                    {
                        ProgBarA(2, Lang.Text("PACKAGEINFOCHECK_LABEL"));
                    }
                    else
                    {
                        ProgBarA(2, FileName);
                    }
                    ProgBarB(2, "(" + downloaded + "/" + filecount + ")");
                });
                wc.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                wc.Credentials = CredentialCache.DefaultCredentials;
                long filesize = 0;
                wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler((object sender, DownloadProgressChangedEventArgs e) =>
                {
                    filesize = e.TotalBytesToReceive;
                    if (bIsBeingExit)
                    {
                        return;
                    }

                    // 5,000,000 ticks of 100 ns each equal half a second.
                    if (DateTime.UtcNow.Ticks - dwStartTick > 5000000)
                    {
                        this.Invoke((MethodInvoker)delegate
                        {
                            string szCurrentSize = SizeSuffix(e.BytesReceived);
                            string szMaxSize = SizeSuffix(e.TotalBytesToReceive);
                            dwStartTick = DateTime.UtcNow.Ticks;
                            dwElapsed++;
                            // BytesReceived counts from the start of the file, and dwElapsed / 2
                            // is whole seconds. For example, 3 MB after dwElapsed 4 (2 s) shows
                            // 1.5MB/s. After the first half second the received bytes are simply
                            // doubled.
                            if (dwElapsed >= 2)
                            {
                                string szSpeed = SizeSuffix(e.BytesReceived / (dwElapsed / 2));
                                ProgBarB(1, Lang.Text("DOWNLOADINGINFO_LABEL", szCurrentSize, szMaxSize, szSpeed));
                            }
                            else
                            {
                                string szSpeed = SizeSuffix((e.BytesReceived) * 2);
                                ProgBarB(1, Lang.Text("DOWNLOADINGINFO_LABEL", szCurrentSize, szMaxSize, szSpeed));
                            }
                        });
                    }

                    this.Invoke((MethodInvoker)delegate
                    {
                        dwPGB1 = e.ProgressPercentage;
                        label7.Text = e.ProgressPercentage + "%";
                        if (dwPGB1 > 100)
                        {
                            progressBar1.SetValue = 100;
                        }
                        else
                        {
                            progressBar1.SetValue = dwPGB1;
                        }
                        // The overall bar adds the percentage of the current file to full units
                        // for earlier files. For example, file 2 of 3 at 40% gives 140 of 300, and
                        // the label shows 140 * 100 / 300 = 46%.
                        if ((dwPGB1 < 100) || (downloaded == filecount))
                        {
                            progressBar2.SetValue = ((downloaded - 1) * 100) + dwPGB1;
                            label8.Text = (((((downloaded - 1) * 100) + dwPGB1) * 100) / (filecount * 100)) + "%";
                        }
                    });
                });

                wc.DownloadFileCompleted += new AsyncCompletedEventHandler((object sender, AsyncCompletedEventArgs e) =>
                {
                    if (e.Error != null)
                    {
                        progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Error;
                        //If Drive Space not Enough
                        lFreeSpace = GetTotalFreeSpace(Path.GetPathRoot(Environment.CurrentDirectory));
                        // An error with less free space than the file size plus 10485760 bytes (10
                        // MiB) is treated as a full disk. filesize is the last reported total, or
                        // 0 if no progress event arrived.
                        if (lFreeSpace < (filesize + 10485760))
                        {
                            if (MessageBox.Show(Lang.Text("DOWNLOAD_DRIVESPACE_NOTENOUGH",FileName,SizeSuffix(filesize)),
                            "Drive space not enough", MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1,
                            MessageBoxOptions.DefaultDesktopOnly) == DialogResult.No)
                            {
                                Application.Exit();
                                return;
                            }
                            else
                            {
                                // Rolling back the counter and recursing retries the same head,
                                // because the queue has not been dequeued yet.
                                downloaded--;
                                DownloadFile(AllCompleteCallback, OneFileCompleteCallback, WbmMainurl);
                                return; 
                            }
                        }
                        else
                        {
                            dwRetryCount++;
                            if (dwRetryCount >= 5)
                            {
                                if (MessageBox.Show(Lang.Text("DOWNLOAD_ERROR", e.Error.Message),
                                "Unable to Download File", MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1,
                                MessageBoxOptions.DefaultDesktopOnly) == DialogResult.No)
                                {
                                    Application.Exit();
                                    return;
                                }
                                else
                                {
                                    downloaded--;
                                    DownloadFile(AllCompleteCallback, OneFileCompleteCallback, WbmMainurl);
                                    return;
                                }
                            }
                            else
                            {
                                // Mirror alternation applies only to main-URL downloads, follows
                                // the same odd/even scheme as the package-list fetch, and asks the
                                // user from the fifth failure on.
                                if(WbmMainurl == null)
                                {
                                    if (dwRetryCount % 2 == 1)
                                    {
                                        szPATHURLtmp = szPATHURL;
                                        szPATHURL = szPATHURL2;
                                        ProgBarA(1, Lang.Text("DOWNLOADING_LABEL") + " #2..");
                                    }
                                    else
                                    {
                                        szPATHURL = szPATHURLtmp;
                                        szPATHURLtmp = szPATHURL2;
                                        ProgBarA(1, Lang.Text("DOWNLOADING_LABEL") + " #1..");
                                    }
                                }
                                downloaded--;
                                DownloadFile(AllCompleteCallback, OneFileCompleteCallback, WbmMainurl);
                                return;
                            }
                        }
                    }
                    // The per-file callback runs before the dequeue. In the patch flow it extracts
                    // and records the archive before the next download starts.
                    if (OneFileCompleteCallback != null)
                    {
                        OneFileCompleteCallback(FileName);
                    }
                    if (filecount == downloaded)
                    {
                        this.Invoke((MethodInvoker)delegate
                        {
                            ProgBarB(1, "");
                        });
                    }
                    _downloadUrls.Dequeue();
                    DownloadFile(AllCompleteCallback, OneFileCompleteCallback, WbmMainurl);
                });

                try
                {
                    // Creates nested folders such as data under the current directory before the
                    // file is opened.
                    if (!Directory.Exists(Path.GetDirectoryName(fileLocalPath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(fileLocalPath));
                    }

                    while (true)
                    {
                        try
                        {
                            // FileMode.Create truncates the file. On an IOException the user
                            // chooses between retrying and exiting. The finally block closes the
                            // handle and starts the asynchronous download only when the open
                            // succeeded.
                            fs = File.Open(fileLocalPath, FileMode.Create, FileAccess.Write);
                            break;
                        }
                        catch (IOException)
                        {
                            progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Pause;
                            if (MessageBox.Show(Lang.Text("FILEACCESS_ERROR", fileLocalPath), "File is open in another program",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly)
                            == DialogResult.No)
                            {
                                Application.Exit();
                                return;
                            }
                            progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Normal;
                        }
                        finally
                        {
                            if (fs != null)
                            {
                                fs.Close();
                                fs.Dispose();
                                wc.DownloadFileAsync(new Uri(url), fileLocalPath);
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Error;
                    TopMostMessageBox.TopMostMessageBox.Show(err.Message, "File download error", MessageBoxButtons.OK);
                }
            }
            else
            { //더 이상 다운받을 파일이 없으면
                if (AllCompleteCallback != null)
                {
                    AllCompleteCallback();
                }
            }
        }
        #endregion Custom Functions

        #region System generated

        /// <summary>
        /// The certificate callback accepts a connection only when there are no SSL policy errors,
        /// and the protocol set is limited to TLS 1.2 and 1.1. A failure to set the protocols is
        /// ignored.
        /// </summary>
        public Form1(bool bIsNoPackage)
        {
            Icon = Patcher.Properties.Resources.icon7;
            InitializeComponent();
            bNoPackageUpdate = bIsNoPackage;
            //Force TLS 1.1 +
            ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
            }
            catch
            {
                //IGNORE
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.progressBar1 = new NewProgressBar.ProgressBarWithTransparentLabel();
            this.progressBar2 = new NewProgressBar.ProgressBarWithTransparentLabel();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.pictureBox5 = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser1.Location = new System.Drawing.Point(198, 164);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.ScrollBarsEnabled = false;
            this.webBrowser1.Size = new System.Drawing.Size(500, 254);
            this.webBrowser1.TabIndex = 0;
            this.webBrowser1.Visible = false;
            this.webBrowser1.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser1_DocumentCompleted);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pictureBox1.Image = Patcher.Properties.Resources.close_1;
            this.pictureBox1.Location = new System.Drawing.Point(688, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(56, 56);
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDown);
            this.pictureBox1.MouseEnter += new System.EventHandler(this.pictureBox1_MouseEnter);
            this.pictureBox1.MouseLeave += new System.EventHandler(this.pictureBox1_MouseLeave);
            this.pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseUp);
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pictureBox2.Image = Patcher.Properties.Resources.startbtn_th_1;
            this.pictureBox2.Location = new System.Drawing.Point(624, 439);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(93, 93);
            this.pictureBox2.TabIndex = 3;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Visible = false;
            this.pictureBox2.Click += new System.EventHandler(this.pictureBox2_Click);
            this.pictureBox2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox2_MouseDown);
            this.pictureBox2.MouseEnter += new System.EventHandler(this.pictureBox2_MouseEnter);
            this.pictureBox2.MouseLeave += new System.EventHandler(this.pictureBox2_MouseLeave);
            this.pictureBox2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox2_MouseUp);
            // 
            // progressBar1
            // 
            this.progressBar1.BackColor = System.Drawing.Color.Gainsboro;
            this.progressBar1.ContainerControl = null;
            this.progressBar1.Label = "";
            this.progressBar1.Location = new System.Drawing.Point(197, 443);
            this.progressBar1.Maximum = 100D;
            this.progressBar1.Minimum = 0D;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.SetValue = ((double)(0));
            this.progressBar1.ShowInTaskbar = false;
            this.progressBar1.Size = new System.Drawing.Size(380, 13);
            this.progressBar1.TabIndex = 8;
            this.progressBar1.Visible = false;
            // 
            // progressBar2
            // 
            this.progressBar2.BackColor = System.Drawing.Color.Gainsboro;
            this.progressBar2.ContainerControl = this.Owner;
            this.progressBar2.Label = "";
            this.progressBar2.Location = new System.Drawing.Point(197, 462);
            this.progressBar2.Maximum = 100D;
            this.progressBar2.Minimum = 0D;
            this.progressBar2.Name = "progressBar2";
            this.progressBar2.SetValue = ((double)(0));
            this.progressBar2.ShowInTaskbar = true;
            this.progressBar2.Size = new System.Drawing.Size(380, 13);
            this.progressBar2.TabIndex = 9;
            this.progressBar2.Visible = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.BackColor = System.Drawing.Color.White;
            this.label6.Font = new System.Drawing.Font("Leelawadee UI", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.ForeColor = System.Drawing.Color.DimGray;
            this.label6.Location = new System.Drawing.Point(163, 70);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(75, 12);
            this.label6.TabIndex = 12;
            this.label6.Text = "Ver 1.00.1000_TH";
            this.label6.Visible = false;
            this.label6.MouseMove += new System.Windows.Forms.MouseEventHandler(this.label6_MouseMove);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.BackColor = System.Drawing.Color.Transparent;
            this.label7.Font = new System.Drawing.Font("Leelawadee UI", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(222)));
            this.label7.ForeColor = System.Drawing.Color.Black;
            this.label7.Location = new System.Drawing.Point(583, 444);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(17, 12);
            this.label7.TabIndex = 13;
            this.label7.Text = "0%";
            this.label7.Visible = false;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.BackColor = System.Drawing.Color.Transparent;
            this.label8.Font = new System.Drawing.Font("Leelawadee UI", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(222)));
            this.label8.ForeColor = System.Drawing.Color.Black;
            this.label8.Location = new System.Drawing.Point(583, 463);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(17, 12);
            this.label8.TabIndex = 14;
            this.label8.Text = "0%";
            this.label8.Visible = false;
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick_1);
            // 
            // pictureBox5
            // 
            this.pictureBox5.BackColor = System.Drawing.Color.White;
            this.pictureBox5.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pictureBox5.Image = Patcher.Properties.Resources.repairbtn_th_1;
            this.pictureBox5.Location = new System.Drawing.Point(189, 527);
            this.pictureBox5.Name = "pictureBox5";
            this.pictureBox5.Size = new System.Drawing.Size(101, 20);
            this.pictureBox5.TabIndex = 16;
            this.pictureBox5.TabStop = false;
            this.pictureBox5.Visible = false;
            this.pictureBox5.Click += new System.EventHandler(this.pictureBox5_Click);
            this.pictureBox5.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox5_MouseDown);
            this.pictureBox5.MouseEnter += new System.EventHandler(this.pictureBox5_MouseEnter);
            this.pictureBox5.MouseLeave += new System.EventHandler(this.pictureBox5_MouseLeave);
            this.pictureBox5.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox5_MouseUp);
            // 
            // pictureBox3
            // 
            this.pictureBox3.BackColor = System.Drawing.Color.White;
            this.pictureBox3.Image = Patcher.Properties.Resources.optionsbtn_th_1;
            this.pictureBox3.Location = new System.Drawing.Point(297, 527);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(51, 20);
            this.pictureBox3.TabIndex = 17;
            this.pictureBox3.TabStop = false;
            this.pictureBox3.Click += new System.EventHandler(this.pictureBox3_Click);
            this.pictureBox3.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox3_MouseDown);
            this.pictureBox3.MouseEnter += new System.EventHandler(this.pictureBox3_MouseEnter);
            this.pictureBox3.MouseLeave += new System.EventHandler(this.pictureBox3_MouseLeave);
            this.pictureBox3.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox3_MouseUp);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Gainsboro;
            this.BlendedBackground = Patcher.Properties.Resources.main;
            this.ClientSize = new System.Drawing.Size(742, 596);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.pictureBox5);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.progressBar2);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.webBrowser1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "WIA Launcher V.1";
            this.TransparencyKey = System.Drawing.Color.Gainsboro;
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion System generated

        #region CloseButton

        private void pictureBox1_MouseEnter(object sender, EventArgs e)
        {
            pictureBox1.Image = Resources.close_2;
        }

        private void pictureBox1_MouseLeave(object sender, EventArgs e)
        {
            pictureBox1.Image = Resources.close_1;
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
            // The taskbar progress is paused while the exit prompt is open. Yes sets bIsBeingExit
            // so that download progress stops updating the UI.
            progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Pause;
            if (MessageBox.Show(Lang.Text("EXITCONFIRM_MSGBOX"), "WIA Launcher", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                bIsBeingExit = true;
                Application.Exit();
            }
            progressBar2.State = ProgressBarWithTransparentLabel.ProgressBarState.Normal;
        }

        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            pictureBox1.Image = Resources.close_3;
        }

        private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
            pictureBox1.Image = Resources.close_1;
        }

        #endregion CloseButton

        #region GameStartButton

        private void pictureBox2_MouseEnter(object sender, EventArgs e)
        {
            // Hover and press images change only while the button is enabled, so the disabled
            // image stays in place otherwise.
            if (bStartButtonState)
            {
                pictureBox2.Image = Lang.startbtn_2;
            }
        }

        private void pictureBox2_MouseLeave(object sender, EventArgs e)
        {
            if (bStartButtonState)
            {
                pictureBox2.Image = Lang.startbtn_1;
            }
        }

        private void pictureBox2_MouseDown(object sender, MouseEventArgs e)
        {
            if (bStartButtonState)
            {
                pictureBox2.Image = Lang.startbtn_3;
            }
        }

        private void pictureBox2_MouseUp(object sender, MouseEventArgs e)
        {
            if (bStartButtonState)
            {
                pictureBox2.Image = Lang.startbtn_2;
            }
        }

        private void pictureBox2_Click(object sender, EventArgs e)
        {
            if (bStartButtonState)
            {
                RunGame(0);
            }
        }
        #endregion GameStartButton

        private void pictureBox5_MouseEnter(object sender, EventArgs e)
        {
            // The repair button stays inert while package updates are off or a task is running.
            if (bStartButtonState && !bNoPackageUpdate)
            {
                pictureBox5.Image = Lang.repairbtn_2;
            }
        }

        private void pictureBox5_MouseLeave(object sender, EventArgs e)
        {
            if (bStartButtonState && !bNoPackageUpdate)
            {
                pictureBox5.Image = Lang.repairbtn_1;
            }
        }

        private void pictureBox5_MouseDown(object sender, MouseEventArgs e)
        {
            if (bStartButtonState && !bNoPackageUpdate)
            {
                pictureBox5.Image = Lang.repairbtn_3;
            }
        }

        private void pictureBox5_MouseUp(object sender, MouseEventArgs e)
        {
            if (bStartButtonState && !bNoPackageUpdate)
            {
                pictureBox5.Image = Lang.repairbtn_1;
            }
        }

        /// <summary>
        /// After confirmation, the buttons are disabled and stage 2 is set. Option.xml and
        /// Config.ini are deleted, and CRCCheck re-verifies every file from the cached package
        /// list. Once all files verify, a new config fetch happens only if the client and server
        /// versions differ.
        /// </summary>
        private void pictureBox5_Click(object sender, EventArgs e)
        {
            if (bStartButtonState && !bNoPackageUpdate)
            {
                if (MessageBox.Show(Lang.Text("REPAIRCONFIRM_MSGBOX"), "WIA Launcher", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        bStartButtonState = false;
                        pictureBox2.Image = Lang.startbtn_4;
                        pictureBox5.Image = Lang.repairbtn_3;
                        pictureBox3.Image = Lang.optionsbtn_3;
                    });
                    dwFirstInstall = 2;
                    FileInfo checkoption = new FileInfo(Directory.GetCurrentDirectory() + "\\Option.xml");
                    if (checkoption.Exists)
                    {
                        checkoption.Delete();
                    }
                    FileInfo configfile = new FileInfo(Directory.GetCurrentDirectory() + "\\Config.ini");
                    if (configfile.Exists)
                    {
                        configfile.Delete();
                    }
                    szPackageFileList.Clear();
                    this.CRCCheck();
                }
            }
        }

        /// <summary>
        /// Resets the shared retry counter and the active base URL before disabling the buttons and
        /// fetching the config, so a new run does not inherit mirror or retry state from an earlier
        /// one.
        /// </summary>
        public void RunPatch()
        {
            dwRetryCount = 0;

            szPATHURL = szPATHURL1;

            this.Invoke((MethodInvoker)delegate
            {
                bStartButtonState = false;
                pictureBox2.Image = Lang.startbtn_4;
                pictureBox5.Image = Lang.repairbtn_3;
                pictureBox3.Image = Lang.optionsbtn_3;
            });

            this.GetUpdateConfig();

        }

        /// <summary>
        /// Shows the browser once a page loads. Setting TopMost to true and back to false brings
        /// the window forward without leaving it always on top. The document handler is attached
        /// once, guarded by IsAssigned.
        /// </summary>
        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            this.Invoke((MethodInvoker)delegate
            {
                webBrowser1.Visible = true;
            });
            this.TopMost = true;
            this.Focus();
            this.BringToFront();
            this.Activate();
            this.TopMost = false;

            if (webBrowser1.Document != null && !IsAssigned)
            {
                IsAssigned = true;
                webBrowser1.Document.MouseMove += Document_MouseMove;
            }
        }

        private void Document_MouseMove(object sender, HtmlElementEventArgs e)
        {
            dragging = false;
        }

        private void pictureBox4_MouseMove(object sender, EventArgs e)
        {
            dragging = false;
        }

        private void label6_MouseMove(object sender, EventArgs e)
        {

            dragging = false;
        }

        private void pictureBox3_Click(object sender, EventArgs e)
        {
            if (bStartButtonState)
            {
                // Reuses the dialog unless it has been disposed, and sets the owner before each
                // Show.
                if (config == null || config.IsDisposed)
                {
                    config = new ConfigDialog();
                }
                config.Owner = this;
                config.Show();
            }
        }

        private void pictureBox3_MouseDown(object sender, MouseEventArgs e)
        {
            // Unlike the click handler, the hover and press images here also require package
            // updates to be enabled.
            if (bStartButtonState && !bNoPackageUpdate)
            {
                pictureBox3.Image = Lang.optionsbtn_3;
            }
        }

        private void pictureBox3_MouseEnter(object sender, EventArgs e)
        {
            if (bStartButtonState && !bNoPackageUpdate)
            {
                pictureBox3.Image = Lang.optionsbtn_2;
            }
        }

        private void pictureBox3_MouseLeave(object sender, EventArgs e)
        {
            if (bStartButtonState && !bNoPackageUpdate)
            {
                pictureBox3.Image = Lang.optionsbtn_1;
            }
        }

        private void pictureBox3_MouseUp(object sender, MouseEventArgs e)
        {
            if (bStartButtonState && !bNoPackageUpdate)
            {
                pictureBox3.Image = Lang.optionsbtn_1;
            }
        }
    }
}
