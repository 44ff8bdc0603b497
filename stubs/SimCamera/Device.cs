/*
 * Plain device stand-in for the Basler and Spinnaker cameras, whose SDKs no part names: one
 * simulated Mono8 camera per vendor (Basler "BS0001", Spinnaker "SP0001"), a 640x480 sensor with a
 * ROI, exposure, gain and trigger mode. Grab returns the SensorPattern frame after the exposure
 * time, or in trigger mode after a software trigger; null when the timeout passes first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using StubDevices;

namespace SimCamera
{
    public class Device
    {
        private static readonly Dictionary<string, string> s_mapSerials = new Dictionary<string, string>
        {
            { "Basler", "BS0001" }, { "Spinnaker", "SP0001" },
        };
        private static readonly Dictionary<string, Device> s_mapOpen = new Dictionary<string, Device>();

        public static string[] Enumerate(string strVendor)
        {
            return s_mapSerials.ContainsKey(strVendor) ? new[] { s_mapSerials[strVendor] } : new string[0];
        }

        /// <summary>The vendor's camera with this serial number, or null when there is none.</summary>
        public static Device Open(string strVendor, string strSerial)
        {
            if (!s_mapSerials.ContainsKey(strVendor) || s_mapSerials[strVendor] != strSerial)
            {
                return null;
            }
            lock (s_mapOpen)
            {
                if (!s_mapOpen.ContainsKey(strSerial))
                {
                    s_mapOpen.Add(strSerial, new Device());
                }
                return s_mapOpen[strSerial];
            }
        }

        private readonly AutoResetEvent m_pcTrigger = new AutoResetEvent(false);
        private int m_nFrame;

        public Rectangle Roi { get; private set; } = new Rectangle(0, 0, SensorPattern.SensorWidth, SensorPattern.SensorHeight);
        public double ExposureUs { get; set; } = 10000;
        public double Gain { get; set; } = 1;
        public bool TriggerMode { get; set; }
        public bool Grabbing { get; private set; }

        /// <summary>A ROI inside the sensor, width a multiple of 4; an empty one means the whole sensor.</summary>
        public bool SetRoi(Rectangle rtRoi)
        {
            if (rtRoi.Width <= 0 || rtRoi.Height <= 0)
            {
                rtRoi = new Rectangle(0, 0, SensorPattern.SensorWidth, SensorPattern.SensorHeight);
            }
            if (rtRoi.X < 0 || rtRoi.Y < 0 || rtRoi.Right > SensorPattern.SensorWidth || rtRoi.Bottom > SensorPattern.SensorHeight || rtRoi.Width % 4 != 0)
            {
                return false;
            }
            Roi = rtRoi;
            return true;
        }

        public void Start()
        {
            m_pcTrigger.Reset();
            Grabbing = true;
        }

        public void Stop()
        {
            Grabbing = false;
            m_pcTrigger.Set();
        }

        public bool Trigger()
        {
            if (!Grabbing || !TriggerMode)
            {
                return false;
            }
            m_pcTrigger.Set();
            return true;
        }

        public byte[] Grab(int nTimeoutMs)
        {
            if (!Grabbing)
            {
                return null;
            }
            if (TriggerMode)
            {
                if (!m_pcTrigger.WaitOne(nTimeoutMs) || !Grabbing)
                {
                    return null;
                }
            }
            else
            {
                int nExposureMs = Math.Max(1, (int)(ExposureUs / 1000));
                if (nExposureMs > nTimeoutMs)
                {
                    Thread.Sleep(nTimeoutMs);
                    return null;
                }
                Thread.Sleep(nExposureMs);
            }
            Rectangle rt = Roi;
            return SensorPattern.Frame("Mono8", rt.Width, rt.Height, rt.X, rt.Y, m_nFrame++);
        }
    }
}
