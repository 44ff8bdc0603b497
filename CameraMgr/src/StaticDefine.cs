/*
 * Keeps one shared settings folder for camera configuration and copies it into the static
 * SettingBasePath of every camera caller type. Setting SettingBasePath adds a trailing backslash,
 * tries to create the folder, then propagates it. Each ID's camera list is read from and written
 * to "<base><ID>\Cameras.txt" in GB2312. The class is a singleton reached through Instance, so all
 * users share one base path.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

using BaslerCameraCaller;
using HikVisionCameraCaller;
using VirtualCamCaller;
using DahuaCameraCaller;
using LocalFileCameraCaller;
using PointGrayCaller;

namespace CameraMgr
{
    class StaticDefine
    {
        /// <summary>
        /// This default is not passed to the callers until initCamSettingPath runs or the setter is
        /// used.
        /// </summary>
        private string m_strSettingBasePath = Application.StartupPath + "\\CameraMgr\\";
        public string SettingBasePath
        {
            set
            {
                m_strSettingBasePath = value;
                // The trailing separator lets later string concatenation form valid paths, e.g.
                // "D:\Cfg" becomes "D:\Cfg\" so "L1\Cameras.txt" appends correctly.
                if (false == m_strSettingBasePath.EndsWith("\\"))
                {
                    m_strSettingBasePath += "\\";
                }

                if (false == System.IO.Directory.Exists(m_strSettingBasePath))
                {
                    // A failed creation is ignored and the path is still propagated. Later reads
                    // then return "", and writes show the error.
                    try
                    {
                        System.IO.Directory.CreateDirectory(m_strSettingBasePath);
                    }
                    catch (System.Exception)
                    {

                    }
                }
                initCamSettingPath();
            }
        }

        /// <summary>
        /// Copies the current base path into all nine caller types so each resolves its own
        /// settings under the same folder. It must run again after any change to the base path,
        /// which the setter does.
        /// </summary>
        public void initCamSettingPath()
        {
            BaslerCameraCaller.CameraCaller.SettingBasePath = m_strSettingBasePath;
            DahuaCameraCaller.CameraCaller.SettingBasePath = m_strSettingBasePath;
            LocalFileCameraCaller.CameraCaller.SettingBasePath = m_strSettingBasePath;
            VirtualCamCaller.CameraCaller.SettingBasePath = m_strSettingBasePath;
            HikVisionCameraCaller.CameraCaller.SettingBasePath = m_strSettingBasePath;
            PointGrayCaller.CameraCaller.SettingBasePath = m_strSettingBasePath;
            SpinnakerCaller.CameraCaller.SettingBasePath = m_strSettingBasePath;
            SysaLix.Do3ThinkCaller.CameraCaller.SettingBasePath = m_strSettingBasePath;
            SysaLix.MindVisionCaller.CameraCaller.SettingBasePath = m_strSettingBasePath;
        }

        /// <summary>
        /// Created eagerly. The private constructor prevents any other instance.
        /// </summary>
        private static StaticDefine s_pcThis = new StaticDefine();
        private StaticDefine() { }
        public static StaticDefine Instance
        {
            get { return s_pcThis; }
        }

        /// <summary>
        /// Returns the file's lines rejoined with CRLF. A missing file returns "". A read error
        /// shows a message box and also returns "".
        /// </summary>
        public string getCameras(string strID)
        {
            string fileFullPath = m_strSettingBasePath + string.Format("{0}\\Cameras.txt", strID);
            if (!File.Exists(fileFullPath))
                return "";

            try
            {
                string strContent = "";
                using (StreamReader sr = new StreamReader(fileFullPath, Encoding.GetEncoding("GB2312")))
                {
                    String line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Separators go only between lines, so a file holding "a\nb\n" reads back
                        // as "a\r\nb", with no trailing break.
                        if (strContent.Length > 0)
                        {
                            strContent += "\r\n";
                        }
                        strContent += line;
                    }
                }
                return strContent;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return "";
            }
        }

        /// <summary>
        /// Overwrites the ID's Cameras.txt with strCams exactly as given. Errors are shown in a
        /// message box, not thrown.
        /// </summary>
        public void setCameras(string strID, string strCams)
        {
            if (!Directory.Exists(m_strSettingBasePath))
            {
                try
                {
                    Directory.CreateDirectory(m_strSettingBasePath);
                }
                catch (System.Exception)
                {

                }
            }
            string fileFullPath = m_strSettingBasePath + string.Format("{0}\\Cameras.txt", strID);
            try
            {
                // The ID subfolder needs its own creation step, because creating the base folder
                // does not create it.
                String dirUserPath = System.IO.Path.GetDirectoryName(fileFullPath);
                if (false == System.IO.Directory.Exists(dirUserPath))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(dirUserPath);
                    }
                    catch (System.Exception)
                    {

                    }
                }
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(fileFullPath, false, System.Text.Encoding.GetEncoding("GB2312")))
                {
                    writer.Write(strCams);
                    writer.Close();
                    writer.Dispose();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }
}
