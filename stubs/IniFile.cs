// Stand-in for the Ini library's IniFile: Form1 only creates it with the path of Config.ini.
namespace Ini
{
    public class IniFile
    {
        public string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }
    }
}
