/*
 * Holds scan settings with defaults and converts them to and from tagged text such as
 * <LineNum>500</LineNum>. toString writes one tag per field, and fromString pulls each tag's body
 * out with getAndRemoveBody and converts the bodies in a fixed order.
 */
using System;
using System.Collections.Generic;

namespace IndependentLaser3DCamCaller
{
    public class CameraParams
    {
        public float m_fCaliTriangleWidthMM = 10f;
        public float m_fCaliTriangleHeightMM = 10f;
        public int m_nLaserWidthPix = 10;
        public int m_nLineNum = 500;
        public int m_nColNum = 500;
        public float m_fMMPerPixHer = 0.1f;
        public int m_nThreadNum = 1;
        /// <summary>
        /// Every exception is swallowed, so a bad or missing tag stops the assignments at that
        /// field. Fields before it take the new values and later fields keep their old ones.
        /// Example: text without &lt;LaserW&gt; gives an empty string, which throws on conversion,
        /// so CTW and CTH update while LaserW through ThreadNum stay as they were.
        /// </summary>
        public void fromString(String str)
        {
            try
            {
                //字符串格式 "<CTW>%1</CTW><CTH>%2</CTH><LaserW>%3</LaserW><LineNum>%4</LineNum><ColNum>%5</ColNum><MMPerPixHer>%6</MMPerPixHer><MirrorCam>%7</MirrorCam><ThreadNum>%8</ThreadNum>"
                String strCTW = getAndRemoveBody(ref str, "<CTW>", "</CTW>");
                String strCTH = getAndRemoveBody(ref str, "<CTH>", "</CTH>");
                String strLaserW = getAndRemoveBody(ref str, "<LaserW>", "</LaserW>");
                String strLineNum = getAndRemoveBody(ref str, "<LineNum>", "</LineNum>");
                String strColNum = getAndRemoveBody(ref str, "<ColNum>", "</ColNum>");
                String strMMPerPixHer = getAndRemoveBody(ref str, "<MMPerPixHer>", "</MMPerPixHer>");
                String strMirrorCam = getAndRemoveBody(ref str, "<MirrorCam>", "</MirrorCam>");
                String strThreadNum = getAndRemoveBody(ref str, "<ThreadNum>", "</ThreadNum>");

                // Convert parses with the current culture, the same culture that String.Format
                // uses in toString, so the text round-trips under the same culture settings.
                m_fCaliTriangleWidthMM = Convert.ToSingle(strCTW);
                m_fCaliTriangleHeightMM = Convert.ToSingle(strCTH);
                m_nLaserWidthPix = Convert.ToInt32(strLaserW);
                m_nLineNum = Convert.ToInt32(strLineNum);
                m_nColNum = Convert.ToInt32(strColNum);
                m_fMMPerPixHer = Convert.ToSingle(strMMPerPixHer);
                m_nThreadNum = Convert.ToInt32(strThreadNum);

                String[] mirrors = strMirrorCam.Split(',');
                List<int> cams = new List<int>();
                for (int i = 0; i < mirrors.Length; i++)
                {
                    try
                    {
                        int camindex = Convert.ToInt32(mirrors[i]);
                        cams.Add(camindex);
                    }
                    catch (Exception)
                    { }
                }

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Values are formatted with the current culture. Tag order does not matter to fromString,
        /// because it searches for each tag by name.
        /// </summary>
        public String toString()
        {
            String str = "";
            str += String.Format("<CTW>{0}</CTW>", m_fCaliTriangleWidthMM);
            str += String.Format("<CTH>{0}</CTH>", m_fCaliTriangleHeightMM);
            str += String.Format("<LaserW>{0}</LaserW>", m_nLaserWidthPix);
            str += String.Format("<LineNum>{0}</LineNum>", m_nLineNum);
            str += String.Format("<ColNum>{0}</ColNum>", m_nColNum);
            str += String.Format("<MMPerPixHer>{0}</MMPerPixHer>", m_fMMPerPixHer);
            str += String.Format("<ThreadNum>{0}</ThreadNum>", m_nThreadNum);
            return str;
        }

        /// <summary>
        /// Uses the same extraction as CameraCaller.getAndRemoveBody. It returns the body of the
        /// first head and tail pair and removes that span, or returns an empty string when a tag is
        /// missing or out of order.
        /// </summary>
        private String getAndRemoveBody(ref String str, String strHeadTag, String strTailTag)
        {
            String strResult = "";
            int nHeadTagPos = str.IndexOf(strHeadTag);
            int nTailTagPos = str.IndexOf(strTailTag);
            if (nHeadTagPos < nTailTagPos && nHeadTagPos >= 0 && nTailTagPos < str.Length)
            {
                strResult = str.Substring(nHeadTagPos + strHeadTag.Length, nTailTagPos - nHeadTagPos - strHeadTag.Length);
                str = str.Remove(nHeadTagPos, nTailTagPos - nHeadTagPos + strTailTag.Length);
            }
            return strResult;
        }
    }
}
