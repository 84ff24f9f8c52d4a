/*
 * Drives the launcher form through the Launcher test harness and checks three things: Form1's
 * static fields, the label and bar texts, and how many requests reached the harness's server. Each
 * test first sets up installed files, config keys or served files. It then calls Start and waits
 * with Ready or Wait before asserting. The config keys decide whether the launcher reaches the
 * package check, shows maintenance or the login texts, or keeps its own built-in values.
 */
using Newtonsoft.Json.Linq;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Patcher.Tests
{
    // Start, up-to-date check, first install and the update config's rules.
    public class StartTests
    {
        [Theory]
        [InlineData("en", "Ready to Start Game (3)")]
        [InlineData("th", "อัพเดทข้อมูลเกมล่าสุดแล้ว (3)")]
        public void StartReadsVersionCfgAndFetchesTheConfigInItsLanguage(string lang, string ready)
        {
            using (Launcher l = new Launcher())
            {
                l.Install();
                // VERSION.CFG holds the version on its first line and the language on its second,
                // separated by CRLF; "3\r\nen" gives the label "Ver 1.04.3_EN".
                l.Start("3\r\n" + lang);
                l.Ready(3);
                Assert.Equal("Ver 1.04.3_" + lang.ToUpper(), l.Ui(() => l.Get<Label>("label6").Text));
                Assert.Equal(ready, l.Bar1);
                // Exactly one config fetch, carrying the second line of VERSION.CFG as the lang
                // query value.
                Assert.Equal(1, l.Requests("/wiapatch/UpdateConfig.php?lang=" + lang));
            }
        }

        [Fact]
        public void UpToDateClientChecksItsFilesAndDownloadsNothing()
        {
            using (Launcher l = new Launcher())
            {
                l.Install();
                l.Start("3\r\nen");
                l.Ready(3);
                Assert.Equal(1, l.Requests("/patch/package/PackageInfo.ini"));
                // Neither package file is requested, so both installed copies passed the check
                // against the package list.
                Assert.Equal(0, l.Requests("/patch/package/data/Game.txt") + l.Requests("/patch/package/Readme.txt"));
            }
        }

        [Fact]
        public void FirstInstallDownloadsEveryFileWritesTheVersionAndRunsTheCrcPass()
        {
            using (Launcher l = new Launcher())
            {
                // Only Readme.txt gets a listed CRC, so Game.txt is fetched once and Readme.txt
                // twice.
                l.Crc["\\Readme.txt"] = "1234";
                // There is no Install and no VERSION.CFG text, so bNoCFG is set and the language
                // comes from the UI culture.
                l.Start();
                l.Ready(3);
                // Only an English UI culture gives en; every other culture expects th.
                string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "en" ? "en" : "th";
                Assert.True(Form1.bNoCFG);
                Assert.Equal(lang, Form1.szClientLang);
                Assert.Equal(Lang.Text("TITLE_INSTALL_TEXT", "1.04", "0", lang.ToUpper()), l.Ui(() => l.Get<Label>("label6").Text));
                Assert.Equal("game data", Launcher.Read(l.Game + "/data/Game.txt"));
                Assert.Equal("readme", Launcher.Read(l.Game + "/Readme.txt"));
                // The first install writes VERSION.CFG in the same two-line format that Start
                // reads.
                Assert.Equal("3\r\n" + lang, Launcher.Read(l.Game + "/VERSION.CFG"));
                Assert.Equal(3, Launcher.RegistryVersion);
                // The CRC pass finds the file whose listed CRC differs, deletes it and fetches it again.
                Assert.Equal(2, l.Requests("/patch/package/Readme.txt"));
                Assert.Equal(1, l.Requests("/patch/package/data/Game.txt"));
            }
        }

        [Theory]
        [InlineData("SERVICE", "false")]
        [InlineData("PATCHLIST", "[\"2\"]")]
        public void ClosedServerShowsMaintenance(string key, string value)
        {
            using (Launcher l = new Launcher())
            {
                // Either key alone closes the service, and the launcher stops before the package
                // list is fetched.
                l.Cfg[key] = JToken.Parse(value);
                l.Start("3\r\nen");
                l.Wait(() => l.Bar1 == Lang.Text("MAINTENANCE_LABEL"));
                Assert.True(Form1.bAllComplete);
                Assert.False(Form1.bStartButtonState);
                Assert.Equal(0, l.Requests("/patch/package/PackageInfo.ini"));
            }
        }

        [Fact]
        public void ConfigThatIsNotJsonShowsTheLoginTexts()
        {
            using (Launcher l = new Launcher())
            {
                l.Serve();
                // An HTML page is served in place of the JSON config; the resulting message box is
                // answered OK, and the start button stays disabled.
                l.Write("wiapatch/UpdateConfig.php", "<html>login</html>");
                l.Start("3\r\nen");
                Assert.Equal(Lang.Text("JSON_INVALID_MSGBOX"), l.Answer(DialogResult.OK));
                Assert.Equal(Lang.Text("JSON_INVALID"), l.Bar1);
                Assert.False(Form1.bStartButtonState);
            }
        }

        [Fact]
        public void ConfigKeysThatAreAbsentNullOrEmptyKeepTheLaunchersValuesAndFalseCounts()
        {
            using (Launcher l = new Launcher())
            {
                // An empty string, a null, an empty object, an empty array and a missing key each
                // leave the launcher's own value, as the asserts below check one by one.
                l.Cfg["T3HASH"] = "";
                l.Cfg["WBMURL"] = JValue.CreateNull();
                l.Cfg["NOTICEURL"] = new JObject();
                l.Cfg["URL2"] = new JArray();
                l.Cfg.Remove("GAMECODE");
                l.Cfg["PACKAGEUSE"] = false;
                l.Start("3\r\nen");
                l.Ready(3);
                Assert.Equal(Launcher.Initial[typeof(Form1).GetField("szT3Hash")], Form1.szT3Hash);
                Assert.Equal("http://wia.launcher.example:12500/Data/", Form1.szWBMDownloadURL);
                Assert.Equal("http://wia.launcher.example/th/GameLauncher/", l.Get<string>("szNoticeURL"));
                // URL2 has no built-in value, so an empty array leaves it null.
                Assert.Null(Form1.szPATHURL2);
                Assert.Equal("WIA", l.Get<string>("szGameCode"));
                // PACKAGEUSE false is a value: no package check, and repair is off.
                Assert.True(Form1.bNoPackageUpdate);
                Assert.Equal(0, l.Requests("/patch/package/PackageInfo.ini"));
                Assert.Same(Lang.repairbtn_3, l.Ui(() => l.Get<PictureBox>("pictureBox5").Image));
            }
        }
    }
}
