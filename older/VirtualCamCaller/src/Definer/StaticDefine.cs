/*
 * Stores and loads per-camera setting text as GB2312-encoded files in a settings folder. The
 * folder defaults to a subfolder of the application's startup directory and can be changed through
 * SettingBasePath. getCameraSetting and setCameraSetting build the same file name from a camera
 * ID. Read or write failures show a message box instead of throwing.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
namespace Definer
{
    class StaticDefine
    {
        /// <summary>
        /// The property has only a setter, so the methods below read this field directly.
        /// </summary>
        static string s_strSettingBasePath = Application.StartupPath + "\\VirtualCamSetting\\";
        public static string SettingBasePath
        {
            set
            {
                s_strSettingBasePath = value;
                // A trailing backslash is added because file names are appended to this path by
                // plain string concatenation.
                if (!s_strSettingBasePath.EndsWith("\\"))
                    s_strSettingBasePath += "\\";
                if (!Directory.Exists(s_strSettingBasePath))
                {
                    try
                    {
                        // A failure here is ignored, so the path is kept even if the folder cannot
                        // be made; later reads then return "" and writes show an error box.
                        Directory.CreateDirectory(s_strSettingBasePath);
                    }
                    catch (Exception)
                    {


                    }
                }
            }
        }
        public static string getCameraSetting(string strID)
        {
            //配置文件规定为ID-CameraSetting.txt，其中对于ID中的冒号则用横线替换以避免知路劲问题
            string strFile = string.Format("{0}-CameraSetting.txt", strID);
            // The colon is replaced, so ID "a:b" maps to "a-b-CameraSetting.txt".
            strFile = strFile.Replace(':', '-');
            string strPath = s_strSettingBasePath + strFile;
            if (!File.Exists(strPath))
            {
                return "";
            }
            else
            {

                try
                {
                    string strConfigText = "";
                    using (StreamReader sr = new StreamReader(strPath, Encoding.GetEncoding("GB2312")))
                    {
                        string strTmp = "";
                        while ((strTmp = sr.ReadLine()) != null)
                        {
                            // Lines are joined with CRLF only between lines, so a trailing line
                            // break in the file is dropped.
                            if (strConfigText.Length > 0)
                                strConfigText += "\r\n";
                            strConfigText += strTmp;
                        }
                    }

                    return strConfigText;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return "";
                }
            }
        }
        public static void setCameraSetting(string strID, string strSettingTxt)
        {
            if (!Directory.Exists(s_strSettingBasePath))
            {
                try
                {
                    Directory.CreateDirectory(s_strSettingBasePath);
                }
                catch (Exception)
                {


                }
            }
            string strFile = string.Format("{0}-CameraSetting.txt", strID);
            strFile = strFile.Replace(':', '-');
            string strPath = s_strSettingBasePath + strFile;
            try
            {
                // Passing false overwrites any existing file instead of appending to it.
                using (StreamWriter sw = new StreamWriter(strPath, false, Encoding.GetEncoding("GB2312")))
                {
                    sw.Write(strSettingTxt);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }

}
