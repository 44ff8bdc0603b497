/*
 * Keeps the base folder for 3D camera settings, by default Cam3D under the application folder, and
 * reads and writes per-ID text files under it in GB2312 encoding. Setting the base path also
 * passes it on to the other camera-caller classes. Folders are created on demand and
 * folder-creation errors are ignored. Read and write failures show a message box instead of
 * throwing, and reads then return an empty string.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;


namespace Definer
{
    class StaticDefine
    {
        static string s_strSettingBasePath = Application.StartupPath + "\\Cam3D\\";
        /// <summary>
        /// The path is normalised to end in a backslash, since callers append file names to it
        /// directly.
        /// </summary>
        public static string SettingBasePath
        {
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
                    catch(Exception ex)
                    {
                    }
                }
                BaslerCameraCaller.CameraCaller.SettingBasePath = s_strSettingBasePath;
                DahuaCameraCaller.CameraCaller.SettingBasePath = s_strSettingBasePath;
                LocalFileCameraCaller.CameraCaller.SettingBasePath = s_strSettingBasePath;
                HikVisionCameraCaller.CameraCaller.SettingBasePath = s_strSettingBasePath;
                PointGrayCaller.CameraCaller.SettingBasePath = s_strSettingBasePath;
            }
        }

        /// <summary>
        /// Returns the per-ID folder with a trailing backslash, so ID A gives base\A\, and callers
        /// append a file name to it.
        /// </summary>
        public static string getCalibrationFilePath(string strID)
        {
            string strFile = s_strSettingBasePath + strID;
            if (!strFile.EndsWith("\\"))
            {
                strFile += "\\";
            }
            if (!Directory.Exists(strFile))
            {
                try
                {
                    Directory.CreateDirectory(strFile);
                }
                catch(Exception ex)
                {
                }
            }
            return strFile;
       
        }
        /// <summary>
        /// Reads {ID}-CameraSetting.txt with ':' turned into '-', so ID Cam:1 reads
        /// Cam-1-CameraSetting.txt. Lines are rejoined with CRLF, which drops any trailing newline,
        /// and a missing file returns an empty string.
        /// </summary>
        public static string getCameraSetting(string strID)
        {
            string strFile = string.Format("{0}-CameraSetting.txt", strID);
            strFile = strFile.Replace(':', '-');
            string strSetting = s_strSettingBasePath + strFile;
            if (!File.Exists(strSetting))
            {
                return "";
            }
            try
            {
                using (StreamReader sr = new StreamReader(strSetting, Encoding.GetEncoding("GB2312")))
                {
                    string strRet = "";
                    string strLine = "";
                    while ((strLine = sr.ReadLine()) != null)
                    {
                        if (strRet.Length > 0)
                        {
                            strRet += "\r\n";
                        }
                        strRet += strLine;
                    }
                    return strRet;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "";
            }
        }
        /// <summary>
        /// Overwrites the whole file, using the same name mapping as getCameraSetting; like
        /// setCameras, it creates the base folder first.
        /// </summary>
        public static void setCameraSetting(string strID, string strSettingTxt)
        {
            string strFile = string.Format("{0}-CameraSetting.txt", strID);
            strFile = strFile.Replace(':', '-');
            string strSetting = s_strSettingBasePath + strFile;
            if (!Directory.Exists(s_strSettingBasePath))
            {
                try
                {
                    Directory.CreateDirectory(s_strSettingBasePath);
                }
                catch (Exception ex)
                {
                }
            }
            try
            {
                using (StreamWriter sw = new StreamWriter(strSetting, false, Encoding.GetEncoding("GB2312")))
                {
                    sw.Write(strSettingTxt);
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The camera list file is the base path plus the ID plus Cameras.txt, with no ':'
        /// replacement; a missing file returns an empty string.
        /// </summary>
        public static string getCameras(string strID)
        {
            string strFile = s_strSettingBasePath + strID+"Cameras.txt";
            if (!File.Exists(strFile))
            {
                return "";
            }
            try
            {
                using (StreamReader sr = new StreamReader(strFile, Encoding.GetEncoding("GB2312")))
                {
                    string strRet = "";
                    string strLine = "";
                    while ((strLine = sr.ReadLine()) != null)
                    {
                        if (strRet.Length > 0)
                        {
                            strRet += "\r\n";
                        }
                        strRet += strLine;
                    }
                    return strRet;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "";
            }
        }
        /// <summary>
        /// Creates the base folder first so the write does not fail on a missing folder; the file
        /// is replaced, not appended to.
        /// </summary>
        public static void setCameras(string strID, string strCams)
        {
            if (!Directory.Exists(s_strSettingBasePath))
            {
                try
                {
                    Directory.CreateDirectory(s_strSettingBasePath);
                }
                catch (Exception ex)
                {
                }
            }
            string strFile = s_strSettingBasePath + strID + "Cameras.txt";
            try
            {
                using (StreamWriter sw = new StreamWriter(strFile, false, Encoding.GetEncoding("GB2312")))
                {
                    sw.Write(strCams);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }




    }
}
