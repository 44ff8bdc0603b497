/*
 * Stand-in for the PointGray FlyCapture2 SDK (FlyCapture2Managed), a device driver that can't be
 * had here: only the members PointGrayCam calls. It simulates one attached GigE camera, serial
 * 10001 (IP 192.168.1.66): a 640x480 Format7 sensor with its ROI and pixel format, properties
 * (shutter in ms, gain, gamma, white balance, trigger delay) and trigger mode. RetrieveBuffer
 * hands over the SensorPattern frame: after the exposure time, or in trigger mode after a software
 * trigger written to register 0x62C, else FC2Exception at the grab timeout.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using StubDevices;

namespace FlyCapture2Managed
{
    public enum PixelFormat
    {
        PixelFormatMono8 = unchecked((int)0x80000000), PixelFormat422Yuv8 = 0x20000000, PixelFormatRgb8 = 0x08000000, PixelFormatRaw8 = 0x00400000,
    }

    public enum PropertyType { WhiteBalance = 3, Gamma = 6, Shutter = 12, Gain = 13, TriggerMode = 14, TriggerDelay = 15 }

    public enum Mode { Mode0 = 0 }

    public class FC2Exception : Exception
    {
        public FC2Exception(string strMessage) : base(strMessage) { }
    }

    public class CameraProperty
    {
        public PropertyType type;
        public bool present, absControl, onePush, onOff, autoManualMode;
        public uint valueA, valueB;
        public float absValue;

        internal CameraProperty copy() { return (CameraProperty)MemberwiseClone(); }
    }

    public class TriggerMode
    {
        public bool onOff;
        public uint mode, parameter, source;

        internal TriggerMode copy() { return (TriggerMode)MemberwiseClone(); }
    }

    public class Format7ImageSettings
    {
        public Mode mode;
        public uint offsetX, offsetY, width, height;
        public PixelFormat pixelFormat;
    }

    public class Format7Info
    {
        public uint maxWidth, maxHeight, offsetHStepSize, offsetVStepSize, imageHStepSize, imageVStepSize, pixelFormatBitField;
    }

    public class FC2Config
    {
        public int grabTimeout = 5000;
    }

    public class ManagedPGRGuid
    {
        internal uint m_nSerial;
    }

    public class CameraInfo
    {
        public uint serialNumber;
        public string macAddress;
        public IPAddress ipAddress, subnetMask, defaultGateway;
    }

    public class ManagedImage : IDisposable
    {
        private byte[] m_achData = new byte[0];
        private GCHandle m_hData;
        public uint cols, rows, stride, receivedDataSize;
        public PixelFormat pixelFormat;

        public unsafe byte* data
        {
            get { return (byte*)m_hData.AddrOfPinnedObject(); }
        }

        internal void set(byte[] achData, uint nCols, uint nRows, PixelFormat enFormat)
        {
            if (m_hData.IsAllocated)
            {
                m_hData.Free();
            }
            m_achData = achData;
            m_hData = GCHandle.Alloc(m_achData, GCHandleType.Pinned);
            cols = nCols;
            rows = nRows;
            stride = nRows == 0 ? 0 : (uint)achData.Length / nRows;
            receivedDataSize = (uint)achData.Length;
            pixelFormat = enFormat;
        }

        public void Dispose()
        {
            if (m_hData.IsAllocated)
            {
                m_hData.Free();
            }
        }
    }

    public class ManagedBusManager
    {
        internal const uint SerialNumber = 10001;
        private static CameraInfo s_pcInfo = new CameraInfo
        {
            serialNumber = SerialNumber, macAddress = "00:B0:9D:00:27:11", ipAddress = IPAddress.Parse("192.168.1.66"),
            subnetMask = IPAddress.Parse("255.255.255.0"), defaultGateway = IPAddress.Parse("192.168.1.1"),
        };

        /// <summary>
        /// Always 1 in this stub, whereas the real bus manager counts the cameras it detects.
        /// </summary>
        public uint GetNumOfCameras() { return 1; }

        public ManagedPGRGuid GetCameraFromSerialNumber(uint nSerial)
        {
            return nSerial == SerialNumber ? new ManagedPGRGuid { m_nSerial = nSerial } : null;
        }

        public static CameraInfo[] DiscoverGigECameras() { return new[] { s_pcInfo }; }

        public static void ForceIPAddressToCamera(string strMac, IPAddress pcIP, IPAddress pcMask, IPAddress pcGateway)
        {
            if (strMac != s_pcInfo.macAddress)
            {
                throw new FC2Exception("no camera with MAC address " + strMac);
            }
            s_pcInfo.ipAddress = pcIP;
            s_pcInfo.subnetMask = pcMask;
            s_pcInfo.defaultGateway = pcGateway;
        }
    }

    public class ManagedCamera : IDisposable
    {
        private const uint SoftwareTriggerRegister = 0x62C;
        private bool m_bConnected, m_bCapturing;
        private readonly Format7ImageSettings m_pcFormat = new Format7ImageSettings
        {
            width = SensorPattern.SensorWidth, height = SensorPattern.SensorHeight, pixelFormat = PixelFormat.PixelFormatMono8
        };
        private readonly Dictionary<PropertyType, CameraProperty> m_mapProperties = new Dictionary<PropertyType, CameraProperty>
        {
            { PropertyType.WhiteBalance, new CameraProperty { type = PropertyType.WhiteBalance, present = true, valueA = 512, valueB = 512 } },
            { PropertyType.Gamma, new CameraProperty { type = PropertyType.Gamma, present = true, absControl = true, onOff = true, absValue = 1 } },
            { PropertyType.Shutter, new CameraProperty { type = PropertyType.Shutter, present = true, absControl = true, onOff = true, absValue = 10 } },
            { PropertyType.Gain, new CameraProperty { type = PropertyType.Gain, present = true, absControl = true, onOff = true, absValue = 0 } },
            { PropertyType.TriggerMode, new CameraProperty { type = PropertyType.TriggerMode, present = true } },
            { PropertyType.TriggerDelay, new CameraProperty { type = PropertyType.TriggerDelay, present = true, absControl = true } },
        };
        private TriggerMode m_pcTrigger = new TriggerMode { source = 7 };
        private FC2Config m_pcConfig = new FC2Config();
        private readonly AutoResetEvent m_pcFired = new AutoResetEvent(false);
        private int m_nFrame;

        private void connected()
        {
            if (!m_bConnected)
            {
                throw new FC2Exception("camera not connected");
            }
        }

        public void Connect(ManagedPGRGuid pcGuid)
        {
            if (pcGuid == null || pcGuid.m_nSerial != ManagedBusManager.SerialNumber)
            {
                throw new FC2Exception("no camera with this guid");
            }
            m_bConnected = true;
        }

        public bool IsConnected() { return m_bConnected; }

        public void Disconnect()
        {
            m_bCapturing = false;
            m_bConnected = false;
        }

        public void Dispose() { Disconnect(); }

        public void GetFormat7Configuration(Format7ImageSettings pcSettings, ref uint nPacketSize, ref float fPercentage)
        {
            connected();
            pcSettings.mode = m_pcFormat.mode;
            pcSettings.offsetX = m_pcFormat.offsetX;
            pcSettings.offsetY = m_pcFormat.offsetY;
            pcSettings.width = m_pcFormat.width;
            pcSettings.height = m_pcFormat.height;
            pcSettings.pixelFormat = m_pcFormat.pixelFormat;
            nPacketSize = 9000;
            fPercentage = 100;
        }

        public Format7Info GetFormat7Info(Mode enMode, ref bool bSupported)
        {
            connected();
            bSupported = enMode == Mode.Mode0;
            return new Format7Info
            {
                maxWidth = SensorPattern.SensorWidth, maxHeight = SensorPattern.SensorHeight, offsetHStepSize = 4, offsetVStepSize = 2,
                imageHStepSize = 4, imageVStepSize = 2,
                pixelFormatBitField = unchecked((uint)(PixelFormat.PixelFormatMono8 | PixelFormat.PixelFormatRaw8 | PixelFormat.PixelFormat422Yuv8 | PixelFormat.PixelFormatRgb8)),
            };
        }

        /// <summary>
        /// Takes a new ROI and pixel format; an unset pixel format (0) keeps the current one. The
        /// ROI must lie in the sensor on the step sizes.
        /// </summary>
        public void SetFormat7Configuration(Format7ImageSettings pcSettings, float fPercentSpeed)
        {
            connected();
            if (pcSettings.width == 0 || pcSettings.height == 0 || pcSettings.offsetX + pcSettings.width > SensorPattern.SensorWidth
                || pcSettings.offsetY + pcSettings.height > SensorPattern.SensorHeight || pcSettings.width % 4 != 0 || pcSettings.offsetX % 4 != 0
                || pcSettings.height % 2 != 0 || pcSettings.offsetY % 2 != 0)
            {
                throw new FC2Exception("invalid Format7 image settings");
            }
            if (pcSettings.pixelFormat != 0 && !Enum.IsDefined(typeof(PixelFormat), pcSettings.pixelFormat))
            {
                throw new FC2Exception("unsupported pixel format");
            }
            m_pcFormat.offsetX = pcSettings.offsetX;
            m_pcFormat.offsetY = pcSettings.offsetY;
            m_pcFormat.width = pcSettings.width;
            m_pcFormat.height = pcSettings.height;
            if (pcSettings.pixelFormat != 0)
            {
                m_pcFormat.pixelFormat = pcSettings.pixelFormat;
            }
        }

        public CameraProperty GetProperty(PropertyType enType)
        {
            connected();
            return m_mapProperties[enType].copy();
        }

        public void SetProperty(CameraProperty pcProperty)
        {
            connected();
            m_mapProperties[pcProperty.type] = pcProperty.copy();
        }

        public TriggerMode GetTriggerMode()
        {
            connected();
            return m_pcTrigger.copy();
        }

        public void SetTriggerMode(TriggerMode pcMode)
        {
            connected();
            m_pcTrigger = pcMode.copy();
        }

        public uint ReadRegister(uint nAddress)
        {
            connected();
            // Returns 0 for every address in this stub, whereas the real camera returns the
            // register's content.
            return 0;
        }

        public void WriteRegister(uint nAddress, uint nValue)
        {
            connected();
            // Only a software-trigger write to 0x62C has any effect in this stub, and all other
            // register writes are dropped. A real camera stores them.
            if (nAddress == SoftwareTriggerRegister && (nValue >> 31) != 0 && m_pcTrigger.onOff && m_pcTrigger.source == 7)
            {
                m_pcFired.Set();
            }
        }

        public FC2Config GetConfiguration() { return new FC2Config { grabTimeout = m_pcConfig.grabTimeout }; }

        public void SetConfiguration(FC2Config pcConfig) { m_pcConfig = new FC2Config { grabTimeout = pcConfig.grabTimeout }; }

        public void StartCapture()
        {
            connected();
            m_bCapturing = true;
            m_pcFired.Reset();
        }

        public void StopCapture() { m_bCapturing = false; }

        public void RetrieveBuffer(ManagedImage pcImage)
        {
            if (!m_bCapturing)
            {
                throw new FC2Exception("camera is not capturing");
            }
            int nTimeout = m_pcConfig.grabTimeout < 0 ? Timeout.Infinite : m_pcConfig.grabTimeout;
            if (m_pcTrigger.onOff)
            {
                // With a trigger source other than 7, nothing sets this event, so every grab ends
                // in the timeout exception. A real camera captures on its hardware line instead.
                if (!m_pcFired.WaitOne(nTimeout))
                {
                    throw new FC2Exception("timeout");
                }
            }
            else
            {
                int nExposureMs = Math.Max(1, (int)m_mapProperties[PropertyType.Shutter].absValue);
                if (nTimeout != Timeout.Infinite && nExposureMs > nTimeout)
                {
                    Thread.Sleep(nTimeout);
                    throw new FC2Exception("timeout");
                }
                Thread.Sleep(nExposureMs);
            }
            PixelFormat enFormat = m_pcFormat.pixelFormat;
            string strLayout = enFormat == PixelFormat.PixelFormatRaw8 ? "Bayer" : enFormat == PixelFormat.PixelFormat422Yuv8 ? "UYVY"
                : enFormat == PixelFormat.PixelFormatRgb8 ? "RGB8" : "Mono8";
            // The pixels come from SensorPattern whatever the gain, gamma, shutter or white
            // balance, whereas a real camera's image changes with them.
            pcImage.set(SensorPattern.Frame(strLayout, (int)m_pcFormat.width, (int)m_pcFormat.height, (int)m_pcFormat.offsetX,
                (int)m_pcFormat.offsetY, m_nFrame++), m_pcFormat.width, m_pcFormat.height, enFormat);
        }
    }
}
