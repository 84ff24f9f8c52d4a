/*
 * Tests the launcher window's controls by clicking its picture boxes and raising mouse events.
 * Private fields of the form and of ConfigDialog are read through reflection. The start button and
 * the notice page bridge both launch the copied wia.exe, and the key it received is checked in the
 * wia.args file in the game folder. Options opens ConfigDialog. CheckMusic runs its music check
 * and returns null when the dialog closed instead of showing a result.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Patcher.Tests
{
    // The window's buttons, the notice page bridge and the options window.
    public class WindowTests
    {
        [Fact]
        public void StartButtonStartsTheGameWithTheHashAndExits()
        {
            using (Launcher l = new Launcher())
            {
                l.Install();
                l.Copy("wia.exe");
                l.Start("3\r\nen");
                l.Ready(3);
                l.Click("pictureBox2");
                l.Exited();
                // The args file is polled, not asserted at once, because it is read after the
                // launcher has exited; it holds the T3KEY hash and a newline.
                l.Wait(() => Launcher.Read(l.Game + "/wia.args") == "T3KEY\n");
            }
        }

        [Fact]
        public void NoticePageBridgeStartsTheGameWithTheGivenKeyThroughTheOpenLauncher()
        {
            using (Launcher l = new Launcher())
            {
                l.Install();
                l.Copy("wia.exe");
                l.Start("3\r\nen");
                l.Ready(3);
                // The bridge is called on a new object, not on the form, yet the game still starts
                // through the running launcher, which then exits.
                new CustomBrowserInvokeFunction().RunGameFB("AUTHKEY");
                l.Exited();
                l.Wait(() => Launcher.Read(l.Game + "/wia.args") == "AUTHKEY\n");
            }
        }

        [Fact]
        public void CloseButtonAsksAndOnlyYesExits()
        {
            using (Launcher l = new Launcher())
            {
                l.Install();
                l.Start("3\r\nen");
                l.Ready(3);
                l.Click("pictureBox1");
                // No leaves the form undisposed and bIsBeingExit false; only the second click,
                // answered Yes, exits.
                Assert.Equal(Lang.Text("EXITCONFIRM_MSGBOX"), l.Answer(DialogResult.No));
                Assert.False(l.Form.IsDisposed);
                Assert.False(l.Form.bIsBeingExit);
                l.Click("pictureBox1");
                Assert.Equal(Lang.Text("EXITCONFIRM_MSGBOX"), l.Answer(DialogResult.Yes));
                l.Exited();
                Assert.True(l.Form.bIsBeingExit);
            }
        }

        [Fact]
        public void EachButtonShowsItsStateImage()
        {
            using (Launcher l = new Launcher())
            {
                l.Install();
                l.Start("3\r\nen");
                l.Ready(3);
                // Images are listed for enter, press, release and leave. After release the start
                // button shows its hover image again, while repair and options go back to their
                // first image.
                Check(l, "pictureBox2", Lang.startbtn_2, Lang.startbtn_3, Lang.startbtn_2, Lang.startbtn_1);
                Check(l, "pictureBox5", Lang.repairbtn_2, Lang.repairbtn_3, Lang.repairbtn_1, Lang.repairbtn_1);
                Check(l, "pictureBox3", Lang.optionsbtn_2, Lang.optionsbtn_3, Lang.optionsbtn_1, Lang.optionsbtn_1);
            }
        }

        // Raises enter, press, release and leave in turn and checks the image after each.
        static void Check(Launcher l, string field, params object[] images)
        {
            PictureBox box = l.Get<PictureBox>(field);
            string[] events = { "OnMouseEnter", "OnMouseDown", "OnMouseUp", "OnMouseLeave" };
            for (int i = 0; i < events.Length; i++)
            {
                // Only press and release (i is 1 or 2) get left-button MouseEventArgs; enter and
                // leave pass EventArgs.Empty.
                EventArgs e = i == 1 || i == 2 ? new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) : EventArgs.Empty;
                l.Raise(box, events[i], e);
                Assert.Same(images[i], l.Ui(() => box.Image));
            }
        }

        // Opens the options window through the options button.
        static ConfigDialog Options(Launcher l)
        {
            l.Click("pictureBox3");
            ConfigDialog dialog = null;
            // Polls until the first open ConfigDialog has a window handle, so its controls can be
            // used.
            l.Wait(() => (dialog = Application.OpenForms.OfType<ConfigDialog>().First()).IsHandleCreated);
            return dialog;
        }

        /// <summary>
        /// A field name that does not exist makes GetField return null, and the cast call then
        /// throws.
        /// </summary>
        static T Part<T>(ConfigDialog dialog, string field) => (T)typeof(ConfigDialog).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);

        static string CheckMusic(Launcher l)
        {
            ConfigDialog dialog = Options(l);
            l.Ui(() => { Part<Button>(dialog, "button1").PerformClick(); return 0; });
            // The check is over when button1 is enabled again or when the dialog has closed; a
            // closed dialog yields null.
            l.Wait(() => dialog.IsDisposed || l.Ui(() => Part<Button>(dialog, "button1").Enabled));
            return dialog.IsDisposed ? null : l.Ui(() => Part<Label>(dialog, "label2").Text);
        }

        [Fact]
        public void MusicAddOnDownloadFetchesWhatIsMissingThenFindsItComplete()
        {
            using (Launcher l = new Launcher())
            {
                // Each list line is a file name and its size; each served file is 6 bytes.
                l.Write("Data/WBMList.txt", "bgm001.wbm,6\r\nbgm002.wbm,6\r\nbgm003.wbm,6\r\n");
                l.Write("Data/bgm001.wbm", "music1");
                l.Write("Data/bgm002.wbm", "music2");
                l.Write("Data/bgm003.wbm", "music3");
                l.Install();
                Directory.CreateDirectory(l.Game + "/data/WBM");
                File.WriteAllText(l.Game + "/data/WBM/bgm001.wbm", "music1");
                // bgm001 matches, bgm002 is only 5 bytes and bgm003 is missing, so only the last
                // two are downloaded.
                File.WriteAllText(l.Game + "/data/WBM/bgm002.wbm", "music");
                l.Start("3\r\nen");
                l.Ready(3);
                // The first check finds files to fetch and closes the dialog, which gives null.
                Assert.Null(CheckMusic(l));
                l.Wait(() => Launcher.Read(l.Game + "/data/WBM/bgm003.wbm") == "music3");
                l.Ready(3);
                Assert.Equal("music2", Launcher.Read(l.Game + "/data/WBM/bgm002.wbm"));
                Assert.Equal(0, l.Requests("/Data/bgm001.wbm"));
                // With all three files now correct, a second check shows the complete text.
                Assert.Equal(Lang.Text("OPTIONS_MUSICDL_CHECKING_COMPLETE"), CheckMusic(l));
            }
        }

        [Fact]
        public void MusicAddOnListThatCannotBeFetchedShowsFail()
        {
            using (Launcher l = new Launcher())
            {
                // Points the music list at a path the server does not serve, so the list fetch
                // fails.
                l.Cfg["WBMURL"] = l.Url + "none/";
                l.Install();
                l.Start("3\r\nen");
                l.Ready(3);
                Assert.Equal(Lang.Text("OPTIONS_MUSICDL_CHECKING_FAIL"), CheckMusic(l));
            }
        }

        [Fact]
        public void LanguageChoiceIsSavedInVersionCfgAndReadAtTheNextStart()
        {
            using (Launcher l = new Launcher())
            {
                l.Install();
                l.Start("3\r\nth");
                l.Ready(3);
                ConfigDialog dialog = Options(l);
                // The th session opens with radioButton1 checked; checking radioButton2 rewrites
                // the language line of VERSION.CFG at once.
                Assert.True(l.Ui(() => Part<RadioButton>(dialog, "radioButton1").Checked));
                l.Ui(() => Part<RadioButton>(dialog, "radioButton2").Checked = true);
                Assert.Equal("3\r\nen", Launcher.Read(l.Game + "/VERSION.CFG"));
                Assert.True(l.Ui(() => Part<Label>(dialog, "label4").Visible));
                Assert.Equal("เปลี่ยนภาษาเรียบร้อย จะมีผลเมื่อเริ่ม Launcher ใหม่ในครั้งถัดไป", l.Ui(() => Part<Label>(dialog, "label4").Text));
                l.Exit();
                // Start without a text reads the VERSION.CFG saved above, so the label now ends in
                // EN.
                l.Start();
                l.Ready(3);
                Assert.Equal("Ver 1.04.3_EN", l.Ui(() => l.Get<Label>("label6").Text));
            }
        }
    }
}
