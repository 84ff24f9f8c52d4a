using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using NewProgressBar;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Patcher.Tests
{
    /// <summary>
    /// A game folder and an update tree served as the stand-in server serves its own (python3's
    /// file server on a free loopback port), both in temp folders, and the launcher started in the
    /// game folder through Program.Main.
    /// </summary>
    sealed class Launcher : IDisposable
    {
        public static readonly Dictionary<FieldInfo, object> Initial = typeof(Form1)
            .GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(f => !f.IsInitOnly && !f.IsLiteral).ToDictionary(f => f, f => f.GetValue(null));

        public readonly string Game = Temp(), Root = Temp(), Url;
        public readonly JObject Cfg;
        // Files of package/PackageInfo.ini, by their path there; Crc overrides the CRC listed for one.
        public readonly Dictionary<string, string> Package = new Dictionary<string, string>
        {
            ["\\Readme.txt"] = "readme",
            ["\\data\\Game.txt"] = "game data",
        };
        public readonly Dictionary<string, string> Crc = new Dictionary<string, string>();
        public Form1 Form;
        readonly StringBuilder log = new StringBuilder();
        readonly Process server;
        bool served;
        // Every launch runs on this one thread, as a person's launcher runs on its process's main
        // thread: under Mono, the thread that first used Windows Forms is the one that
        // BackgroundWorker's completions and a cross-thread Application.Exit reach. The thread
        // pumps messages between launches and each launch runs from a message; a launch whose
        // quit message Mono loses (it drops one posted to a window that is gone) stays pumping,
        // and the next launch still runs.
        static readonly Control UiThread = StartUiThread();

        static Control StartUiThread()
        {
            Control ui = null;
            ManualResetEvent created = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                ui = new Control();
                ui.CreateControl();
                created.Set();
                while (true) Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            created.WaitOne();
            return ui;
        }

        public Launcher()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            Cfg = JObject.FromObject(new
            {
                SERVICE = true, GAMECODE = "WIA", NOTICEURL = Url + "notice/", WBMURL = Url + "Data/",
                URL = Url + "patch/", URL2 = Url + "patch/", T3HASH = "T3KEY", PACKAGEUSE = true,
                PATCHLIST = new[] { "3" }, PATCHERVERSION = "1.04", VERSION = 3
            });
            server = Process.Start(new ProcessStartInfo("python3", "-u -m http.server --bind 127.0.0.1 " + port + " --directory " + Root)
            {
                UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true
            });
            server.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            server.BeginErrorReadLine();
            Wait(() => { new TcpClient("127.0.0.1", port).Close(); return true; });
        }

        static string Temp()
        {
            string dir = Path.Combine(Path.GetTempPath(), "patcher-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Stubs
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
                return Path.Combine(dir, "stubs");
            }
        }

        public static string CrcOf(string text) => Force.Crc32.Crc32Algorithm.Compute(Encoding.ASCII.GetBytes(text)).ToString("X");

        public static string Read(string path) => File.Exists(path) ? File.ReadAllText(path) : null;

        // Writes a file under the served tree (path with forward slashes).
        public void Write(string path, string text)
        {
            string full = Path.Combine(Root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, text);
        }

        // Writes a zip into the served patch/ folder.
        public void Zip(string name, params string[] namesAndTexts)
        {
            Directory.CreateDirectory(Path.Combine(Root, "patch"));
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(Path.Combine(Root, "patch", name))))
            {
                for (int i = 0; i < namesAndTexts.Length; i += 2)
                {
                    zip.PutNextEntry(new ZipEntry(namesAndTexts[i]));
                    byte[] data = Encoding.ASCII.GetBytes(namesAndTexts[i + 1]);
                    zip.Write(data, 0, data.Length);
                }
            }
        }

        // Writes the config and the package (PackageInfo.ini gzip-compressed, CRLF) into the tree.
        public void Serve()
        {
            served = true;
            Write("wiapatch/UpdateConfig.php", Cfg.ToString());
            string info = Cfg["GAMECODE"] + "," + Cfg["VERSION"];
            foreach (KeyValuePair<string, string> file in Package)
            {
                Write("patch/package" + file.Key.Replace('\\', '/'), file.Value);
                info += "\r\n" + file.Key + "," + file.Value.Length + "," + (Crc.ContainsKey(file.Key) ? Crc[file.Key] : CrcOf(file.Value)) + ",1";
            }
            using (GZipStream gz = new GZipStream(File.Create(Path.Combine(Root, "patch/package/PackageInfo.ini")), CompressionMode.Compress))
            {
                byte[] data = Encoding.ASCII.GetBytes(info);
                gz.Write(data, 0, data.Length);
            }
        }

        // Puts the package's files into the game folder, as a finished install has them.
        public void Install()
        {
            foreach (KeyValuePair<string, string> file in Package)
            {
                string full = Game + file.Key.Replace('\\', '/');
                Directory.CreateDirectory(Path.GetDirectoryName(full));
                File.WriteAllText(full, file.Value);
            }
        }

        public void Copy(string stub) => File.Copy(Path.Combine(Stubs, stub), Path.Combine(Game, stub));

        // Starts the launcher as a person does: VERSION.CFG (when given) in the game folder, the
        // config address as the first argument.
        public void Start(string versionCfg = null)
        {
            if (!served) Serve();
            foreach (KeyValuePair<FieldInfo, object> field in Initial) field.Key.SetValue(null, field.Value);
            if (versionCfg != null) File.WriteAllText(Path.Combine(Game, "VERSION.CFG"), versionCfg);
            Directory.SetCurrentDirectory(Game);
            Form = null;
            string[] args = { Url + "wiapatch/UpdateConfig.php?lang=" };
            UiThread.BeginInvoke((MethodInvoker)(() =>
            {
                typeof(Form1).Assembly.EntryPoint.Invoke(null, new object[] { args });
                // An Application.Exit can leave quit messages behind, one posted after the window
                // has closed: each DoEvents takes at most one off the queue.
                for (int i = 0; i < 10; i++)
                {
                    Thread.Sleep(50);
                    Application.DoEvents();
                }
            }));
            Wait(() => (Form = Application.OpenForms.OfType<Form1>().First()).IsHandleCreated);
        }

        public int Requests(string path) => Regex.Matches(Log, "\"GET " + Regex.Escape(path) + " ").Count;

        public string Log { get { lock (log) return log.ToString(); } }

        public T Get<T>(string field) => (T)typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);

        public string Bar1 => Get<ProgressBarWithTransparentLabel>("progressBar1").Label.Trim();

        public T Ui<T>(Func<T> f) => (T)Form.Invoke(f);

        public void Ready(int version) => Wait(() => Form1.bStartButtonState && Bar1 == Lang.Text("PATCHCOMPLETE_LABEL", version.ToString()));

        // Raises a control event (OnClick, OnMouseEnter, ...) on the window's thread without waiting.
        public void Raise(Control control, string method, EventArgs e = null)
        {
            MethodInfo raise = typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
            Form.BeginInvoke((MethodInvoker)(() => raise.Invoke(control, new object[] { e ?? EventArgs.Empty })));
        }

        public void Click(string field) => Raise(Get<Control>(field), "OnClick");

        // Answers the message box that is open, on its own thread, and returns its text.
        public string Answer(DialogResult result)
        {
            Form box = null;
            Wait(() => (box = Application.OpenForms.Cast<Form>().First(f => f.GetType().Name == "MessageBoxForm")) != null);
            string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            box.Invoke((MethodInvoker)(() => box.DialogResult = result));
            Wait(() => !Application.OpenForms.Cast<Form>().Contains(box));
            return text;
        }

        // The launcher has closed its window (its process would end here).
        public void Exited() => Wait(() => Form.IsDisposed);

        public void Exit()
        {
            Form.BeginInvoke((MethodInvoker)Application.Exit);
            Exited();
        }

        public static int RegistryVersion => (int)Registry.GetValue(Form1.szRegistryKey, "VERSION", -1);

        public void Wait(Func<bool> condition, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                try
                {
                    if (condition()) return;
                }
                catch
                {
                }
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("timed out; progress label: " + (Form == null ? "" : Bar1) + "\n" + Log);
                }
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            if (Form != null && !Form.IsDisposed) Exit();
            server.Kill();
            Directory.SetCurrentDirectory(Path.GetTempPath());
            foreach (string dir in new[] { Game, Root })
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }
    }
}
