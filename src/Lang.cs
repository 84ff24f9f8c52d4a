/*
 * Builds a process-wide table of UI message templates and a set of button bitmaps for one of two
 * display languages, then formats messages from that table on request. init reads
 * Form1.szClientLang once per call: the value "en" loads English strings and the English image
 * set, and any other value, null included, loads Thai. Text looks a key up in the shared static
 * dictionary and substitutes positional arguments into it. Because dict and the bitmap fields are
 * static and only init fills them, init has to run before Text is used or the bitmaps are read;
 * until then Text returns the bare key and the bitmaps are null.
 */
using Patcher.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace Patcher
{
    public class Lang
    {
        /// <summary>
        /// Shared by every caller in the process. Keys are message IDs and values are templates
        /// with numbered {i} placeholders. Entries are written with the indexer rather than Add, so
        /// a second init call overwrites each key in place instead of throwing on duplicates. Both
        /// branches write the same key set, so switching languages leaves no entries from the other
        /// language behind.
        /// </summary>
        public static Dictionary<string, string> dict = new Dictionary<string, string>();

        /// <summary>
        /// Fills dict and the ten bitmap fields for the current client language. It reads
        /// Form1.szClientLang at call time, so a language change only shows up after init runs
        /// again.
        /// </summary>
        public static void init()
        {
            // The comparison is exact and case-sensitive, so a value such as "EN" falls through to
            // the Thai branch.
            if (Form1.szClientLang == "en")
            {
                // Title templates take three arguments; for example, Text("TITLE_TEXT", "2", "1",
                // "5") yields "Ver 2.1_5".
                dict["TITLE_TEXT"] = "Ver {0}.{1}_{2}";
                dict["TITLE_INSTALL_TEXT"] = "Client Installer (Ver {0}.{1}_{2})";

                // The _TEST keys use the same three placeholders and only add a suffix, so a
                // caller passes the same arguments whichever key it picks.
                dict["TITLE_TEXT_TEST"] = "Ver {0}.{1}_{2}_TEST";
                dict["TITLE_INSTALL_TEXT_TEST"] = "Client Installer (Ver {0}.{1}_{2})_TEST";

                dict["CHECKING_PATCH"] = "Checking new patches.";
                // Message-box templates use '\n' for line breaks, and {0} stands for the file
                // being accessed; the Yes/No wording describes the choices offered to the user.
                dict["CRC_ERR_MAKHASH"] = "Cannot access file '{0}'\nPlease check if other programs are using this file.\n\nClick 'Yes' to try again, Click 'No' to exit.";
                dict["DRIVE_SPACE_NOT_ENOUGH1"] = "Drive space not enough ({0}) Requires at least 4 GB.";
                dict["DRIVE_SPACE_NOT_ENOUGH2"] = "Drive space not enough ({0}) Requires at least 200 MB.";
                dict["JSON_INVALID"] = "The internet requires a login.";
                dict["JSON_INVALID_MSGBOX"] = "The internet requires a login!\nAfter successfully logging in, close WIA Launcher and run again.";
                dict["JSON_ERROR"] = "An error occurred\n\nError: {0}";

                dict["MAINTENANCE_LABEL"] = "Temporary server maintenance";
                dict["SKIPPATCH_LABEL"] = "Skip Patch";
                dict["CHECKINGFILE_LABEL"] = "Checking files..";
                dict["PATCHINSTALL_LABEL"] = "Installing the update patch";
                dict["DOWNLOADING_LABEL"] = "Downloading";
                dict["PACKAGEFILECHECK_ERROR"] = "An error occurred while checking the game files.\nTry check files again?";
                dict["PACKAGEFILECHECK_ERROR2"] = "An error occurred while checking the game files (Code 2)\nTry check files again?";
                dict["PACKAGEINFO_ERROR"] = "An error occurred while checking for updates.\nPlease check your internet connection!!";
                dict["CRCCHECK_LABEL"] = "Verify the authenticity of files";
                dict["PATCHCOMPLETE_LABEL"] = "Ready to Start Game ({0})";
                dict["SELFUPDATE_RESTARTING_LABEL"] = "Please wait. Restarting patcher in {0} Second(s)";
                dict["UNZIP_ERROR"] = "Unable to read zip file. File may be damaged. Please try entering the program again.\n\nError: {0}";
                dict["FILE_LABEL"] = "File";
                dict["UNZIP_ERROR2"] = "An error occurred during file installation.\nError: {0}\n\nClick 'Yes' to try again or click 'No' to exit.";
                dict["CHECKINGPATCHLIST_LABEL"] = "Checking for updates..";
                dict["CHECKINGPATCHLIST_ERROR"] = "An error occurred while downloading\nError: {0}\n\nTry download again?";
                dict["SELFUPDATE_LABEL"] = "Updating the patcher (Ver.{0})";
                dict["PACKAGEINFOCHECK_LABEL"] = "Processing accuracy";
                // Takes three arguments, and the template appends "ps" directly after {2}. For
                // example, Text("DOWNLOADINGINFO_LABEL", "10 MB", "50 MB", "2 MB") gives "Size 10
                // MB/50 MB Speed 2 MBps".
                dict["DOWNLOADINGINFO_LABEL"] = "Size {0}/{1} Speed {2}ps";
                dict["DOWNLOAD_DRIVESPACE_NOTENOUGH"] = "Current drive space is not enough to save file {0} size {1}\nTry download again?";
                dict["DOWNLOAD_ERROR"] = "An error occurred while downloading\nError: {0}\n\nTry download again?";
                dict["FILEACCESS_ERROR"] = "Cannot access file '{0}'\nPlease check if other programs are using this file.\n\nClick 'Yes' to try again, Click 'No' to exit.";
                dict["EXITCONFIRM_MSGBOX"] = "Exit WIA Launcher?";
                dict["REPAIRCONFIRM_MSGBOX"] = "Do you want to repair client files?";

                dict["OPTIONS_TITLE"] = "Options";
                dict["OPTIONS_MUSICDL_DESC"] = "Downloading add-on game files to reduce the delay of loading music files within the game.  Proceed to download all the music files stored in the device in advance.";
                dict["OPTIONS_LANGTAB_TITLE"] = "Language";
                dict["OPTIONS_LANGTAB_DESC"] = "Choose the language used for the display, affects both the launcher and the in-game language.";
                dict["OPTIONS_LANG_SAVEDESC"] = "The language has been changed. It takes effect the next time the launcher restarts.";
                dict["OPTIONS_MUSICDL_CHECKING"] = "File Checking:";
                dict["OPTIONS_MUSICDL_CHECKING_FAIL"] = "There was a problem fetching the file list.  Please try again.";
                dict["OPTIONS_MUSICDL_CHECKING_COMPLETE"] = "Inspection completed. Complete game files.";

                // These assignments replace the public static image fields. Each branch sets all
                // ten fields (four start, three repair and three options), so every field is
                // non-null after any init call.
                Lang.startbtn_1 = Resources.startbtn_en_1;
                Lang.startbtn_2 = Resources.startbtn_en_2;
                Lang.startbtn_3 = Resources.startbtn_en_3;
                Lang.startbtn_4 = Resources.startbtn_en_4;

                Lang.repairbtn_1 = Resources.repairbtn_en_1;
                Lang.repairbtn_2 = Resources.repairbtn_en_2;
                Lang.repairbtn_3 = Resources.repairbtn_en_3;

                Lang.optionsbtn_1 = Resources.optionsbtn_en_1;
                Lang.optionsbtn_2 = Resources.optionsbtn_en_2;
                Lang.optionsbtn_3 = Resources.optionsbtn_en_3;
            }
            else
            {
                // The Thai templates keep the same keys and placeholder numbering as the English
                // ones, so callers pass the same arguments in either language. A key added to only
                // one branch comes back from Text as the raw key name in the other language.
                dict["TITLE_TEXT"] = "Ver {0}.{1}_{2}";
                dict["TITLE_INSTALL_TEXT"] = "ตัวช่วยการติดตั้ง (Ver {0}.{1}_{2})";

                dict["TITLE_TEXT_TEST"] = "Ver {0}.{1}_{2}_TEST";
                dict["TITLE_INSTALL_TEXT_TEST"] = "ตัวช่วยการติดตั้ง (Ver {0}.{1}_{2})_TEST";

                dict["CHECKING_PATCH"] = "กำลังตรวจสอบแพตช์ใหม่";
                dict["CRC_ERR_MAKHASH"] = "ไม่สามารถเข้าถึงไฟล์ {0}\nกรุณาตรวจสอบว่ามีโปรแกรมอื่นใช้ไฟล์นี้อยู่หรือไม่\n\nกด Yes เพื่อลองใหม่ กด No เพื่อออกจากโปรแกรม";
                dict["DRIVE_SPACE_NOT_ENOUGH1"] = "เนื้อที่ว่างของไดรว์ปัจจุบัน ({0}) ไม่เพียงพอต่อการติดตั้งเกม ต้องการอย่างน้อย 4 GB";
                dict["DRIVE_SPACE_NOT_ENOUGH2"] = "แจ้งเตือนเนื้อที่ว่างของไดรว์ปัจจุบัน ({0}) ไม่เพียงพอต่อการเล่นเกม ต้องการอย่างน้อย 200 MB หากดำเนินการต่อไปอาจเกิดปัญหาบางอย่างขึ้นได้";
                dict["JSON_INVALID"] = "อินเตอร์เน็ตจำเป็นต้องมีการเข้าสู่ระบบ";
                dict["JSON_INVALID_MSGBOX"] = "อินเตอร์เน็ตจำเป็นต้องมีการเข้าสู่ระบบ!\nหลังจากเข้าสู่ระบบเรียบร้อยแล้วให้ปิด WIA Launcher แล้วเปิดใหม่อีกครั้ง";
                dict["JSON_ERROR"] = "เกิดข้อผิดพลาดบางประการ\n\nError: {0}";

                dict["MAINTENANCE_LABEL"] = "ปิดปรับปรุงเซิร์ฟเวอร์ชั่วคราว";
                dict["SKIPPATCH_LABEL"] = "แพตช์อัพเดทไม่ใช้งาน กำลังข้ามแพตช์";
                dict["CHECKINGFILE_LABEL"] = "กำลังตรวจสอบไฟล์..";
                dict["PATCHINSTALL_LABEL"] = "กำลังติดตั้งแพตช์อัพเดท";
                dict["DOWNLOADING_LABEL"] = "กำลังดาวน์โหลด";
                dict["PACKAGEFILECHECK_ERROR"] = "เกิดข้อผิดพลาดระหว่างการตรวจสอบไฟล์เกม\nดำเนินการใหม่อีกครั้งหรือไม่?";
                dict["PACKAGEFILECHECK_ERROR2"] = "เกิดข้อผิดพลาดระหว่างการตรวจสอบไฟล์เกม (Code:2)\nดำเนินการใหม่อีกครั้งหรือไม่?";
                dict["PACKAGEINFO_ERROR"] = "เกิดข้อผิดพลาดในการตรวจหาอัพเดท\nกรุณาตรวจสอบสถานะการให้บริการอินเตอร์เน็ตของท่าน!!";
                dict["CRCCHECK_LABEL"] = "ตรวจสอบความถูกต้องของไฟล์";
                dict["PATCHCOMPLETE_LABEL"] = "อัพเดทข้อมูลเกมล่าสุดแล้ว ({0})";
                dict["SELFUPDATE_RESTARTING_LABEL"] = "กรุณารอสักครู่ กำลังเริ่มต้นระบบแพตช์เชอร์ใหม่ในอีก {0} วินาที";
                dict["UNZIP_ERROR"] = "ไม่สามารถอ่าน zip file ได้ เนื่องจากเกิดปัญหาบางประการ กรุณาลองเข้าโปรแกรมอีกครั้ง\n\nError: {0}";
                dict["FILE_LABEL"] = "ไฟล์";
                dict["UNZIP_ERROR2"] = "เกิดข้อผิดพลาดระหว่างการติดตั้งไฟล์\nError: {0}\n\nกด Yes เพื่อลองอีกครั้ง หรือกด No เพื่อออกจากโปรแกรม";
                dict["CHECKINGPATCHLIST_LABEL"] = "กำลังตรวจหาอัพเดท..";
                dict["CHECKINGPATCHLIST_ERROR"] = "เกิดข้อผิดพลาดระหว่างดาวน์โหลด\nError: {0}\n\nต้องการดาวน์โหลดอีกครั้งหรือไม่?";
                dict["SELFUPDATE_LABEL"] = "กำลังปรับปรุงระบบแพตช์เชอร์ใหม่ (Ver.{0})";
                dict["PACKAGEINFOCHECK_LABEL"] = "ประมวลผลความถูกต้อง";
                dict["DOWNLOADINGINFO_LABEL"] = "ขนาด {0}/{1} ความเร็ว {2}ps";
                dict["DOWNLOAD_DRIVESPACE_NOTENOUGH"] = "พื้นที่ว่างไม่เพียงพอในการดาวน์โหลดไฟล์ {0} ขนาด {1} แนะนำให้ลบไฟล์ที่ไม่จำเป็นออกก่อน\nต้องการดาวน์โหลดอีกครั้งหรือไม่?";
                dict["DOWNLOAD_ERROR"] = "เกิดข้อผิดพลาดระหว่างดาวน์โหลด\nError: {0}\n\nต้องการดาวน์โหลดอีกครั้งหรือไม่?";
                dict["FILEACCESS_ERROR"] = "ไม่สามารถเข้าถึงไฟล์ '{0}'\nกรุณาตรวจสอบว่ามีโปรแกรมอื่นใช้ไฟล์นี้อยู่หรือไม่\n\nกด Yes เพื่อลองใหม่ กด No เพื่อออกจากโปรแกรม";
                dict["EXITCONFIRM_MSGBOX"] = "ต้องการออกจาก WIA Launcher ใช่หรือไม่?";
                dict["REPAIRCONFIRM_MSGBOX"] = "ต้องการซ่อมแซมไฟล์เกมใช่หรือไม่?";

                dict["OPTIONS_TITLE"] = "ตั้งค่า";
                dict["OPTIONS_MUSICDL_DESC"] = "ดาวน์โหลดไฟล์เกมส่วนเสริมเพื่อลดปัญหาการโหลดไฟล์เพลงภายในเกมล่าช้า ดำเนินการเพื่อทำการดาวน์โหลดไฟล์เพลงทั้งหมดเก็บไว้ในเครื่องล่วงหน้า";
                dict["OPTIONS_LANGTAB_TITLE"] = "ภาษา";
                dict["OPTIONS_LANGTAB_DESC"] = "เลือกภาษาที่ใช้สำหรับการแสดงผล มีผลทั้ง Launcher และภาษาภายในเกม";
                dict["OPTIONS_LANG_SAVEDESC"] = "เปลี่ยนภาษาเรียบร้อย จะมีผลเมื่อเริ่ม Launcher ใหม่ในครั้งถัดไป";
                dict["OPTIONS_MUSICDL_CHECKING"] = "ตรวจสอบไฟล์:";
                dict["OPTIONS_MUSICDL_CHECKING_FAIL"] = "เกิดปัญหาในการเรียกรายการไฟล์ กรุณาลองใหม่อีกครั้ง";
                dict["OPTIONS_MUSICDL_CHECKING_COMPLETE"] = "ตรวจสอบเสร็จสิ้น ไฟล์เกมส่วนเสริมสมบูรณ์";

                // Same ten fields as the English branch, loaded from the Thai-named resources.
                Lang.startbtn_1 = Resources.startbtn_th_1;
                Lang.startbtn_2 = Resources.startbtn_th_2;
                Lang.startbtn_3 = Resources.startbtn_th_3;
                Lang.startbtn_4 = Resources.startbtn_th_4;

                Lang.repairbtn_1 = Resources.repairbtn_th_1;
                Lang.repairbtn_2 = Resources.repairbtn_th_2;
                Lang.repairbtn_3 = Resources.repairbtn_th_3;

                Lang.optionsbtn_1 = Resources.optionsbtn_th_1;
                Lang.optionsbtn_2 = Resources.optionsbtn_th_2;
                Lang.optionsbtn_3 = Resources.optionsbtn_th_3;
            }
        }

        /// <summary>
        /// Looks up the message for a key and swaps each "{i}" with args[i], in order from index
        /// 0. For example, Text("TITLE_TEXT", "1", "2", "3") gives "Ver 1.2_3". Placeholders with
        /// no matching argument stay in the result as written. Extra arguments are ignored.
        /// </summary>
        public static string Text(string key, params string[] args)
        {
            // A builder lets each placeholder be replaced in place without creating a new string
            // for every argument.
            StringBuilder sb = new StringBuilder();

            // The try covers both the lookup and the substitution. A key missing from dict throws
            // on the indexer before anything is appended, so the catch leaves just the key in the
            // builder.
            try
            {
                sb.Append(dict[key]);

                // With no arguments, the template is returned exactly as stored, and any {i}
                // placeholders stay in it.
                if (args.Length > 0)
                {
                    for (int i = 0; i < args.Length; i++)
                    {
                        // Replace rewrites every occurrence across the whole builder, and it runs
                        // in index order, so text inside an earlier argument can itself be
                        // replaced later. Tracing Text("TITLE_TEXT", "{1}", "x", "y"): step 0
                        // gives "Ver {1}.{1}_{2}", step 1 gives "Ver x.x_{2}", and step 2 gives
                        // "Ver x.x_y". A null element throws here.
                        sb.Replace("{" + i + "}", args[i].ToString());
                    }
                }
            }
            catch
            {
                // This runs after any exception, including one thrown partway through
                // substitution. In that case the partly filled template is already in the builder
                // and the key is appended after it. For example, Text("FILE_LABEL", (string)null)
                // returns "FileFILE_LABEL".
                sb.Append(key);
            }

            // Every path returns a string. Failures are never passed on to the caller; they show
            // up only as the key text appearing in the result.
            return sb.ToString();
        }

        /// <summary>
        /// Button images chosen by init for the current language. They stay null until init has
        /// run, and each init call replaces them.
        /// </summary>
        public static System.Drawing.Bitmap startbtn_1;
        public static System.Drawing.Bitmap startbtn_2;
        public static System.Drawing.Bitmap startbtn_3;
        public static System.Drawing.Bitmap startbtn_4;

        /// <summary>
        /// Three repair-button images, set by both language branches.
        /// </summary>
        public static System.Drawing.Bitmap repairbtn_1;
        public static System.Drawing.Bitmap repairbtn_2;
        public static System.Drawing.Bitmap repairbtn_3;

        /// <summary>
        /// Three options-button images, set by both language branches.
        /// </summary>
        public static System.Drawing.Bitmap optionsbtn_1;
        public static System.Drawing.Bitmap optionsbtn_2;
        public static System.Drawing.Bitmap optionsbtn_3;
    }
}
