/*
 * Stand-in for the maker's image rectification (lens and perspective correction from rectify
 * settings in the maker's own format, which can't be had). No camera has rectify settings here, so
 * HaveRectifyString is false and the cameras pass their frames on unchanged; RectifyBmp, should a
 * caller ask anyway, hands back the frame as it is.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace SysaLix.Rectify
{
    public class Rectify
    {
        /// <summary>The processing routine the rectifier runs; the stand-in has none of its own.</summary>
        public delegate void ProcFunc();

        private static readonly Dictionary<int, Rectify> s_mapInstances = new Dictionary<int, Rectify>();
        private static readonly ProcFunc s_fnProc = () => { };

        public static Rectify getInstance(int nCameraID, ProcFunc fnProc = null)
        {
            lock (s_mapInstances)
            {
                if (!s_mapInstances.TryGetValue(nCameraID, out Rectify pcRectify))
                {
                    pcRectify = new Rectify();
                    s_mapInstances.Add(nCameraID, pcRectify);
                }
                return pcRectify;
            }
        }

        public static ProcFunc instanceGetProcFunc()
        {
            return s_fnProc;
        }

        /// <summary>True when rectify settings exist for this camera; never here.</summary>
        public bool HaveRectifyString
        {
            get { return false; }
        }

        public RectifiedImage RectifyBmp(Bitmap pcBmp, bool bRectify)
        {
            return new RectifiedImage(pcBmp);
        }
    }

    public class RectifiedImage
    {
        private readonly Bitmap m_pcBmp;

        public RectifiedImage(Bitmap pcBmp)
        {
            m_pcBmp = pcBmp;
        }

        /// <summary>The image in the given format, upside down when bFlipY.</summary>
        public Bitmap clone(PixelFormat enFormat, bool bFlipY)
        {
            Bitmap pcCopy = m_pcBmp.Clone(new Rectangle(0, 0, m_pcBmp.Width, m_pcBmp.Height), enFormat);
            if (bFlipY)
            {
                pcCopy.RotateFlip(RotateFlipType.RotateNoneFlipY);
            }
            return pcCopy;
        }
    }
}
