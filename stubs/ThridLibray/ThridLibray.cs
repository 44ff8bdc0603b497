/*
 * Stand-in for the Dahua camera SDK (ThridLibray), a device driver that can't be had here: only the
 * members DahuaCam calls. It simulates one attached GigE camera, key "DH0001" (index 0, IP
 * 192.168.1.64/255.255.255.0): a 640x480 sensor with the ROI, pixel format, exposure, gain, gamma,
 * white balance and trigger it is set to, and a grab loop that delivers the SensorPattern frame in
 * the pixel format asked for, continuously or one for each software trigger.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using StubDevices;

namespace ThridLibray
{
    public enum PixelFormatNameSet { Mono8, Mono10, Mono12, Mono16, RGB8, BGR8, BayerGB8, BayerGR8, BayerRG8, BayerBG8, YUV422_8_UYVY, YUV422_8 }

    public class ParameterName
    {
        public readonly string Name;
        public ParameterName(string strName) { Name = strName; }
    }
    public class IntegraName : ParameterName { public IntegraName(string s) : base(s) { } }
    public class FloatName : ParameterName { public FloatName(string s) : base(s) { } }
    public class EnumName : ParameterName { public EnumName(string s) : base(s) { } }

    public static class ParametrizeNameSet
    {
        public static readonly IntegraName ImageWidth = new IntegraName("Width"), ImageHeight = new IntegraName("Height"),
            ImageOffsetX = new IntegraName("OffsetX"), ImageOffsetY = new IntegraName("OffsetY"),
            AcquisitionFrameCount = new IntegraName("AcquisitionFrameCount");
        public static readonly FloatName ExposureTime = new FloatName("ExposureTime"), GainRaw = new FloatName("GainRaw"),
            Gamma = new FloatName("Gamma"), BalanceRatio = new FloatName("BalanceRatio"), TriggerDelay = new FloatName("TriggerDelay");
        public static readonly EnumName ImagePixelFormat = new EnumName("PixelFormat"), ExposureAuto = new EnumName("ExposureAuto"),
            AcquisitionMode = new EnumName("AcquisitionMode"), BalanceWhiteAuto = new EnumName("BalanceWhiteAuto"),
            BalanceRatioSelector = new EnumName("BalanceRatioSelector"), TriggerMode = new EnumName("TriggerMode"),
            TriggerSource = new EnumName("TriggerSource"), TriggerSelector = new EnumName("TriggerSelector");
    }

    /// <summary>An integer feature; values outside [min, max] or off the step are refused.</summary>
    public class IIntegraParameter : IDisposable
    {
        private readonly Func<long> m_fnGet, m_fnMin, m_fnMax;
        private readonly Action<long> m_fnSet;
        private readonly long m_nStep;
        internal IIntegraParameter(Func<long> fnGet, Action<long> fnSet, Func<long> fnMin, Func<long> fnMax, long nStep)
        {
            m_fnGet = fnGet; m_fnSet = fnSet; m_fnMin = fnMin; m_fnMax = fnMax; m_nStep = nStep;
        }
        public long GetValue() { return m_fnGet(); }
        public long GetMinimum() { return m_fnMin(); }
        public long GetMaximum() { return m_fnMax(); }
        public bool SetValue(long nValue)
        {
            if (nValue < GetMinimum() || nValue > GetMaximum() || nValue % m_nStep != 0)
            {
                return false;
            }
            m_fnSet(nValue);
            return true;
        }
        public void Dispose() { }
    }

    public class IFloatParameter : IDisposable
    {
        private readonly Dictionary<string, double> m_mapValues;
        private readonly string m_strKey;
        private readonly double m_dMin, m_dMax;
        internal IFloatParameter(Dictionary<string, double> mapValues, string strKey, double dMin, double dMax)
        {
            m_mapValues = mapValues; m_strKey = strKey; m_dMin = dMin; m_dMax = dMax;
        }
        public double GetValue() { return m_mapValues[m_strKey]; }
        public double GetMinimum() { return m_dMin; }
        public double GetMaximum() { return m_dMax; }
        public bool SetValue(double dValue)
        {
            if (dValue < m_dMin || dValue > m_dMax)
            {
                return false;
            }
            m_mapValues[m_strKey] = dValue;
            return true;
        }
        public void Dispose() { }
    }

    public class IEnumParameter : IDisposable
    {
        private readonly Dictionary<string, string> m_mapValues;
        private readonly string m_strKey;
        private readonly List<string> m_lstEntries;
        internal IEnumParameter(Dictionary<string, string> mapValues, string strKey, List<string> lstEntries)
        {
            m_mapValues = mapValues; m_strKey = strKey; m_lstEntries = lstEntries;
        }
        public string GetValue() { return m_mapValues[m_strKey]; }
        public List<string> GetAllValues() { return new List<string>(m_lstEntries); }
        public bool CanSetValue(string strValue) { return m_lstEntries.Contains(strValue); }
        public bool SetValue(string strValue)
        {
            if (!CanSetValue(strValue))
            {
                return false;
            }
            m_mapValues[m_strKey] = strValue;
            return true;
        }
        public void Dispose() { }
    }

    public class IParameterCollection
    {
        private readonly IDevice m_pcDev;
        internal IParameterCollection(IDevice pcDev) { m_pcDev = pcDev; }
        public IIntegraParameter this[IntegraName pcName] { get { return m_pcDev.integer(pcName.Name); } }
        public IFloatParameter this[FloatName pcName] { get { return m_pcDev.real(pcName.Name); } }
        public IEnumParameter this[EnumName pcName] { get { return m_pcDev.enumeration(pcName.Name); } }
    }

    public class IGrabbedRawData
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public byte[] Image { get; internal set; }
        public long ImageSize { get { return Image.Length; } }
        public PixelFormatNameSet PixelFmt { get; internal set; }
    }

    public class GrabbedEventArgs : EventArgs
    {
        public IGrabbedRawData GrabResult { get; internal set; }
    }

    public class IStreamGrabber
    {
        public event EventHandler<GrabbedEventArgs> ImageGrabbed;
        public bool IsStart { get; internal set; }
        internal void raise(object sender, IGrabbedRawData pcData)
        {
            ImageGrabbed?.Invoke(sender, new GrabbedEventArgs { GrabResult = pcData });
        }
    }

    public class ITriggerSet
    {
        private readonly IDevice m_pcDev;
        internal ITriggerSet(IDevice pcDev) { m_pcDev = pcDev; }
        public bool IsOpen { get { return m_pcDev.m_mapEnums["TriggerMode"] == "On"; } }
        public bool Open(string strSource)
        {
            return m_pcDev.enumeration("TriggerSource").SetValue(strSource) && m_pcDev.enumeration("TriggerMode").SetValue("On");
        }
        public bool Close() { return m_pcDev.enumeration("TriggerMode").SetValue("Off"); }
    }

    public class IDeviceInfo
    {
        public string Key { get; internal set; }
        public int Index { get; internal set; }
    }

    public class IDevice : IDisposable
    {
        private static readonly Dictionary<string, List<string>> s_mapEntries = new Dictionary<string, List<string>>
        {
            { "PixelFormat", new List<string> { "Mono8", "Mono10", "Mono12", "Mono16", "RGB8Packed", "BGR8", "YUV422Packed", "BayerGB8", "BayerGR8", "BayerRG8", "BayerBG8" } },
            { "ExposureAuto", new List<string> { "Off", "Continuous" } },
            { "AcquisitionMode", new List<string> { "Continuous", "SingleFrame" } },
            { "BalanceWhiteAuto", new List<string> { "Off", "Once", "Continuous" } },
            { "BalanceRatioSelector", new List<string> { "Red", "Green", "Blue" } },
            { "TriggerMode", new List<string> { "Off", "On" } },
            { "TriggerSource", new List<string> { "Software", "Line1" } },
            { "TriggerSelector", new List<string> { "FrameStart", "AcquisitionStart" } },
        };
        /// <summary>
        /// Fixed limits shared by every simulated camera; a real camera reports its own exposure,
        /// gain, gamma, balance and delay limits through the SDK, and these differ by model.
        /// </summary>
        private static readonly Dictionary<string, double[]> s_mapRanges = new Dictionary<string, double[]>
        {
            { "ExposureTime", new double[] { 20, 1000000 } }, { "GainRaw", new double[] { 1, 32 } },
            { "Gamma", new double[] { 0.5, 4 } }, { "BalanceRatio", new double[] { 0, 15.99 } }, { "TriggerDelay", new double[] { 0, 1000000 } },
        };

        internal readonly Dictionary<string, string> m_mapEnums = new Dictionary<string, string>
        {
            { "PixelFormat", "Mono8" }, { "ExposureAuto", "Continuous" }, { "AcquisitionMode", "Continuous" },
            { "BalanceWhiteAuto", "Off" }, { "BalanceRatioSelector", "Red" }, { "TriggerMode", "Off" },
            { "TriggerSource", "Software" }, { "TriggerSelector", "FrameStart" },
        };
        private readonly Dictionary<string, double> m_mapFloats = new Dictionary<string, double>
        {
            { "ExposureTime", 10000 }, { "GainRaw", 1 }, { "Gamma", 1 }, { "TriggerDelay", 0 },
            { "BalanceRatioRed", 1 }, { "BalanceRatioGreen", 1 }, { "BalanceRatioBlue", 1 },
        };
        private long m_nWidth = SensorPattern.SensorWidth, m_nHeight = SensorPattern.SensorHeight, m_nOffsetX, m_nOffsetY, m_nFrameCount = 1;
        private Thread m_pcGrabber;
        private volatile bool m_bStopGrab;
        private readonly AutoResetEvent m_pcTrigger = new AutoResetEvent(false);
        private int m_nFrame;

        /// <summary>
        /// Never raised in this stub; the SDK raises it when the camera drops off the link, so code
        /// that handles reconnection is not exercised here.
        /// </summary>
        public event EventHandler ConnectionLost;
        public bool IsOpen { get; private set; }
        public IParameterCollection ParameterCollection { get; }
        public IStreamGrabber StreamGrabber { get; } = new IStreamGrabber();
        public ITriggerSet TriggerSet { get; }

        internal IDevice()
        {
            ParameterCollection = new IParameterCollection(this);
            TriggerSet = new ITriggerSet(this);
        }

        internal IIntegraParameter integer(string strName)
        {
            switch (strName)
            {
                case "Width": return new IIntegraParameter(() => m_nWidth, v => m_nWidth = v, () => 16, () => SensorPattern.SensorWidth - m_nOffsetX, 4);
                case "Height": return new IIntegraParameter(() => m_nHeight, v => m_nHeight = v, () => 16, () => SensorPattern.SensorHeight - m_nOffsetY, 1);
                case "OffsetX": return new IIntegraParameter(() => m_nOffsetX, v => m_nOffsetX = v, () => 0, () => SensorPattern.SensorWidth - m_nWidth, 4);
                case "OffsetY": return new IIntegraParameter(() => m_nOffsetY, v => m_nOffsetY = v, () => 0, () => SensorPattern.SensorHeight - m_nHeight, 1);
                default: return new IIntegraParameter(() => m_nFrameCount, v => m_nFrameCount = v, () => 1, () => 1000, 1);
            }
        }

        internal IFloatParameter real(string strName)
        {
            string strKey = strName == "BalanceRatio" ? strName + m_mapEnums["BalanceRatioSelector"] : strName;
            return new IFloatParameter(m_mapFloats, strKey, s_mapRanges[strName][0], s_mapRanges[strName][1]);
        }

        internal IEnumParameter enumeration(string strName)
        {
            return new IEnumParameter(m_mapEnums, strName, s_mapEntries[strName]);
        }

        /// <summary>
        /// Only sets the flag and always succeeds; the SDK's Open connects to the camera and can
        /// return false, for example when the camera is in use or unreachable.
        /// </summary>
        public bool Open()
        {
            IsOpen = true;
            return true;
        }

        public bool Close()
        {
            ShutdownGrab();
            IsOpen = false;
            return true;
        }

        public bool GrabUsingGrabLoopThread()
        {
            if (!IsOpen || StreamGrabber.IsStart)
            {
                return false;
            }
            m_bStopGrab = false;
            m_pcGrabber = new Thread(grabLoop) { IsBackground = true };
            StreamGrabber.IsStart = true;
            m_pcGrabber.Start();
            return true;
        }

        public bool ShutdownGrab()
        {
            if (m_pcGrabber != null)
            {
                m_bStopGrab = true;
                m_pcTrigger.Set();
                m_pcGrabber.Join();
                m_pcGrabber = null;
            }
            StreamGrabber.IsStart = false;
            return true;
        }

        public bool ExecuteSoftwareTrigger()
        {
            if (!TriggerSet.IsOpen || m_mapEnums["TriggerSource"] != "Software")
            {
                return false;
            }
            m_pcTrigger.Set();
            return true;
        }

        private void grabLoop()
        {
            while (!m_bStopGrab)
            {
                if (TriggerSet.IsOpen)
                {
                    m_pcTrigger.WaitOne();
                    if (m_bStopGrab)
                    {
                        break;
                    }
                }
                else
                {
                    Thread.Sleep(Math.Max(30, (int)(m_mapFloats["ExposureTime"] / 1000)));
                }
                string strFormat = m_mapEnums["PixelFormat"];
                PixelFormatNameSet enFormat = strFormat == "RGB8Packed" ? PixelFormatNameSet.RGB8
                    : strFormat == "YUV422Packed" ? PixelFormatNameSet.YUV422_8 : (PixelFormatNameSet)Enum.Parse(typeof(PixelFormatNameSet), strFormat);
                string strLayout = strFormat.StartsWith("Bayer") ? "Bayer" : strFormat == "RGB8Packed" ? "RGB8" : strFormat == "YUV422Packed" ? "YUYV" : strFormat;
                IGrabbedRawData pcData = new IGrabbedRawData
                {
                    Width = (int)m_nWidth,
                    Height = (int)m_nHeight,
                    PixelFmt = enFormat,
                    Image = SensorPattern.Frame(strLayout, (int)m_nWidth, (int)m_nHeight, (int)m_nOffsetX, (int)m_nOffsetY, m_nFrame++),
                };
                StreamGrabber.raise(this, pcData);
            }
        }

        public void Dispose()
        {
            Close();
        }
    }

    public static class Enumerator
    {
        private static readonly IDevice s_pcDevice = new IDevice();
        private static readonly IDeviceInfo s_pcInfo = new IDeviceInfo { Key = "DH0001", Index = 0 };
        private static string[] s_astrNet = { "00:11:22:33:44:55", "192.168.1.64", "255.255.255.0", "192.168.1.1" };

        public static List<IDeviceInfo> EnumerateDevices()
        {
            return new List<IDeviceInfo> { s_pcInfo };
        }

        public static IDevice GetDeviceByKey(string strKey)
        {
            return strKey == s_pcInfo.Key ? s_pcDevice : null;
        }

        /// <summary>
        /// Only stores the new address for GigeCameraNetInfo to return; no camera is contacted.
        /// </summary>
        public static bool GigeForceIP(int nIndex, string strAddress, string strSubNet, string strGateway)
        {
            if (nIndex != 0)
            {
                return false;
            }
            s_astrNet = new[] { s_astrNet[0], strAddress, strSubNet, strGateway };
            return true;
        }

        public static bool GigeCameraNetInfo(int nIndex, out string strMac, out string strAddress, out string strSubNet, out string strGateway)
        {
            strMac = s_astrNet[0];
            strAddress = s_astrNet[1];
            strSubNet = s_astrNet[2];
            strGateway = s_astrNet[3];
            return nIndex == 0;
        }
    }
}
