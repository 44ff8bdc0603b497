/*
 * One Dahua camera's settings and their text form, e.g.
 * <Exposure>10000</Exposure><Gain>1</Gain>...<ROI>0,0,0,0</ROI>. fromString leaves a value whose
 * tag is missing or unreadable as it was.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace DahuaCameraCaller
{
    /// <summary>
    /// Fields are public and edited in place. fromString and toString share tag names, so text from
    /// toString reads back into the same values.
    /// </summary>
    public class CameraParams
    {
        /// <summary>
        /// Three values each. A stored tag must hold exactly three comma-separated numbers, or the
        /// old array is kept.
        /// </summary>
        public float[] m_afGamma = new float[] { 1, 1, 1 };
        public float[] m_afWhiteBalance = new float[] { 1, 1, 1 };
        public bool m_bFlipH;
        public bool m_bFlipV;
        public bool m_bTrigger;
        public float m_fGain = 1;
        public int m_nExposureUs = 10000;
        public int m_nTriggerDelayUs;
        /// <summary>
        /// Defaults to 0,0,0,0 until a ROI tag is read.
        /// </summary>
        public Rectangle m_pcROI;
        public string m_strPixFmt = "";
        public string m_strTriggerSource = "";
        public string m_strWhiteBalanceAuto = "";

        public void fromString(string str)
        {
            // Tags are found by name, not position, so their order in the text is free. Flags are
            // true only for exactly 1, so a stored 2 gives false. Integer fields truncate, so
            // "10000.9" gives 10000.
            m_afGamma = readFloats(ref str, "Gamma", m_afGamma);
            m_afWhiteBalance = readFloats(ref str, "WhiteBalance", m_afWhiteBalance);
            m_bFlipH = readFloats(ref str, "FlipH", new float[] { m_bFlipH ? 1 : 0 })[0] == 1;
            m_bFlipV = readFloats(ref str, "FlipV", new float[] { m_bFlipV ? 1 : 0 })[0] == 1;
            m_bTrigger = readFloats(ref str, "Trigger", new float[] { m_bTrigger ? 1 : 0 })[0] == 1;
            m_fGain = readFloats(ref str, "Gain", new float[] { m_fGain })[0];
            m_nExposureUs = (int)readFloats(ref str, "Exposure", new float[] { m_nExposureUs })[0];
            m_nTriggerDelayUs = (int)readFloats(ref str, "TriggerDelay", new float[] { m_nTriggerDelayUs })[0];
            // X, Y, Width and Height must all be present. Fewer or more values keep the whole old
            // rectangle.
            float[] afROI = readFloats(ref str, "ROI", new float[] { m_pcROI.X, m_pcROI.Y, m_pcROI.Width, m_pcROI.Height });
            m_pcROI = new Rectangle((int)afROI[0], (int)afROI[1], (int)afROI[2], (int)afROI[3]);
            // Text fields take the body as it stands, so an empty pair such as <PixFmt></PixFmt>
            // sets "" rather than keeping the old value.
            m_strPixFmt = readText(ref str, "PixFmt", m_strPixFmt);
            m_strTriggerSource = readText(ref str, "TriggerSource", m_strTriggerSource);
            m_strWhiteBalanceAuto = readText(ref str, "WhiteBalanceAuto", m_strWhiteBalanceAuto);
        }

        public string toString()
        {
            return tag("Gamma", m_afGamma) + tag("WhiteBalance", m_afWhiteBalance)
                + tag("FlipH", m_bFlipH ? 1 : 0) + tag("FlipV", m_bFlipV ? 1 : 0) + tag("Trigger", m_bTrigger ? 1 : 0)
                + tag("Gain", m_fGain) + tag("Exposure", m_nExposureUs) + tag("TriggerDelay", m_nTriggerDelayUs)
                + tag("ROI", m_pcROI.X, m_pcROI.Y, m_pcROI.Width, m_pcROI.Height)
                + "<PixFmt>" + m_strPixFmt + "</PixFmt><TriggerSource>" + m_strTriggerSource
                + "</TriggerSource><WhiteBalanceAuto>" + m_strWhiteBalanceAuto + "</WhiteBalanceAuto>";
        }

        private static string tag(string strName, params float[] afValues)
        {
            // Invariant culture writes 1.5 as "1.5", never "1,5", which would clash with the comma
            // that readFloats splits on.
            string[] astrValues = Array.ConvertAll(afValues, f => f.ToString(CultureInfo.InvariantCulture));
            return "<" + strName + ">" + string.Join(",", astrValues) + "</" + strName + ">";
        }

        private static string readText(ref string str, string strName, string strOld)
        {
            string strHead = "<" + strName + ">", strTail = "</" + strName + ">";
            // For "<Gain>2.5</Gain>": nHead is 0, the head length is 6 and nTail is 9, so the body
            // is Substring(6, 3) = "2.5". Only the first occurrence counts.
            int nHead = str.IndexOf(strHead);
            int nTail = str.IndexOf(strTail);
            // A missing head, a missing tail (-1) or a tail found before the head all return
            // strOld.
            if (nHead < 0 || nTail < nHead)
            {
                return strOld;
            }
            string strBody = str.Substring(nHead + strHead.Length, nTail - nHead - strHead.Length);
            // The pair and its body are cut from fromString's working copy, so the text shrinks as
            // each field is read.
            str = str.Remove(nHead, nTail - nHead + strTail.Length);
            return strBody;
        }

        private static float[] readFloats(ref string str, string strName, float[] afOld)
        {
            // A missing tag gives "", and Split turns that into one empty part. Single-value
            // fields then fail TryParse, multi-value fields fail the count check, and both return
            // afOld.
            string[] astrParts = readText(ref str, strName, "").Split(',');
            float[] afValues = new float[afOld.Length];
            for (int i = 0; i < afValues.Length; i++)
            {
                // One bad part rejects the whole tag, so old and new values are never mixed. On
                // failure afOld itself is returned; on success a new array is returned.
                if (astrParts.Length != afOld.Length ||
                    !float.TryParse(astrParts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out afValues[i]))
                {
                    return afOld;
                }
            }
            return afValues;
        }
    }
}
