/*
 * Stand-in for the MindVision camera SDK (MVSDK), a device driver that can't be had here: only the
 * members MindVisionCam calls. It simulates one attached mono camera, serial "MV0001": a 640x480
 * Mono8 sensor with its resolution window, exposure, analog gain, trigger mode and delay. While
 * playing it calls the registered callback with the SensorPattern frame: continuously, or once for
 * each soft trigger in SOFT_TRIGGER mode (a hard trigger never comes here). Image processing hands
 * the mono frame on unchanged; overlay and display do nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using StubDevices;

namespace MVSDK
{
    public enum CameraSdkStatus { CAMERA_STATUS_SUCCESS = 0, CAMERA_STATUS_FAILED = -1, CAMERA_STATUS_PARAMETER_INVALID = -6, CAMERA_STATUS_NO_DEVICE_FOUND = -16 }

    public enum emSdkSnapMode { CONTINUATION = 0, SOFT_TRIGGER = 1, HARD_TRIGGER = 2 }

    public enum emSdkFrameFormat : uint { CAMERA_MEDIA_TYPE_MONO8 = 0x01080001 }

    [StructLayout(LayoutKind.Sequential)]
    public struct tSdkCameraDevInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] acProductName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] acSn;
    }

    public struct tSdkResolutionRange { public int iHeightMax, iHeightMin, iWidthMax, iWidthMin; }

    public struct tSdkIspCapacity { public int bMonoSensor; }

    public struct tSdkExpose { public uint uiAnalogGainMin, uiAnalogGainMax, uiExposeTimeMin, uiExposeTimeMax; }

    [StructLayout(LayoutKind.Sequential)]
    public struct tSdkMediaType
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] acDescription;
        public uint iMediaType;
        public int iIndex;
    }

    public struct tSdkCameraCapbility
    {
        public tSdkResolutionRange sResolutionRange;
        public tSdkIspCapacity sIspCapacity;
        public tSdkExpose sExposeDesc;
        public IntPtr pMediaTypeDesc;
        public int iMediaTypdeDesc;
    }

    public struct tSdkImageResolution { public int iIndex, iWidth, iHeight, iWidthFOV, iHeightFOV, iHOffsetFOV, iVOffsetFOV; }

    public struct tSdkFrameHead { public uint uiMediaType, uBytes; public int iWidth, iHeight; public uint uiTimeStamp; }

    public delegate void CAMERA_SNAP_PROC(int hCamera, IntPtr pFrameBuffer, ref tSdkFrameHead pFrameHead, IntPtr pContext);

    public static class MvApi
    {
        private const int Handle = 1;
        private static readonly byte[] s_achSerial = fixedText("MV0001");
        private static bool s_bOpen, s_bPlaying;
        private static int s_nSnapMode, s_nGain = 16, s_nFrame;
        private static uint s_nTriggerDelayUs;
        private static double s_dExposureUs = 10000;
        private static tSdkImageResolution s_stResolution = new tSdkImageResolution
        {
            iIndex = 0, iWidth = SensorPattern.SensorWidth, iHeight = SensorPattern.SensorHeight,
            iWidthFOV = SensorPattern.SensorWidth, iHeightFOV = SensorPattern.SensorHeight,
        };
        private static CAMERA_SNAP_PROC s_fnCallback;
        private static IntPtr s_pContext, s_pMediaTypes;
        private static Thread s_pcPlayer;
        private static readonly AutoResetEvent s_pcSoftTrigger = new AutoResetEvent(false);

        private static byte[] fixedText(string str)
        {
            byte[] ach = new byte[32];
            Encoding.ASCII.GetBytes(str).CopyTo(ach, 0);
            return ach;
        }

        private static CameraSdkStatus check(int hCamera)
        {
            return hCamera == Handle && s_bOpen ? CameraSdkStatus.CAMERA_STATUS_SUCCESS : CameraSdkStatus.CAMERA_STATUS_PARAMETER_INVALID;
        }

        public static CameraSdkStatus CameraEnumerateDevice(out tSdkCameraDevInfo[] atList)
        {
            atList = new[] { new tSdkCameraDevInfo { acProductName = fixedText("MV-SIM"), acSn = (byte[])s_achSerial.Clone() } };
            return CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }

        /// <summary>
        /// iParamLoadMode and emTeam are ignored and no parameter group is loaded. Settings come
        /// from the static fields above, so they keep their values across CameraUnInit and a later
        /// CameraInit, unlike the SDK, which loads the parameter set these arguments select.
        /// </summary>
        public static CameraSdkStatus CameraInit(ref tSdkCameraDevInfo tDevInfo, int iParamLoadMode, int emTeam, ref int hCamera)
        {
            if (tDevInfo.acSn == null || Encoding.ASCII.GetString(tDevInfo.acSn) != Encoding.ASCII.GetString(s_achSerial))
            {
                return CameraSdkStatus.CAMERA_STATUS_NO_DEVICE_FOUND;
            }
            s_bOpen = true;
            hCamera = Handle;
            return CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }

        public static CameraSdkStatus CameraUnInit(int hCamera)
        {
            CameraStop(hCamera);
            s_bOpen = false;
            return CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }

        public static CameraSdkStatus CameraGetCapability(int hCamera, out tSdkCameraCapbility tCapability)
        {
            if (s_pMediaTypes == IntPtr.Zero)
            {
                tSdkMediaType tMono8 = new tSdkMediaType { acDescription = fixedText("Mono8"), iMediaType = (uint)emSdkFrameFormat.CAMERA_MEDIA_TYPE_MONO8 };
                s_pMediaTypes = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(tSdkMediaType)));
                Marshal.StructureToPtr(tMono8, s_pMediaTypes, false);
            }
            tCapability = new tSdkCameraCapbility
            {
                sResolutionRange = new tSdkResolutionRange { iWidthMax = SensorPattern.SensorWidth, iHeightMax = SensorPattern.SensorHeight, iWidthMin = 16, iHeightMin = 16 },
                sIspCapacity = new tSdkIspCapacity { bMonoSensor = 1 },
                sExposeDesc = new tSdkExpose { uiAnalogGainMin = 16, uiAnalogGainMax = 128, uiExposeTimeMin = 20, uiExposeTimeMax = 1000000 },
                pMediaTypeDesc = s_pMediaTypes,
                iMediaTypdeDesc = 1,
            };
            return check(hCamera);
        }

        public static CameraSdkStatus CameraGetMediaType(int hCamera, ref int piMediaType)
        {
            piMediaType = 0;
            return check(hCamera);
        }

        public static CameraSdkStatus CameraSetIspOutFormat(int hCamera, uint uFormat)
        {
            return uFormat == (uint)emSdkFrameFormat.CAMERA_MEDIA_TYPE_MONO8 ? check(hCamera) : CameraSdkStatus.CAMERA_STATUS_PARAMETER_INVALID;
        }

        public static CameraSdkStatus CameraSetCallbackFunction(int hCamera, CAMERA_SNAP_PROC fnCallback, IntPtr pContext, ref CAMERA_SNAP_PROC fnOld)
        {
            fnOld = s_fnCallback;
            s_fnCallback = fnCallback;
            s_pContext = pContext;
            return check(hCamera);
        }

        public static CameraSdkStatus CameraSetTriggerMode(int hCamera, int iModeSel)
        {
            if (iModeSel < 0 || iModeSel > 2)
            {
                return CameraSdkStatus.CAMERA_STATUS_PARAMETER_INVALID;
            }
            s_nSnapMode = iModeSel;
            return check(hCamera);
        }

        public static CameraSdkStatus CameraGetTriggerMode(int hCamera, ref int piModeSel)
        {
            piModeSel = s_nSnapMode;
            return check(hCamera);
        }

        public static CameraSdkStatus CameraSetTriggerDelayTime(int hCamera, uint uDelayTimeUs)
        {
            s_nTriggerDelayUs = uDelayTimeUs;
            return check(hCamera);
        }

        public static CameraSdkStatus CameraGetTriggerDelayTime(int hCamera, ref uint uDelayTimeUs)
        {
            uDelayTimeUs = s_nTriggerDelayUs;
            return check(hCamera);
        }

        public static CameraSdkStatus CameraSetAnalogGain(int hCamera, int iAnalogGain)
        {
            s_nGain = Math.Max(16, Math.Min(128, iAnalogGain));
            return check(hCamera);
        }

        public static CameraSdkStatus CameraGetAnalogGain(int hCamera, ref int iAnalogGain)
        {
            iAnalogGain = s_nGain;
            return check(hCamera);
        }

        /// <summary>
        /// bAeState is ignored, so exposure stays at what CameraSetExposureTime stored. The SDK
        /// turns its auto-exposure loop on or off here.
        /// </summary>
        public static CameraSdkStatus CameraSetAeState(int hCamera, int bAeState)
        {
            return check(hCamera);
        }

        public static CameraSdkStatus CameraSetExposureTime(int hCamera, double dExposureUs)
        {
            s_dExposureUs = Math.Max(20, Math.Min(1000000, dExposureUs));
            return check(hCamera);
        }

        public static CameraSdkStatus CameraGetExposureTime(int hCamera, ref double dExposureUs)
        {
            dExposureUs = s_dExposureUs;
            return check(hCamera);
        }

        public static CameraSdkStatus CameraSetImageResolution(int hCamera, ref tSdkImageResolution tResolution)
        {
            if (tResolution.iWidth < 16 || tResolution.iHeight < 16 || tResolution.iHOffsetFOV < 0 || tResolution.iVOffsetFOV < 0
                || tResolution.iHOffsetFOV + tResolution.iWidth > SensorPattern.SensorWidth
                || tResolution.iVOffsetFOV + tResolution.iHeight > SensorPattern.SensorHeight)
            {
                return CameraSdkStatus.CAMERA_STATUS_PARAMETER_INVALID;
            }
            s_stResolution = tResolution;
            return check(hCamera);
        }

        public static CameraSdkStatus CameraGetImageResolution(int hCamera, out tSdkImageResolution tResolution)
        {
            tResolution = s_stResolution;
            return check(hCamera);
        }

        public static CameraSdkStatus CameraPlay(int hCamera)
        {
            if (check(hCamera) != CameraSdkStatus.CAMERA_STATUS_SUCCESS || s_bPlaying)
            {
                return CameraSdkStatus.CAMERA_STATUS_FAILED;
            }
            s_bPlaying = true;
            s_pcSoftTrigger.Reset();
            s_pcPlayer = new Thread(play) { IsBackground = true };
            s_pcPlayer.Start();
            return CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }

        public static CameraSdkStatus CameraStop(int hCamera)
        {
            if (s_pcPlayer != null)
            {
                s_bPlaying = false;
                s_pcSoftTrigger.Set();
                s_pcPlayer.Join();
                s_pcPlayer = null;
            }
            return CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }

        public static CameraSdkStatus CameraSoftTrigger(int hCamera)
        {
            if (!s_bPlaying || s_nSnapMode != (int)emSdkSnapMode.SOFT_TRIGGER)
            {
                return CameraSdkStatus.CAMERA_STATUS_FAILED;
            }
            s_pcSoftTrigger.Set();
            return CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }

        /// <summary>The sensor is mono, so the processed image is the raw Mono8 frame.</summary>
        public static CameraSdkStatus CameraImageProcess(int hCamera, IntPtr pRawBuffer, IntPtr pOutBuffer, ref tSdkFrameHead tFrameHead)
        {
            byte[] ach = new byte[tFrameHead.uBytes];
            Marshal.Copy(pRawBuffer, ach, 0, ach.Length);
            Marshal.Copy(ach, 0, pOutBuffer, ach.Length);
            return check(hCamera);
        }

        public static CameraSdkStatus CameraImageOverlay(int hCamera, IntPtr pRgbBuffer, ref tSdkFrameHead tFrameHead)
        {
            return check(hCamera);
        }

        public static CameraSdkStatus CameraDisplayRGB24(int hCamera, IntPtr pRgbBuffer, ref tSdkFrameHead tFrameHead)
        {
            return check(hCamera);
        }

        private static void play()
        {
            while (s_bPlaying)
            {
                if (s_nSnapMode == (int)emSdkSnapMode.CONTINUATION)
                {
                    Thread.Sleep(Math.Max(30, (int)(s_dExposureUs / 1000)));
                }
                else
                {
                    s_pcSoftTrigger.WaitOne();
                    if (!s_bPlaying)
                    {
                        break;
                    }
                }
                tSdkImageResolution tRes = s_stResolution;
                byte[] achFrame = SensorPattern.Frame("Mono8", tRes.iWidth, tRes.iHeight, tRes.iHOffsetFOV, tRes.iVOffsetFOV, s_nFrame++);
                tSdkFrameHead tHead = new tSdkFrameHead
                {
                    uiMediaType = (uint)emSdkFrameFormat.CAMERA_MEDIA_TYPE_MONO8, uBytes = (uint)achFrame.Length,
                    iWidth = tRes.iWidth, iHeight = tRes.iHeight, uiTimeStamp = (uint)Environment.TickCount,
                };
                GCHandle h = GCHandle.Alloc(achFrame, GCHandleType.Pinned);
                try
                {
                    s_fnCallback?.Invoke(Handle, h.AddrOfPinnedObject(), ref tHead, s_pContext);
                }
                finally
                {
                    h.Free();
                }
            }
        }
    }
}
