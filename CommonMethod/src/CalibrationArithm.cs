/*
 * Wraps two native libraries with static helpers that turn 24-bit colour bitmaps into 8-bit
 * grayscale, find marks, dots and bright objects in grayscale images, and build or apply
 * calibration strings that map pixel positions to physical moves and rotations. The image methods
 * lock the bitmap and pass its pixel pointer to the native code, then unlock it. Some of them
 * first copy the rows into an unpadded buffer when the width is not a multiple of four. Most
 * calibration groups have three parts: a count method that decodes a native zero-terminated byte
 * string, a set method that passes a string to the native side, and a rectiry method that reads
 * its results through a pinned double array. Failures that the wrappers catch are reported only
 * through the shared static LastError, which no method here clears.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;


namespace CommonMethod
{
	/// <summary>
	/// Calibration Arithm 的摘要说明。
	/// </summary>
	public class CalibrationArithm
	{
		#region DLL Functions
		/// <summary>
		/// 动处CCD移动求移动后的物理坐标位置
		/// </summary>
		[DllImport("CalibrationArithm.dll", EntryPoint="countCalibrationStringForTranslateAndRotateMovedCCD", 
		 CallingConvention=CallingConvention.Cdecl)]
		protected static extern bool countCalibrationStringForTranslateAndRotateMovedCCDDll(IntPtr szCalibrationString, double dPhyX, double dPhyY, double dPixX, double dPixY, double dAngle, IntPtr pdReturn);

		/// <summary>
		/// Called with a padded bitmap Scan0 as the source and a freshly allocated width*height
		/// buffer as the destination, before the native searches run on the image.
		/// </summary>
		[DllImport("ArithmLib.dll", EntryPoint="GrayAligned2Gray", 
		 CallingConvention=CallingConvention.Cdecl)]
		protected static extern void GrayAligned2GrayDll(IntPtr puchGrayAligned, IntPtr puchGray, int nWidth, int nHeight);

		/// <summary>
		/// Used only by DIB2Gray, in the opposite direction: from a packed width*height buffer into
		/// the padded rows of the new 8-bit bitmap.
		/// </summary>
		[DllImport("ArithmLib.dll", EntryPoint="Gray2GrayAligned", 
		 CallingConvention=CallingConvention.Cdecl)]
		protected static extern void Gray2GrayAlignedDll(IntPtr puchGray, IntPtr puchGrayAligned, int nWidth, int nHeight);

		/// <summary>
		/// Receives the Scan0 of a 24-bit RGB bitmap as the source, and either the grayscale
		/// bitmap's Scan0 or a packed buffer as the destination.
		/// </summary>
		[DllImport("ArithmLib.dll", EntryPoint="DIB2Gray",
		 CallingConvention=CallingConvention.Cdecl)]
		protected static extern void DIB2GrayDll(IntPtr puchDIB, IntPtr puchGray, int nWidth, int nHeight);

		/// <summary>
		/// Returns a pointer to a zero-terminated byte string that the wrapper copies and decodes.
		/// Each trace pointer comes with its point count, which is the array length divided by two.
		/// </summary>
		[DllImport("ArithmLib.dll", EntryPoint="countRectifyString", CallingConvention=CallingConvention.Cdecl)]
		protected static extern IntPtr countRectifyStringDll(int nALx, int nALy, double dAPx, double dAPy, int nBLx, int nBLy, double dBPx, double dBPy, int nCLx, int nCLy, double dCPx, double dCPy, int nDLx, int nDLy, double dDPx, double dDPy, IntPtr	adTrace1, int nPointNum1, IntPtr	adTrace2, int nPointNum2);

		[DllImport("ArithmLib.dll", EntryPoint="setRectifyString", CallingConvention=CallingConvention.Cdecl)]
		protected static extern void setRectifyStringDll(IntPtr szStr);

		/// <summary>
		/// pdReturn must point at three doubles; the wrapper reads them as X move, Y move and
		/// rotation.
		/// </summary>
		[DllImport("ArithmLib.dll", EntryPoint="rectiry", CallingConvention=CallingConvention.Cdecl)]
		protected static extern bool rectiryDll(int nP1x, int nP1y, int nP2x, int nP2y, int nP3x, int nP3y, int nP4x, int nP4y, double dDistance, IntPtr pdReturn);

		/// <summary>
		/// Returns an angle as a float. ComputeParallelValue negates it before using it.
		/// </summary>
		[DllImport("ArithmLib.dll", EntryPoint="rectiry4_2", CallingConvention=CallingConvention.Cdecl)]
		protected static extern float rectiry4_2(double dPixX11, double dPixY11, double dPixX12, double dPixY12, double dPixX21, double dPixY21, double dPixX22, double dPixY22);

		/// <summary>
		/// The four IntPtr arguments point at single doubles that the wrapper seeds beforehand and
		/// reads back afterwards.
		/// </summary>
		[DllImport("ArithmLib.dll", EntryPoint="rectiry4_1", CallingConvention=CallingConvention.Cdecl)]
		protected static extern bool rectiry4_1(double dPixX11, double dPixY11, double dPixX12, double dPixY12, double dPixX21, double dPixY21, double dPixX22, double dPixY22, IntPtr pdPixX1, IntPtr pdPixY1, IntPtr pdPixX2, IntPtr pdPixY2, float fAngle);
		
		/// <summary>
		/// Writes one double through each of pdPixX and pdPixY. ComputeParallelValue uses only the
		/// X value.
		/// </summary>
		[DllImport("ArithmLib.dll", EntryPoint="rectiry4_3", CallingConvention=CallingConvention.Cdecl)]
		protected static extern void rectiry4_3(double dPixX11, double dPixY11, double dPixX21, double dPixY21, double dPixX22, double dPixY22, double dLen, IntPtr pdPixX, IntPtr pdPixY);

		/// <summary>
		/// Like the other string-returning imports, the result points at zero-terminated bytes
		/// owned by the native side. It is read but not released here.
		/// </summary>
		[DllImport("ArithmLib.dll", EntryPoint="countCalibrationStringForTranslation", CallingConvention=CallingConvention.Cdecl)]
		protected static extern IntPtr countCalibrationStringForTranslationDll(double dPixX1, double dPixY1, double dPhyX1, double dPhyY1, double dPixX2, double dPixY2, double dPhyX2, double dPhyY2, bool bSameCoordType);
		
		[DllImport("ArithmLib.dll", EntryPoint="countPhysicalPosForTranslation", CallingConvention=CallingConvention.Cdecl)]
		protected static extern bool countPhysicalPosForTranslationDll(IntPtr szCalibrationString, double dPixX, double dPixY, IntPtr pdReturn);

		[DllImport("ArithmLib.dll", EntryPoint="countCalibrationStringForTranslationAndRotate", CallingConvention=CallingConvention.Cdecl)]
		protected static extern IntPtr countCalibrationStringForTranslationAndRotateDll(double dPix1X, double dPix1Y, double dPhy1X, double dPhy1Y, double dPix2X, double dPix2Y, double dPhy2X, double dPhy2Y, double dPix3X, double dPix3Y, double dPhy3X, double dPhy3Y, bool bSameCoordType);
		
		[DllImport("ArithmLib.dll", EntryPoint="countPhysicalPosForTranslationAndRotate", CallingConvention=CallingConvention.Cdecl)]
		protected static extern bool countPhysicalPosForTranslationAndRotateDll(IntPtr szCalibrationString, double dPhyX, double dPhyY, double dPixX, double dPixY, double dAngle, IntPtr pdReturn);
		
		/// <summary>
		/// pdReturn must hold four doubles: two X,Y pairs.
		/// </summary>
		[DllImport("ArithmLib.dll", EntryPoint="centerPhysicalPosition", CallingConvention=CallingConvention.Cdecl)]
		protected static extern bool centerPhysicalPositionDll(int nP1x, int nP1y, double dP1x, double dP1y, int nP2x, int nP2y, double dP2x, double dP2y, int nPicWidth, int nPicHeight, IntPtr pdReturn);

		[DllImport("ArithmLib.dll", EntryPoint="countRectifyString1", CallingConvention=CallingConvention.Cdecl)]
		protected static extern IntPtr countRectifyString1Dll(int nP1x, int nP1y, double dP1x, double dP1y, int nP2x, int nP2y, double dP2x, double dP2y, int nP3x, int nP3y, double dP3x, double dP3y, 
										int nP4x, int nP4y, double dP4x, double dP4y, int nP5x, int nP5y, double dP5x, double dP5y, 
										double dX1, double dY1, double dAngle1, double dX2, double dY2, double dAngle2);
		
		[DllImport("ArithmLib.dll", EntryPoint="setRectifyString1", CallingConvention=CallingConvention.Cdecl)]
		protected static extern void setRectifyString1Dll(IntPtr szStr);
		
		/// <summary>
		/// pdReturn must hold six doubles: two X, Y, angle triples.
		/// </summary>
		[DllImport("ArithmLib.dll", EntryPoint="rectiry1", CallingConvention=CallingConvention.Cdecl)]
		protected static extern bool rectiry1Dll(int nP1x, int nP1y, double dP1x, double dP1y, int nP2x, int nP2y, double dP2x, double dP2y, IntPtr pdReturn);
		
		[DllImport("ArithmLib.dll", EntryPoint="countRectifyString2", CallingConvention=CallingConvention.Cdecl)]
		protected static extern IntPtr countRectifyString2Dll(int nPixX1, int nPixY1, double dX1, double dY1, int nPixX2, int nPixY2, double dX2, double dY2, int nPixX3, int nPixY3, double dX3, double dY3);
		
		[DllImport("ArithmLib.dll", EntryPoint="setRectifyString2", CallingConvention=CallingConvention.Cdecl)]
		protected static extern void setRectifyString2Dll(IntPtr szStr);
		
		/// <summary>
		/// pdReturn must hold two doubles.
		/// </summary>
		[DllImport("ArithmLib.dll", EntryPoint="rectiry2", CallingConvention=CallingConvention.Cdecl)]
		protected static extern bool rectiry2Dll(int nPixX, int nPixY, float fAngle, IntPtr pdReturn);

		/// <summary>
		/// pnPixX and pnPixY each point at a single int that receives one coordinate of the found
		/// point.
		/// </summary>
		[DllImport("ArithmLib.dll", EntryPoint="getSmallPoint", CallingConvention=CallingConvention.Cdecl)]
		protected static extern void getSmallPointDll(IntPtr puchGray, int nWidth, int nHeight, bool bWhiteGround, IntPtr pnPixX, IntPtr pnPixY);
		
		/// <summary>
		/// pnPosition points at two ints for the match position. The float return value is passed
		/// to the caller unchanged.
		/// </summary>
		[DllImport("ArithmLib.dll", EntryPoint="findMark", CallingConvention=CallingConvention.Cdecl)]
		protected static extern float findMarkDll(IntPtr puchGray, int nWidth, int nHeight, IntPtr puchMark, int nMarkWidth, int nMarkHeight, int nScaleAccDeg, int nSampleAccDeg, IntPtr pnPosition, bool bUseSrcMask, bool bUseTmplMask);

		[DllImport("ArithmLib.dll", EntryPoint="findMarkWithSmallAngle", CallingConvention=CallingConvention.Cdecl)]
		protected static extern float findMarkWithSmallAngleDll(IntPtr puchGray, int nWidth, int nHeight, IntPtr puchMark, int nMarkWidth, int nMarkHeight, int nScaleAccDeg, int nSampleAccDeg, IntPtr pnPosition, bool bUseSrcMask, bool bUseTmplMask, IntPtr pfAngle);
		
		[DllImport("ntdll.dll", EntryPoint="memset")]
		protected static extern IntPtr memset(IntPtr _Dst, int _Val, uint _Size);
		
		[DllImport("ntdll.dll", EntryPoint="memcpy")]
		protected static extern IntPtr memcpy(IntPtr dest, IntPtr src, uint _Size);

		[DllImport("ArithmLib.dll", EntryPoint="setRectifyString3", CallingConvention=CallingConvention.Cdecl)]
		protected static extern void setRectifyString3DLL(IntPtr szStr);		
		
		/// <summary>
		/// Takes thirty coordinate values plus the image width and height, and returns a pointer to
		/// a zero-terminated string.
		/// </summary>
		[DllImport("ArithmLib.dll", EntryPoint="countRectifyString3", CallingConvention=CallingConvention.Cdecl)]
		protected static extern IntPtr countRectifyString3DLL(double dPixX1, double dPixY1, double dPhyX1, double dPhyY1, double dPixX2, double dPixY2, double dPhyX2, double dPhyY2,
													double dPixX4, double dPixY4, double dPixX5, double dPixY5, double dPhyX3, double dPhyY3, double dPixX6, double dPixY6, double dPhyX4, double dPhyY4, 
													double dPixX7, double dPixY7, double dPhyX5, double dPhyY5, double dPixX8, double dPixY8, double dPhyX6, double dPhyY6, 
													double dPixX9, double dPixY9, double dPhyX7, double dPhyY7, int nWidth, int nHeight);

		[DllImport("ArithmLib.dll", EntryPoint="rectiry3_1", CallingConvention=CallingConvention.Cdecl)]
		protected static extern bool rectiry3_1DLL(double dPixX, double dPixY, IntPtr	pdReturn);

		/// <summary>
		/// Writes X,Y int pairs into pnPositions and returns how many objects it found.
		/// </summary>
		[DllImport("ArithmLib.dll", EntryPoint="getObjectsCenter", CallingConvention=CallingConvention.Cdecl)]
		protected static extern int getObjectsCenterDLL(IntPtr puchGray, int nWidth, int nHeight, int nBrightBorderWidth, int nThreshold, int nMinWidth, int nMaxWidth, IntPtr pnPositions, int nBuffLen);
		
		[DllImport("ArithmLib.dll", EntryPoint="getObjectCenter", CallingConvention=CallingConvention.Cdecl)]
		protected static extern bool getObjectCenterDLL(IntPtr puchGray, int nWidth, int nHeight, int nBrightBorderWidth, int nThreshold, int nNoiseSize, IntPtr pdReturn);

		[DllImport("ArithmLib.dll", EntryPoint="getObjectFrameCenter", CallingConvention=CallingConvention.Cdecl)]
		protected static extern bool getObjectFrameCenterDLL(IntPtr puchGray, int nWidth, int nHeight, int nThreshold, IntPtr pdReturn);
		
		/// <summary>
		/// Writes X,Y float pairs into pfBuff and returns the number of points found.
		/// </summary>
		[DllImport("ArithmLib.dll", EntryPoint="getSmallPoints", CallingConvention=CallingConvention.Cdecl)]
		protected static extern int getSmallPointsDll(IntPtr puchGray, int nWidth, int nHeight, int nPointWidth, int nThreshold, IntPtr pfBuff, int nBuffLen);

		[DllImport("ArithmLib.dll", EntryPoint="rectiry3_2", CallingConvention=CallingConvention.Cdecl)]
		protected static extern bool rectiry3_2DLL(double dPixX1, double dPixY1, double dPixX2, double dPixY2, float fAngle, IntPtr pdReturn);
		
		[DllImport("ArithmLib.dll", EntryPoint="rectiry3_3", CallingConvention=CallingConvention.Cdecl)]
		protected static extern bool rectiry3_3DLL(double dPixX, double dPixY, double dPhyX, double dPhyY, double dVecX, double dVecY, int nWidth, int nHeight, IntPtr pdReturn);

		#endregion

		#region Public Properties

		/// <summary>
		/// 算法过程中的最后的错误。
		/// </summary>
		public static string LastError {
			// A single static slot shared by every method and every thread. Each caught failure
			// overwrites it, and nothing resets it on success, so it can hold a message from an
			// earlier call.
			get;set;
		}
		
		#endregion

		#region 从动观的坐标找服动观走的坐标
		/// <summary>
		/// 观察从动多大,引起移动方式改变
		/// </summary>
		public static void getTPPhyPos(string rectifyStr, double currentPhyX, double currentPhyY, 
			double currentPixX, double currentPixY, double angle, ref double phyX, ref double phyY)
		{	
			// Copies the calibration string into unmanaged memory as zero-terminated ANSI, because
			// the native function takes a char pointer.
			IntPtr str = Marshal.StringToHGlobalAnsi(rectifyStr);
			// Output cells for X and then Y, seeded with 10. The native boolean result is not
			// checked, so the caller receives whatever the buffer holds afterwards: 10 and 10 if
			// the call wrote nothing.
			double[] phyXY = new double[2];
			phyXY[0] = 10;
			phyXY[1] = 10;
			unsafe
			{
				// Pinning keeps the array in place while the native code writes through the
				// pointer. Both values are read back while the array is still pinned.
				fixed(double *pd = &phyXY[0])
				{
					IntPtr p = new IntPtr(pd);
					CalibrationArithm.countCalibrationStringForTranslateAndRotateMovedCCDDll(str, currentPhyX, currentPhyY, currentPixX, currentPixY, angle, p);
					phyX = phyXY[0];
					phyY = phyXY[1];
				}
			}
			Marshal.FreeHGlobal(str);
		}
		#endregion

		#region 动电角度
		/// <summary>
		/// 动电角度。
		/// </summary>
		/// <param name="movePixel">移动像素。</param>
		/// <param name="moveAngle">移动角度。</param>
		/// <param name="len">移动距离。</param>
		/// <param name="findCross1X">第一个找到的十字物理坐标。</param>
		/// <param name="findCross1Y">第一个找到的十字物理坐标。</param>
		/// <param name="findCross2X">第二个找到的十字物理坐标。</param>
		/// <param name="findCross2Y">第二个找到的十字物理坐标。</param>
		/// <param name="leftGageX">左准标位置。</param>
		/// <param name="leftGageY">左准标位置。</param>
		/// <param name="rightGageX">右准标位置。</param>
		/// <param name="rightGageY">右准标位置。</param>
		/// <param name="carlibration1X_0">标定点1.</param>
		/// <param name="carlibration1Y_0">标定点1.</param>
		/// <param name="carlibration2X_0">标定点2.</param>
		/// <param name="carlibration2Y_0">标定点2.</param>
		/// <param name="carlibration1X_max">标定点1最大值。</param>
		/// <param name="carlibration1Y_max">标定点1最大值。</param>
		/// <param name="carlibration2X_max">标定点2最大值。</param>
		/// <param name="carlibration2Y_max">标定点2最大值。</param>
		public static void ComputeParallelValue(ref float movePixel, ref float moveAngle, double len, double findCross1X, double findCross1Y, double findCross2X, double findCross2Y,
			double leftGageX, double leftGageY, double rightGageX, double rightGageY, 
			double carlibration1X_0, double carlibration1Y_0, double carlibration2X_0, double carlibration2Y_0, 
			double carlibration1X_max, double carlibration1Y_max, double carlibration2X_max, double carlibration2Y_max)
		{
			// Measures the angle between the found crosses and the gauge marks. The result is
			// negated, and that negated value is both the rotation handed to rectiry4_1 and the
			// moveAngle reported to the caller.
			float angle = rectiry4_2(findCross1X, findCross1Y, findCross2X, findCross2Y, 
				leftGageX, leftGageY, rightGageX, rightGageY);
			angle = -angle;
			// Single-element arrays seeded with the found-cross coordinates act as in/out cells.
			// rectiry4_1 gets pointers to them, so the values read afterwards are whatever it left
			// there, or the original crosses if it left them alone.
			double[] x1 = new double[1]; x1[0] = findCross1X;
			double[] y1 = new double[1]; y1[0] = findCross1Y;
			double[] x2 = new double[1]; x2[0] = findCross2X;
			double[] y2 = new double[1]; y2[0] = findCross2Y;
			unsafe
			{
				fixed(double *dpx1 = &x1[0], dpy1 = &y1[0], dpx2 = &x2[0], dpy2 = &y2[0])
				{
					IntPtr px1 = new IntPtr(dpx1);
					IntPtr py1 = new IntPtr(dpy1);
					IntPtr px2 = new IntPtr(dpx2);
					IntPtr py2 = new IntPtr(dpy2);
					// Uses the two calibration pairs at zero and at maximum, together with the
					// negated angle, to adjust the first and second cross cells in place.
					rectiry4_1(carlibration1X_0, carlibration1Y_0, carlibration2X_0, carlibration2Y_0, 
						carlibration1X_max, carlibration1Y_max, carlibration2X_max, carlibration2Y_max,
						px1, py1, px2, py2, angle);
				}
			}
			{
				// rectiry4_3 combines the first cross, as left by rectiry4_1, with the gauge marks
				// and len. Of its two outputs only xx becomes movePixel; yy is never read.
				double[] xx = new double[1]; xx[0] = 0;
				double[] yy = new double[1]; yy[0] = 0;
				unsafe
				{
					fixed(double *dpx = &xx[0], dpy = &yy[0])
					{
						IntPtr px = new IntPtr(dpx);
						IntPtr py = new IntPtr(dpy);
						rectiry4_3(x1[0], y1[0], leftGageX, leftGageY, rightGageX, rightGageY, len,
							px, py);
						movePixel = (float)xx[0];
						moveAngle = angle;
					}
				}
			}
		}
		#endregion

		#region 精组装
		/// <summary>
		/// 沿Y轴旋转，沿XMD移动时，求校正参数
		/// </summary>
		public static string countYMDRectifyString1(double dPixX1, double dPixY1, double dPhyX1, double dPhyY1, double dPixX2, double dPixY2, double dPhyX2, double dPhyY2, bool bSameCoord)
		{
			// Stays empty if the native call throws or no terminator is found. LastError is set
			// only in the throw case, so an empty result with an unchanged LastError means the
			// string was empty or had no terminator.
			string ret = "";
			try
			{
				// Builds the string from two pixel/physical point pairs. bSameCoord is passed
				// through unchanged.
				IntPtr distPtr =  CalibrationArithm.countCalibrationStringForTranslationDll(dPixX1, dPixY1, dPhyX1, dPhyY1, dPixX2, dPixY2, dPhyX2, dPhyY2, bSameCoord);
				unsafe
				{
					byte *pcRec = (byte*)distPtr;
					int nCharNum = 0;
					// Scans at most 300 bytes, and the index of the first zero byte becomes the
					// length. For example, the bytes 'A', 'B', 0 give nCharNum = 2. If none of the
					// first 300 bytes is zero, nCharNum stays 0 and the result is empty.
					for(int i = 0; i < 300; i++)
					{
						if(0 == pcRec[i])
						{
							nCharNum = i;
							break;
						}
					}
					byte[] pcSzRec = new byte[nCharNum];
					for(int i = 0; i < nCharNum; i++)
					{
						pcSzRec[i] = pcRec[i];
					}
					// Decodes the bytes as GB2312 so multibyte characters from the native side
					// survive. Plain ASCII bytes come through unchanged.
					ret = System.Text.Encoding.GetEncoding("GB2312").GetString(pcSzRec);
				}
			}
			catch(Exception exp)
			{
				CalibrationArithm.LastError = exp.Message;
			}
			return ret;
		}		

		/// <summary>
		/// 获取物理坐标
		/// </summary>
		public static void getPhyPos1(string rectifyStr, double pixX, double pixY, ref double phyX, ref double phyY)
		{
			// The calibration string goes to the native side as an unmanaged ANSI copy on every
			// call, because it is passed in directly rather than set once beforehand.
			IntPtr str = Marshal.StringToHGlobalAnsi(rectifyStr);
			// Seeded with 0,0. The boolean result is ignored, so 0,0 comes back if the native call
			// wrote nothing.
			double[] phyXY = new double[2];
			phyXY[0] = 0;
			phyXY[1] = 0;
			unsafe
			{
				fixed(double *pd = &phyXY[0])
				{
					IntPtr p = new IntPtr(pd);
					CalibrationArithm.countPhysicalPosForTranslationDll(str, pixX, pixY, p);
					phyX = phyXY[0];
					phyY = phyXY[1];
				}
			}
			Marshal.FreeHGlobal(str);
		}
		
		/// <summary>
		/// 沿Y轴旋转，沿XMD移动且移动CCD时，求校正参数
		/// </summary>
		public static string countYMDRectifyString2(double dPixX1, double dPixY1, double dPhyX1, double dPhyY1, 
			double dPixX2, double dPixY2, double dPhyX2, double dPhyY2, 
			double dPixX3, double dPixY3, double dPhyX3, double dPhyY3, bool bSameCoord)
		{
			// Same read-and-decode steps as countYMDRectifyString1, but with three pixel/physical
			// point pairs instead of two.
			string ret = "";
			try
			{
				IntPtr distPtr =  CalibrationArithm.countCalibrationStringForTranslationAndRotateDll(dPixX1, dPixY1, dPhyX1, dPhyY1, 
					dPixX2, dPixY2, dPhyX2, dPhyY2, 
					dPixX3, dPixY3, dPhyX3, dPhyY3, bSameCoord);
				unsafe
				{
					byte *pcRec = (byte*)distPtr;
					int nCharNum = 0;
					for(int i = 0; i < 300; i++)
					{
						if(0 == pcRec[i])
						{
							nCharNum = i;
							break;
						}
					}
					byte[] pcSzRec = new byte[nCharNum];
					for(int i = 0; i < nCharNum; i++)
					{
						pcSzRec[i] = pcRec[i];
					}
					ret = System.Text.Encoding.GetEncoding("GB2312").GetString(pcSzRec);
				}
			}
			catch(Exception exp)
			{
				CalibrationArithm.LastError = exp.Message;
			}
			return ret;
		}
		
		/// <summary>
		/// 求移动后的物理坐标
		/// </summary>
		public static void getPhyPos2(string rectifyStr, double currentPhyX, double currentPhyY, 
			double currentPixX, double currentPixY, double angle, ref double phyX, ref double phyY)
		{	
			// Converts a pixel position into a physical one, given the current physical position
			// and an angle. The string is passed in directly, as in getPhyPos1.
			IntPtr str = Marshal.StringToHGlobalAnsi(rectifyStr);
			// Seeded with 0,0 and copied out whatever the native result, as in getPhyPos1.
			double[] phyXY = new double[2];
			phyXY[0] = 0;
			phyXY[1] = 0;
			unsafe
			{
				fixed(double *pd = &phyXY[0])
				{
					IntPtr p = new IntPtr(pd);
					CalibrationArithm.countPhysicalPosForTranslationAndRotateDll(str, currentPhyX, currentPhyY, currentPixX, currentPixY, angle, p);
					phyX = phyXY[0];
					phyY = phyXY[1];
				}
			}
			Marshal.FreeHGlobal(str);
		}
		#endregion

		#region 获取图片与Y轴水平的亮块中心或者框的中心
		/// <summary>
		/// 获取图片与Y轴水平的亮块中心
		/// </summary>
		/// <param name="pcGray">8位灰度图像</param>
		/// <param name="nBrightBorderWidth">目标亮块之外必须有亮边，亮边宽度不小于此值，亮边灰度不低于１６０</param>
		/// <param name="nThreshold">目标亮块中部灰度不低于此值</param>
		/// <param name="nNoiseSize">噪点直径小于这个直径的都认为是噪点</param>
		/// <param name="xPos">中心X</param>
		/// <param name="yPos">中心Y</param>
		public static unsafe void getObjectCenter(Bitmap pcGray, int nBrightBorderWidth, int nThreshold, 
			int nNoiseSize, ref double xPos, ref double yPos)
		{
			// Result cells for X and then Y. When the native call returns false, xPos and yPos
			// keep the caller's values, so the caller cannot tell a miss from a hit by looking at
			// the outputs alone.
			double[] rectifyValue = new double[2];
			rectifyValue[0] = 0;
			rectifyValue[1] = 0;
			// Locks the whole bitmap in its own pixel format.
			BitmapData BitData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, 
				pcGray.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, 
				pcGray.PixelFormat);
			IntPtr ip = BitData.Scan0;
			// Rows padded to a multiple of four go to the native code packed, as in getObjectsCenter.
			if(4*((pcGray.Width+3)/4) > pcGray.Width)
			{
				ip = Marshal.AllocHGlobal(pcGray.Width*pcGray.Height);
				GrayAligned2GrayDll(BitData.Scan0, ip, pcGray.Width, pcGray.Height);
			}
			try
			{
				bool bRet = false;
				fixed (double *pi = &rectifyValue[0])
				{
					IntPtr pp = new IntPtr(pi);
					bRet = getObjectCenterDLL(ip, pcGray.Width, pcGray.Height, 
						nBrightBorderWidth, nThreshold, nNoiseSize, pp);
				}
				if(bRet)
				{
					xPos = rectifyValue[0];
					yPos = rectifyValue[1];
				}
			}
			catch(Exception e)
			{
				// On an exception both outputs are zeroed and the message is stored.
				LastError = e.Message;
				xPos = 0;
				yPos = 0;
			}
			// The unlock comes after the try/catch, so the lock is also released after a caught
			// failure.
			if(4*((pcGray.Width+3)/4) > pcGray.Width)
			{
				Marshal.FreeHGlobal(ip);
			}
			pcGray.UnlockBits(BitData);
		}

		/// <summary>
		/// 获取图片中所有亮块的中心，依次为X、Y
		/// </summary>
		/// <param name="pcGray">8位灰度图像</param>
		/// <param name="nBrightBorderWidth">目标亮块之外亮边的宽度</param>
		/// <param name="nThreshold">目标亮块中部灰度不低于此值</param>
		/// <param name="nMinWidth">亮块最小宽度</param>
		/// <param name="nMaxWidth">亮块最大宽度</param>
		/// <returns>中心坐标列表</returns>
		public static unsafe List<int> getObjectsCenter(Bitmap pcGray, int nBrightBorderWidth, int nThreshold, int nMinWidth, int nMaxWidth)
		{
			// Returned flat: even indexes hold X and odd indexes hold Y.
			List<int> positions = new List<int>();
			BitmapData BitData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, 
				pcGray.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, 
				pcGray.PixelFormat);
			IntPtr ip = BitData.Scan0;
			// 4*((w+3)/4) rounds the width up to a multiple of four, which is the row stride of an
			// 8-bit bitmap. A width of 641 gives 644 > 641, so the rows are copied into a packed
			// width*height buffer. A width of 640 gives 640, and Scan0 is used as it is.
			if(4*((pcGray.Width+3)/4) > pcGray.Width)
			{
				ip = Marshal.AllocHGlobal(pcGray.Width*pcGray.Height);
				GrayAligned2GrayDll(BitData.Scan0, ip, pcGray.Width, pcGray.Height);
			}
			// Receives X,Y int pairs. 1000 is passed as the buffer length.
			int[] buff = new int[1000];
			try
			{
				int num = 0;
				fixed (int *pi = &buff[0])
				{
					IntPtr pp = new IntPtr(pi);
					num = getObjectsCenterDLL(ip, pcGray.Width, pcGray.Height, 
						nBrightBorderWidth, nThreshold, nMinWidth, nMaxWidth, pp, 1000);
				}
				// Copies num pairs. With num = 2, the list becomes x0, y0, x1, y1.
				for(int i = 0; i < num; i++)
				{
					positions.Add(buff[i*2]);
					positions.Add(buff[i*2+1]);
				}
			}
			catch(Exception e)
			{
				LastError = e.Message;
			}
			// Uses the same width test as the allocation, so only the packed buffer is freed,
			// never the bitmap's own Scan0.
			if(4*((pcGray.Width+3)/4) > pcGray.Width)
			{
				Marshal.FreeHGlobal(ip);
			}
			pcGray.UnlockBits(BitData);
			return positions;
		}

		/// <summary>
		/// 获取图片与Y轴水平的框的中心
		/// </summary>
		/// <param name="pcGray">8位灰度图像</param>
		/// <param name="nThreshold">目标亮块中部灰度不低于此值</param>
		/// <param name="xPos">中心X</param>
		/// <param name="yPos">中心Y</param>
		public static unsafe void getObjectFrameCenter(Bitmap pcGray, int nThreshold, ref double xPos, ref double yPos)
		{
			// Same lock, call and copy-back pattern as getObjectCenter, with only a threshold. The
			// outputs are unchanged when the native call returns false, and zeroed on an
			// exception.
			double[] rectifyValue = new double[2];
			rectifyValue[0] = 0;
			rectifyValue[1] = 0;
			BitmapData BitData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, 
				pcGray.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, 
				pcGray.PixelFormat);
			IntPtr ip = BitData.Scan0;
			// Rows padded to a multiple of four go to the native code packed, as in getObjectsCenter.
			if(4*((pcGray.Width+3)/4) > pcGray.Width)
			{
				ip = Marshal.AllocHGlobal(pcGray.Width*pcGray.Height);
				GrayAligned2GrayDll(BitData.Scan0, ip, pcGray.Width, pcGray.Height);
			}
			try
			{
				bool bRet = false;
				fixed (double *pi = &rectifyValue[0])
				{
					IntPtr pp = new IntPtr(pi);
					bRet = getObjectFrameCenterDLL(ip, pcGray.Width, pcGray.Height, 
						nThreshold, pp);
				}
				if(bRet)
				{
					xPos = rectifyValue[0];
					yPos = rectifyValue[1];
				}
			}
			catch(Exception e)
			{
				LastError = e.Message;
				xPos = 0;
				yPos = 0;
			}
			if(4*((pcGray.Width+3)/4) > pcGray.Width)
			{
				Marshal.FreeHGlobal(ip);
			}
			pcGray.UnlockBits(BitData);
		}
		#endregion

		#region Get Small Point
		/// <summary>
		/// 找到一个小点的中心
		/// </summary>
		public static unsafe void getOneSmallPoint(Bitmap pcGray, int nPointWidth, int nThreshold, ref float x, ref float y)
		{
			// A 100-float buffer for X,Y pairs. Only the first pair is used, so when several
			// points are found, the one the native code lists first is returned.
			float[] rectifyValue = new float[100];
			BitmapData BitData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			IntPtr ip = BitData.Scan0;
			// Rows padded to a multiple of four go to the native code packed, as in getObjectsCenter.
			if(4*((pcGray.Width+3)/4) > pcGray.Width)
			{
				ip = Marshal.AllocHGlobal(pcGray.Width*pcGray.Height);
				GrayAligned2GrayDll(BitData.Scan0, ip, pcGray.Width, pcGray.Height);
			}
			try
			{
				int num = 0;
				fixed (float *pi = &rectifyValue[0])
				{
					IntPtr pp = new IntPtr(pi);
					num = getSmallPointsDll(ip, pcGray.Width, pcGray.Height, nPointWidth, nThreshold, pp, 100);
				}
				// When nothing is found, x and y keep the caller's values.
				if(num > 0)
				{
					x = rectifyValue[0];
					y = rectifyValue[1];
				}
			}
			catch(Exception e)
			{
				LastError = e.Message;
				x = 0;
				y = 0;
			}
			if(4*((pcGray.Width+3)/4) > pcGray.Width)
			{
				Marshal.FreeHGlobal(ip);
			}
			pcGray.UnlockBits(BitData);
		}

		/// <summary>
		/// 找到所有小点的中心
		/// </summary>
		public static unsafe void getAllSmallPoint(Bitmap pcGray, int nPointWidth, int nThreshold, ref List<PointF> rtPoints)
		{
			// Cleared before the search, so a failure or a search with no hits leaves an empty
			// list rather than points from an earlier call.
			rtPoints.Clear();
			float[] rectifyValue = new float[100];
			BitmapData BitData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			IntPtr ip = BitData.Scan0;
			// Rows padded to a multiple of four go to the native code packed, as in getObjectsCenter.
			if(4*((pcGray.Width+3)/4) > pcGray.Width)
			{
				ip = Marshal.AllocHGlobal(pcGray.Width*pcGray.Height);
				GrayAligned2GrayDll(BitData.Scan0, ip, pcGray.Width, pcGray.Height);
			}
			try
			{
				int num = 0;
				fixed (float *pi = &rectifyValue[0])
				{
					IntPtr pp = new IntPtr(pi);
					num = getSmallPointsDll(ip, pcGray.Width, pcGray.Height, nPointWidth, nThreshold, pp, 100);
				}
				if(num > 0)
				{
					// Pair i is read from slots 2i and 2i+1. For example, the third point comes
					// from rectifyValue[4] and rectifyValue[5].
					for(int i = 0; i < num; ++i)
					{
						PointF point = new PointF(rectifyValue[i*2], rectifyValue[i*2+1]);
						rtPoints.Add(point);
					}
				}
			}
			catch(Exception e)
			{
				LastError = e.Message;
			}
			if(4*((pcGray.Width+3)/4) > pcGray.Width)
			{
				Marshal.FreeHGlobal(ip);
			}
			pcGray.UnlockBits(BitData);
		}
		#endregion

		#region 校正 1130
		/// <summary>
		/// 校正字符串设置及计算。
		/// </summary>
		/// <param name="str">校正字符串</param>
		public static void setRectifyString3(string str)
		{
			try
			{
				// rectiry3_1, rectiry3_2 and rectiry3_3 take no calibration string. In this class,
				// a string for that group reaches the native side only through this call.
				IntPtr	intp = Marshal.StringToHGlobalAnsi(str);
				setRectifyString3DLL(intp);
			}
			catch(Exception exp)
			{
				CalibrationArithm.LastError = exp.Message;
			}
		}
		
		/// <summary>
		/// 仅校正字符串存储调用算法使用（求校正字符串）。
		/// </summary>
		public static unsafe string countRectifyString3(double dPixX1, double dPixY1, double dPhyX1, double dPhyY1, double dPixX2, double dPixY2, double dPhyX2, double dPhyY2, 
			double dPixX4, double dPixY4, double dPixX5, double dPixY5, double dPhyX3, double dPhyY3, double dPixX6, double dPixY6, double dPhyX4, double dPhyY4, 
			double dPixX7, double dPixY7, double dPhyX5, double dPhyY5, double dPixX8, double dPixY8, double dPhyX6, double dPhyY6, 
			double dPixX9, double dPixY9, double dPhyX7, double dPhyY7,	int nWidth, int nHeight)
		{
			// The computed string is returned but not applied here. Passing it to the native side
			// is left to setRectifyString3.
			string ret = "";
			try
			{
				IntPtr	intp =CalibrationArithm.countRectifyString3DLL(dPixX1, dPixY1, dPhyX1, dPhyY1, dPixX2, dPixY2, dPhyX2, dPhyY2, dPixX4, dPixY4, dPixX5, dPixY5, dPhyX3, dPhyY3, dPixX6, dPixY6, dPhyX4, dPhyY4, 
					dPixX7, dPixY7, dPhyX5, dPhyY5, dPixX8, dPixY8, dPhyX6, dPhyY6, dPixX9, dPixY9, dPhyX7, dPhyY7,	nWidth, nHeight);
				// Same 300-byte terminator scan and GB2312 decoding as countYMDRectifyString1.
				byte *pcRec = (byte*)intp;
				int nCharNum = 0;
				for(int i = 0; i < 300; i++)
				{
					if(0 == pcRec[i])
					{
						nCharNum = i;
						break;
					}
				}
				byte[] pcSzRec = new byte[nCharNum];
				for(int i = 0; i < nCharNum; i++)
				{
					pcSzRec[i] = pcRec[i];
				}
				ret = System.Text.Encoding.GetEncoding("GB2312").GetString(pcSzRec);
			}
			catch(Exception exp)
			{
				CalibrationArithm.LastError = exp.Message;
			}
			return ret;
		}

		/// <summary>
		/// 用校正字符串求实际移动量。
		/// </summary>
		public static unsafe bool rectiry3_1(double dPixX, double dPixY, ref double dMovX, ref double dMovY)
		{
			// b starts true and takes the native result; an exception forces it to false. The
			// outputs are copied even when the native call returns false, so callers should check
			// the return value before using dMovX and dMovY.
			bool	b = true;
			double[] d = new double[2];
			d[0] = d[1] = 0;
			try
			{
				fixed (double *dd = &d[0])
				{
					IntPtr p = new IntPtr(dd);
					b = CalibrationArithm.rectiry3_1DLL(dPixX, dPixY, p);
				}
				dMovX = d[0];
				dMovY = d[1];
			}			
			catch(Exception exp)
			{
				CalibrationArithm.LastError = exp.Message;
				b = false;
			}
			return b;
		}

		/// <summary>
		/// 用校正字符串求向量，角度取反后传入算法。
		/// </summary>
		public static unsafe bool rectiry3_2(double dPixX1, double dPixY1, double dPixX2, double dPixY2, float fAngle, ref double dVctX, ref double dVctY)
		{
			bool	b = true;
			double[] d = new double[2];
			d[0] = d[1] = 0;
			try
			{
				fixed (double *dd = &d[0])
				{
					IntPtr p = new IntPtr(dd);
					// The angle is negated before the call. A caller who passes 1.5 makes the
					// native code see -1.5.
					b = CalibrationArithm.rectiry3_2DLL(dPixX1, dPixY1, dPixX2, dPixY2, -fAngle, p);
				}
				dVctX = d[0];
				dVctY = d[1];
			}			
			catch(Exception exp)
			{
				CalibrationArithm.LastError = exp.Message;
				b = false;
			}
			return b;
		}

		/// <summary>
		/// 用校正字符串及向量求实际移动量。
		/// </summary>
		public static unsafe bool rectiry3_3(double dPixX, double dPixY, double dPhyX, double dPhyY, double dVecX, double dVecY, int nWidth, int nHeight, ref double dMovX, ref double dMovY)
		{
			// Same result handling as rectiry3_1: two doubles are copied out, and false comes from
			// either the native code or a caught exception.
			bool	b = true;
			double[] d = new double[2];
			d[0] = d[1] = 0;
			try
			{
				fixed (double *dd = &d[0])
				{
					IntPtr p = new IntPtr(dd);
					b = CalibrationArithm.rectiry3_3DLL(dPixX, dPixY, dPhyX, dPhyY, dVecX, dVecY, nWidth, nHeight, p);
				}
				dMovX = d[0];
				dMovY = d[1];
			}			
			catch(Exception exp)
			{
				CalibrationArithm.LastError = exp.Message;
				b = false;
			}
			return b;
		}
		
		/// <summary>
		/// 旋转且移动moveStation时。
		/// </summary>
		public static unsafe string countRectifyString(int nALx, int nALy, double dAPx, double dAPy, int nBLx, int nBLy, double dBPx, double dBPy,
			int nCLx, int nCLy, double dCPx, double dCPy, int nDLx, int nDLy, double dDPx, double dDPy, 
			double[] adTrace1, double[] adTrace2)
		{
			string ret = "";
			// Each trace array holds flattened X,Y pairs, so a length of 6 means three points.
			// Fewer than three points on either trace stops here, with LastError set and an empty
			// string, before any native call.
			if(adTrace1.Length < 6 || adTrace2.Length < 6)
			{
				CalibrationArithm.LastError = "圆轨迹点数不得小于3个";
				return "";
			}
			try
			{
				// Both traces are pinned for the native call, and each point count is Length/2.
				// Integer division drops a trailing odd value: a length of 7 passes 3 points.
				fixed(double *pd1 = &adTrace1[0], pd2 = &adTrace2[0])
				{
					IntPtr p1 = new IntPtr(pd1);
					IntPtr p2 = new IntPtr(pd2);
					IntPtr	intp = CalibrationArithm.countRectifyStringDll(nALx, nALy, dAPx, dAPy, nBLx, nBLy, dBPx, dBPy, 
						nCLx, nCLy, dCPx, dCPy, nDLx, nDLy, dDPx, dDPy, 
						p1, adTrace1.Length/2, p2, adTrace2.Length/2);
					// Decoded exactly as in countYMDRectifyString1.
					byte *pcRec = (byte*)intp;
					int nCharNum = 0;
					for(int i = 0; i < 300; i++)
					{
						if(0 == pcRec[i])
						{
							nCharNum = i;
							break;
						}
					}
					byte[] pcSzRec = new byte[nCharNum];
					for(int i = 0; i < nCharNum; i++)
					{
						pcSzRec[i] = pcRec[i];
					}
					ret = System.Text.Encoding.GetEncoding("GB2312").GetString(pcSzRec);
				}
			}
			catch(Exception exp)
			{
				CalibrationArithm.LastError = exp.Message;
			}
			return ret;
		}

		/// <summary>
		/// 设置校正字符串
		/// </summary>
		public static void setRectifyString(string str)
		{
			try
			{
				// Partner of countRectifyString. rectiry takes no string, so in this class this
				// call is how a string reaches the native side for it.
				IntPtr	intp = Marshal.StringToHGlobalAnsi(str);
				CalibrationArithm.setRectifyStringDll(intp);
			}
			catch(Exception exp)
			{
				CalibrationArithm.LastError = exp.Message;
			}
		}
		
		/// <summary>
		/// 用校正字符串来计算实际物理移动量
		/// </summary>
		public static bool rectiry(int nP1x, int nP1y, int nP2x, int nP2y, int nP3x, int nP3y, int nP4x, int nP4y, double dDistance, ref double dMovX, ref double dMovY, ref double dRot)
		{
			bool	b = true;
			// Three result slots, read as X move, Y move and rotation in that order. They are
			// copied out whatever the native result.
			double[] d = new double[3];
			d[0] = d[1] = d[2] = 0;
			try
			{
				unsafe
				{
					fixed (double *dd = &d[0])
					{
						IntPtr p = new IntPtr(dd);
						b = CalibrationArithm.rectiryDll(nP1x, nP1y, nP2x, nP2y, nP3x, nP3y, nP4x, nP4y, dDistance, p);
					}
				}
				dMovX = d[0];
				dMovY = d[1];
				dRot  = d[2];
			}			
			catch(Exception exp)
			{
				CalibrationArithm.LastError = exp.Message;
				b = false;
			}
			return b;
		}

		/// <summary>
		/// CCD不动且Stage移动时，求校正字符串。
		/// </summary>
		public static unsafe string countRectifyString1(int nP1x, int nP1y, double dP1x, double dP1y, int nP2x, int nP2y, double dP2x, double dP2y,
			int nP3x, int nP3y, double dP3x, double dP3y, int nP4x, int nP4y, double dP4x, double dP4y, int nP5x, int nP5y, double dP5x, double dP5y, 
			double dX1, double dY1, double dAngle1,
			double dX2, double dY2, double dAngle2)
		{
			string ret = "";
			try
			{
				// Takes five pixel/physical point pairs and two X, Y, angle triples, and returns
				// the string without applying it. setRectifyString1 is the matching setter.
				IntPtr	intp = CalibrationArithm.countRectifyString1Dll(nP1x, nP1y, dP1x, dP1y, nP2x, nP2y, dP2x, dP2y,
					nP3x, nP3y, dP3x, dP3y, nP4x, nP4y, dP4x, dP4y, nP5x, nP5y, dP5x, dP5y, 
					dX1, dY1, dAngle1, dX2, dY2, dAngle2);
				byte *pcRec = (byte*)intp;
				int nCharNum = 0;
				for(int i = 0; i < 300; i++)
				{
					if(0 == pcRec[i])
					{
						nCharNum = i;
						break;
					}
				}
				byte[] pcSzRec = new byte[nCharNum];
				for(int i = 0; i < nCharNum; i++)
				{
					pcSzRec[i] = pcRec[i];
				}
				ret = System.Text.Encoding.GetEncoding("GB2312").GetString(pcSzRec);
			}
			catch(Exception exp)
			{
				CalibrationArithm.LastError = exp.Message;
			}
			return ret;
		}

		/// <summary>
		/// CCD不动且Stage移动时，设置校正字符串。
		/// </summary>
		public static void setRectifyString1(string str)
		{
			try
			{
				// In this class, the only way to hand a string to the rectiry1 group.
				IntPtr	intp = Marshal.StringToHGlobalAnsi(str);
				CalibrationArithm.setRectifyString1Dll(intp);
			}
			catch(Exception exp)
			{
				CalibrationArithm.LastError = exp.Message;
			}
		}
		
		/// <summary>
		/// CCD不动且Stage移动时，求实际移动量。
		/// </summary>
		public static bool rectiry1(int nP1x, int nP1y, double dP1x, double dP1y, int nP2x, int nP2y, double dP2x, double dP2y, 
			ref double dX1, ref double dY1, ref double dAngle1,
			ref double dX2, ref double dY2, ref double dAngle2)
		{
			bool	b = true;
			// Six slots: d[0..2] are the first X, Y, angle triple and d[3..5] are the second,
			// matching the dX1..dAngle2 parameters in order.
			double[] d = new double[6];
			d[0] = d[1] = d[2] = d[3] = d[4] = d[5] = 0;
			try
			{
				unsafe
				{
					fixed (double *dd = &d[0])
					{
						IntPtr p = new IntPtr(dd);
						b = CalibrationArithm.rectiry1Dll(nP1x, nP1y, dP1x, dP1y, nP2x, nP2y, dP2x, dP2y, p);
					}
				}
				dX1 = d[0];
				dY1 = d[1];
				dAngle1  = d[2];
				dX2 = d[3];
				dY2 = d[4];
				dAngle2  = d[5];
			}			
			catch(Exception exp)
			{
				CalibrationArithm.LastError = exp.Message;
				b = false;
			}
			return b;
		}

		public static bool centerPhysicalPosition(int nP1x, int nP1y, double dP1x, double dP1y, int nP2x, int nP2y, double dP2x, double dP2y, int nPicWidth, int nPicHeight, 
			ref double dX1, ref double dY1, ref double dX2, ref double dY2)
		{
			bool	b = true;
			// Four slots holding two X,Y pairs. The picture size goes to the native code alongside
			// the two pixel/physical point pairs.
			double[] d = new double[4];
			d[0] = d[1] = d[2] = d[3] = 0;
			try
			{
				unsafe
				{
					fixed (double *dd = &d[0])
					{
						IntPtr p = new IntPtr(dd);
						b = CalibrationArithm.centerPhysicalPositionDll(nP1x, nP1y, dP1x, dP1y, nP2x, nP2y, dP2x, dP2y, nPicWidth, nPicHeight, p);
					}
				}
				dX1 = d[0];
				dY1 = d[1];
				dX2 = d[2];
				dY2 = d[3];
			}			
			catch(Exception exp)
			{
				CalibrationArithm.LastError = exp.Message;
				b = false;
			}
			return b;		
		}
		
		/// <summary>
		/// CCD不动且Stage旋转时，求校正字符串。
		/// </summary>
		public static unsafe string countRectifyString2(int nPixX1, int nPixY1, double dX1, double dY1, int nPixX2, int nPixY2, double dX2, double dY2, 
			int nPixX3, int nPixY3, double dX3, double dY3)
		{
			string ret = "";
			try
			{
				// Builds the string from three pixel/physical point pairs, then decodes it as in
				// countYMDRectifyString1.
				IntPtr	intp = CalibrationArithm.countRectifyString2Dll(nPixX1, nPixY1, dX1, dY1, nPixX2, nPixY2, dX2, dY2, nPixX3, nPixY3, dX3, dY3);
				byte *pcRec = (byte*)intp;
				int nCharNum = 0;
				for(int i = 0; i < 300; i++)
				{
					if(0 == pcRec[i])
					{
						nCharNum = i;
						break;
					}
				}
				byte[] pcSzRec = new byte[nCharNum];
				for(int i = 0; i < nCharNum; i++)
				{
					pcSzRec[i] = pcRec[i];
				}
				ret = System.Text.Encoding.GetEncoding("GB2312").GetString(pcSzRec);
			}
			catch(Exception exp)
			{
				CalibrationArithm.LastError = exp.Message;
			}
			return ret;
		}

		/// <summary>
		/// CCD不动且Stage旋转时，设置校正字符串。
		/// </summary>
		public static void setRectifyString2(string str)
		{
			try
			{
				// In this class, the only way to hand a string to the rectiry2 group.
				IntPtr	intp = Marshal.StringToHGlobalAnsi(str);
				CalibrationArithm.setRectifyString2Dll(intp);
			}
			catch(Exception exp)
			{
				CalibrationArithm.LastError = exp.Message;
			}
		}
		
		/// <summary>
		/// CCD不动且Stage旋转时，求实际移动量。
		/// </summary>
		public static unsafe bool rectiry2(int nPixX, int nPixY, float fAngle, ref double dX, ref double dY)
		{
			bool	b = true;
			// Two result slots, copied out whatever the native result, and read only if no
			// exception occurred.
			double[] d = new double[2];
			d[0] = d[1] = 0;
			try
			{
				fixed (double *dd = &d[0])
				{
					IntPtr p = new IntPtr(dd);
					b = CalibrationArithm.rectiry2Dll(nPixX, nPixY, fAngle, p);
				}
				dX = d[0];
				dY = d[1];
			}			
			catch(Exception exp)
			{
				CalibrationArithm.LastError = exp.Message;
				b = false;
			}
			return b;
		}
		#endregion

		#region 得到图像最亮的灰度点的坐标
		public static unsafe bool findFlagPoint(Bitmap pcGray, bool bWhiteBackGround, ref Point pcPoint)
		{
			// Only non-null, non-empty 8-bit indexed bitmaps are searched. Anything else sets
			// LastError and returns false, leaving pcPoint untouched.
			if(pcGray != null && pcGray.Width > 0 && pcGray.Height > 0 && 
				pcGray.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
			{
				BitmapData BitData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), 
					System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGray.PixelFormat);
				IntPtr ip = BitData.Scan0;
				// Same stride test and repacking as getObjectsCenter.
				if(4*((pcGray.Width+3)/4) > pcGray.Width)
				{
					ip = Marshal.AllocHGlobal(pcGray.Width*pcGray.Height);
					GrayAligned2GrayDll(BitData.Scan0, ip, pcGray.Width, pcGray.Height);
				}
				int x = 0;
				int y = 0;
				// x and y are locals in an unsafe method, so their addresses can be taken without
				// fixed. The native code writes the found pixel into them.
				IntPtr px = new IntPtr(&x);
				IntPtr py = new IntPtr(&y);
				getSmallPointDll(ip, pcGray.Width, pcGray.Height, bWhiteBackGround, px, py);
				pcPoint.X = x;
				pcPoint.Y = y;
				if(4*((pcGray.Width+3)/4) > pcGray.Width)
				{
					Marshal.FreeHGlobal(ip);
				}
				pcGray.UnlockBits(BitData);
				// Returns true whenever the image is accepted, because the native search gives no
				// success flag. The point is whatever the native code wrote, or 0,0 if it wrote
				// nothing.
				return true;
			}
			else
			{
				LastError = "图片只支持8位灰度格式.";
			}
			return false;
		}
		#endregion

		#region 转换位图为８位灰度图像
		/// <summary>
		/// 转换位图为８位灰度图像
		/// </summary>
		/// <param name="pcBmp">原始位图</param>
		public static Bitmap DIB2Gray(Bitmap pcBmp)
		{
			// Only 24-bit RGB input is converted; any other format returns null, so callers must
			// check for null.
			if(pcBmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format24bppRgb)
			{
				return null;
			}
			Bitmap pcGrayBmp = new Bitmap(pcBmp.Width, pcBmp.Height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
			// A gray ramp palette, so each index i displays and saves as the gray (i, i, i).
			ColorPalette palette = pcGrayBmp.Palette;
			for(int i = 0; i < 256; i++) palette.Entries[i] = Color.FromArgb(i, i, i);
			pcGrayBmp.Palette = palette;
			BitmapData src = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), 
				System.Drawing.Imaging.ImageLockMode.ReadWrite, 
				pcBmp.PixelFormat);
			BitmapData dst = pcGrayBmp.LockBits(new Rectangle(0, 0, pcGrayBmp.Width, pcGrayBmp.Height), 
				System.Drawing.Imaging.ImageLockMode.ReadWrite, 
				pcGrayBmp.PixelFormat);

			IntPtr srcPtr = src.Scan0;
			IntPtr dstPtr = dst.Scan0;
			// When the width is not a multiple of four, the grayscale bitmap's rows are padded.
			// The native conversion fills a packed width*height buffer, Gray2GrayAligned spreads
			// it into the padded rows, and the temporary buffer is then freed. For example, a
			// width of 641 gives packed rows of 641 bytes and bitmap rows of 644 bytes.
			if(4*((pcBmp.Width+3)/4) > pcBmp.Width)
			{
				IntPtr newPtr = Marshal.AllocHGlobal(pcBmp.Width*pcBmp.Height);
				DIB2GrayDll(srcPtr, newPtr, pcBmp.Width, pcBmp.Height);
				Gray2GrayAlignedDll(newPtr, dstPtr, pcBmp.Width, pcBmp.Height);
				Marshal.FreeHGlobal(newPtr);
			}
			else
			{
				// When the width is a multiple of four, the packed and padded layouts are
				// identical, so the conversion writes straight into the bitmap.
				DIB2GrayDll(srcPtr, dstPtr, pcBmp.Width, pcBmp.Height);
			}
			// Both bitmaps are unlocked before returning. The new bitmap belongs to the caller.
			pcGrayBmp.UnlockBits(dst);
			pcBmp.UnlockBits(src);
			return pcGrayBmp;			
		}
		#endregion

		#region 找图
		/// <summary>
		/// 视野中寻找样本图
		/// </summary>
		/// <param name="pcGray">原始灰度图</param>
		/// <param name="pcMark">样本</param>
		/// <param name="nScaleAccDeg">察寻比例精度</param>
		/// <param name="nSampleAcc">采样间隔</param>
		/// <param name="fPosX">原始灰度图中心坐标</param>
		/// <param name="fPosY">原始灰度图中心坐标</param>
		/// <param name="bUseSrcMask">是否使用原始图片的蒙板</param>
		/// <param name="bUseTmplMask">是否使用样本图片的蒙板</param>
		public static unsafe float findMark(Bitmap pcGray, Bitmap pcMark, 
			int nScaleAccDeg, int nSampleAcc, 
			ref float fPosX, ref float fPosY, 
			bool bUseSrcMask, bool bUseTmplMask)
		{
			// Both images must be 8-bit indexed. Otherwise -1 is returned and LastError is set,
			// before anything is locked.
			if(pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
			{
				CalibrationArithm.LastError = "Src bitmap must be 8 bit gray.";
				return -1;
			}
			if(pcMark.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
			{
				CalibrationArithm.LastError = "Mark bitmap must be 8 bit gray.";
				return -1;
			}
			BitmapData srcb = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			IntPtr srcPtr = srcb.Scan0;
			// The source and the mark are each tested for repacking on their own. A 640-wide
			// source with a 33-wide mark repacks only the mark.
			if(4*((pcGray.Width+3)/4) > pcGray.Width)
			{
				srcPtr = Marshal.AllocHGlobal(pcGray.Width*pcGray.Height);
				GrayAligned2GrayDll(srcb.Scan0, srcPtr, pcGray.Width, pcGray.Height);
			}
			BitmapData paternb = pcMark.LockBits(new Rectangle(0, 0, pcMark.Width, pcMark.Height), ImageLockMode.ReadWrite, pcMark.PixelFormat);
			IntPtr paternPtr = paternb.Scan0;
			if(4*((pcMark.Width+3)/4) > pcMark.Width)
			{
				paternPtr = Marshal.AllocHGlobal(pcMark.Width*pcMark.Height);
				GrayAligned2GrayDll(paternb.Scan0, paternPtr, pcMark.Width, pcMark.Height);
			}
			float fCoff = 0;
			// The match position arrives as two whole-pixel ints and is widened into the float
			// outputs.
			int[] pfPosition = new int[2];
			IntPtr pp;
			fixed(int *pnx = &pfPosition[0])
			{
				pp = new IntPtr(pnx);
				fCoff = findMarkDll(srcPtr, pcGray.Width, pcGray.Height, paternPtr, pcMark.Width, 
					pcMark.Height, nScaleAccDeg, nSampleAcc, 
					pp, bUseSrcMask, bUseTmplMask);
			}
			fPosX = pfPosition[0];
			fPosY = pfPosition[1];
			// Each packed buffer is freed under the same width test that allocated it, before its
			// bitmap is unlocked.
			if(4*((pcGray.Width+3)/4) > pcGray.Width)
			{
				Marshal.FreeHGlobal(srcPtr);
			}
			pcGray.UnlockBits(srcb);
			if(4*((pcMark.Width+3)/4) > pcMark.Width)
			{
				Marshal.FreeHGlobal(paternPtr);
			}
			pcMark.UnlockBits(paternb);
			return fCoff;
		}

		/// <summary>
		/// 视野中寻找样本图
		/// </summary>
		/// <param name="pcGray">原始灰度图（小角度）</param>
		/// <param name="pcMark">样本</param>
		/// <param name="nScaleAccDeg">察寻比例精度</param>
		/// <param name="nSampleAcc">采样间隔</param>
		/// <param name="fPosX">原始灰度图中心坐标</param>
		/// <param name="fPosY">原始灰度图中心坐标</param>
		/// <param name="bUseSrcMask">是否使用原始图片的蒙板</param>
		/// <param name="bUseTmplMask">是否使用样本图片的蒙板</param>
		/// <param name="fAngle">真实角度</param>
		public static unsafe float findMarkWithSmallAngle(Bitmap pcGray, Bitmap pcMark, 
			int nScaleAccDeg, int  nSampleAcc, 
			ref float fPosX, ref float fPosY, 
			bool bUseSrcMask, bool bUseTmplMask, ref float fAngle)
		{
			// Same format guard as findMark: -1 with LastError set if either image is not 8-bit
			// indexed.
			if(pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
			{
				CalibrationArithm.LastError = "Src bitmap must be 8 bit gray.";
				return -1;
			}
			if(pcMark.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
			{
				CalibrationArithm.LastError = "Mark bitmap must be 8 bit gray.";
				return -1;
			}
			BitmapData srcb = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
			IntPtr srcPtr = srcb.Scan0;
			// Repacks the source and the mark separately, exactly as findMark does.
			if(4*((pcGray.Width+3)/4) > pcGray.Width)
			{
				srcPtr = Marshal.AllocHGlobal(pcGray.Width*pcGray.Height);
				GrayAligned2GrayDll(srcb.Scan0, srcPtr, pcGray.Width, pcGray.Height);
			}
			BitmapData paternb = pcMark.LockBits(new Rectangle(0, 0, pcMark.Width, pcMark.Height), ImageLockMode.ReadWrite, pcMark.PixelFormat);
			IntPtr paternPtr = paternb.Scan0;
			if(4*((pcMark.Width+3)/4) > pcMark.Width)
			{
				paternPtr = Marshal.AllocHGlobal(pcMark.Width*pcMark.Height);
				GrayAligned2GrayDll(paternb.Scan0, paternPtr, pcMark.Width, pcMark.Height);
			}
			float fCoff = 0;
			int[] pfPosition = new int[2];
			IntPtr pp , pa;
			// fAngle is a ref parameter, so it is pinned before its address goes to the native
			// code. The native code writes the angle straight into the caller's variable.
			fixed(float *pfangle = &fAngle)
			{
				fixed(int *pnx = &pfPosition[0])
				{
					pp = new IntPtr(pnx);
					pa = new IntPtr(pfangle);
					fCoff = findMarkWithSmallAngleDll(srcPtr, pcGray.Width, pcGray.Height, paternPtr, pcMark.Width, 
						pcMark.Height, nScaleAccDeg, nSampleAcc, 
						pp, bUseSrcMask, bUseTmplMask, pa);
				}
			}
			// The match position is widened from ints, and the buffers are freed and unlocked in
			// the same order as in findMark.
			fPosX = pfPosition[0];
			fPosY = pfPosition[1];
			if(4*((pcGray.Width+3)/4) > pcGray.Width)
			{
				Marshal.FreeHGlobal(srcPtr);
			}
			pcGray.UnlockBits(srcb);
			if(4*((pcMark.Width+3)/4) > pcMark.Width)
			{
				Marshal.FreeHGlobal(paternPtr);
			}
			pcMark.UnlockBits(paternb);
			return fCoff;
		}
		#endregion
	}
}
