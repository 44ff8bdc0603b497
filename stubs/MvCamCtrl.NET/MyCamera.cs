/*
 * Stand-in for the HikVision camera SDK (MvCamCtrl.NET), a device driver that can't be had here:
 * only the members HikVisionCam calls. It simulates one attached GigE camera, serial "HK0001"
 * (IP 192.168.1.65): a 640x480 sensor whose features (Width, Height, OffsetX/Y, PixelFormat,
 * ExposureTime, Gain, Gamma, TriggerMode/Source, ...) are read and set by name, and a grab thread
 * that calls the registered callback with the SensorPattern frame in the pixel format set,
 * continuously or once for each TriggerSoftware command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using StubDevices;

namespace MvCamCtrl.NET
{
    public class MyCamera
    {
        public const int MV_OK = 0;
        public const int MV_E_HANDLE = unchecked((int)0x80000000);
        public const int MV_E_SUPPORT = unchecked((int)0x80000001);
        public const int MV_E_PARAMETER = unchecked((int)0x80000004);
        public const int MV_E_NODATA = unchecked((int)0x80000006);
        public const uint MV_GIGE_DEVICE = 0x00000001;
        public const uint MV_USB_DEVICE = 0x00000004;

        public enum MvGvspPixelType
        {
            PixelType_Gvsp_Mono8 = 0x01080001, PixelType_Gvsp_Mono10 = 0x01100003, PixelType_Gvsp_Mono12 = 0x01100005,
            PixelType_Gvsp_Mono16 = 0x01100007, PixelType_Gvsp_BayerGR8 = 0x01080008, PixelType_Gvsp_BayerRG8 = 0x01080009,
            PixelType_Gvsp_BayerGB8 = 0x0108000A, PixelType_Gvsp_BayerBG8 = 0x0108000B, PixelType_Gvsp_BayerGR10 = 0x0110000C,
            PixelType_Gvsp_BayerRG10 = 0x0110000D, PixelType_Gvsp_BayerGB10 = 0x0110000E, PixelType_Gvsp_BayerBG10 = 0x0110000F,
            PixelType_Gvsp_BayerGR12 = 0x01100010, PixelType_Gvsp_BayerRG12 = 0x01100011, PixelType_Gvsp_BayerGB12 = 0x01100012,
            PixelType_Gvsp_BayerBG12 = 0x01100013, PixelType_Gvsp_BayerGR16 = 0x0110002E, PixelType_Gvsp_BayerRG16 = 0x0110002F,
            PixelType_Gvsp_BayerGB16 = 0x01100030, PixelType_Gvsp_BayerBG16 = 0x01100031, PixelType_Gvsp_RGB8_Packed = 0x02180014,
            PixelType_Gvsp_BGR8_Packed = 0x02180015, PixelType_Gvsp_YUV422_Packed = 0x0210001F,
        }

        public struct MVCC_INTVALUE { public uint nCurValue, nMax, nMin, nInc; }
        public struct MVCC_FLOATVALUE { public float fCurValue, fMax, fMin; }
        public struct MVCC_STRINGVALUE { public string chCurValue; }
        public struct MVCC_ENUMVALUE { public uint nCurValue, nSupportedNum; public uint[] nSupportValue; }

        public struct MV_CC_DEVICE_INFO_LIST { public uint nDeviceNum; public IntPtr[] pDeviceInfo; }

        [StructLayout(LayoutKind.Sequential)]
        public struct SPECIAL_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 216)] public byte[] stGigEInfo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 216)] public byte[] stUsb3VInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_CC_DEVICE_INFO { public uint nTLayerType; public SPECIAL_INFO SpecialInfo; }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_GIGE_DEVICE_INFO
        {
            public uint nCurrentIp, nCurrentSubNetMask, nDefultGateWay;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string chSerialNumber;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_USB3_DEVICE_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string chSerialNumber;
        }

        public struct MV_FRAME_OUT_INFO
        {
            public ushort nWidth, nHeight;
            public MvGvspPixelType enPixelType;
            public uint nFrameNum, nDevTimeStampHigh, nDevTimeStampLow, nFrameLen;
        }

        public delegate void cbOutputdelegate(IntPtr pData, ref MV_FRAME_OUT_INFO pFrameInfo, IntPtr pUser);

        private const string SerialNumber = "HK0001";
        private static MV_GIGE_DEVICE_INFO s_stNet = new MV_GIGE_DEVICE_INFO
        {
            nCurrentIp = 0xC0A80141, nCurrentSubNetMask = 0xFFFFFF00, nDefultGateWay = 0xC0A80101, chSerialNumber = SerialNumber
        };
        private static IntPtr s_pDeviceInfo = IntPtr.Zero;

        public static int MV_CC_EnumDevices_NET(uint nTLayerType, ref MV_CC_DEVICE_INFO_LIST stDevList)
        {
            lock (typeof(MyCamera))
            {
                MV_CC_DEVICE_INFO stInfo = new MV_CC_DEVICE_INFO { nTLayerType = MV_GIGE_DEVICE };
                stInfo.SpecialInfo.stGigEInfo = new byte[216];
                stInfo.SpecialInfo.stUsb3VInfo = new byte[216];
                GCHandle hGige = GCHandle.Alloc(stInfo.SpecialInfo.stGigEInfo, GCHandleType.Pinned);
                Marshal.StructureToPtr(s_stNet, hGige.AddrOfPinnedObject(), false);
                hGige.Free();
                if (s_pDeviceInfo == IntPtr.Zero)
                {
                    s_pDeviceInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MV_CC_DEVICE_INFO)));
                }
                else
                {
                    Marshal.DestroyStructure(s_pDeviceInfo, typeof(MV_CC_DEVICE_INFO));
                }
                Marshal.StructureToPtr(stInfo, s_pDeviceInfo, false);
            }
            bool bListed = (nTLayerType & MV_GIGE_DEVICE) != 0;
            stDevList.nDeviceNum = bListed ? 1u : 0u;
            stDevList.pDeviceInfo = new IntPtr[] { s_pDeviceInfo };
            return MV_OK;
        }

        // --- one device handle ---

        private bool m_bCreated, m_bOpen;
        private readonly Dictionary<string, double[]> m_mapNumbers = new Dictionary<string, double[]>
        {
            // name: current, min, max, increment (Width/Height/Offset ranges follow the ROI)
            { "Width", new double[] { 640, 16, 640, 4 } }, { "Height", new double[] { 480, 16, 480, 1 } },
            { "OffsetX", new double[] { 0, 0, 0, 4 } }, { "OffsetY", new double[] { 0, 0, 0, 1 } },
            { "BalanceRatio0", new double[] { 1024, 1, 4095, 1 } }, { "BalanceRatio1", new double[] { 1024, 1, 4095, 1 } },
            { "BalanceRatio2", new double[] { 1024, 1, 4095, 1 } }, { "BlackLevel", new double[] { 0, 0, 255, 1 } },
            { "StrobeLineDelay", new double[] { 0, 0, 10000, 1 } }, { "StrobeLineDuration", new double[] { 0, 0, 10000, 1 } },
            { "ExposureTime", new double[] { 10000, 20, 1000000, 0 } }, { "Gain", new double[] { 0, 0, 20, 0 } },
            { "Gamma", new double[] { 1, 0.5, 4, 0 } }, { "TriggerDelay", new double[] { 0, 0, 1000000, 0 } },
            { "AcquisitionFrameRate", new double[] { 30, 1, 100, 0 } }, { "ResultingFrameRate", new double[] { 30, 1, 100, 0 } },
        };
        private readonly Dictionary<string, uint[]> m_mapEnums = new Dictionary<string, uint[]>
        {
            // name: current, then the supported values
            { "PixelFormat", new uint[] { (uint)MvGvspPixelType.PixelType_Gvsp_Mono8, (uint)MvGvspPixelType.PixelType_Gvsp_Mono8,
                (uint)MvGvspPixelType.PixelType_Gvsp_Mono10, (uint)MvGvspPixelType.PixelType_Gvsp_Mono12, (uint)MvGvspPixelType.PixelType_Gvsp_BayerRG8,
                (uint)MvGvspPixelType.PixelType_Gvsp_BayerRG12, (uint)MvGvspPixelType.PixelType_Gvsp_RGB8_Packed,
                (uint)MvGvspPixelType.PixelType_Gvsp_BGR8_Packed, (uint)MvGvspPixelType.PixelType_Gvsp_YUV422_Packed } },
            { "BalanceWhiteAuto", new uint[] { 0, 0, 1, 2 } }, { "BalanceRatioSelector", new uint[] { 0, 0, 1, 2 } },
            { "BinningHorizontal", new uint[] { 1, 1, 2, 4 } }, { "BinningVertical", new uint[] { 1, 1, 2, 4 } },
            { "TriggerMode", new uint[] { 0, 0, 1 } }, { "TriggerSource", new uint[] { 7, 0, 1, 2, 3, 7 } },
            { "AcquisitionMode", new uint[] { 2, 0, 1, 2 } }, { "AcquisitionBurstFrameCount", new uint[] { 1, 1 } },
            { "ExposureAuto", new uint[] { 0, 0, 1, 2 } }, { "GainAuto", new uint[] { 0, 0, 1, 2 } },
            { "LineSelector", new uint[] { 0, 0, 1, 2, 3 } }, { "LineMode", new uint[] { 0, 0, 8 } }, { "LineSource", new uint[] { 0, 0, 5 } },
        };
        private readonly HashSet<string> m_setBools = new HashSet<string> { "AcquisitionFrameRateEnable", "BlackLevelEnable", "StrobeEnable" };
        private cbOutputdelegate m_fnCallback;
        private IntPtr m_pUser;
        private Thread m_pcGrabber;
        private volatile bool m_bStopGrab;
        private readonly AutoResetEvent m_pcTrigger = new AutoResetEvent(false);
        private uint m_nFrame;

        private void updateRanges()
        {
            m_mapNumbers["Width"][2] = SensorPattern.SensorWidth - m_mapNumbers["OffsetX"][0];
            m_mapNumbers["Height"][2] = SensorPattern.SensorHeight - m_mapNumbers["OffsetY"][0];
            m_mapNumbers["OffsetX"][2] = SensorPattern.SensorWidth - m_mapNumbers["Width"][0];
            m_mapNumbers["OffsetY"][2] = SensorPattern.SensorHeight - m_mapNumbers["Height"][0];
        }

        private double[] number(string strName)
        {
            if (strName == "BalanceRatio")
            {
                strName += m_mapEnums["BalanceRatioSelector"][0];
            }
            return m_bOpen && m_mapNumbers.ContainsKey(strName) ? m_mapNumbers[strName] : null;
        }

        public int MV_CC_CreateDevice_NET(ref MV_CC_DEVICE_INFO stDevInfo)
        {
            if (stDevInfo.nTLayerType != MV_GIGE_DEVICE || stDevInfo.SpecialInfo.stGigEInfo == null)
            {
                return MV_E_PARAMETER;
            }
            GCHandle h = GCHandle.Alloc(stDevInfo.SpecialInfo.stGigEInfo, GCHandleType.Pinned);
            MV_GIGE_DEVICE_INFO stGige = (MV_GIGE_DEVICE_INFO)Marshal.PtrToStructure(h.AddrOfPinnedObject(), typeof(MV_GIGE_DEVICE_INFO));
            h.Free();
            m_bCreated = stGige.chSerialNumber == SerialNumber;
            return m_bCreated ? MV_OK : MV_E_PARAMETER;
        }

        public int MV_CC_DestroyDevice_NET()
        {
            MV_CC_CloseDevice_NET();
            m_bCreated = false;
            return MV_OK;
        }

        public int MV_CC_OpenDevice_NET()
        {
            if (!m_bCreated)
            {
                return MV_E_HANDLE;
            }
            m_bOpen = true;
            updateRanges();
            return MV_OK;
        }

        public int MV_CC_CloseDevice_NET()
        {
            MV_CC_StopGrabbing_NET();
            m_bOpen = false;
            return MV_OK;
        }

        public int MV_GIGE_ForceIp_NET(uint nIP)
        {
            if (!m_bCreated)
            {
                return MV_E_HANDLE;
            }
            s_stNet.nCurrentIp = nIP;
            return MV_OK;
        }

        public int MV_CC_GetIntValue_NET(string strName, ref MVCC_INTVALUE stValue)
        {
            double[] ad = number(strName);
            if (ad == null || ad[3] == 0)
            {
                return MV_E_SUPPORT;
            }
            stValue = new MVCC_INTVALUE { nCurValue = (uint)ad[0], nMin = (uint)ad[1], nMax = (uint)ad[2], nInc = (uint)ad[3] };
            return MV_OK;
        }

        public int MV_CC_SetIntValue_NET(string strName, uint nValue)
        {
            double[] ad = number(strName);
            if (ad == null || ad[3] == 0)
            {
                return MV_E_SUPPORT;
            }
            if (nValue < ad[1] || nValue > ad[2] || nValue % (uint)ad[3] != 0)
            {
                return MV_E_PARAMETER;
            }
            ad[0] = nValue;
            updateRanges();
            return MV_OK;
        }

        public int MV_CC_GetFloatValue_NET(string strName, ref MVCC_FLOATVALUE stValue)
        {
            double[] ad = number(strName);
            if (ad == null || ad[3] != 0)
            {
                return MV_E_SUPPORT;
            }
            stValue = new MVCC_FLOATVALUE { fCurValue = (float)ad[0], fMin = (float)ad[1], fMax = (float)ad[2] };
            return MV_OK;
        }

        public int MV_CC_SetFloatValue_NET(string strName, float fValue)
        {
            double[] ad = number(strName);
            if (ad == null || ad[3] != 0)
            {
                return MV_E_SUPPORT;
            }
            if (fValue < ad[1] || fValue > ad[2])
            {
                return MV_E_PARAMETER;
            }
            ad[0] = fValue;
            return MV_OK;
        }

        public int MV_CC_GetEnumValue_NET(string strName, ref MVCC_ENUMVALUE stValue)
        {
            if (!m_bOpen || !m_mapEnums.ContainsKey(strName))
            {
                return MV_E_SUPPORT;
            }
            uint[] an = m_mapEnums[strName];
            stValue = new MVCC_ENUMVALUE { nCurValue = an[0], nSupportedNum = (uint)an.Length - 1, nSupportValue = an.Skip(1).ToArray() };
            return MV_OK;
        }

        public int MV_CC_SetEnumValue_NET(string strName, uint nValue)
        {
            if (!m_bOpen || !m_mapEnums.ContainsKey(strName))
            {
                return MV_E_SUPPORT;
            }
            uint[] an = m_mapEnums[strName];
            if (!an.Skip(1).Contains(nValue))
            {
                return MV_E_PARAMETER;
            }
            // Only the current value is stored. Binning does not scale Width or Height, and
            // ExposureAuto and GainAuto never adjust ExposureTime or Gain, whereas on a real
            // camera these features change those values.
            an[0] = nValue;
            return MV_OK;
        }

        /// <summary>
        /// bValue is neither checked nor stored, and the call only reports whether the name is
        /// known. Nothing in grabLoop reads these switches, so, for example,
        /// AcquisitionFrameRateEnable changes nothing, where the SDK sets the boolean feature on
        /// the device.
        /// </summary>
        public int MV_CC_SetBoolValue_NET(string strName, bool bValue)
        {
            return m_bOpen && m_setBools.Contains(strName) ? MV_OK : MV_E_SUPPORT;
        }

        public int MV_CC_SetCommandValue_NET(string strName)
        {
            if (!m_bOpen)
            {
                return MV_E_HANDLE;
            }
            switch (strName)
            {
                case "TriggerSoftware":
                    if (m_mapEnums["TriggerMode"][0] != 1 || m_mapEnums["TriggerSource"][0] != 7)
                    {
                        return MV_E_PARAMETER;
                    }
                    m_pcTrigger.Set();
                    return MV_OK;
                // Both commands are accepted without effect. Frame timestamps come from the wall
                // clock in grabLoop and are never reset, and no line output is pulsed, whereas on
                // a real camera these commands reset the device timestamp and fire a software line
                // signal.
                case "GevTimestampControlReset":
                case "LineTriggerSoftware":
                    return MV_OK;
                default:
                    return MV_E_SUPPORT;
            }
        }

        public int MV_CC_RegisterImageCallBack_NET(cbOutputdelegate fnCallback, IntPtr pUser)
        {
            m_fnCallback = fnCallback;
            m_pUser = pUser;
            return MV_OK;
        }

        public int MV_CC_StartGrabbing_NET()
        {
            if (!m_bOpen || m_pcGrabber != null)
            {
                return MV_E_HANDLE;
            }
            m_bStopGrab = false;
            m_pcGrabber = new Thread(grabLoop) { IsBackground = true };
            m_pcGrabber.Start();
            return MV_OK;
        }

        public int MV_CC_StopGrabbing_NET()
        {
            if (m_pcGrabber == null)
            {
                return MV_E_HANDLE;
            }
            m_bStopGrab = true;
            m_pcTrigger.Set();
            m_pcGrabber.Join();
            m_pcGrabber = null;
            return MV_OK;
        }

        private static string layout(MvGvspPixelType enType)
        {
            string strName = enType.ToString().Substring("PixelType_Gvsp_".Length);
            if (strName.StartsWith("Bayer"))
            {
                return strName.EndsWith("8") ? "Bayer" : "Mono" + strName.Substring(7);
            }
            return strName == "RGB8_Packed" ? "RGB8" : strName == "BGR8_Packed" ? "BGR8" : strName == "YUV422_Packed" ? "UYVY" : strName;
        }

        private void grabLoop()
        {
            while (!m_bStopGrab)
            {
                // With TriggerMode on, every TriggerSource waits on the TriggerSoftware event
                // here. A real camera with a hardware line source waits for that line instead. In
                // continuous mode the pace follows ExposureTime (at least 30 ms a frame) rather
                // than AcquisitionFrameRate.
                if (m_mapEnums["TriggerMode"][0] == 1)
                {
                    m_pcTrigger.WaitOne();
                    if (m_bStopGrab)
                    {
                        break;
                    }
                }
                else
                {
                    Thread.Sleep(Math.Max(30, (int)(m_mapNumbers["ExposureTime"][0] / 1000)));
                }
                MvGvspPixelType enType = (MvGvspPixelType)m_mapEnums["PixelFormat"][0];
                int nWidth = (int)m_mapNumbers["Width"][0], nHeight = (int)m_mapNumbers["Height"][0];
                byte[] achFrame = SensorPattern.Frame(layout(enType), nWidth, nHeight,
                    (int)m_mapNumbers["OffsetX"][0], (int)m_mapNumbers["OffsetY"][0], (int)m_nFrame);
                long nTicks = DateTime.Now.Ticks;
                MV_FRAME_OUT_INFO stInfo = new MV_FRAME_OUT_INFO
                {
                    nWidth = (ushort)nWidth, nHeight = (ushort)nHeight, enPixelType = enType, nFrameNum = m_nFrame++,
                    nDevTimeStampHigh = (uint)(nTicks >> 32), nDevTimeStampLow = (uint)nTicks, nFrameLen = (uint)achFrame.Length,
                };
                GCHandle h = GCHandle.Alloc(achFrame, GCHandleType.Pinned);
                try
                {
                    m_fnCallback?.Invoke(h.AddrOfPinnedObject(), ref stInfo, m_pUser);
                }
                finally
                {
                    h.Free();
                }
            }
        }
    }
}
