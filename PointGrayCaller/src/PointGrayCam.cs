/*
 * Drives one FlyCapture2 camera, found by its serial number string, behind the CameraCaller
 * interface. initExt finds the camera on the bus and connects. startEx writes the current Params
 * to the camera through storeParam and starts capture. fetchImageExt retrieves one buffer per call
 * and converts it into a reusable 8-bit gray or 24-bit color Bitmap, and stopEx and uninitExt undo
 * these steps. storeParam writes format, ROI, white balance, gamma, trigger, gain and exposure,
 * then loadParam reads the camera's values back into Params. The handle cam, the bStarted flag,
 * the cached grab timeout and the image size are shared state, and most methods need a successful
 * initExt first.
 */
using System;
using System.Collections.Generic;
using FlyCapture2Managed;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Net;
using System.Windows.Forms;
using System.Drawing.Imaging;
using PictureFormatTransformCaller;
using PixelFormat = FlyCapture2Managed.PixelFormat;
using Rectify = SysaLix.Rectify;

namespace PointGrayCaller
{
	/// <summary>
	/// One instance per physical camera. m_strID holds the serial number as text: initExt parses it
	/// with Convert.ToInt32, and the GigE methods compare it with
	/// CameraInfo.serialNumber.ToString().
	/// </summary>
	class PointGrayCam : CameraCaller
	{
        /// <summary>
        /// memcpy is taken from ntdll with the Cdecl convention and copies whole frames or single
        /// rows from the FlyCapture buffer into locked bitmap memory; _Size is a byte count.
        /// </summary>
        [DllImport("ntdll.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr memcpy(IntPtr dest, IntPtr src, uint _Size);

        /// <summary>
        /// m_bRectify set here is overwritten by showConfigWindow from the Rectify instance after
        /// its dialog closes.
        /// </summary>
        public void setRectifyFlag(bool bVal)
        {
            m_bRectify = bVal;
        }

        /// <summary>
        /// Stays null until initExt runs, and is reset to null when the camera is not found or does
        /// not connect, so the next initExt repeats the bus lookup.
        /// </summary>
        ManagedCamera cam = null;
        /// <summary>
        /// Found by serial number in initExt and reused for Connect on later calls while cam
        /// exists.
        /// </summary>
        ManagedPGRGuid guid = null;
        /// <summary>
        /// Allocated together with cam and refilled by RetrieveBuffer on each fetch; fetchImageExt
        /// reads its data pointer directly.
        /// </summary>
        ManagedImage rawImage = null;
        /// <summary>
        /// True between a successful StartCapture and StopCapture; it makes repeated startEx or
        /// stopEx calls do nothing further.
        /// </summary>
        Boolean bStarted = false;
        /// <summary>
        /// Last grab timeout written to the camera. Since -1 equals no uint, the first fetch after
        /// startEx always writes it: a fetch with 1000 ms writes it, and a second fetch with 1000
        /// ms skips the write.
        /// </summary>
        int m_nCurTimeOut = -1;

        /// <summary>
        /// Only stores the ID; the camera is not touched until initExt.
        /// </summary>
        public PointGrayCam(string strID)
        {
			m_strID = strID;
		}

		/// <summary>
		/// Works in two stages: if there is no cam yet, it creates one and looks up the guid by
		/// serial number; then, unless already connected, it connects, reads the Format7 size into
		/// m_nWidth and m_nHeight, and turns off automatic control of shutter and trigger mode.
		/// Failures set LastError and return false.
		/// </summary>
		protected override bool initExt()
		{
			uint nNumOfBufferOnCamera;
			float fFrameRate;

			if (cam == null)
			{
				cam = new ManagedCamera();
				rawImage = new ManagedImage();
				ManagedBusManager busMgr = new ManagedBusManager();
					// The serial lookup runs only when at least one camera is on the bus; with
					// none, guid stays null on a first call and the check below fails. A
					// non-numeric m_strID makes Convert.ToInt32 throw here, outside the try below,
					// so the exception reaches the caller.
					uint numCameras = busMgr.GetNumOfCameras();
					if (numCameras != 0)
					{
						guid = busMgr.GetCameraFromSerialNumber((uint)Convert.ToInt32(m_strID));
					}
				// The cast to object makes this a plain reference null check, bypassing any ==
				// operator the guid type may define.
				if ((object)guid == null)
				{
					LastError = "相机初始化失败,检查相机是否存在或IP是否和网卡处于同一网段.";
					// Discarded, so the next init looks for the camera on the bus again.
					cam.Dispose();
					cam = null;
					return false;
				}
			}

			// When already connected, returns at once, so Connect, the size read and the shutter
			// and trigger settings are all skipped.
			if (cam.IsConnected()) // connected
				return true;
			try
			{

				// An exception here keeps cam and guid, so a later initExt retries Connect
				// directly; the not-connected path below drops cam instead.
				cam.Connect(guid);
				if (!cam.IsConnected())
				{
					LastError = "打开相机失败,检查IP是否和网卡处于同一网段.";
					cam.Dispose();
					cam = null;
					return false;
				}
			}
			catch (Exception e)
			{
				LastError = e.Message;
				return false;
			}

            nNumOfBufferOnCamera = 0;
			fFrameRate = 0.0f;
            // The width and height from the current Format7 configuration size the bitmaps in
            // fetchImageExt.
            Format7ImageSettings imageInfo = new Format7ImageSettings();
            cam.GetFormat7Configuration(imageInfo, ref nNumOfBufferOnCamera, ref fFrameRate);
            m_nWidth = imageInfo.width;
            m_nHeight = imageInfo.height;

            // 关闭自动快门
            PropertyType samplePropType = PropertyType.Shutter;
            var sampleProperty = cam.GetProperty(samplePropType);
            // Skipped when the camera returns no property object for the shutter.
            if (sampleProperty != null)
            {
                sampleProperty.autoManualMode = false;
                cam.SetProperty(sampleProperty);
            }

            // 关闭触发模式属性的自动设置
            samplePropType = PropertyType.TriggerMode;
            sampleProperty = cam.GetProperty(samplePropType);
            if (sampleProperty != null)
            {
                sampleProperty.autoManualMode = false;
                cam.SetProperty(sampleProperty);
            }

            return true;
		}

		/// <summary>
		/// Stops capture through stop() and then disconnects; errors are only stored in LastError.
		/// cam itself is kept, so a later initExt skips the bus lookup and reconnects with the
		/// stored guid.
		/// </summary>
		protected override void uninitExt()
		{
			if (cam == null)
				return;

			try
			{
                // Runs before Disconnect because stopEx returns early when the camera is no longer
                // connected.
                stop();
				if (cam.IsConnected())
				{
					cam.Disconnect();
				}
			}
			catch (Exception e)
			{
				LastError = e.Message;
			}
		}

		/// <summary>
		/// Requires an initialized, connected camera. On the first start it applies Params and
		/// starts capture; when already started it only resets the timeout cache and returns true.
		/// </summary>
		protected override bool startEx()
		{
            // Resetting to -1 makes the first fetchImageExt after every start write grabTimeout to
            // the camera again.
            m_nCurTimeOut = -1;
            if (cam == null)
			{
				LastError = "相机未初始化";
				return false;
			}

            // check if camera connected
			if (!cam.IsConnected())
			{
				LastError = "相机未打开";
				return false;
			}
            try
            {
                if (bStarted == false)
                {
                    // setup parameters.
                    updateCameraSetting();

                    cam.StartCapture();

                    bStarted = true;
                }
            }
            catch (Exception e)
            {
                // Any exception maps to this fixed LastError text, dropping the exception's
                // message, and bStarted stays false.
                LastError = "运行相机失败";
                return false;
            }

			return true;
		}

		/// <summary>
		/// No camera or no connection counts as already stopped. When started, it turns trigger
		/// mode off, waits 500 ms and stops capture. It returns true even after an exception, which
		/// only goes to LastError, and bStarted stays true if StopCapture throws.
		/// </summary>
		protected override bool stopEx()
		{
            if (cam == null)
                return true;
            if (cam.IsConnected() == false)
                return true;

			try
			{
				if (bStarted)
				{
					// Turning trigger mode off is kept by the camera, so only storeParam, run by
					// the next startEx, turns it back on when Params.m_bTrigger is set.
					TriggerMode triggerMode = cam.GetTriggerMode();
					triggerMode.onOff = false;
					cam.SetTriggerMode(triggerMode);

                    // 不能删
					System.Threading.Thread.Sleep(500);

					cam.StopCapture();

					bStarted = false;
				}
			}
			catch (Exception e)
			{
				LastError = e.Message;
			}
			return true;
		}

		/// <summary>
		/// Discovers all GigE cameras and forces the three addresses onto the one whose serial
		/// number matches m_strID, using its MAC address. It returns true when no camera matches.
		/// Address text that IPAddress.Parse rejects ends in the FormatException handler;
		/// FlyCapture errors also show a message box.
		/// </summary>
		public override bool GigeForceIP(string strAddress, string strSubNet, string strDefaultGateWay)
		{
			try
			{
				CameraInfo[] camsInfo = ManagedBusManager.DiscoverGigECameras();
				foreach (CameraInfo info in camsInfo)
				{
					// Compares the decimal text of the serial number with m_strID exactly, so an
					// ID with leading zeros or spaces never matches.
					if (info.serialNumber.ToString() == m_strID)
					{
						// force ip
						IPAddress ipa = IPAddress.Parse(strAddress);
						IPAddress snm = IPAddress.Parse(strSubNet);
						IPAddress defg = IPAddress.Parse(strDefaultGateWay);
						ManagedBusManager.ForceIPAddressToCamera(info.macAddress, ipa, snm, defg);
						break;
					}
				}
			}
			catch (FC2Exception ex)
			{
				MessageBox.Show(ex.Message, "Error auto forcing IP", MessageBoxButtons.OK, MessageBoxIcon.Error);
				LastError = "Error auto forcing IP";
				return false;
			}
			catch (FormatException ex)
			{
				LastError = ex.Message;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Outputs are empty strings and the result is false when no discovered camera has the
		/// matching serial number; discovery errors are not caught here.
		/// </summary>
		public override bool GigeNetInfo(out string strAddress, out string strSubNet, out string strDefaultGateWay)
		{
			strAddress = "";
			strSubNet = "";
			strDefaultGateWay = "";
			CameraInfo[] camsInfo = ManagedBusManager.DiscoverGigECameras();
			foreach (CameraInfo info in camsInfo)
			{
				if (info.serialNumber.ToString() == m_strID)
				{
					// get net info
					strAddress = info.ipAddress.ToString();
					strSubNet = info.subnetMask.ToString();
					strDefaultGateWay = info.defaultGateway.ToString();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// On a connection-loss event it runs the base uninit() to release the connection.
		/// </summary>
		private void OnConnectLoss(object sender, EventArgs e)
		{
			uninit();
		}

		/// <summary>
		/// Writes k_fireVal into register k_softwareTrigger. It always returns true; a failed write
		/// surfaces as an exception, which trigger() catches.
		/// </summary>
		private bool FireSoftwareTrigger( ManagedCamera cam )
		{
			const uint k_softwareTrigger = 0x62C;
			const uint k_fireVal = 0x80000000;
			cam.WriteRegister( k_softwareTrigger, k_fireVal );
			return true;
		}


		/// <summary>
		/// Busy-reads the same register until the top bit reads 0 (readVal &gt;&gt; 31 is 1 while
		/// that bit is set), with no sleep between reads, and returns true once it clears.
		/// </summary>
		private bool PollForTriggerReady( ManagedCamera cam )
		{
			const uint k_softwareTrigger = 0x62C;
			uint readVal = 0;
			do
			{
				readVal = cam.ReadRegister( k_softwareTrigger );
			} while ( ( readVal >> 31 ) != 0 );
			return true;
		}


		/// <summary>
		/// Rewrites mode, parameter and source on every call while keeping the onOff flag as read,
		/// then waits for readiness and fires. So a trigger() call also switches a camera set to
		/// Line0 or Line1 over to source 7.
		/// </summary>
		private bool ExecuteSoftTrigger( )
		{
			// Check that the trigger is ready to be fired
			TriggerMode triggerMode = cam.GetTriggerMode();
			triggerMode.mode = 0;
			triggerMode.parameter = 0;
			triggerMode.source = 7; // Software trigger
			cam.SetTriggerMode(triggerMode);
			bool retVal = PollForTriggerReady( cam );
			if (retVal)
			{
				return FireSoftwareTrigger(cam);
			}
			return false;
		}


		/// <summary>
		/// Acts only when the camera's trigger mode is on; in free-running mode it returns true
		/// without doing anything. A null cam raises an exception, which ends in LastError and
		/// false.
		/// </summary>
		public override bool trigger()
		{
			try
			{
                TriggerMode triggerMode = cam.GetTriggerMode();
                if (triggerMode.onOff == true)
                {
                    if (!ExecuteSoftTrigger())
                    {
                        LastError = "触发失败";
                        return false;
                    }
                }
            }
			catch(Exception e)
			{
				LastError = e.Message;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Checks the size, updates the grab timeout, then retrieves one buffer; a failed retrieve
		/// returns false and leaves LastError unchanged. The frame is converted into pcBmp by pixel
		/// format, which reuses the caller's bitmap when format and size match and replaces it
		/// otherwise, then optionally flipped. The frame counter and Tag are updated, and it
		/// returns false with nothing changed when no data arrived.
		/// </summary>
		protected unsafe override bool fetchImageExt(ref Bitmap pcBmp, ref uint nFrameIndex, uint nFetchTimeOutMS)
		{
			Boolean bRet = false;

			if (m_nWidth <= 0 || m_nHeight == 0)
			{
				LastError = "相机分辨率不能为0";
				return bRet;
			}

            // grabTimeout is sent only when the requested timeout changes, so a steady timeout
            // costs no configuration round trip per frame.
            if (m_nCurTimeOut != nFetchTimeOutMS)
            {
                m_nCurTimeOut = (int)nFetchTimeOutMS;
                FC2Config camConfig = cam.GetConfiguration();
                camConfig.grabTimeout = m_nCurTimeOut;
                cam.SetConfiguration(camConfig);
            }

			Boolean bRetrieveSucc = false;
			try
			{
				//timeout的单位为毫秒
				cam.RetrieveBuffer(rawImage);
                bRetrieveSucc = true;
			}
			catch(Exception e)
			{
                // 获取超时不上报错误
                bRetrieveSucc = false;
			}

			if (!bRetrieveSucc)
			{
				return false;
			}

            if (rawImage.receivedDataSize != 0)
            {
                // The receive time is taken before conversion and stored in pcBmp.Tag at the end.
                DateTime dtRecv = DateTime.Now;
                if ((uint)rawImage.pixelFormat == 0x80000000)
                {
                    // gray bmp
                    if (pcBmp != null)
                    {
                        // The caller's bitmap is kept only when it is 8bpp indexed and exactly
                        // m_nWidth by m_nHeight; otherwise it is disposed and replaced through the
                        // ref parameter, so the caller must not keep using the old object.
                        if (!((pcBmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
                            && ((pcBmp.Width == m_nWidth)) && (pcBmp.Height == m_nHeight)))
                        {
                            pcBmp.Dispose();
                            pcBmp = null;
                        }
                    }

                    if (pcBmp == null)
                    {
                        pcBmp = new Bitmap((int)m_nWidth, (int)m_nHeight, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                        ColorPalette palette = pcBmp.Palette;
                        // Maps each index i to gray (i,i,i) so byte values show as gray levels;
                        // only new bitmaps need this, as reused ones already carry the palette.
                        for (int i = 0; i < palette.Entries.Length; ++i)
                        {
                            palette.Entries[i] = Color.FromArgb(i, i, i);
                        }

                        pcBmp.Palette = palette;
                    }

                    BitmapData d = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                    byte* ptrImage = rawImage.data;
                    // When both strides match, the buffer is copied in one memcpy of
                    // receivedDataSize bytes. GDI+ rounds 8bpp rows up to a multiple of 4 bytes,
                    // so a width of 1278 gives a bitmap stride of 1280 against a camera stride of
                    // 1278 and takes the repacking path.
                    if (rawImage.stride == d.Stride)
                    {
                        memcpy(d.Scan0, new IntPtr(ptrImage), rawImage.receivedDataSize);
                    }
                    else
                    {
                        PictureFormatTransform.Instance.Gray8_To_Gray8Aligned(new IntPtr(ptrImage), d.Scan0, d.Width, d.Height);
                    }
                    pcBmp.UnlockBits(d);
                    bRet = true;
                }
                else
                {
                    if (pcBmp != null)
                    {
                        // Same reuse rule as the gray branch, but for a 24bpp RGB bitmap of the
                        // current size.
                        if (!((pcBmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
                            && (pcBmp.Width == m_nWidth) && (pcBmp.Height == m_nHeight)))
                        {
                            pcBmp.Dispose();
                            pcBmp = null;
                        }
                    }

                    if (pcBmp == null)
                    {
                        pcBmp = new Bitmap((int)m_nWidth, (int)m_nHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    }

                    BitmapData d = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                    switch (rawImage.pixelFormat)
                    {
                        // The camera delivers RGB while a 24bpp bitmap stores BGR, so after the
                        // copy the red and blue bytes are swapped in place. Rows are copied one
                        // by one, as the bitmap pads each to a multiple of 4 bytes.
                        case PixelFormat.PixelFormatRgb8:  // 0x08000000
                            {
                                byte* ptrImage = rawImage.data;
                                for (int y = 0; y < d.Height; y++)
                                    memcpy(d.Scan0 + y * d.Stride, new IntPtr(ptrImage + y * rawImage.stride), (uint)d.Width * 3);
                                PictureFormatTransform.Instance.Exg_RB(d.Scan0, d.Width, d.Height);
                            }
                            bRet = true;
                            break;
                        // Bayer data is demosaiced with the GR pattern straight into the bitmap,
                        // passing both strides for row padding, the three Params.m_afGamma values
                        // and 1, 1, 1 as the last arguments.
                        case PixelFormat.PixelFormatRaw8:
                            {
                                byte* ptrImage = rawImage.data;
                                PictureFormatTransform.Instance.BayerToColor24(PictureFormatTransform.BayerType.eBayerGR,
                                    false,
                                    new IntPtr(ptrImage),
                                    (int)rawImage.stride,
                                    d.Scan0,
                                    d.Stride,
                                    d.Width, d.Height, Params.m_afGamma[0], Params.m_afGamma[1], Params.m_afGamma[2],
                                    1, 1, 1);
                                bRet = true;
                            }
                            break;
                        // Packed UYVY data is converted with width and height only; no source
                        // stride is passed.
                        case PixelFormat.PixelFormat422Yuv8: // 0x20000000
                            {
                                byte* ptrImage = rawImage.data;
                                PictureFormatTransform.Instance.YUV422Packed_To_DIB(
                                    PictureFormatTransform.YUV422_Type.eUYVY,
                                    new IntPtr(ptrImage), d.Scan0,
                                    d.Width, d.Height
                                    );
                                bRet = true;
                            }
                            break;
                        // For any other format bRet stays false, but the code below still unlocks,
                        // may flip, increments nFrameIndex and sets Tag, and pcBmp may already be
                        // a new blank bitmap.
                        default:
                            LastError = "不支持的像素格式.";
                            break;
                    }

                    pcBmp.UnlockBits(d);
                }

                if (Params.m_bFlipH || Params.m_bFlipV)
                {
                    // FlipBmp takes pcBmp by ref and may hand back a different Bitmap; it runs
                    // after UnlockBits.
                    PictureFormatTransform.Instance.FlipBmp(ref pcBmp, Params.m_bFlipH, Params.m_bFlipV);
                }

                // The caller's counter rises once per frame that carried data, even when
                // conversion did not succeed.
                nFrameIndex += 1;
                pcBmp.Tag = dtRecv;
            }

			return bRet;
		}

		/// <summary>
		/// Serializes Params with toString and stores it under this camera's ID.
		/// </summary>
		public override void saveSetting()
		{
			Definer.StaticDefine.setCameraSetting(m_strID, Params.toString());
		}

		/// <summary>
		/// Ensures the camera runs (init and start with 1000 if not yet started), snapshots Params,
		/// then shows frmConfig modally. OK persists Params; any other result restores the snapshot
		/// and writes it to the camera. Afterwards it restores the earlier run state and refreshes
		/// m_bRectify.
		/// </summary>
		public override void showConfigWindow()
		{
			// This local shadows the bStarted field and records whether the camera was running
			// before the dialog opened.
			Boolean bStarted = this.Started;
			if (bStarted == false)
			{
				init();
				if (cam==null || cam.IsConnected() == false)
				{
					MessageBox.Show(LastError);
					return;
				}
				start(null, 1000);
				if (this.Started == false)
				{
					MessageBox.Show(LastError);
					return;
				}
			}

			// show setting window.
			CameraParams p = new CameraParams();
			// Array elements are copied one by one, so edits the dialog makes to Params arrays do
			// not reach the snapshot. m_pcROI is not in the snapshot, so ROI edits survive a
			// cancel.
			p.m_afGamma[0] = Params.m_afGamma[0];
			p.m_afGamma[1] = Params.m_afGamma[1];
			p.m_afGamma[2] = Params.m_afGamma[2];
			p.m_afWhiteBalance[0] = Params.m_afWhiteBalance[0];
			p.m_afWhiteBalance[1] = Params.m_afWhiteBalance[1];
			p.m_afWhiteBalance[2] = Params.m_afWhiteBalance[2];
			p.m_bTrigger = Params.m_bTrigger;
			p.m_nExposureUs = Params.m_nExposureUs;
			p.m_fGain = Params.m_fGain;
			p.m_nTriggerDelayUs = Params.m_nTriggerDelayUs;
			p.m_strPixFmt = Params.m_strPixFmt;
			p.m_strTriggerSource = Params.m_strTriggerSource;
			p.m_strWhiteBalanceAuto = Params.m_strWhiteBalanceAuto;

			frmConfig frmConfig = new frmConfig(this);
			if (frmConfig.ShowDialog() == DialogResult.OK)
			{
				Definer.StaticDefine.setCameraSetting(m_strID, Params.toString());
			}
			else
			{
				Params.m_afGamma[0] = p.m_afGamma[0];
				Params.m_afGamma[1] = p.m_afGamma[1];
				Params.m_afGamma[2] = p.m_afGamma[2];
				Params.m_afWhiteBalance[0] = p.m_afWhiteBalance[0];
				Params.m_afWhiteBalance[1] = p.m_afWhiteBalance[1];
				Params.m_afWhiteBalance[2] = p.m_afWhiteBalance[2];
				Params.m_bTrigger = p.m_bTrigger;
				Params.m_nExposureUs = p.m_nExposureUs;
				Params.m_fGain = p.m_fGain;
				Params.m_nTriggerDelayUs = p.m_nTriggerDelayUs;
				Params.m_strPixFmt = p.m_strPixFmt;
				Params.m_strTriggerSource = p.m_strTriggerSource;
				Params.m_strWhiteBalanceAuto = p.m_strWhiteBalanceAuto;

				// Pushes the restored values to the camera; loadParam at the end of storeParam
				// then reloads Params from the device.
				storeParam();
			}

			if (bStarted == true)
			{
				// startEx skips StartCapture while bStarted is true, but this call still resets
				// the timeout cache.
				start(null, 1000);
			}
			else
			{
				stop();
				uninit();
			}
            // m_bRectify becomes true only when the Rectify instance for this ID reports a rectify
            // string.
            if (Rectify.Rectify.getInstance(string2int(ID)).HaveRectifyString)
                m_bRectify = true;
            else
                m_bRectify = false;
        }

        /// <summary>
        /// Returns the names built by getCanUsedPixelFormat, which storeParam can parse back.
        /// </summary>
        public override string[] getFormatSupported()
		{
            return getCanUsedPixelFormat().ToArray();
		}

		public override string[] getTriggerSourceSupported()
		{
			// These names match the case-insensitive comparisons in storeParam: Software gives
			// source 7, Line0 gives 0, Line1 gives 1.
			string[] src = new string[] { "Software" ,"Line0", "Line1"};
			return src;
		}
		
		public override string[] getWhiteBalanceModeSupported()
		{
			// These are the three strings the white balance switch in storeParam handles.
			string[] mode = new string[] { "Off", "On", "OnePush" };
			return mode;
		}

		/// <summary>
		/// Writes Params to the camera; storeParam ends by reading the actual values back with
		/// loadParam.
		/// </summary>
		public override void updateCameraSetting()
		{
			// apply parameters.
			storeParam();
		}

		/// <summary>
		/// These GPIO methods return true without touching the camera and leave bTrue unchanged.
		/// </summary>
		public override bool setGPIOOutput(int nPos, bool bTrue)
		{
			// PointGray of this type no GPIO.
			return true;
		}
		public override bool getGPIOInput(int nPos, ref bool bTrue)
		{
			return true;
		}
		public override bool getGPIOOutput(int nPos, ref bool bTrue)
		{
			return true;
		}

		/// <summary>
		/// Reads the camera state into Params and needs a connected cam. Gamma fills only element
		/// 0, trigger delay is read only for line sources, and the ROI refreshes m_nWidth and
		/// m_nHeight.
		/// </summary>
		public void loadParam()
		{
			Format7ImageSettings imageInfo = new Format7ImageSettings();
			uint nNumOfBufferOnCamera = 0;
			float fFrameRate = 0.0f;
			cam.GetFormat7Configuration(imageInfo, ref nNumOfBufferOnCamera, ref fFrameRate);
			
			Params.m_strPixFmt = imageInfo.pixelFormat.ToString();

			// WB
			PropertyType propType = PropertyType.WhiteBalance;
			CameraProperty prop = cam.GetProperty(propType);
			if (prop != null)
			{
				if (prop.onePush)
				{
					Params.m_strWhiteBalanceAuto = "OnePush";
				}
				else
				{
					if (prop.onOff)
					{
						Params.m_strWhiteBalanceAuto = "On";
                    }
					else
					{
						Params.m_strWhiteBalanceAuto = "Off";
						if (prop.present)
						{
							// This is the inverse of the factor 103 in storeParam: valueA 515
							// gives 5.0f, and 5.0f * 103 gives 515 again. The third element is set
							// to 128.
							Params.m_afWhiteBalance[0] = prop.valueA / 103.0f;
							Params.m_afWhiteBalance[1] = prop.valueB / 103.0f;
							Params.m_afWhiteBalance[2] = 128.0f;
						}
					}
				}
			}
			
			// Gamma
			propType = PropertyType.Gamma;
			prop = cam.GetProperty(propType);
			if (prop != null)
			{
				Params.m_afGamma[0] = prop.absValue;
			}

			// External Trigger
            TriggerMode TriggerModes = cam.GetTriggerMode();
			if (TriggerModes != null)
			{
				if (TriggerModes.onOff)
				{
					Params.m_bTrigger = true;
					// A source other than 7, 0 or 1 leaves m_strTriggerSource unchanged while
					// m_bTrigger becomes true.
					if (TriggerModes.source == 7) Params.m_strTriggerSource = "Software";
					else if (TriggerModes.source == 0)
                    {
                        Params.m_strTriggerSource = "Line0";
                        Params.m_nTriggerDelayUs = (int)getCameraTriggerDelay();
                    }
                    else if (TriggerModes.source == 1)
                    {
                        Params.m_strTriggerSource = "Line1";
                        Params.m_nTriggerDelayUs = (int)getCameraTriggerDelay();
                    }
                }
				else
				{
					Params.m_bTrigger = false;
				}
			}

			// Gain
			propType = PropertyType.Gain;
			prop = cam.GetProperty(propType);
			if (prop != null)
			{
				Params.m_fGain = prop.absValue;
			}

			// ExposureTime
			propType = PropertyType.Shutter;
			prop = cam.GetProperty(propType);
			if (prop != null)
			{
				// Shutter absValue follows this code's convention of milliseconds: 10.5 becomes
				// 10500 µs, the inverse of the division by 1000 in storeParam.
				Params.m_nExposureUs = (int)(prop.absValue * 1000);
			}

            // Taking the ROI from what the camera accepted keeps fetchImageExt sizing bitmaps to
            // the active configuration.
            Params.m_pcROI.X = (int)imageInfo.offsetX;
            Params.m_pcROI.Y = (int)imageInfo.offsetY;
            Params.m_pcROI.Width = (int)imageInfo.width;
            m_nWidth = (uint)Params.m_pcROI.Width;
            Params.m_pcROI.Height = (int)imageInfo.height;
            m_nHeight = (uint)Params.m_pcROI.Height;
        }

        /// <summary>
        /// Returns the Mode0 offset step sizes; a reported 0 becomes 1.
        /// </summary>
        public void getWHStep(ref int w, ref int h)
        {
            Boolean isSupported = false;
            Format7Info formatInfo = cam.GetFormat7Info(Mode.Mode0, ref isSupported);
            w = (int)formatInfo.offsetHStepSize;
            h = (int)formatInfo.offsetVStepSize;
            if (w < 1)
                w = 1;
            if (h < 1)
                h = 1;
        }

        /// <summary>
        /// Converts microseconds to seconds, so 2500 µs becomes 0.0025, and enables the property in
        /// absolute mode. Errors when reading or writing the property are swallowed without any
        /// report.
        /// </summary>
        void setCameraTriggerDelay(float delayValue)
        {
            CameraProperty prop;
            try
            {
                prop = cam.GetProperty(PropertyType.TriggerDelay);
            }
            catch (FC2Exception)
            {
                return;
            }
            prop.absControl = true;
            prop.absValue = delayValue / 1000000.0f;
            prop.onOff = true;
            try
            {
                cam.SetProperty(prop);
            }
            catch (FC2Exception)
            {

            }
        }

        /// <summary>
        /// Returns the delay in microseconds (0.0025 s gives 2500), or 0 when the property cannot
        /// be read.
        /// </summary>
        float getCameraTriggerDelay()
        {
            float fValue = 0;
            try
            {
                CameraProperty prop = cam.GetProperty(PropertyType.TriggerDelay);
                fValue = prop.absValue * (float)(1000000);
            }
            catch (FC2Exception)
            {
            }


            return fValue;
        }

        /// <summary>
        /// Applies Format7 first, then white balance, gamma, trigger, gain and exposure. An
        /// exception stops the remaining steps silently; loadParam runs in every case afterwards.
        /// </summary>
        public void storeParam()
        {
            try
            {
                // The pixel format and ROI are put into newImageSetting and sent to the camera.
                Format7ImageSettings newImageSetting = new Format7ImageSettings();

                Boolean isSupported = false;
                Format7Info formatInfo = cam.GetFormat7Info(Mode.Mode0, ref isSupported);
                // An empty m_strPixFmt leaves the default pixel format of the new settings object.
                // An unknown name makes Enum.Parse throw, which skips every remaining step.
                if (Params.m_strPixFmt.Length > 0)
                {
                    int nPixelFormat = Convert.ToInt32(Enum.Parse(typeof(PixelFormat), Params.m_strPixFmt));
                    newImageSetting.pixelFormat = (PixelFormat)nPixelFormat;
                }

                // ROI
                if (Params.m_pcROI.X >= 0 && Params.m_pcROI.Y >= 0 && Params.m_pcROI.Width >=1 && Params.m_pcROI.Height >= 1)
				{
                    if (Params.m_pcROI.Width > formatInfo.maxWidth)
                    {
                        Params.m_pcROI.Width = (int)formatInfo.maxWidth;
                    }
                    if (Params.m_pcROI.Height > formatInfo.maxHeight)
                    {
                        Params.m_pcROI.Height = (int)formatInfo.maxHeight;
                    }

                    newImageSetting.offsetX = (uint)Params.m_pcROI.X;
                    newImageSetting.offsetY = (uint)Params.m_pcROI.Y;
                    newImageSetting.width = (uint)Params.m_pcROI.Width;
                    newImageSetting.height = (uint)Params.m_pcROI.Height;
                }
                else
                {
                    newImageSetting.offsetX = 0;
                    newImageSetting.offsetY = 0;
                    newImageSetting.width = formatInfo.maxWidth;
                    newImageSetting.height = formatInfo.maxHeight;
                }
                cam.SetFormat7Configuration(newImageSetting, 100.0f);

                // 白平衡
                if (Params.m_strWhiteBalanceAuto.Length > 0)
                {
                    PropertyType propType = PropertyType.WhiteBalance;
                    CameraProperty prop = cam.GetProperty(propType);
                    if (prop != null)
                    {
                        if (prop.present)
                        {
                            prop.autoManualMode = false;
                            // Each case sends its change to the camera.
                            switch (Params.m_strWhiteBalanceAuto)
                            {
                                case "OnePush":
                                    prop.onePush = true;
                                    prop.onOff = false;
                                    cam.SetProperty(prop);
                                    break;
                                case "On":
                                    prop.onOff = true;
                                    cam.SetProperty(prop);
                                    break;
                                case "Off":
                                    prop.onOff = false;
                                    // Factors are scaled by 103 and capped at 1023: 4.0 becomes
                                    // 412, while 12.0 gives 1236, which is capped to 1023.
                                    prop.valueA = (uint)(Params.m_afWhiteBalance[0] * 103.0f);
                                    if (!(prop.valueA < 1024))
                                    {
                                        prop.valueA = 1023;
                                    }
                                    prop.valueB = (uint)(Params.m_afWhiteBalance[1] * 103.0f);
                                    if (!(prop.valueB < 1024))
                                    {
                                        prop.valueB = 1023;
                                    }
                                    if (prop.present)
                                    {
                                        cam.SetProperty(prop);
                                    }
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    PropertyType propType = PropertyType.WhiteBalance;
                    CameraProperty prop = cam.GetProperty(propType);
                    if (prop != null)
                    {
                        prop.autoManualMode = true;
                        prop.onOff = false;
                        if (prop.present)
					    {
						    cam.SetProperty(prop);
					    }
                    }
                }

                // Gamma setting
                if (Params.m_afGamma[0] > 0.0f)
                {
                    PropertyType propType = PropertyType.Gamma;
                    CameraProperty prop = cam.GetProperty(propType);
                    if (prop != null)
                    {
                        prop.autoManualMode = false;
                        prop.onOff = true;
                        prop.absValue = Params.m_afGamma[0];
                        if (prop.present)
					    {
						    cam.SetProperty(prop);
					    }
                    }
                }

                // Trigger setting
                if (Params.m_bTrigger)
                {
                    TriggerMode triggerMode = cam.GetTriggerMode();
                    Boolean bSetTriggerDelay = false;
                    if (triggerMode != null)
                    {
                        triggerMode.onOff = true;
                        // An unrecognized source name leaves the camera's current source but still
                        // turns the trigger on; a delay is set only for line sources and only when
                        // positive.
                        if (string.Compare(Params.m_strTriggerSource, "Software", true) == 0)
                        {
                            triggerMode.source = 7;
                        }
                        else if (string.Compare(Params.m_strTriggerSource, "Line0", true) == 0)
                        {
                            triggerMode.source = 0;
                            bSetTriggerDelay = true;
                        }
                        else if (string.Compare(Params.m_strTriggerSource, "Line1", true) == 0)
                        {
                            triggerMode.source = 1;
                            bSetTriggerDelay = true;
                        }
                        cam.SetTriggerMode(triggerMode);
                    }
                    if (bSetTriggerDelay)
                    {
                        if (Params.m_nTriggerDelayUs > 0)
                        {
                            setCameraTriggerDelay(Params.m_nTriggerDelayUs);
                        }
                    }
                }
                else
                {
                    TriggerMode triggerMode = cam.GetTriggerMode();
                    if (triggerMode != null)
                    {
                        triggerMode.onOff = false;
                        cam.SetTriggerMode(triggerMode);
                    }
                }


                // Gain setting
                {
                    PropertyType propType = PropertyType.Gain;
                    CameraProperty prop = cam.GetProperty(propType);
                    if (prop != null)
                    {
                        // Gain is written on every call, whatever its value, when the property is
                        // present.
                        prop.absValue = Params.m_fGain;
                        if (prop.present)
                        {
                            cam.SetProperty(prop);
                        }
                    }
                }

                // Exposure setting
                {
                    PropertyType propType = PropertyType.Shutter;
                    CameraProperty prop = cam.GetProperty(propType);
                    if (prop != null)
                    {
                        prop.autoManualMode = false;
                        // Microseconds become the shutter value in this code's millisecond
                        // convention: 20000 µs becomes 20.0.
                        prop.absValue = Params.m_nExposureUs / 1000.0f;
                        if (prop.present)
                        {
                            cam.SetProperty(prop);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            // Reading back after every attempt makes Params show what the camera actually holds,
            // replacing requested values that were clamped or rejected.
            loadParam();
        }


        private bool IsPixelFormatMatch(uint pixelFormatBitField, PixelFormat checkFormat)
        {
            // Each format's enum value is treated as a bit flag and ANDed with the bit field; for
            // an enum, GetHashCode yields its underlying value.
            uint nResult = pixelFormatBitField & (uint)checkFormat.GetHashCode();
            return nResult != 0;
        }


        /// <summary>
        /// Tests four formats against the Mode0 bit field, in the order Mono8, Raw8, 422Yuv8, Rgb8.
        /// The names come from enum ToString, the same text storeParam parses with Enum.Parse.
        /// </summary>
        public List<string> getCanUsedPixelFormat()
        {
            List<string> formatList = new List<string>();
            Format7Info formatInfo;
            Boolean isSupported = false;
            Mode m = Mode.Mode0;
            formatInfo = cam.GetFormat7Info(m, ref isSupported);
            uint pixelFormatBitField = formatInfo.pixelFormatBitField;

            if(IsPixelFormatMatch(pixelFormatBitField, PixelFormat.PixelFormatMono8))
            {
                formatList.Add(PixelFormat.PixelFormatMono8.ToString());
            }
            if(IsPixelFormatMatch(pixelFormatBitField, PixelFormat.PixelFormatRaw8))
            {
                formatList.Add(PixelFormat.PixelFormatRaw8.ToString());
            }
            if(IsPixelFormatMatch(pixelFormatBitField, PixelFormat.PixelFormat422Yuv8))
            {
                formatList.Add(PixelFormat.PixelFormat422Yuv8.ToString());
            }
            if(IsPixelFormatMatch(pixelFormatBitField, PixelFormat.PixelFormatRgb8))
            {
                formatList.Add(PixelFormat.PixelFormatRgb8.ToString());
            }

            return formatList;
        }

        /// <summary>
        /// A negative argument leaves that component unchanged, and larger values are capped at
        /// 1023. Neither the on/off flag nor the auto mode is changed, and Params is not updated.
        /// </summary>
        public void SetAutoBalance(int wbrValue, int wbgValue)
        {
            PropertyType propType = PropertyType.WhiteBalance;
            CameraProperty propertyWB = cam.GetProperty(propType);
            if (propertyWB != null)
            {
                if (wbrValue >= 0)
                {
                    propertyWB.valueA = (uint)wbrValue;
                    if (!(propertyWB.valueA < 1024))
                    {
                        propertyWB.valueA = 1023;
                    }
                }

                if (wbgValue >= 0)
                {
                    propertyWB.valueB = (uint)wbgValue;
                    if (!(propertyWB.valueB < 1024))
                    {
                        propertyWB.valueB = 1023;
                    }
                }

                if (propertyWB.present)
                {
                    cam.SetProperty(propertyWB);
                }
            }
        }

        /// <summary>
        /// Does the same as the gamma step in storeParam, but without the positive check and
        /// without updating Params.
        /// </summary>
        public void SetGamma(float gammaVal)
        {
            PropertyType propType = PropertyType.Gamma;
            CameraProperty gammaProperty = cam.GetProperty(propType);
            if (gammaProperty != null)
            {
                gammaProperty.autoManualMode = false;
                gammaProperty.onOff = true;
                gammaProperty.absValue = gammaVal;
                if (gammaProperty.present)
                {
                    cam.SetProperty(gammaProperty);
                }
            }
        }
    }
}
