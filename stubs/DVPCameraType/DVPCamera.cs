/*
 * Stand-in for the Do3Think camera SDK (DVPCameraType), a device driver that can't be had here:
 * only the members Do3ThinkCam calls. It simulates one attached camera, serial "DT0001" (friendly
 * name "DO3THINK-SIM"): a 640x480 sensor with its ROI, target format (mono or RGB24), exposure, analog
 * gain, gamma, black level, RGB gains, white balance operation, trigger state, source and delay.
 * While started it calls the registered stream callback with the SensorPattern frame:
 * continuously, or once for each dvpTriggerFire when triggering from software.
 */
using System;
using System.Threading;
using StubDevices;

namespace DVPCameraType
{
    public enum dvpStatus { DVP_STATUS_OK = 0, DVP_STATUS_INVALID_HANDLE = -6, DVP_STATUS_PARAMETER_INVALID = -7, DVP_STATUS_NOT_FOUND = -8, DVP_STATUS_DENIED = -11 }
    public enum dvpOpenMode { OPEN_NORMAL = 0 }
    public enum dvpStreamState { STATE_STOPED = 0, STATE_STARTED = 2 }
    public enum dvpStreamEvent { STREAM_EVENT_FRAME_THREAD = 3 }
    public enum dvpImageFormat { FORMAT_MONO = 0, FORMAT_RGB24 = 10 }
    public enum dvpStreamFormat { FORMAT_INVALID = -1, S_MONO8 = 0, S_RGB24 = 1 }
    public enum dvpTriggerSource { TRIGGER_SOURCE_SOFTWARE = 0, TRIGGER_SOURCE_LINE1 = 1, TRIGGER_SOURCE_LINE2 = 2 }
    public enum dvpAwbOperation { AWB_OP_OFF = 0, AWB_OP_ONCE = 1, AWB_OP_CONTINUOUS = 2 }

    public struct dvpCameraInfo { public string FriendlyName, SerialNumber, Model; }
    public struct dvpRegion { public int X, Y, W, H; }
    public struct dvpRegionDescr { public int iMinW, iMinH, iMaxW, iMaxH, iStepW, iStepH; }
    public struct dvpIntDescr { public int iMin, iMax; }
    public struct dvpFloatDescr { public float fMin, fMax; }
    public struct dvpDoubleDescr { public double fMin, fMax; }
    public struct dvpFrame { public dvpImageFormat format; public int iWidth, iHeight; public ulong uFrameID; }

    public delegate int dvpStreamCallback(uint handle, dvpStreamEvent enEvent, IntPtr pContext, ref dvpFrame refFrame, IntPtr pBuffer);

    public static class DVPCamera
    {
        private const uint Handle = 1;
        private static readonly dvpCameraInfo s_stInfo = new dvpCameraInfo { FriendlyName = "DO3THINK-SIM", SerialNumber = "DT0001", Model = "SIM" };
        private static bool s_bOpen, s_bTrigger, s_bRgbGain, s_bBlackLevel;
        private static dvpRegion s_stRoi = new dvpRegion { W = SensorPattern.SensorWidth, H = SensorPattern.SensorHeight };
        private static dvpStreamFormat s_enFormat = dvpStreamFormat.S_MONO8;
        private static dvpTriggerSource s_enSource = dvpTriggerSource.TRIGGER_SOURCE_SOFTWARE;
        private static dvpAwbOperation s_enAwb = dvpAwbOperation.AWB_OP_OFF;
        private static float[] s_afRgbGain = { 1, 1, 1 };
        private static float s_fGain = 1, s_fBlackLevel;
        private static int s_nGamma = 100;
        private static double s_dExposureUs = 10000, s_dTriggerDelay;
        private static dvpStreamCallback s_fnCallback;
        private static IntPtr s_pContext;
        private static Thread s_pcStreamer;
        private static volatile bool s_bStreaming;
        private static readonly AutoResetEvent s_pcFire = new AutoResetEvent(false);
        private static ulong s_nFrame;

        private static dvpStatus ok(uint handle)
        {
            return handle == Handle && s_bOpen ? dvpStatus.DVP_STATUS_OK : dvpStatus.DVP_STATUS_INVALID_HANDLE;
        }

        private static dvpStatus set(uint handle, bool bValid, Action fnSet)
        {
            if (ok(handle) != dvpStatus.DVP_STATUS_OK)
            {
                return dvpStatus.DVP_STATUS_INVALID_HANDLE;
            }
            if (!bValid)
            {
                return dvpStatus.DVP_STATUS_PARAMETER_INVALID;
            }
            fnSet();
            return dvpStatus.DVP_STATUS_OK;
        }

        private static dvpStatus get(uint handle, Action fnGet)
        {
            return set(handle, true, fnGet);
        }

        public static dvpStatus dvpIsValid(uint handle, ref bool bValid)
        {
            bValid = ok(handle) == dvpStatus.DVP_STATUS_OK;
            return dvpStatus.DVP_STATUS_OK;
        }

        public static dvpStatus dvpRefresh(ref uint nCount)
        {
            // The count is always 1 in this stub, whereas the real SDK reports how many cameras it
            // found.
            nCount = 1;
            return dvpStatus.DVP_STATUS_OK;
        }

        public static dvpStatus dvpEnum(uint nIndex, ref dvpCameraInfo stInfo)
        {
            if (nIndex != 0)
            {
                return dvpStatus.DVP_STATUS_NOT_FOUND;
            }
            stInfo = s_stInfo;
            return dvpStatus.DVP_STATUS_OK;
        }

        public static dvpStatus dvpOpenByName(string strName, dvpOpenMode enMode, ref uint handle)
        {
            if (strName != s_stInfo.FriendlyName)
            {
                return dvpStatus.DVP_STATUS_NOT_FOUND;
            }
            s_bOpen = true;
            handle = Handle;
            return dvpStatus.DVP_STATUS_OK;
        }

        public static dvpStatus dvpClose(uint handle)
        {
            dvpStop(handle);
            s_bOpen = false;
            return dvpStatus.DVP_STATUS_OK;
        }

        public static dvpStatus dvpGetRoi(uint handle, ref dvpRegion stRoi)
        {
            dvpRegion stCur = s_stRoi;
            dvpStatus enStatus = get(handle, () => { });
            stRoi = stCur;
            return enStatus;
        }

        public static dvpStatus dvpSetRoi(uint handle, dvpRegion stRoi)
        {
            bool bValid = stRoi.W >= 16 && stRoi.H >= 16 && stRoi.X >= 0 && stRoi.Y >= 0 && stRoi.X + stRoi.W <= SensorPattern.SensorWidth
                && stRoi.Y + stRoi.H <= SensorPattern.SensorHeight && stRoi.W % 4 == 0 && stRoi.X % 4 == 0 && stRoi.H % 2 == 0 && stRoi.Y % 2 == 0;
            return set(handle, bValid, () => s_stRoi = stRoi);
        }

        public static dvpStatus dvpGetRoiDescr(uint handle, ref dvpRegionDescr stDescr)
        {
            stDescr = new dvpRegionDescr { iMinW = 16, iMinH = 16, iMaxW = SensorPattern.SensorWidth, iMaxH = SensorPattern.SensorHeight, iStepW = 4, iStepH = 2 };
            return ok(handle);
        }

        public static dvpStatus dvpGetTargetFormat(uint handle, ref dvpStreamFormat enFormat)
        {
            enFormat = s_enFormat;
            return ok(handle);
        }

        public static dvpStatus dvpSetTargetFormat(uint handle, dvpStreamFormat enFormat)
        {
            return set(handle, enFormat != dvpStreamFormat.FORMAT_INVALID, () => s_enFormat = enFormat);
        }

        public static dvpStatus dvpGetAwbOperation(uint handle, ref dvpAwbOperation enOperation)
        {
            enOperation = s_enAwb;
            return ok(handle);
        }

        public static dvpStatus dvpSetAwbOperation(uint handle, dvpAwbOperation enOperation)
        {
            return set(handle, true, () => s_enAwb = enOperation);
        }

        public static dvpStatus dvpSetRgbGainState(uint handle, bool bState)
        {
            return set(handle, true, () => s_bRgbGain = bState);
        }

        public static dvpStatus dvpGetRgbGain(uint handle, ref float fR, ref float fG, ref float fB)
        {
            fR = s_afRgbGain[0];
            fG = s_afRgbGain[1];
            fB = s_afRgbGain[2];
            return ok(handle);
        }

        public static dvpStatus dvpSetRgbGain(uint handle, float fR, float fG, float fB)
        {
            return set(handle, s_bRgbGain && fR >= 0 && fG >= 0 && fB >= 0, () => s_afRgbGain = new[] { fR, fG, fB });
        }

        public static dvpStatus dvpGetGamma(uint handle, ref int nGamma)
        {
            nGamma = s_nGamma;
            return ok(handle);
        }

        public static dvpStatus dvpSetGamma(uint handle, int nGamma)
        {
            return set(handle, nGamma >= 1 && nGamma <= 1000, () => s_nGamma = nGamma);
        }

        public static dvpStatus dvpGetGammaDescr(uint handle, ref dvpIntDescr stDescr)
        {
            stDescr = new dvpIntDescr { iMin = 1, iMax = 1000 };
            return ok(handle);
        }

        public static dvpStatus dvpGetTriggerState(uint handle, ref bool bState)
        {
            bState = s_bTrigger;
            return ok(handle);
        }

        public static dvpStatus dvpSetTriggerState(uint handle, bool bState)
        {
            return set(handle, true, () => s_bTrigger = bState);
        }

        public static dvpStatus dvpGetTriggerSource(uint handle, ref dvpTriggerSource enSource)
        {
            enSource = s_enSource;
            return ok(handle);
        }

        public static dvpStatus dvpSetTriggerSource(uint handle, dvpTriggerSource enSource)
        {
            return set(handle, Enum.IsDefined(typeof(dvpTriggerSource), enSource), () => s_enSource = enSource);
        }

        public static dvpStatus dvpGetTriggerDelay(uint handle, ref double dDelayUs)
        {
            dDelayUs = s_dTriggerDelay;
            return ok(handle);
        }

        public static dvpStatus dvpSetTriggerDelay(uint handle, double dDelayUs)
        {
            return set(handle, dDelayUs >= 0 && dDelayUs <= 1000000, () => s_dTriggerDelay = dDelayUs);
        }

        public static dvpStatus dvpGetTriggerDelayDescr(uint handle, ref dvpDoubleDescr stDescr)
        {
            stDescr = new dvpDoubleDescr { fMin = 0, fMax = 1000000 };
            return ok(handle);
        }

        public static dvpStatus dvpGetAnalogGain(uint handle, ref float fGain)
        {
            fGain = s_fGain;
            return ok(handle);
        }

        public static dvpStatus dvpSetAnalogGain(uint handle, float fGain)
        {
            return set(handle, fGain >= 1 && fGain <= 16, () => s_fGain = fGain);
        }

        public static dvpStatus dvpGetAnalogGainDescr(uint handle, ref dvpFloatDescr stDescr)
        {
            stDescr = new dvpFloatDescr { fMin = 1, fMax = 16 };
            return ok(handle);
        }

        public static dvpStatus dvpGetBlackLevel(uint handle, ref float fLevel)
        {
            fLevel = s_fBlackLevel;
            return ok(handle);
        }

        public static dvpStatus dvpSetBlackLevelState(uint handle, bool bState)
        {
            return set(handle, true, () => s_bBlackLevel = bState);
        }

        public static dvpStatus dvpSetBlackLevel(uint handle, float fLevel)
        {
            return set(handle, s_bBlackLevel && fLevel >= 0 && fLevel <= 255, () => s_fBlackLevel = fLevel);
        }

        public static dvpStatus dvpGetBlackLevelDescr(uint handle, ref dvpFloatDescr stDescr)
        {
            stDescr = new dvpFloatDescr { fMin = 0, fMax = 255 };
            return ok(handle);
        }

        public static dvpStatus dvpGetExposure(uint handle, ref double dExposureUs)
        {
            dExposureUs = s_dExposureUs;
            return ok(handle);
        }

        public static dvpStatus dvpSetExposure(uint handle, double dExposureUs)
        {
            return set(handle, dExposureUs >= 20 && dExposureUs <= 1000000, () => s_dExposureUs = dExposureUs);
        }

        public static dvpStatus dvpGetExposureDescr(uint handle, ref dvpDoubleDescr stDescr)
        {
            stDescr = new dvpDoubleDescr { fMin = 20, fMax = 1000000 };
            return ok(handle);
        }

        public static dvpStatus dvpGetStreamState(uint handle, ref dvpStreamState enState)
        {
            enState = s_bStreaming ? dvpStreamState.STATE_STARTED : dvpStreamState.STATE_STOPED;
            return ok(handle);
        }

        public static dvpStatus dvpRegisterStreamCallback(uint handle, dvpStreamCallback fnCallback, dvpStreamEvent enEvent, IntPtr pContext)
        {
            return set(handle, fnCallback != null, () => { s_fnCallback = fnCallback; s_pContext = pContext; });
        }

        public static dvpStatus dvpStart(uint handle)
        {
            return set(handle, !s_bStreaming, () =>
            {
                s_bStreaming = true;
                s_pcFire.Reset();
                s_pcStreamer = new Thread(stream) { IsBackground = true };
                s_pcStreamer.Start();
            });
        }

        public static dvpStatus dvpStop(uint handle)
        {
            if (s_pcStreamer != null)
            {
                s_bStreaming = false;
                s_pcFire.Set();
                s_pcStreamer.Join();
                s_pcStreamer = null;
            }
            return ok(handle);
        }

        public static dvpStatus dvpTriggerFire(uint handle)
        {
            return set(handle, s_bStreaming && s_bTrigger && s_enSource == dvpTriggerSource.TRIGGER_SOURCE_SOFTWARE, () => s_pcFire.Set());
        }

        private static void stream()
        {
            while (s_bStreaming)
            {
                if (s_bTrigger)
                {
                    // Only dvpTriggerFire sets this event. With TRIGGER_SOURCE_LINE1 or LINE2 the
                    // stub delivers no frame until stopped, whereas a real camera captures on the
                    // line signal. The stored trigger delay is never applied here, whereas a real
                    // camera waits that long after a trigger.
                    s_pcFire.WaitOne();
                    if (!s_bStreaming)
                    {
                        break;
                    }
                }
                else
                {
                    Thread.Sleep(Math.Max(30, (int)(s_dExposureUs / 1000)));
                }
                bool bMono = s_enFormat == dvpStreamFormat.S_MONO8;
                dvpRegion stRoi = s_stRoi;
                // Frames come from SensorPattern and ignore exposure, analog gain, gamma, black
                // level, RGB gains and white balance, all of which change the pixels on a real
                // camera.
                byte[] achFrame = SensorPattern.Frame(bMono ? "Mono8" : "BGR8", stRoi.W, stRoi.H, stRoi.X, stRoi.Y, (int)s_nFrame);
                dvpFrame stFrame = new dvpFrame
                {
                    format = bMono ? dvpImageFormat.FORMAT_MONO : dvpImageFormat.FORMAT_RGB24, iWidth = stRoi.W, iHeight = stRoi.H, uFrameID = s_nFrame++,
                };
                System.Runtime.InteropServices.GCHandle h = System.Runtime.InteropServices.GCHandle.Alloc(achFrame, System.Runtime.InteropServices.GCHandleType.Pinned);
                try
                {
                    s_fnCallback?.Invoke(Handle, dvpStreamEvent.STREAM_EVENT_FRAME_THREAD, s_pContext, ref stFrame, h.AddrOfPinnedObject());
                }
                finally
                {
                    h.Free();
                }
            }
        }
    }
}
