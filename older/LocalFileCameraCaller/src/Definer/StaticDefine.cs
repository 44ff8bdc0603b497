/*
 * Stores each camera's settings as a text file in one folder, which by default is LocalFileSetting
 * under the application's startup folder. getCameraSetting and setCameraSetting build the same
 * file name from a camera ID, so text saved for an ID is what is later read back for it. Both
 * methods use the GB2312 encoding. Setting SettingBasePath redirects every later read and write.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace Definer
{
    class StaticDefine
    {
        public static String SettingBasePath
        {
            set
            {
                s_strSettingBasePath = value;
                // A trailing backslash is added because file paths are built by plain
                // concatenation; "C:\cfg" becomes "C:\cfg\".
                if (!s_strSettingBasePath.EndsWith("\\"))
                    s_strSettingBasePath += "\\";
                if (!Directory.Exists(s_strSettingBasePath))
                {
                    // If the folder cannot be created, the error is ignored here. A later read
                    // then finds no file and returns an empty string, and a later write shows the
                    // error.
                    try
                    {
                        Directory.CreateDirectory(s_strSettingBasePath);
                    }
                    catch (System.Exception ex)
                    {
                    }
                }
            }
        }
        private static String s_strSettingBasePath = Application.StartupPath + "\\LocalFileSetting\\";

        /// <summary>
        /// 获取相机配置
        /// </summary>
        /// <param name="strID"></param>
        /// <returns></returns>
        public static String getCameraSetting(String strID)
        {
            String strFileName = String.Format("{0}-CameraSetting.txt", strID);
            // For example, ID "A:1" gives "A-1-CameraSetting.txt", because colons are not allowed
            // in Windows file names.
            strFileName = strFileName.Replace(':', '-');
            String strFilePath = s_strSettingBasePath + strFileName;
            if (!File.Exists(strFilePath))
            {
                // A missing file counts as no stored settings and gives an empty string.
                return "";
            }

            try
            {
                String strTxt = "";
                using (StreamReader reader = new StreamReader(strFilePath, Encoding.GetEncoding("GB2312")))
                {
                    String line = "";
                    // Lines are joined again with CRLF and no line break after the last one, so a
                    // newline at the end of the file is dropped.
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (strTxt.Length > 0)
                            strTxt += "\r\n";
                        strTxt += line;
                    }
                }//using Streamreader
                return strTxt;
            }
            catch (System.Exception ex)
            {
                // A read error is shown to the user in a message box and is then treated like a
                // missing file.
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return "";
            }
        }//getCameraSetting()

        /// <summary>
        /// 保存相机设置
        /// </summary>
        /// <param name="strID"></param>
        /// <param name="strSettingTxt"></param>
        public static void setCameraSetting(String strID, String strSettingTxt)
        {
            if (!Directory.Exists(s_strSettingBasePath))
            {
                try
                {
                    Directory.CreateDirectory(s_strSettingBasePath);
                }
                catch (System.Exception ex)
                {
                }
            }
            String strFileName = String.Format("{0}-CameraSetting.txt", strID);
            strFileName = strFileName.Replace(':', '-');
            String strFilePath = s_strSettingBasePath + strFileName;
            try
            {
                // Append is false, so each save replaces the whole file with exactly the given
                // text.
                using (StreamWriter writer = new StreamWriter(strFilePath, false, Encoding.GetEncoding("GB2312")))
                {
                    writer.Write(strSettingTxt);
                }//using
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }//setCameraSetting()

    }
}//namespace Definer
