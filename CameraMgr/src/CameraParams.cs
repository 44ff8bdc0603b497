/*
 * The brand-neutral camera settings that Environment.getParam/setParam copy to and from each
 * brand's own CameraParams.
 */
using System.Drawing;

namespace CameraMgr
{
    /// <summary>
    /// Unlike the Basler and Spinnaker CameraParams, gain and exposure start at 0 here. Binning,
    /// which defaults to 1 in each direction, and black level are extra fields.
    /// </summary>
    public class CameraParams
    {
        public float[] m_afGamma = new float[] { 1, 1, 1 };
        public float[] m_afWhiteBalance = new float[] { 1, 1, 1 };
        public bool m_bFlipH;
        public bool m_bFlipV;
        public bool m_bTrigger;
        public float m_fGain;
        public int m_nExposureUs;
        public int m_nTriggerDelayUs;
        public Rectangle m_pcROI;
        public string m_strPixFmt = "";
        public string m_strTriggerSource = "";
        public string m_strWhiteBalanceAuto = "";
        public int m_nBinningHer = 1;
        public int m_nBinningVer = 1;
        public float m_fBlackLevel;
    }
}
