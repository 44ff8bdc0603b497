/*
 * Holds one camera's playback options and converts them to and from a flat tag string such as
 * <Loop>1</Loop><Trigger>0</Trigger><Gray>1</Gray><Files>a.bmp|b.bmp</Files>. toString writes that
 * form, and fromString reads it back by cutting out each tagged value in turn.
 */
using System;

namespace LocalFileCameraCaller
{
    class CameraParams
    {
        /// <summary>
        /// True delivers 8-bit grey frames; false delivers 24-bit colour.
        /// </summary>
        public bool m_bGrayOrDIB = true;
        public string[] m_astrBmps = new string[0];
        public bool m_bLoop;
        public bool m_bTrigger;
        public void fromString(string str)
        {
            // The three flags share one try block. A value is true only when it parses to 1, and
            // the first absent or non-numeric tag throws, leaving that flag and any later ones at
            // their previous values.
            try
            {
                m_bLoop = 1 == Convert.ToInt32(getAndRemoveBody(ref str, "<Loop>", "</Loop>"));
                m_bTrigger = 1 == Convert.ToInt32(getAndRemoveBody(ref str, "<Trigger>", "</Trigger>"));
                m_bGrayOrDIB = 1 == Convert.ToInt32(getAndRemoveBody(ref str, "<Gray>", "</Gray>"));
            }
            catch (Exception)
            {
            }
            try
            {
                string strFiles = getAndRemoveBody(ref str, "<Files>", "</Files>");
                // Only paths that exist at load time are kept. An empty <Files> body splits into
                // one empty string and so gives an empty list, and a later save writes only the
                // surviving paths.
                m_astrBmps = strFiles.Split(new char[] { '|' });
                System.Collections.ArrayList list = new System.Collections.ArrayList();
                for (int i = 0; i < m_astrBmps.Length; i ++)
                {
                    if (System.IO.File.Exists(m_astrBmps[i]))
                    {
                        list.Add(m_astrBmps[i]);
                    }
                }
                m_astrBmps = (string[])list.ToArray(typeof(string));
            }
            catch (Exception)
            {
            }
        }
        public string toString()
        {
            string Res = "";
            if (m_bLoop)
            {
                Res += "<Loop>1</Loop>";
            }
            else
            {
                Res += "<Loop>0</Loop>";
            }
            if (m_bTrigger)
            {
                Res += "<Trigger>1</Trigger>";
            }
            else
            {
                Res += "<Trigger>0</Trigger>";
            }
            if (m_bGrayOrDIB)
            {
                Res += "<Gray>1</Gray>";
            }
            else
            {
                Res += "<Gray>0</Gray>";
            }
            Res += "<Files>";
            for (int i = 0; i < m_astrBmps.Length; i ++)
            {
                if (i > 0)
                {
                    Res += "|";
                }
                Res += m_astrBmps[i];
            }
            Res += "</Files>";
            return Res;
        }
        /// <summary>
        /// Example: for "&lt;Gray&gt;1&lt;/Gray&gt;x", the head is at 0 and the tail at 7, so the
        /// body is Substring(6, 1) = "1" and Remove(0, 14) leaves "x".
        /// </summary>
        string getAndRemoveBody(ref string str, string strHeadTag, string strTailTag)
        {
            string strBody = "";
            int nHeadPos = str.IndexOf(strHeadTag);
            int nTailPos = str.IndexOf(strTailTag);
            if (nHeadPos < nTailPos && nHeadPos >= 0 && nTailPos < str.Length)
            {
                strBody = str.Substring(nHeadPos + strHeadTag.Length,
                    nTailPos - nHeadPos - strHeadTag.Length);
                str = str.Remove(nHeadPos, nTailPos - nHeadPos + strTailTag.Length);
            }
            return strBody;
        }
    }
}
