/*
 * Base of the Do3Think cameras, shaped like the LocalFile and VirtualCam callers: one cached
 * instance per ID, the init/start/fetchImage/stop/uninit lifecycle,
 * and the settings text (getSetting/setSetting) held in Params. The concrete camera does the device
 * work in the abstract hooks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SysaLix.Do3ThinkCaller
{
    /// <summary>
    /// Derived cameras do the device work in the abstract hooks. The public wrappers here keep the
    /// Inited and Started flags, so a repeated init, start or stop returns true at once when that
    /// state is already reached.
    /// </summary>
    public abstract class CameraCaller
    {
        /// <summary>
        /// Starts empty. It keys both the instance cache and the settings file that init reads.
        /// </summary>
        protected string m_strID = "";
        public string ID
        {
            get { return m_strID; }
        }
        public static string SettingBasePath
        {
            set { Definer.StaticDefine.SettingBasePath = value; }
        }
        /// <summary>
        /// One cache for all Do3Think IDs, guarded by s_pcLockerForIns. Keys use the default
        /// case-sensitive comparison, so "cam1" and "CAM1" get separate instances.
        /// </summary>
        static Dictionary<string, CameraCaller> s_pcCamInstances = new Dictionary<string, CameraCaller>();
        static object s_pcLockerForIns = new object();
        /// <summary>
        /// LastError is static, so constructing any camera clears the error text shared by all of
        /// them.
        /// </summary>
        protected CameraCaller()
        {
            LastError = "";
        }
        /// <summary>
        /// The same ID always returns the same cached object. An empty ID returns null with
        /// LastError set, and a null ID throws at strID.Length before the lock is taken.
        /// </summary>
        public static CameraCaller getInstanceByID(string strID)
        {
            CameraCaller pcCamera = null;
            if (strID.Length > 0)
            {
                lock (s_pcLockerForIns)
                {
                    if (!s_pcCamInstances.TryGetValue(strID, out pcCamera))
                    {
                        pcCamera = getInstanceByIDEx(strID);
                        if (pcCamera != null)
                        {
                            s_pcCamInstances.Add(strID, pcCamera);
                        }
                    }
                }
            }
            else
            {
                LastError = "相机ID未指定或ID不存在";
            }
            return pcCamera;
        }
        /// <summary>
        /// Shared by every camera. init, start and stop append a bracketed suffix to whatever text
        /// is already there, while fetchImage and getInstanceByID replace it.
        /// </summary>
        public static string LastError { get; set; }
        public bool Inited
        {
            get { return m_bInited; }
        }
        public bool Started
        {
            get { return m_bStarted; }
        }
        /// <summary>
        /// Settings come from the file only on the way to a successful init. After a failure the
        /// flag stays false, so the next call reloads the file and retries initExt.
        /// </summary>
        public bool init()
        {
            if (Inited)
            {
                return true;
            }
            // The saved settings are loaded first, so initExt applies them to the device.
            Params.fromString(Definer.StaticDefine.getCameraSetting(m_strID));
            if (initExt())
            {
                m_bInited = true;
                return true;
            }
            LastError += "[初始化失败]";
            return false;
        }
        public void uninit()
        {
            if (!Inited)
            {
                return;
            }
            // Acquisition is stopped before uninitExt releases the device. m_bInited is cleared
            // whatever stop returns.
            stop();
            uninitExt();
            m_bInited = false;
        }
        bool m_bInited;
        bool m_bStarted;
        protected uint m_nWidth = 0;
        protected uint m_nHeight = 0;
        public delegate bool ImageArrived(Bitmap pcBmp, uint nIndex);
        /// <summary>
        /// Calls init when needed, so start alone takes a fresh camera to running. If init or
        /// startEx fails, Started stays false and LastError names the failed step.
        /// </summary>
        public bool start(ImageArrived fnCallBack = null, uint nFetchTimeOutMS = 1000)
        {
            if (Started)
            {
                return true;
            }
            if (!Inited && !init())
            {
                return false;
            }
            if (startEx())
            {
                m_bStarted = true;
                return true;
            }
            LastError += "[启动失败]";
            return false;
        }
        /// <summary>
        /// Stopping a camera that never started reports success. If stopEx fails, Started stays
        /// true, so a later stop tries again.
        /// </summary>
        public bool stop()
        {
            if (!Started)
            {
                return true;
            }
            if (stopEx())
            {
                m_bStarted = false;
                return true;
            }
            LastError += "[停止失败]";
            return false;
        }
        /// <summary>
        /// Per-instance lock: two threads fetching from one camera wait on each other, while
        /// different cameras fetch in parallel.
        /// </summary>
        object m_pcLockerForFetch = new object();
        public bool fetchImage(ref Bitmap pcBmp, ref uint nFrameIndex, uint nFetchTimeOutMS = 1000)
        {
            lock (m_pcLockerForFetch)
            {
                if (!m_bStarted)
                {
                    // This replaces rather than appends, so after this failure LastError holds
                    // only this message.
                    LastError = "相机尚未启动.";
                    return false;
                }
                return fetchImageExt(ref pcBmp, ref nFrameIndex, nFetchTimeOutMS);
            }
        }
        /// <summary>Set while this camera has rectify settings; frames then pass through SysaLix.Rectify.</summary>
        protected bool m_bRectify;
        /// <summary>The number an ID carries (its digits, e.g. "DH0001" gives 1), which keys the rectify settings.</summary>
        protected static int string2int(string strID)
        {
            // Example: "DH0001" keeps the digits "0001", which parse to 1. "A12B34" gives 1234,
            // and an ID with no digits gives "", so the result is 0.
            string strDigits = new string(strID.Where(char.IsDigit).ToArray());
            int nValue;
            // At most the last nine digits are parsed, because every nine-digit number fits in an
            // int. For example, "123456789012" keeps "456789012".
            return int.TryParse(strDigits.Length > 9 ? strDigits.Substring(strDigits.Length - 9) : strDigits, out nValue) ? nValue : 0;
        }
        private static CameraCaller getInstanceByIDEx(string strID)
        {
            // Any non-empty ID yields a new Do3ThinkCam here, with no check that such a device
            // exists.
            return new Do3ThinkCam(strID);
        }
        public static string Brand
        {
            get { return "Do3Think"; }
        }
        /// <summary>
        /// Settings text of this camera, in the CameraParams tag form.
        /// </summary>
        public string getSetting()
        {
            return Params.toString();
        }
        public void setSetting(string strSetting)
        {
            // Tags missing from strSetting keep their current values, then updateCameraSetting
            // pushes the merged set to the device. Nothing is written to the settings file here.
            Params.fromString(strSetting);
            updateCameraSetting();
        }
        public abstract bool GigeForceIP(string strAddress, string strSubNet, string strDefaultGateWay);
        public abstract bool GigeNetInfo(out string strAddress, out string strSubNet, out string strDefaultGateWay);
        /// <summary>
        /// In this class these hooks are reached through init, uninit, start, stop and fetchImage,
        /// which set the flags from their results.
        /// </summary>
        protected abstract bool initExt();
        protected abstract void uninitExt();
        protected abstract bool startEx();
        protected abstract bool stopEx();
        public abstract bool trigger();
        public abstract bool setGPIOOutput(int nPos, bool bTrue);
        public abstract bool getGPIOInput(int nPos, ref bool bTrue);
        public abstract bool getGPIOOutput(int nPos, ref bool bTrue);
        protected abstract bool fetchImageExt(ref Bitmap pcBmp, ref uint nFrameIndex, uint nFetchTimeOutMS);
        public abstract void showConfigWindow();
        public abstract void saveSetting();
        public abstract void updateCameraSetting();
        public abstract string[] getFormatSupported();
        public abstract string[] getTriggerSourceSupported();
        public abstract string[] getWhiteBalanceModeSupported();
        /// <summary>
        /// Each instance creates its own, starting from the defaults. Params returns this same
        /// object, which frmConfig hands to its dialog base.
        /// </summary>
        CameraParams m_pcCameraParams = new CameraParams();
        internal CameraParams Params
        {
            get { return m_pcCameraParams; }
        }
    }
}
