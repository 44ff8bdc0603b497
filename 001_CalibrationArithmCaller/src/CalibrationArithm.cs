/*
 * Wraps a native calibration and vision library in static methods that take Bitmaps, PointF values
 * and managed strings. Each wrapper locks or pins managed memory, calls the matching export,
 * copies results into managed arrays or ref parameters, then frees what it allocated. When an
 * 8-bit gray image's width is not a multiple of four, the wrapper first repacks its padded rows
 * into a tight buffer. Calibration runs in two steps: a countCalibrationString method turns
 * measured pixel and physical point pairs into an opaque string, and later position, map and info
 * calls pass that string back to native code as a temporary ANSI copy. Failures come back as
 * return values, and some paths also record a message in the shared static LastError.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace CalibrationArithmCaller
{
    /// <summary>
    /// Every member is static, so the one piece of state shared between calls is LastError. All
    /// imports use the cdecl convention.
    /// </summary>
    public class CalibrationArithm
    {
        #region 外部调用自定义入口
        /// <summary>
        /// Returns a pointer to the native side's most recent error text. Only countRectifyMatrix
        /// reads it, through getLastError.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "getLastError", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr getLastErrorDll();
        /// <summary>
        /// Reads the rows of a locked bitmap starting at Scan0 and writes them into a buffer the
        /// wrappers allocate as exactly nWidth*nHeight bytes, so the native routines get one byte
        /// per pixel with no row padding.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "GrayAligned2Gray", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void  GrayAligned2GrayDll(IntPtr puchGrayAligned, IntPtr puchGray, Int32 nWidth, Int32 nHeight);
        /// <summary>
        /// Works in the opposite direction: DIB2Gray uses it to spread a packed nWidth*nHeight
        /// buffer into the padded rows of a locked 8-bit bitmap.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "Gray2GrayAligned", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void  Gray2GrayAlignedDll(IntPtr puchGray,IntPtr puchGrayAligned,Int32 nWidth,Int32 nHeight);
        /// <summary>
        /// DIB2Gray passes the locked 24-bit bitmap's Scan0 as the source and either the output
        /// bitmap's rows or a packed temporary buffer as the destination.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "DIB2Gray", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void  DIB2GrayDll(IntPtr puchDIB, IntPtr puchGray, Int32 nWidth, Int32 nHeight);
        /// <summary>
        /// Takes two groups of three physical/pixel pairs, A-B-C and D-E-F, and returns a pointer
        /// to ANSI text. The wrapper copies that text and does not free the pointer.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countCalibrationStringForMergedCCD", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr countCalibrationStringForMergedCCDDll(Double dAx, Double dAy, Double dBx, Double dBy, Double dCx, Double dCy,
            Double dAPixx, Double dAPixy, Double dBPixx, Double dBPixy, Double dCPixx, Double dCPixy,
            Double dDx, Double dDy, Double dEx, Double dEy, Double dFx, Double dFy,
            Double dDPixx, Double dDPixy, Double dEPixx, Double dEPixy, Double dFPixx, Double dFPixy);
        /// <summary>
        /// I1 marshals the return value as a single byte. Without it, the default for a bool return
        /// is the four-byte Win32 BOOL.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPosForMergedCCD", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool  countPosForMergedCCDDll(IntPtr szCalibrationString, Double dX, Double dY, IntPtr pdReturn);
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPhyPosForMergedCCD", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool countPhyPosForMergedCCDDll(IntPtr szCalibrationString, Double dX, Double dY, IntPtr pdReturn);
        /// <summary>
        /// With no EntryPoint given, the method name itself is the export name. The public wrapper
        /// has the same name but takes a string as its first argument, so overload resolution on
        /// that argument picks this declaration.
        /// </summary>
        [DllImport("CalibrationArithm.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool  countMapForMergedCCD(IntPtr szCalibrationString, IntPtr pfMap, Int32 nWidth, Int32 nHeight);
        /// <summary>
        /// Takes four corner points and a ratio and writes two floats through pdReturn.
        /// ProjectCorrect backs pdReturn with a two-element float array.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "ProjectCorrect", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool ProjectCorrectDll(float fX1, float fY1, float fX2, float fY2, float fX3, float fY3, float fX4, float fY4, float fWHRation, IntPtr pdReturn);
        //根据高度差，重定位中心
        [DllImport("CalibrationArithm.dll", EntryPoint = "repositionWithDiffHeight", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void repositionWithDiffHeightDll(double fDisA, double fDisB, Int32 nWidth, Int32 nHeight, IntPtr pfPixX, IntPtr pfPixY);
        //计算矫正映射矩阵
        [DllImport("CalibrationArithm.dll", EntryPoint = "countRectifyMatrix", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool  countRectifyMatrixDll(IntPtr pchFormatedString, IntPtr pfMatrix2f, Int32 nWidth, Int32 nHeight, Int32 nGridSize);
        //通过上面的函数计算出来的矩阵，再调用如下函数进行矫正，即可实现整图矫正
        [DllImport("CalibrationArithm.dll", EntryPoint = "correctFromMtxGray8", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void  correctFromMtxGray8Dll(IntPtr puchGray, IntPtr puchDstGray, IntPtr pfCorrectMatrix, Int32 nWidth, Int32 nHeight, [MarshalAs(UnmanagedType.I1)] bool bUseCuda);
        //如果只需要变换某一个点的位置，不需要矫正整图
        [DllImport("CalibrationArithm.dll", EntryPoint = "transPosFromMatrix", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void transPosFromMatrixDll(IntPtr pfCorrectMatrix, Int32 nWidth, Int32 nHeight, IntPtr pfPosX, IntPtr pfPosY);

        /// <summary>
        /// The three QR position exports share one signature. Each fills two float buffers with
        /// interleaved X,Y pairs, one buffer for physical and one for pixel coordinates, and
        /// returns a count. The wrappers give each buffer 2000 floats and pass 1000 as
        /// nMaxCoordNum, which is one pair per code.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPosWithQR", CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 countPosWithQRDll(IntPtr puchGray, Int32 nWidth, Int32 nHeight, IntPtr pfPhyCoords, IntPtr pfPixCoords, Int32 nMaxCoordNum, Int32 nDenoise, [MarshalAs(UnmanagedType.I1)] bool bSingle);
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPosWithQRFast", CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 countPosWithQRFastDll(IntPtr puchGray, Int32 nWidth, Int32 nHeight, IntPtr pfPhyCoords, IntPtr pfPixCoords, Int32 nMaxCoordNum, Int32 nDenoise, [MarshalAs(UnmanagedType.I1)] bool bSingle);
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPosWithQRFastest", CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 countPosWithQRFastestDll(IntPtr puchGray, Int32 nWidth, Int32 nHeight, IntPtr pfPhyCoords, IntPtr pfPixCoords, Int32 nMaxCoordNum, Int32 nDenoise, [MarshalAs(UnmanagedType.I1)] bool bSingle);
        /// <summary>
        /// The decoded text goes into puchBuff, whose length is given by nBuffLen. The wrapper
        /// reads it back as null-terminated ANSI.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "scanQR", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void scanQRDll(IntPtr puchGray, Int32 nWidth, Int32 nHeight, bool bFast, bool bSingle, IntPtr puchBuff, Int32 nBuffLen);
        /// <summary>
        /// Same argument layout as scanQR. scanDPM uses the identical buffer handling.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "scanDPM", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void scanDPMDll(IntPtr puchGray, Int32 nWidth, Int32 nHeight, bool bFast, bool bSingle, IntPtr puchBuff, Int32 nBuffLen);


        /// <summary>
        /// Three pixel/physical pairs, each passed as pixel X, pixel Y, physical X, physical Y in
        /// that order. The public wrapper widens the PointF floats to double.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countCalibrationStringForTranslate", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr countCalibrationStringForTranslateDll(
		    double dPixX1,
		    double dPixY1,
		    double dPhyX1,
		    double dPhyY1,
		    double dPixX2,
		    double dPixY2,
		    double dPhyX2,
		    double dPhyY2,
		    double dPixX3,
		    double dPixY3,
		    double dPhyX3,
		    double dPhyY3);
        /// <summary>
        /// Writes the angle into a double and a flag into a 32-bit int through the two pointers.
        /// The wrapper turns any positive flag into true.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "getInfoFromCalibrationStringOfTranslate", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool  getInfoFromCalibrationStringOfTranslateDll(
            IntPtr szCalibrationString,
            IntPtr pfAngle,
            IntPtr pnSameCoordType
            );

        /// <summary>
        /// Fixed-camera case: the calibration string and one pixel point are enough, and two
        /// doubles come back through pdReturn.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPhysicalPosForTranslationFixedCCD", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool countPhysicalPosForTranslationFixedCCDDll(
            IntPtr szCalibrationString,
            double dPixX,
            double dPixY,
            IntPtr pdReturn);

        /// <summary>
        /// Moved-camera case: a physical position is passed after the pixel point. The wrapper
        /// fills it from its pcPhy argument.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPhysicalPosForTranslationMovedCCD", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool countPhysicalPosForTranslationMovedCCDDll(
            IntPtr szCalibrationString,
            double dPixX,
            double dPixY,
            double dPhyX,
            double dPhyY,
            IntPtr pdReturn);

        /// <summary>
        /// Takes the moved-camera arguments plus a second pixel point, dNewPixX and dNewPixY. It is
        /// reached through the five-argument countPhysicalPosForTranslationMovedCCD overload.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPhysicalPosForTranslationMovedCCDExt", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool countPhysicalPosForTranslationMovedCCDExtDll(
            IntPtr szCalibrationString,
            double dPixX,
            double dPixY,
            double dPhyX,
            double dPhyY,
            double dNewPixX,
            double dNewPixY,
            IntPtr pdReturn);


        /// <summary>
        /// Same per-pair layout as the translate-only export, but with four pairs instead of three.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countCalibrationStringForTranslateAndRotate", CallingConvention = CallingConvention.Cdecl)]
        //平移+旋转：标定，得到标定字符串
        protected static extern IntPtr countCalibrationStringForTranslateAndRotateDll(
		double dPix1X,
		double dPix1Y,
		double dPhy1X,
		double dPhy1Y,
		double dPix2X,
		double dPix2Y,
		double dPhy2X,
		double dPhy2Y,
		double dPix3X,
		double dPix3Y,
		double dPhy3X,
		double dPhy3Y,
		double dPix4X,
		double dPix4Y,
		double dPhy4X,
		double dPhy4Y);

        /// <summary>
        /// Same pointer layout as the translate-only info export: a double angle and a 32-bit int
        /// flag.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "getInfoFromCalibrationStringOfTranslateAndRotate", CallingConvention = CallingConvention.Cdecl)]
        //平移+旋转：从标定字符串获取标定角度和对应物理坐标原点和图像坐标原点是否同向
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool  getInfoFromCalibrationStringOfTranslateAndRotateDll(
            IntPtr szCalibrationString,
            IntPtr pfAngle,
            IntPtr pnSameCoordType
            );
        /// <summary>
        /// The physical point comes before the pixel point, followed by a double angle. Two doubles
        /// come back through pdReturn.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPhysicalPosForTranslateAndRotate", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool countPhysicalPosForTranslateAndRotateDll(
            IntPtr szCalibrationString,
            double dPhyX,
            double dPhyY,
            double dPixX,
            double dPixY,
            double dAngle,
            IntPtr pdReturn);

        /// <summary>
        /// Four pairs in the same per-pair order, followed by the image width and height.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countCalibrationStringForTranslateAndRotateMovedCCD", CallingConvention = CallingConvention.Cdecl)]
        //平移+旋转：标定，得到标定字符串
        protected static extern IntPtr countCalibrationStringForTranslateAndRotateMovedCCDDll(
        
		double dPixX1,
		double dPixY1,
		double dPhyX1,
		double dPhyY1,
		double dPixX2,
		double dPixY2,
		double dPhyX2,
		double dPhyY2,
		double dPixX3,
		double dPixY3,
		double dPhyX3,
		double dPhyY3,
        double dPixX4,
		double dPixY4,
		double dPhyX4,
		double dPhyY4,
        Int32 nWidth,
        Int32 nHeight);

        /// <summary>
        /// Reads the same double angle and int flag as the other two info exports, from a
        /// moved-camera calibration string.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "getInfoFromCalibrationStringOfTranslateAndRotateMovedCCD", CallingConvention = CallingConvention.Cdecl)]
        //平移+旋转：从标定字符串获取标定角度和对应物理坐标原点和图像坐标原点是否同向
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool  getInfoFromCalibrationStringOfTranslateAndRotateMovedCCDDll(
            IntPtr szCalibrationString,
            IntPtr pfAngle,
            IntPtr pnSameCoordType
            );
        /// <summary>
        /// Here the angle is a float and comes after pdReturn, unlike the fixed-camera rotate
        /// export, where a double angle comes before it. The public wrapper forwards its own fAngle
        /// into this last slot.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPhysicalPosForTranslateAndRotateMovedCCD", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool countPhysicalPosForTranslateAndRotateMovedCCDDll(
            IntPtr szCalibrationString,
            double dPhyX,
            double dPhyY,
            double dPixX,
            double dPixY,
            IntPtr pdReturn,float fAngle);



        //寻找亮小点
        [DllImport("CalibrationArithm.dll", EntryPoint = "getSmallPoints", CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32  getSmallPointsDll(IntPtr puchGray, Int32 nWidth, Int32 nHeight, Int32 nPointWidth, Int32 nThreshold, IntPtr pfBuff, Int32 nBuffLen);

        /// <summary>
        /// Returns the match result as a float and writes two ints, X then Y, through pnPosition.
        /// The wrappers back pnPosition with a two-element int array.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "findMark", CallingConvention = CallingConvention.Cdecl)]
        protected static extern float findMarkDll(IntPtr puchGray, Int32 nWidth, Int32 nHeight, IntPtr puchMark, Int32 nMarkWidth, Int32 nMarkHeight, Int32 nScaleAccDeg, Int32 nSampleAccDeg, IntPtr pnPosition, [MarshalAs(UnmanagedType.I1)] bool bUseSrcMask, [MarshalAs(UnmanagedType.I1)] bool bUseTmplMask);
        /// <summary>
        /// Adds pfAngle, through which the found angle is written. The wrapper passes the address
        /// of the caller's own ref float.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "findMarkWithSmallAngle", CallingConvention = CallingConvention.Cdecl)]
        protected static extern float findMarkWithSmallAngleDll(IntPtr puchGray, Int32 nWidth, Int32 nHeight, IntPtr puchMark, Int32 nMarkWidth, Int32 nMarkHeight, Int32 nScaleAccDeg, Int32 nSampleAccDeg, IntPtr pnPosition, [MarshalAs(UnmanagedType.I1)] bool bUseSrcMask, [MarshalAs(UnmanagedType.I1)] bool bUseTmplMask, IntPtr pfAngle);
        [DllImport("ntdll.dll")]
        protected static extern IntPtr memset(IntPtr _Dst, Int32 _Val, UInt32 _Size);
        [DllImport("ntdll.dll")]
        protected static extern IntPtr memcpy(IntPtr dest, IntPtr src, UInt32 _Size);

        /// <summary>
        /// Three pixel values go in and three physical values come out through ref doubles, which
        /// marshal as pointers to the caller's variables.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPhyPosition3D", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool countPhyPosition3DDll(IntPtr szCalibrationString, double dPixX, double dPixY, double dPixZ, ref double  pdPhyX, ref double pdPhyY, ref double pdPhyZ);
        #endregion

        #region 外部接口
        /// <summary>
        /// Holds a message from a failed call. Only some failure paths set it, and successful calls
        /// never clear it, so it can still show an older failure after a later call succeeds.
        /// </summary>
        public static string LastError { get; set; }
        /// <summary>
        /// Copies the text as ANSI; the native pointer is not freed here.
        /// </summary>
        static string getLastError() => Marshal.PtrToStringAnsi(getLastErrorDll());
        #region 基本操作
        /// <summary>
        /// Returns null for any format other than 24bpp RGB and leaves LastError untouched. The
        /// result is 8bpp indexed, the format that getSmallPoints, findMark and the QR methods
        /// require.
        /// </summary>
        public static Bitmap DIB2Gray(Bitmap pcBmp)
        {

            if (pcBmp.PixelFormat != PixelFormat.Format24bppRgb) return null;

            // The new bitmap has the same size as the source. GDI+ pads each of its rows to a
            // multiple of four bytes.
            Bitmap pcGray = new Bitmap(pcBmp.Width, pcBmp.Height, PixelFormat.Format8bppIndexed);
            // Both bitmaps stay locked for the whole conversion and are unlocked in reverse order
            // at the end.
            BitmapData bmpSrc = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            BitmapData bmpDst = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            IntPtr src = bmpSrc.Scan0;
            IntPtr dst = bmpDst.Scan0;

            // Compares the width with the width rounded up to four. For width 641, (644>>2)<<2
            // gives 644, so each output row has three pad bytes and the conversion goes through a
            // packed temporary. For width 640 the test is false and native code writes straight
            // into the bitmap.
            if(((pcBmp.Width+3)>>2<<2) != pcBmp.Width)
            {
                // The temporary buffer holds exactly one byte per pixel, width*height. It is freed
                // right after the pad-inserting copy has filled the bitmap.
                IntPtr dst2 = Marshal.AllocHGlobal(pcBmp.Width * pcBmp.Height);
                DIB2GrayDll(src, dst2, pcBmp.Width, pcBmp.Height);
                Gray2GrayAlignedDll(dst2, dst, pcBmp.Width, pcBmp.Height);
                Marshal.FreeHGlobal(dst2);
            }
            else
            {
                // With no padding, the locked output rows are already contiguous, so they serve
                // directly as the destination buffer.
                DIB2GrayDll(src, dst, pcBmp.Width, pcBmp.Height);
            }                
            pcGray.UnlockBits(bmpDst);
            pcBmp.UnlockBits(bmpSrc);
            return pcGray;

        }
        /// <summary>
        /// Returns an empty array and sets LastError for a null, zero-size or non-8-bit image.
        /// Otherwise it hands a packed view of the pixels and a large float buffer to native code,
        /// takes back a point count, and builds one PointF per counted point.
        /// </summary>
        public unsafe static PointF[] getSmallPoints(Bitmap pcGray,Int32 nPointWidth,Int32 nThreshold)
        {
            PointF[] pcPoints = new PointF[0];
            if (pcGray == null || pcGray.Width <= 0 || pcGray.Height <= 0 || pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {                
                LastError = "图片只支持8位灰度格式.";
                return pcPoints;
            }

            // The buffer holds interleaved X,Y pairs, so 1,000,000 floats fit at most 500,000
            // points. nbufsize passes the same length to native code.
            float[] afpoints = new float[1000000];
            int nbufsize = 1000000 ;
            BitmapData source = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);

            IntPtr scansrc = source.Scan0;
            // For an unaligned width, scansrc is switched to a freshly allocated packed copy. The
            // matching test at the end frees that copy only in this case, because Scan0 belongs to
            // the bitmap.
            if (((pcGray.Width + 3) >> 2 << 2) != pcGray.Width)
            {
                scansrc = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                GrayAligned2GrayDll(source.Scan0, scansrc, pcGray.Width, pcGray.Height);
            }
            int nptNum = 0;
            // fixed pins the array, so the garbage collector cannot move it while native code
            // writes into it.
            fixed (float* pfbuff = &afpoints[0])
            {
                IntPtr pfIpbuff = new IntPtr(pfbuff);
                nptNum = getSmallPointsDll(scansrc, pcGray.Width, pcGray.Height, nPointWidth, nThreshold, pfIpbuff, nbufsize);


            }
            // Point i is read from floats 2i and 2i+1. A count of 3, for example, reads floats 0
            // through 5. A count of 0 yields an empty array.
            pcPoints = new PointF[nptNum];
            for (int i = 0; i < nptNum; i++)
            {
                pcPoints[i].X = afpoints[i * 2];
                pcPoints[i].Y = afpoints[i * 2 + 1];
            }
            
            // This repeats the allocation test so that FreeHGlobal only ever receives memory from
            // AllocHGlobal and never the bitmap's own Scan0.
            if (((pcGray.Width + 3) >> 2 << 2) != pcGray.Width)
            {
                Marshal.FreeHGlobal(scansrc);
            }
            pcGray.UnlockBits(source);
            return pcPoints;
        }
        #endregion

        #region 矫正
        //计算矫正映射矩阵
        public static bool countRectifyMatrix(string strFormatedString,IntPtr pfMatrix2f,Int32 nWidth,Int32 nHeight,Int32 nGridSize = 0)
        {
            // The ANSI copy lives only for this call. On failure the native error text is copied
            // into LastError before the copy is freed. pfMatrix2f is allocated and owned by the
            // caller.
            IntPtr pchString = Marshal.StringToHGlobalAnsi(strFormatedString);
            bool bRes = countRectifyMatrixDll(pchString,pfMatrix2f,nWidth,nHeight,nGridSize);
            if(!bRes)
                LastError = getLastError(); 
            Marshal.FreeHGlobal(pchString);
            return bRes;
        }

        //通过上面的函数计算出来的矩阵，再调用如下函数进行矫正，即可实现整图矫正,灰度图
        public static void correctFromMtxGray8(IntPtr puchGray, IntPtr puchDstGray, IntPtr pfCorrectMatrix, Int32 nWidth, Int32 nHeight,bool bUseCuda)
        {
            // Pure pass-through: both image buffers and the matrix are owned by the caller, and
            // bUseCuda is forwarded unchanged.
            correctFromMtxGray8Dll(puchGray,puchDstGray,pfCorrectMatrix,nWidth,nHeight,bUseCuda);
        }

        //如果只需要变换某一个点的位置，不需要矫正整图
        //输入输出都是像素坐标
        public static void transPosFromMatrix(IntPtr pfCorrectMatrix, Int32 nWidth, Int32 nHeight, ref float fPosX, ref float fPosY)
        {
            // Native code needs raw addresses, but taking one from a ref parameter would need a
            // fixed block. The values are copied into locals, whose addresses can be taken
            // directly, and the adjusted values are copied back afterwards.
            float fx = fPosX;
            float fy = fPosY;
            unsafe
            {
                transPosFromMatrixDll(pfCorrectMatrix, nWidth, nHeight, new IntPtr(&fx), new IntPtr(&fy));
            }            
            fPosX = fx;
            fPosY = fy;
        }
        #endregion

        #region 模板匹配
        /// <summary>
        /// Returns -1 and sets LastError when either bitmap is not 8-bit gray; fPosX and fPosY are
        /// then left unchanged. Otherwise it returns the native float result. Each image is
        /// repacked on its own width test, so a 641-wide source with a 64-wide mark repacks only
        /// the source.
        /// </summary>
        public unsafe static float findMark(Bitmap pcGray, Bitmap pcMark, Int32 nScaleAccDeg, Int32 nSampleAcc, ref float fPosX, ref float fPosY,bool bUseSrcMask,bool bUseTmplMask)
        {
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "Src bitmap must be 8 bit gray.";
                return -1.0f;
            }
            if (pcMark.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "Mark bitmap must be 8 bit gray.";
                return -1.0f;
            }
            BitmapData scansrc = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            IntPtr src = scansrc.Scan0;
            if (((pcGray.Width + 3) >> 2 << 2) != pcGray.Width)
            {
                src = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                GrayAligned2GrayDll(scansrc.Scan0, src, pcGray.Width, pcGray.Height);
            }
            // The mark is locked separately from the source and gets its own packed copy when its
            // width needs one.
            BitmapData scanobj = pcMark.LockBits(new Rectangle(0, 0, pcMark.Width, pcMark.Height), ImageLockMode.ReadWrite, pcMark.PixelFormat);
            IntPtr obj = scanobj.Scan0;
            if (((pcMark.Width + 3) >> 2 << 2) != pcMark.Width)
            {
                obj = Marshal.AllocHGlobal(pcMark.Width * pcMark.Height);
                GrayAligned2GrayDll(scanobj.Scan0, obj, pcMark.Width, pcMark.Height);
            }
            float  nFit = 0;
            int[] pnpos;
            int[] pn = { 0, 0 };
            pnpos = pn;
            // The two-int array stays pinned while native code writes X at index 0 and Y at index
            // 1. Those ints are then widened into the float ref parameters.
            fixed(int* pippos  = &pnpos[0])
            {
                IntPtr pipos = new IntPtr(pippos);
                nFit = findMarkDll(src, pcGray.Width, pcGray.Height, obj, pcMark.Width, pcMark.Height, nScaleAccDeg, nSampleAcc, pipos, bUseSrcMask, bUseTmplMask);
                fPosX = pnpos[0];
                fPosY = pnpos[1];
            }

            // Each packed copy is freed on its own width test, and its bitmap is unlocked
            // afterwards, so neither pointer is released while still in use.
            if (((pcGray.Width + 3) >> 2 << 2) != pcGray.Width)
            {
                Marshal.FreeHGlobal(src);
            }
            pcGray.UnlockBits(scansrc);
            if (((pcMark.Width + 3) >> 2 << 2) != pcMark.Width)
            {
                Marshal.FreeHGlobal(obj);
            }
            pcMark.UnlockBits(scanobj);
            return nFit;
        }
        /// <summary>
        /// Follows the same flow as findMark but also returns an angle. The native side receives a
        /// pointer to the caller's fAngle variable itself and overwrites it in place. On a format
        /// error, fAngle, fPosX and fPosY are all left as passed.
        /// </summary>
        public unsafe static float findMarkWithSmallAngle(Bitmap pcGray, Bitmap pcMark, Int32 nScaleAccDeg, Int32 nSampleAcc, ref float fPosX, ref float fPosY, bool bUseSrcMask, bool bUseTmplMask, ref float fAngle)
        {
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "Src bitmap must be 8 bit gray.";
                return -1.0f;
            }
            if (pcMark.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "Mark bitmap must be 8 bit gray.";
                return -1.0f;
            }
            BitmapData scansrc = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            IntPtr src = scansrc.Scan0;
            if (((pcGray.Width + 3) >> 2 << 2) != pcGray.Width)
            {
                src = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                GrayAligned2GrayDll(scansrc.Scan0, src, pcGray.Width, pcGray.Height);
            }
            BitmapData scanobj = pcMark.LockBits(new Rectangle(0, 0, pcMark.Width, pcMark.Height), ImageLockMode.ReadWrite, pcMark.PixelFormat);
            IntPtr obj = scanobj.Scan0;
            if (((pcMark.Width + 3) >> 2 << 2) != pcMark.Width)
            {
                obj = Marshal.AllocHGlobal(pcMark.Width * pcMark.Height);
                GrayAligned2GrayDll(scanobj.Scan0, obj, pcMark.Width, pcMark.Height);
            }
            float nFit = 0;
            int[] pnpos;
            int[] pn = { 0, 0 };
            pnpos = pn;

            // Nested fixed blocks keep both the caller's float and the position array pinned for
            // the single native call.
            fixed (float*pfangle = &fAngle)
            {
                fixed (int* pippos = &pnpos[0])
                {
                    IntPtr pipos = new IntPtr(pippos);
                    IntPtr pfip = new IntPtr(pfangle);
                    nFit = findMarkWithSmallAngleDll(src, pcGray.Width, pcGray.Height, obj, pcMark.Width, pcMark.Height, nScaleAccDeg, nSampleAcc, pipos, bUseSrcMask, bUseTmplMask, pfip);
                    fPosX = pnpos[0];
                    fPosY = pnpos[1];
                }
            }
           

            if (((pcGray.Width + 3) >> 2 << 2) != pcGray.Width)
            {
                Marshal.FreeHGlobal(src);
            }
            pcGray.UnlockBits(scansrc);
            if (((pcMark.Width + 3) >> 2 << 2) != pcMark.Width)
            {
                Marshal.FreeHGlobal(obj);
            }
            pcMark.UnlockBits(scanobj);
            return nFit;
        }
        #endregion

        #region Merged/Double CCD

        //合并模式
        public static string countCalibrationStringForMergedCCD(Double phyAX, Double phyAY, Double phyBX, Double phyBY, Double phyCX, Double phyCY,
            Double pixAX, Double pixAY, Double pixBX, Double pixBY, Double pixCX, Double pixCY,
            Double phyDX, Double phyDY, Double phyEX, Double phyEY, Double phyFX, Double phyFY,
            Double pixDX, Double pixDY, Double pixEX, Double pixEY, Double pixFX, Double pixFY)
        {
            // The two groups go out in the order physical A-B-C, pixel A-B-C, physical D-E-F,
            // pixel D-E-F, matching the parameter order of the export.
            IntPtr pIntPtr = countCalibrationStringForMergedCCDDll(phyAX, phyAY, phyBX, phyBY, phyCX, phyCY, pixAX, pixAY, pixBX, pixBY, pixCX, pixCY,
                phyDX, phyDY, phyEX, phyEY, phyFX, phyFY,
                pixDX, pixDY, pixEX, pixEY, pixFX, pixFY);
            // Only the text is copied; the native pointer is not freed here. A null pointer from
            // native code yields a null string.
            string CalibrationString = Marshal.PtrToStringAnsi(pIntPtr);
            return CalibrationString;

        }
        //通过标定字符串计算物理坐标-merged模式
        public unsafe static bool countPosForMergedCCD(string szCalibrationString, ref Double dX, ref Double dY)
        {
            // dX and dY carry the input point in and the computed point out. They are overwritten
            // even on failure, with whatever the result array then holds, which starts at 0,0.
            // LastError gets a fixed message, not the native error text.
            bool  bRes = false;
            Double[] pfRes ={ 0.0, 0.0 };
            fixed (Double* pfdreturn = &pfRes[0])
            {
                // The ANSI copy is created and freed inside the fixed block, so both the copy and
                // the pinned result array exist only around the one call.
                IntPtr pCalibrationString = Marshal.StringToHGlobalAnsi(szCalibrationString);
                bRes = countPosForMergedCCDDll(pCalibrationString, dX, dY, new IntPtr(pfdreturn));
                Marshal.FreeHGlobal(pCalibrationString);
                dX = pfRes[0];
                dY = pfRes[1];
            }
            if(!bRes)
            {
                LastError = "计算位置失败(联合标定).";
            }
            return bRes;

        }
        /// <summary>
        /// Same shape as countPosForMergedCCD but calls the physical-position export. The same
        /// overwrite-on-failure and message rules apply.
        /// </summary>
        public unsafe static bool countPhyPosForMergedCCD(string szCalibrationString, ref double dX,ref double dY)
        {
            bool  bRes = false;
            Double[] pfRes = { 0.0, 0.0 };
            fixed(Double* pfdreturn= &pfRes[0])
            {
                IntPtr pCalibrationString = Marshal.StringToHGlobalAnsi(szCalibrationString);
                bRes = countPhyPosForMergedCCDDll(pCalibrationString, dX, dY, new IntPtr(pfdreturn));
                Marshal.FreeHGlobal(pCalibrationString);
                dX = pfRes[0];
                dY = pfRes[1];
            }
            if(!bRes)
            {
                LastError = "计算位置失败(联合标定).";
            }
            return bRes;
        }
        /// <summary>
        /// Pixel X, Y, Z go in and physical X, Y, Z come out. The locals start at zero and are
        /// passed by ref, so the out values are assigned even when the call fails. On failure,
        /// LastError blames the calibration string format.
        /// </summary>
        public static Boolean countPhyPosition3D(string strCalibrationString, Double dPixX, Double dPixY, Double dPixZ, out Double pdPhyX, out Double pdPhyY, out Double pdPhyZ)
        {
            bool bRes = false;
            Double dPhyX = 0.0;
            Double dPhyY = 0.0;
            Double dPhyZ = 0.0;
            IntPtr pCalibrationString = Marshal.StringToHGlobalAnsi(strCalibrationString);
            bRes = countPhyPosition3DDll(pCalibrationString, dPixX, dPixY, dPixZ, ref dPhyX, ref dPhyY, ref dPhyZ);
            Marshal.FreeHGlobal(pCalibrationString);
            if (!bRes)
            {
                LastError = "计算位置失败(标定字符串格式错误).";
            }
            pdPhyX = dPhyX;
            pdPhyY = dPhyY;
            pdPhyZ = dPhyZ;
            return bRes;
        }
        public static bool countMapForMergedCCD(string szCalibrationString,IntPtr pfMap,Int32 nWidth,Int32 nHeight)
        {
            bool bRes = false;
            IntPtr pCalibrationString = Marshal.StringToHGlobalAnsi(szCalibrationString);
            // The string argument is already converted, so this call binds to the IntPtr extern of
            // the same name. The map buffer is allocated by the caller and filled in place.
            bRes = countMapForMergedCCD(pCalibrationString, pfMap, nWidth, nHeight);
            Marshal.FreeHGlobal(pCalibrationString);
            if(!bRes)
            {
                LastError = "计算影射失败(联合标定).";
            }
            return bRes;
        }
        #endregion

        //X投影矫正
        public static unsafe  bool ProjectCorrect(PointF[] acPoints, float fHWRatio, ref PointF cRt)
        {
            // Only the first four points are read, so acPoints needs at least four elements. The
            // two-float buffer is seeded with cRt, and cRt is updated only on success, so a failed
            // call leaves it as passed.
            float[] aRt = { cRt.X, cRt.Y };
            bool bRes = false;
            fixed (float* apdReturn = &aRt[0])
            {
                bRes = ProjectCorrectDll(acPoints[0].X, acPoints[0].Y,
                acPoints[1].X, acPoints[1].Y,
                acPoints[2].X, acPoints[2].Y,
                acPoints[3].X, acPoints[3].Y, fHWRatio, new IntPtr(apdReturn));
            }

            if (bRes)
            {
                cRt.X = aRt[0];
                cRt.Y = aRt[1];
            }
            return bRes;
        }
        
        //根据高度差，重定位中心
        public static unsafe PointF repositionWithDiffHeight(Double fDisA, Double fDisB, Int32 nWidth, Int32 nHeight, float fPixX, float fPixY)
        {
            // Double locals on the stack are already fixed, so their addresses go straight to
            // native code, which adjusts them in place. The results are then narrowed to float.
            Double fx = fPixX;
            Double fy = fPixY;
            repositionWithDiffHeightDll(fDisA, fDisB, nWidth, nHeight, new IntPtr(&fx), new IntPtr(&fy));
            return new PointF() { X = (float)fx, Y = (float)fy };

        }

        //扫码
        public unsafe static Int32 countPosWithQR(Bitmap pcGray, ref PointF[] acPhyCoords, ref PointF[] acPixCoords, Int32 nDenoise, bool bSingle)
        {
            // On a non-8-bit image, shows a MessageBox and returns 0 without touching either
            // array. Otherwise it repacks the image if needed, collects up to 1000 codes, rebuilds
            // both arrays at the found length, and sorts them together by physical position.
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                MessageBox.Show("图片不是8位灰度图片,位置:MatchArithm.countPosWithQR");
                return 0;
            }
            BitmapData src = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            IntPtr psrc = src.Scan0;

            // This version tests for padding by comparing Stride with Width. GDI+ gives an 8-bit
            // bitmap a stride equal to the width rounded up to four, so this agrees with the shift
            // test used elsewhere.
            if (src.Stride != src.Width)
            {
                psrc = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                GrayAligned2GrayDll(src.Scan0, psrc, pcGray.Width, pcGray.Height);
            }
            // 2000 floats hold 1000 interleaved pairs, which matches the 1000 passed to native
            // code as the maximum.
            float[] afPhyCoords = new float[2000];
            float[] afPixCoords = new float[2000];
            Int32 nCodeNum = 0;
            fixed (float* pfpc = &afPhyCoords[0])
            {
                fixed (float* pfxc = &afPixCoords[0])
                {
                    nCodeNum = countPosWithQRDll(psrc, pcGray.Width, pcGray.Height, new IntPtr(pfpc), new IntPtr(pfxc), 1000, nDenoise, bSingle);
                }
            }
            if (src.Stride != src.Width)
            {
                Marshal.FreeHGlobal(psrc);
            }
            pcGray.UnlockBits(src);
            // The caller's arrays are replaced with new ones of length nCodeNum. Index i in both
            // arrays describes the same code.
            acPhyCoords = new PointF[nCodeNum];
            acPixCoords = new PointF[nCodeNum];
            for (var i = 0; i < nCodeNum; i++)
            {
                acPhyCoords[i].X = afPhyCoords[2 * i];
                acPhyCoords[i].Y = afPhyCoords[2 * i + 1];
                acPixCoords[i].X = afPixCoords[2 * i];
                acPixCoords[i].Y = afPixCoords[2 * i + 1];
            }
            // Exchange sort on the key Y*10000+X: whenever a later element has a smaller key, it
            // swaps into slot i and becomes the new minimum. For physical points (5,0) and (3,1)
            // the keys are 5 and 10003, so (5,0) comes first. This puts rows by Y and then X, as
            // long as X differences stay smaller than 10000 times the Y differences.
            for (var i = 0; i < acPhyCoords.Length; i++)
            {
                double dtmp = acPhyCoords[i].Y * 10000 + acPhyCoords[i].X;
                for (var j = i + 1; j < acPhyCoords.Length; j++)
                {
                    double dtmp2 = acPhyCoords[j].Y * 10000 + acPhyCoords[j].X;
                    if (dtmp2 < dtmp)
                    {
                        dtmp = dtmp2;
                        PointF ptmp;
                        ptmp = acPhyCoords[j];
                        acPhyCoords[j] = acPhyCoords[i];
                        acPhyCoords[i] = ptmp;

                        // The pixel array is swapped at the same indices, so each pixel point
                        // stays paired with its physical point.
                        ptmp = acPixCoords[j];
                        acPixCoords[j] = acPixCoords[i];
                        acPixCoords[i] = ptmp;
                    }
                }
            }
            return nCodeNum;
        }
        /// <summary>
        /// Identical to countPosWithQR except for the export it calls: same format check, buffer
        /// sizes, output arrays and sort.
        /// </summary>
        public unsafe static Int32 countPosWithQRFast(Bitmap pcGray, ref PointF[] acPhyCoords, ref PointF[] acPixCoords, Int32 nDenoise, bool bSingle)
        {
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                MessageBox.Show("图片不是8位灰度图片,位置:CalibrationArithmCaller.countPosWithQRFast");
                return 0;
            }
            BitmapData src = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            IntPtr psrc = src.Scan0;

            // Stride differs from Width only when rows carry pad bytes, and only then is the
            // packed copy allocated and later freed.
            if (src.Stride != src.Width)
            {
                psrc = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                GrayAligned2GrayDll(src.Scan0, psrc, pcGray.Width, pcGray.Height);
            }
            float[] afPhyCoords = new float[2000];
            float[] afPixCoords = new float[2000];
            Int32 nCodeNum = 0;
            fixed (float* pfpc = &afPhyCoords[0])
            {
                fixed (float* pfxc = &afPixCoords[0])
                {
                    nCodeNum = countPosWithQRFastDll(psrc, pcGray.Width, pcGray.Height, new IntPtr(pfpc), new IntPtr(pfxc), 1000, nDenoise, bSingle);
                }
            }
            if (src.Stride != src.Width)
            {
                Marshal.FreeHGlobal(psrc);
            }
            pcGray.UnlockBits(src);
            acPhyCoords = new PointF[nCodeNum];
            acPixCoords = new PointF[nCodeNum];
            for (var i = 0; i < nCodeNum; i++)
            {
                acPhyCoords[i].X = afPhyCoords[2 * i];
                acPhyCoords[i].Y = afPhyCoords[2 * i + 1];
                acPixCoords[i].X = afPixCoords[2 * i];
                acPixCoords[i].Y = afPixCoords[2 * i + 1];
            }
            // Uses the same key and paired swaps as countPosWithQR, so results from both methods
            // come out in the same order.
            for (var i = 0; i < acPhyCoords.Length; i++)
            {
                double dtmp = acPhyCoords[i].Y * 10000 + acPhyCoords[i].X;
                for (var j = i + 1; j < acPhyCoords.Length; j++)
                {
                    double dtmp2 = acPhyCoords[j].Y * 10000 + acPhyCoords[j].X;
                    if (dtmp2 < dtmp)
                    {
                        dtmp = dtmp2;
                        PointF ptmp;
                        ptmp = acPhyCoords[j];
                        acPhyCoords[j] = acPhyCoords[i];
                        acPhyCoords[i] = ptmp;

                        ptmp = acPixCoords[j];
                        acPixCoords[j] = acPixCoords[i];
                        acPixCoords[i] = ptmp;
                    }
                }
            }
            return nCodeNum;
        }

        /// <summary>
        /// Identical to countPosWithQR except for the export it calls: same format check, buffer
        /// sizes, output arrays and sort.
        /// </summary>
        public unsafe static Int32 countPosWithQRFastest(Bitmap pcGray, ref PointF[] acPhyCoords, ref PointF[] acPixCoords, Int32 nDenoise, bool bSingle)
        {
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                MessageBox.Show("图片不是8位灰度图片,位置:CalibrationArithmCaller.countPosWithQRFastest");
                return 0;
            }
            BitmapData src = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            IntPtr psrc = src.Scan0;

            if (src.Stride != src.Width)
            {
                psrc = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                GrayAligned2GrayDll(src.Scan0, psrc, pcGray.Width, pcGray.Height);
            }
            float[] afPhyCoords = new float[2000];
            float[] afPixCoords = new float[2000];
            Int32 nCodeNum = 0;
            fixed (float* pfpc = &afPhyCoords[0])
            {
                fixed (float* pfxc = &afPixCoords[0])
                {
                    nCodeNum = countPosWithQRFastestDll(psrc, pcGray.Width, pcGray.Height, new IntPtr(pfpc), new IntPtr(pfxc), 1000, nDenoise, bSingle);
                }
            }
            if (src.Stride != src.Width)
            {
                Marshal.FreeHGlobal(psrc);
            }
            pcGray.UnlockBits(src);
            acPhyCoords = new PointF[nCodeNum];
            acPixCoords = new PointF[nCodeNum];
            for (var i = 0; i < nCodeNum; i++)
            {
                acPhyCoords[i].X = afPhyCoords[2 * i];
                acPhyCoords[i].Y = afPhyCoords[2 * i + 1];
                acPixCoords[i].X = afPixCoords[2 * i];
                acPixCoords[i].Y = afPixCoords[2 * i + 1];
            }
            // Uses the same Y*10000+X key with paired swaps of the physical and pixel arrays.
            for (var i = 0; i < acPhyCoords.Length; i++)
            {
                double dtmp = acPhyCoords[i].Y * 10000 + acPhyCoords[i].X;
                for (var j = i + 1; j < acPhyCoords.Length; j++)
                {
                    double dtmp2 = acPhyCoords[j].Y * 10000 + acPhyCoords[j].X;
                    if (dtmp2 < dtmp)
                    {
                        dtmp = dtmp2;
                        PointF ptmp;
                        ptmp = acPhyCoords[j];
                        acPhyCoords[j] = acPhyCoords[i];
                        acPhyCoords[i] = ptmp;

                        ptmp = acPixCoords[j];
                        acPixCoords[j] = acPixCoords[i];
                        acPixCoords[i] = ptmp;
                    }
                }
            }
            return nCodeNum;
        }
        /// <summary>
        /// On a non-8-bit image, shows a MessageBox and returns an empty string. Otherwise a native
        /// buffer receives the decoded text, which is read up to its first null byte. That buffer
        /// is freed before the packed copy and the bitmap lock are released.
        /// </summary>
        public unsafe static string scanQR(Bitmap pcGray, Boolean bFast, bool bSingle)
        {
            string szQRContent = "";
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                MessageBox.Show("图片不是8位灰度图片,位置:MatchArithm.scanQR");
                return szQRContent;
            }
            BitmapData src = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            IntPtr psrc = src.Scan0;

            if (src.Stride != src.Width)
            {
                psrc = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                GrayAligned2GrayDll(src.Scan0, psrc, pcGray.Width, pcGray.Height);
            }
            // 1024*10 is 10,240 bytes, and the same length is passed so native code knows the
            // limit.
            IntPtr pszQR = Marshal.AllocHGlobal(1024 * 10);
            scanQRDll(psrc, pcGray.Width, pcGray.Height, bFast, bSingle, pszQR, 1024 * 10);
            szQRContent = Marshal.PtrToStringAnsi(pszQR);
            Marshal.FreeHGlobal(pszQR);
            if (src.Stride != src.Width)
            {
                Marshal.FreeHGlobal(psrc);
            }
            pcGray.UnlockBits(src);
            return szQRContent;
        }
        /// <summary>
        /// Follows scanQR step for step, including the 10,240-byte text buffer, but calls the DPM
        /// export.
        /// </summary>
        public unsafe static string scanDPM(Bitmap pcGray, Boolean bFast, bool bSingle)
        {
            string szQRContent = "";
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                MessageBox.Show("图片不是8位灰度图片,位置:MatchArithm.scanQR");
                return szQRContent;
            }
            BitmapData src = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            IntPtr psrc = src.Scan0;

            if (src.Stride != src.Width)
            {
                psrc = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                GrayAligned2GrayDll(src.Scan0, psrc, pcGray.Width, pcGray.Height);
            }
            // The text buffer is freed before the image copy, and the bitmap is unlocked last.
            IntPtr pszQR = Marshal.AllocHGlobal(1024 * 10);
            scanDPMDll(psrc, pcGray.Width, pcGray.Height, bFast, bSingle, pszQR, 1024 * 10);
            szQRContent = Marshal.PtrToStringAnsi(pszQR);
            Marshal.FreeHGlobal(pszQR);

            if (src.Stride != src.Width)
            {
                Marshal.FreeHGlobal(psrc);
            }
            pcGray.UnlockBits(src);
            return szQRContent;
        }

        //计算定标表达式
        public static string countCalibrationStringForTranslate(
            PointF pcPix1,
            PointF pcPhy1,
            PointF pcPix2,
            PointF pcPhy2,
            PointF pcPix3,
            PointF pcPhy3)
        {
            // Each of the three pairs goes out as pixel X, pixel Y, physical X, physical Y, with
            // each float widened to double.
            IntPtr pIntPtr = countCalibrationStringForTranslateDll(
                pcPix1.X,
                pcPix1.Y,
                pcPhy1.X,
                pcPhy1.Y,
                pcPix2.X,
                pcPix2.Y,
                pcPhy2.X,
                pcPhy2.Y,
                pcPix3.X,
                pcPix3.Y,
                pcPhy3.X,
                pcPhy3.Y);
            // Copies the returned ANSI text. The native pointer is not freed here, and a null
            // pointer gives a null string.
            string CalibrationString = Marshal.PtrToStringAnsi(pIntPtr);
            return CalibrationString;

        }
        //通过标定字符串计算物理坐标-固定照相机
        public unsafe static bool countPhysicalPosForTranslationFixedCCD(
            string strCalibrationString,
            PointF pcPix,
            ref PointF pcReturn)
        {
            // pcReturn is written even when bRes is false. It then holds whatever the
            // zero-initialised array contains after the call. No LastError is set on this path,
            // and the result is narrowed from double to float.
            IntPtr pCalibrationString = Marshal.StringToHGlobalAnsi(strCalibrationString);
            double[] adReturn = new double[2];
            bool bRes = false;
            fixed (double* pdReturn = &adReturn[0])
            {
                bRes = countPhysicalPosForTranslationFixedCCDDll(
                    pCalibrationString,
                    pcPix.X,
                    pcPix.Y,
                    new IntPtr(pdReturn));
            }

            pcReturn.X = (float)adReturn[0];
            pcReturn.Y = (float)adReturn[1];
            Marshal.FreeHGlobal(pCalibrationString);
            return bRes;
        }
        public unsafe static bool countPhysicalPosForTranslationMovedCCD(
            string strCalibrationString,
            PointF pcPix,
            PointF pcPhy,
            ref PointF pcReturn)
        {
            // Same pattern as the fixed-camera method, with the physical position pcPhy passed
            // after the pixel point. The result is likewise written even when the call fails.
            IntPtr pCalibrationString = Marshal.StringToHGlobalAnsi(strCalibrationString);
            Double[] fReturn = new double[2];
            bool bRes = false;
            fixed (Double* pdReturn = &fReturn[0])
            {
                bRes = countPhysicalPosForTranslationMovedCCDDll(
                    pCalibrationString,
                    pcPix.X,
                    pcPix.Y,
                    pcPhy.X,
                    pcPhy.Y,
                    new IntPtr(pdReturn));
            }

            pcReturn.X = (float)fReturn[0];
            pcReturn.Y = (float)fReturn[1];
            Marshal.FreeHGlobal(pCalibrationString);
            return bRes;
        }

        /// <summary>
        /// The extra pcNewPix argument selects this overload, which routes to the Ext export.
        /// Otherwise it follows the same pattern, writing the result regardless of bRes.
        /// </summary>
        public unsafe static bool countPhysicalPosForTranslationMovedCCD(
            string strCalibrationString,
            PointF pcPix,
            PointF pcPhy,
            PointF pcNewPix,
            ref PointF pcReturn)
        {
            IntPtr pCalibrationString = Marshal.StringToHGlobalAnsi(strCalibrationString);
            Double[] fReturn = new double[2];
            bool bRes = false;
            fixed (Double* pdReturn = &fReturn[0])
            {
                bRes = countPhysicalPosForTranslationMovedCCDExtDll(
                    pCalibrationString,
                    pcPix.X,
                    pcPix.Y,
                    pcPhy.X,
                    pcPhy.Y,
                    pcNewPix.X,
                    pcNewPix.Y,
                    new IntPtr(pdReturn));
            }

            pcReturn.X = (float)fReturn[0];
            pcReturn.Y = (float)fReturn[1];
            Marshal.FreeHGlobal(pCalibrationString);
            return bRes;
        }



        //平移+旋转：标定，得到标定字符串
        public  static string countCalibrationStringForTranslateAndRotate(
            PointF dPix1,
            PointF dPhy1,
            PointF dPix2,
            PointF dPhy2,
            PointF dPix3,
            PointF dPhy3,
            PointF dPix4,
            PointF dPhy4)
        {
            // Four pairs in the same per-pair order: pixel X, pixel Y, physical X, physical Y.
            IntPtr pIntPtr = countCalibrationStringForTranslateAndRotateDll(
                dPix1.X, dPix1.Y, dPhy1.X, dPhy1.Y,
                dPix2.X, dPix2.Y, dPhy2.X, dPhy2.Y,
                dPix3.X, dPix3.Y, dPhy3.X, dPhy3.Y,
                dPix4.X, dPix4.Y, dPhy4.X, dPhy4.Y);
            string CalibrationString = Marshal.PtrToStringAnsi(pIntPtr);
            return CalibrationString;

        }
        //平移+旋转：通过计算物理坐标，计算图像坐标
        public unsafe static bool countPhysicalPosForTranslateAndRotate(
            string strCalibrationString,
            PointF dPhy,
            PointF dPix,
            double dAngle,
            ref PointF pcReturn)
        {
            // The arguments go out physical first, then pixel, then the angle, matching the
            // export. The two returned doubles are narrowed to float and written even when the
            // call fails.
            IntPtr pCalibrationString = Marshal.StringToHGlobalAnsi(strCalibrationString);
            Double[] adReturn = new double[2];
            bool bRes = false;
            fixed (double* pdReturn = &adReturn[0])
            {
                bRes = countPhysicalPosForTranslateAndRotateDll(
                pCalibrationString,
                dPhy.X,
                dPhy.Y,
                dPix.X,
                dPix.Y,
                dAngle,
                new IntPtr(pdReturn));
            }            

            pcReturn.X = (float)adReturn[0];
            pcReturn.Y = (float)adReturn[1];
            Marshal.FreeHGlobal(pCalibrationString);
            return bRes;
        }
        //平移+旋转-图像移动：标定，得到标定字符串
        public static string countCalibrationStringForTranslateAndRotateMovedCCD(
            PointF dPix1,
            PointF dPhy1,
            PointF dPix2,
            PointF dPhy2,
            PointF dPix3,
            PointF dPhy3,
            PointF dPix4,
            PointF dPhy4,
            Int32 nWidth,
            Int32 nHeight)
        {
            // The image width and height follow the four pairs, as in the export signature.
            IntPtr pIntPtr = countCalibrationStringForTranslateAndRotateMovedCCDDll(
                dPix1.X, dPix1.Y, dPhy1.X, dPhy1.Y,
                dPix2.X, dPix2.Y, dPhy2.X, dPhy2.Y,
                dPix3.X, dPix3.Y, dPhy3.X, dPhy3.Y,
                dPix4.X, dPix4.Y, dPhy4.X, dPhy4.Y,
                nWidth, nHeight);
            string CalibrationString = Marshal.PtrToStringAnsi(pIntPtr);
            return CalibrationString;

        }
        //平移+旋转-图像移动：通过计算物理坐标，计算新图像坐标
        public unsafe static bool countPhysicalPosForTranslateAndRotateMovedCCD(
            string strCalibrationString,
            PointF dPhy,
            Single fAngle,
            PointF dPix,
            ref PointF pcReturn)
        {
            // The public signature puts fAngle second, but it is forwarded last, after the result
            // pointer, to match the export. The result is written even on failure.
            IntPtr pCalibrationString = Marshal.StringToHGlobalAnsi(strCalibrationString);
            Double[] adReturn = new double[2];
            bool bRes = false;
            fixed (double* pdReturn = &adReturn[0])
            {
                bRes = countPhysicalPosForTranslateAndRotateMovedCCDDll(
                    pCalibrationString,
                    dPhy.X,
                    dPhy.Y,
                    dPix.X,
                    dPix.Y,
                    new IntPtr(pdReturn),fAngle);
            }

            pcReturn.X = (float)adReturn[0];
            pcReturn.Y = (float)adReturn[1];
            Marshal.FreeHGlobal(pCalibrationString);
            return bRes;
        }
        //平移+旋转：从标定字符串获取标定角度和对应物理坐标原点和图像坐标原点是否同向
        public unsafe static bool getInfoFromCalibrationStringOfTranslateAndRotate(
            string strCalibrationString,
            ref Double fAngle,
            ref bool bSameCoordType)
        {
            // Passes the addresses of stack locals for the angle and the flag. Both ref outputs
            // are assigned whether or not bRes is true.
            IntPtr pCalibrationString = Marshal.StringToHGlobalAnsi(strCalibrationString);
            double fAg = 0.0;
            Int32 nsct = 0;
            bool bRes = false;

            bRes = getInfoFromCalibrationStringOfTranslateAndRotateDll(
                pCalibrationString,
                new IntPtr(&fAg),
                new IntPtr(&nsct));

            fAngle = fAg;
            // The flag crosses as a 32-bit int, so it becomes a bool here: 1 or 2 gives true,
            // while 0 or -1 gives false.
            if (nsct > 0)
            {
                bSameCoordType = true;
            }
            else
            {
                bSameCoordType = false;
            }

            Marshal.FreeHGlobal(pCalibrationString);
            return bRes;
        }
        //平移+旋转-图像移动：从标定字符串获取标定角度和对应物理坐标原点和图像坐标原点是否同向
        public unsafe static bool getInfoFromCalibrationStringOfTranslateAndRotateMovedCCD(
            string strCalibrationString,
            ref Double fAngle,
            ref bool bSameCoordType)
        {
            // Same conversion as getInfoFromCalibrationStringOfTranslateAndRotate, but against the
            // moved-camera export and its calibration strings.
            IntPtr pCalibrationString = Marshal.StringToHGlobalAnsi(strCalibrationString);
            double fAg = 0.0;
            Int32 nsct = 0;
            bool bRes = false;

            bRes = getInfoFromCalibrationStringOfTranslateAndRotateMovedCCDDll(
                pCalibrationString,
                new IntPtr(&fAg),
                new IntPtr(&nsct));

            // The angle is copied out as a double, and any positive flag again maps to true.
            fAngle = fAg;
            if (nsct > 0)
            {
                bSameCoordType = true;
            }
            else
            {
                bSameCoordType = false;
            }

            Marshal.FreeHGlobal(pCalibrationString);
            return bRes;
        }





        /// <summary>
        /// Performs the same angle and flag conversion for strings produced by
        /// countCalibrationStringForTranslate.
        /// </summary>
        public unsafe static bool getInfoFromCalibrationStringOfTranslate(
            string strCalibrationString,
            ref Double fAngle,
            ref bool bSameCoordType)
        {
            IntPtr pCalibrationString = Marshal.StringToHGlobalAnsi(strCalibrationString);
            double fAg = 0.0;
            Int32 nsct = 0;
            bool bRes = false;

            bRes = getInfoFromCalibrationStringOfTranslateDll(
                pCalibrationString,
                new IntPtr(&fAg),
                new IntPtr(&nsct));

            fAngle = fAg;
            if (nsct > 0)
            {
                bSameCoordType = true;
            }
            else
            {
                bSameCoordType = false;
            }

            // The ANSI copy is freed only after both outputs have been read.
            Marshal.FreeHGlobal(pCalibrationString);
            return bRes;
        }
        #endregion

    }
}
