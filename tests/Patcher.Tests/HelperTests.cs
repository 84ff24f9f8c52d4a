/*
 * Checks that Lang.Text picks texts by Form1.szClientLang and fills placeholders in order, and
 * that Form1.UncompressGzip unpacks, keeps or deletes the source and reports bad input.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace Patcher.Tests
{
    // Lang's texts and Form1's gzip helper.
    public class HelperTests
    {
        [Fact]
        public void TextsFollowTheLanguageAndReplacePlaceholdersInOrder()
        {
            Form1.szClientLang = "en";
            // Texts are loaded by init for the current szClientLang, so init is re-run after each
            // language change.
            Lang.init();
            Assert.Equal("Ver 1.2_3", Lang.Text("TITLE_TEXT", "1", "2", "3"));
            // Placeholders without an argument stay in the text.
            Assert.Equal("Ver 1.{1}_{2}", Lang.Text("TITLE_TEXT", "1"));
            // Replacement goes in order, so the "{1}" put in by the first argument is itself
            // replaced by "b": "Ver {0}.{1}_{2}" becomes "Ver {1}.{1}_{2}", then "Ver b.b_{2}",
            // then "Ver b.b_c".
            Assert.Equal("Ver b.b_c", Lang.Text("TITLE_TEXT", "{1}", "b", "c"));
            // An unknown key comes back as the key itself.
            Assert.Equal("NO_SUCH_KEY", Lang.Text("NO_SUCH_KEY", "1"));
            Assert.NotNull(Lang.optionsbtn_3);
            Form1.szClientLang = "jp";
            Lang.init();
            Assert.Equal("ตัวช่วยการติดตั้ง (Ver 1.04.0_JP)", Lang.Text("TITLE_INSTALL_TEXT", "1.04", "0", "JP"));
        }

        [Fact]
        public void UncompressGzipWritesTheFileAndDeletesTheGzipUnlessKept()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string gz = Path.Combine(dir, "a.gz"), output = Path.Combine(dir, "a.txt");
            using (GZipStream stream = new GZipStream(File.Create(gz), CompressionMode.Compress))
            {
                byte[] data = Encoding.ASCII.GetBytes("packed text");
                stream.Write(data, 0, data.Length);
            }
            // With keep set to false the .gz stays; the default call deletes it.
            Assert.True(Form1.UncompressGzip(gz, output, false));
            Assert.Equal("packed text", File.ReadAllText(output));
            Assert.True(File.Exists(gz));
            Assert.True(Form1.UncompressGzip(gz, output));
            Assert.False(File.Exists(gz));

            File.WriteAllText(gz, "not gzip");
            // The output is deleted first so the check shows that bad gzip data creates no file.
            File.Delete(output);
            Assert.False(Form1.UncompressGzip(gz, output));
            Assert.False(File.Exists(output));
            Directory.Delete(dir, true);
        }
    }
}
