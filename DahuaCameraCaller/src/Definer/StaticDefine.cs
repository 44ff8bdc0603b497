/*
 * Stores one GB2312 settings file per Dahua camera ID, "<ID>-CameraSetting.txt", in a shared folder
 * (default DahuaSetting under the startup folder), as the LocalFile caller does.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Definer
{
    class StaticDefine
    {
        /// <summary>
        /// True where the OpenCV build of the rectifier is installed; frames are then rectified
        /// also when the program asks for normalised images. Not here.
        /// </summary>
        internal static readonly bool YS8109105OpenCV = false;
        static string s_strSettingBasePath = Application.StartupPath + @"\DahuaSetting\";
        public static string SettingBasePath
        {
            // A missing trailing backslash is added because file names are appended by plain
            // string concatenation. A failure to create the folder is ignored here.
            set
            {
                s_strSettingBasePath = value;
                if (!s_strSettingBasePath.EndsWith("\\"))
                {
                    s_strSettingBasePath += "\\";
                }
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
            }
        }

        public static string getCameraSetting(string strID)
        {
            // Example: ID "FileCam01" gives FileCam01-CameraSetting.txt. Any colon becomes a dash,
            // so "A:B" maps to A-B-CameraSetting.txt.
            string strFileName = string.Format("{0}-CameraSetting.txt", strID);
            strFileName = strFileName.Replace(':', '-');
            string path = s_strSettingBasePath + strFileName;
            if (!File.Exists(path))
            {
                // A camera with no saved file gets an empty string, which CameraParams.fromString
                // turns into default parameters.
                return "";
            }
            try
            {
                string strRes = "";
                using (StreamReader reader = new StreamReader(path, System.Text.Encoding.GetEncoding("GB2312")))
                {
                    string strLine = "";
                    // Lines are rejoined with CRLF and no trailing line break is added, so the
                    // result matches the stored text except for line-ending style and a final
                    // newline.
                    while ((strLine = reader.ReadLine()) != null)
                    {
                        if (strRes.Length > 0)
                        {
                            strRes += "\r\n";
                        }
                        strRes += strLine;
                    }
                }
                return strRes;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
                return "";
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
            string strFileName = string.Format("{0}-CameraSetting.txt", strID);
            strFileName = strFileName.Replace(':', '-');
            string path = s_strSettingBasePath + strFileName;
            try
            {
                // false overwrites the whole file, using the same GB2312 encoding the reader uses.
                using (StreamWriter writer = new StreamWriter(path, false, System.Text.Encoding.GetEncoding("GB2312")))
                {
                    writer.Write(strSettingTxt);
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
    }
}
