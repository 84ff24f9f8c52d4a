/*
 * Each test starts a Launcher, which gives it its own served update tree and game folder. It sets
 * up the config or files, starts the launcher with a VERSION.CFG, then checks the served request
 * log, the game folder and the registry once the launcher is ready, has asked a question or has
 * closed.
 */
using Newtonsoft.Json.Linq;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Patcher.Tests
{
    // Patch chain, package check, repair and self-update.
    public class PatchTests
    {
        [Fact]
        public void PatchChainUnpacksEachListedVersionInOrderAndSkipsMissingOnes()
        {
            using (Launcher l = new Launcher())
            {
                // The server is at 4 and lists only 2 and 4, so a client at 1 fetches those two
                // zips and never asks for 3.
                l.Cfg["VERSION"] = 4;
                l.Cfg["PATCHLIST"] = new JArray("2", "4");
                // The last entry names "../<game folder>.out", which would resolve to a sibling of
                // the game folder.
                l.Zip("WIA00002.zip", "data/Patch2.txt", "two", "data/Game.txt", "old game", "../" + Path.GetFileName(l.Game) + ".out", "outside");
                l.Zip("WIA00004.zip", "data/Patch4.txt", "four");
                l.Start("1\r\nen");
                l.Ready(4);
                Assert.Equal("two", Launcher.Read(l.Game + "/data/Patch2.txt"));
                Assert.Equal("four", Launcher.Read(l.Game + "/data/Patch4.txt"));
                // An entry that leads out of the game folder is not unpacked.
                Assert.False(File.Exists(l.Game + ".out"));
                // Request order is read from positions in the server log.
                Assert.True(l.Log.IndexOf("/patch/WIA00002.zip") < l.Log.IndexOf("/patch/WIA00004.zip"));
                Assert.Equal(0, l.Requests("/patch/WIA00003.zip"));
                // Downloaded zips are removed after unpacking.
                Assert.False(File.Exists(l.Game + "/WIA00002.zip") || File.Exists(l.Game + "/WIA00004.zip"));
                Assert.Equal("4\r\nen", Launcher.Read(l.Game + "/VERSION.CFG"));
                Assert.Equal(4, Launcher.RegistryVersion);
                // The package check that follows puts the listed files right.
                Assert.Equal("game data", Launcher.Read(l.Game + "/data/Game.txt"));
            }
        }

        [Fact]
        public void PackageCheckRefetchesFilesOfAnotherSizeOrCrcFromTheSecondUrl()
        {
            using (Launcher l = new Launcher())
            {
                // Nothing is served under gone/, so the package list fails there; the single
                // request shows the launcher then uses URL2.
                l.Cfg["URL"] = l.Url + "gone/";
                l.Install();
                // "game" differs from "game data" in size, while "README" has the same six bytes
                // as "readme" and differs only in CRC.
                File.WriteAllText(l.Game + "/data/Game.txt", "game");
                File.WriteAllText(l.Game + "/Readme.txt", "README");
                // Version 3 equals the server's, so no patch runs and only the package check acts.
                l.Start("3\r\nen");
                l.Ready(3);
                Assert.Equal("game data", Launcher.Read(l.Game + "/data/Game.txt"));
                Assert.Equal("readme", Launcher.Read(l.Game + "/Readme.txt"));
                Assert.Equal(1, l.Requests("/gone/package/PackageInfo.ini"));
                Assert.Equal(1, l.Requests("/patch/package/Readme.txt"));
            }
        }

        [Fact]
        public void FailingDownloadAsksAfterFiveTries()
        {
            using (Launcher l = new Launcher())
            {
                // Serving now sets the served flag, so Start does not write the deleted file back.
                l.Serve();
                File.Delete(l.Root + "/patch/package/data/Game.txt");
                l.Start("3\r\nen");
                // Only the text up to the first placeholder is compared, since the rest holds
                // arguments; answering No ends the launcher.
                Assert.StartsWith(Lang.Text("DOWNLOAD_ERROR").Split('{')[0], l.Answer(DialogResult.No));
                Assert.Equal(5, l.Requests("/patch/package/data/Game.txt"));
                l.Exited();
            }
        }

        [Fact]
        public void RepairDeletesTheOptionsAndRefetchesFilesThatFailTheCrc()
        {
            using (Launcher l = new Launcher())
            {
                l.Install();
                l.Start("3\r\nen");
                l.Ready(3);
                // Same nine bytes as "game data", so only the CRC check can catch it.
                File.WriteAllText(l.Game + "/data/Game.txt", "GAME DATA");
                File.WriteAllText(l.Game + "/Option.xml", "");
                File.WriteAllText(l.Game + "/Config.ini", "");
                // pictureBox5 raises the repair confirmation that the next line answers.
                l.Click("pictureBox5");
                Assert.Equal(Lang.Text("REPAIRCONFIRM_MSGBOX"), l.Answer(DialogResult.Yes));
                l.Wait(() => Launcher.Read(l.Game + "/data/Game.txt") == "game data");
                l.Ready(3);
                Assert.False(File.Exists(l.Game + "/Option.xml") || File.Exists(l.Game + "/Config.ini"));
                // Readme.txt still matches, so repair does not fetch it.
                Assert.Equal(0, l.Requests("/patch/package/Readme.txt"));
            }
        }

        [Fact]
        public void SelfUpdateUnpacksTheLauncherAndStartsTheUpdater()
        {
            using (Launcher l = new Launcher())
            {
                // Raised above the 1.04 that the other tests serve, which makes the launcher
                // update itself.
                l.Cfg["PATCHERVERSION"] = "1.05";
                l.Zip("WIALauncher.zip", "WIALauncher.ex_", "new launcher");
                l.Copy("SelfUpdate.exe");
                l.Start("3\r\nen");
                l.Exited();
                // The updater is expected to have been started with -patcherupdate, as its args
                // file shows.
                l.Wait(() => Launcher.Read(l.Game + "/SelfUpdate.args") == "-patcherupdate\n");
                Assert.Equal("new launcher", Launcher.Read(l.Game + "/WIALauncher.ex_"));
                Assert.False(File.Exists(l.Game + "/WIALauncher.zip"));
            }
        }
    }
}
