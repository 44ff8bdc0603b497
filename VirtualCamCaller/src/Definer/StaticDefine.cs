/*
 * Keeps the folder for the settings files and reads or writes one text file per camera ID. The
 * folder defaults to VirtualCamSetting under the program's startup folder. It can be replaced
 * through the setter, which also creates it. Files are named from the ID and read and written in
 * GB2312.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.IO;

namespace Definer
{

    class StaticDefine
    {
        static private string s_strSettingBasePath = Application.StartupPath + @"\VirtualCamSetting\";
        static public string SettingBasePath
        {
            set
            {
                s_strSettingBasePath = value;
                // A trailing backslash is added because file names are appended to this path
                // directly. A failure to create the folder is ignored and shows up later when a
                // file is read or written.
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

        /// <summary>
        /// 根据相机ID读取对应配置文件内的参数字符串
        /// </summary>
        /// <param name="strID"></param>
        /// <returns></returns>
        static public string getCameraSetting(string strID)
        {
            string strConfigFileName = string.Format(@"{0}-CameraSetting.txt", strID);
            // Example: VirtualCam00 maps to VirtualCam00-CameraSetting.txt. Colons are replaced
            // because Windows file names cannot contain them.
            strConfigFileName = strConfigFileName.Replace(':', '-');
            string strConfigFile = s_strSettingBasePath + strConfigFileName;
            // A missing file returns "", and CameraParams.fromString then keeps all defaults.
            if (!File.Exists(strConfigFile))
            {
                return "";
            }
            try
            {
                string strTxt = "";
                using (StreamReader pcReader = new StreamReader(strConfigFile, Encoding.GetEncoding("GB2312")))
                {
                    string str = "";
                    // Lines are rejoined with CRLF, with none after the last line.
                    while ((str = pcReader.ReadLine()) != null)
                    {
                        if (strTxt.Length > 0)
                        {
                            strTxt += "\r\n";
                        }
                        strTxt += str;
                    }
                }
                return strTxt;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "";
            }
        }
        static public void setCameraSetting(string strID, string strSettingTxt)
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
            string strConfigFileName = string.Format(@"{0}-CameraSetting.txt", strID);
            strConfigFileName = strConfigFileName.Replace(':', '-');
            string strConfigFile = s_strSettingBasePath + strConfigFileName;

            try
            {
                // false overwrites any existing file rather than appending.
                using (StreamWriter pcWriter = new StreamWriter(strConfigFile, false, Encoding.GetEncoding("GB2312"))) //创建文件，用于写入数据
                {
                    pcWriter.Write(strSettingTxt);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
