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
    public partial class CalibrationArithm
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
        /// 根据标定字符串用联合标定法获取影射表
        /// </summary>
        /// <param name="szCalibrationString">输入,标定字符串(xxxxxxxxxxxxxxxxxxxx,xxxxxxxxxxxxxxxxxxxxx)</param>
        /// <param name="pfMap">输出,影射表pfMap=[X0Y0,X0Y1,...,X0Yn,X1Y0,X1Y1,...,X1Yn,...,XmY0,XmY1,...XmYn].</param>
        /// <param name="nWidth">输入,输入的图像宽.</param>
        /// <param name="nHeight">输入,输入的图像高.</param>
        /// <returns>采用联合标定法并且计算成功返回True,否则返回False.</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countMapForMergedCCD", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool countMapForMergedCCD(IntPtr szCalibrationString, IntPtr pfMap, int nWidth, int nHeight);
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
        [DllImport("ntdll.dll", EntryPoint = "memset")]
        protected static extern IntPtr memset(IntPtr _Dst, int _Val, uint _Size);
        [DllImport("ntdll.dll", EntryPoint = "memcpy")]
        protected static extern IntPtr memcpy(System.IntPtr dest, System.IntPtr src, uint _Size);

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
        /// Reads the native error text. It is only meaningful right after a native call has failed,
        /// so call it before any other native call.
        /// </summary>
        private static string getLastError()
        {
            // The native buffer is copied into a managed string at once, so later native calls
            // cannot change the returned value.
            return Marshal.PtrToStringAnsi(getLastErrorDll());
        }
        #region 基本操作
        /// <summary>
        /// 由原彩色图像获取灰度图
        /// </summary>
        /// <param name="pcBmp">输入,彩色bitmap图片,至此格式:PixelFormat.Format24bppRgb</param>
        /// <returns>转换为灰度后的图像,如果出错返回Null</returns>
        public static Bitmap DIB2Gray(Bitmap pcBmp)
        {
            // Only 24-bit RGB input is accepted. Any other format returns null without setting
            // LastError.
            if (pcBmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format24bppRgb)
                return null;

            // The grey result is an 8-bit indexed bitmap of the same size. Its rows are padded to
            // a 4-byte stride by GDI+, so its Scan0 buffer can be larger than Width*Height.
            Bitmap ret = new Bitmap(pcBmp.Width, pcBmp.Height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            // Each palette index i shows as the gray (i, i, i), so the result displays and saves as gray.
            System.Drawing.Imaging.ColorPalette palette = ret.Palette;
            for (int i = 0; i < 256; i++) palette.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
            ret.Palette = palette;
            // The source is locked in its own 24bpp format, so Scan0 holds 3 bytes per pixel with
            // each row padded to a multiple of 4 bytes.
            System.Drawing.Imaging.BitmapData oData = pcBmp.LockBits(
                new System.Drawing.Rectangle(0, 0, pcBmp.Width, pcBmp.Height),
                System.Drawing.Imaging.ImageLockMode.ReadWrite,
                pcBmp.PixelFormat);
            // Both bitmaps must stay locked for the whole conversion because their Scan0 pointers
            // go straight to native code.
            System.Drawing.Imaging.BitmapData gData = ret.LockBits(
                new System.Drawing.Rectangle(0, 0, ret.Width, ret.Height),
                System.Drawing.Imaging.ImageLockMode.ReadWrite,
                ret.PixelFormat);
            // Scan0 is only valid until UnlockBits on oData.
            IntPtr pDIB = oData.Scan0;
            // Scan0 is only valid until UnlockBits on gData.
            IntPtr pGray = gData.Scan0;
            //如果宽度不4对齐,获取的时候需要4对齐并且转换为非4对齐的灰度图
            if (((pcBmp.Width * 3 + 3) >> 2) << 2 != pcBmp.Width * 3)
            {
                // The temporary buffer holds exactly Width*Height grey bytes with no row padding.
                // For example, 10x5 gives 50 bytes.
                IntPtr gray = Marshal.AllocHGlobal(pcBmp.Width * pcBmp.Height);
                // DIB2Gray writes into the temporary buffer first. It is then re-laid out into the
                // padded rows of the output bitmap.
                DIB2GrayDll(pDIB, gray, pcBmp.Width, pcBmp.Height);
                // Gray2GrayAligned copies the unpadded rows into the bitmap rows, which are padded
                // to 4 bytes. For a width of 10, each 10-byte row goes into a 12-byte stride.
                Gray2GrayAlignedDll(gray, pGray, pcBmp.Width, pcBmp.Height);
                // The temporary buffer is freed before the bitmaps are unlocked. Nothing reads it
                // after the copy above.
                Marshal.FreeHGlobal(gray);
            }
            else
                DIB2GrayDll(pDIB, pGray, pcBmp.Width, pcBmp.Height);

            // The output is unlocked before it is returned. Pixel data written through Scan0 is
            // only committed to the Bitmap on UnlockBits.
            ret.UnlockBits(gData);
            // The source must be unlocked as well, or the caller's bitmap stays locked and later
            // LockBits calls on it fail.
            pcBmp.UnlockBits(oData);

            // The caller owns the returned Bitmap and is responsible for disposing it.
            return ret;
        }

        /// <summary>
        /// 获取一个图片的若干个未着色点位置
        /// </summary>
        /// <param name="pcGray">灰度图片,格式必须为PixelFormat.Format8bpp.</param>
        /// <param name="nPointWidth">点宽,建议为腐蚀掉多出来的噪音点和标记点后的图像里面的最大单点面积开平方根</param>
        /// <param name="nThreshold">二值化阈值,小于此值认定为白色,大于等于此值认为黑色</param>
        /// <returns>返回计算到的点坐标</returns>
        public static unsafe PointF[] getSmallPoints(Bitmap pcGray, int nPointWidth, int nThreshold)
        {
            // Starts as an empty array, so a rejected image returns zero points rather than null.
            PointF[] ret = new PointF[0];
            // A null, zero-sized or non-8-bit image skips all native work and only sets LastError.
            if (pcGray != null && pcGray.Width > 0 && pcGray.Height > 0 && pcGray.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                //=============获取图像数据
                //Buff
                float[] result = new float[1000000];
                // This count is the capacity passed to native code. It equals the float array
                // length, so the native side can write at most that many floats.
                int nBuffLen = 1000000;
                // The bitmap stays locked until after the native call and the copy-out, because
                // pGray may point straight into its pixel memory.
                System.Drawing.Imaging.BitmapData gray = pcGray.LockBits(
                    new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGray.PixelFormat);
                // When the width is a multiple of 4, the stride equals the width and Scan0 can be
                // passed unchanged.
                IntPtr pGray = gray.Scan0;
                //如果宽度不4对齐,获取的时候需要4对齐并且转换为非4对齐的灰度图
                if (((pcGray.Width + 3) >> 2) << 2 != pcGray.Width)
                {
                    // Otherwise a packed Width*Height copy is made. For example, width 10 and
                    // height 4 give 40 bytes instead of the 48 bytes of a 12-byte stride.
                    pGray = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                    // The padded bitmap rows are compacted into the packed buffer, so native code
                    // sees contiguous rows of exactly Width bytes.
                    GrayAligned2GrayDll(gray.Scan0, pGray, pcGray.Width, pcGray.Height);
                }
                //==========计算找到的数量
                int nRealLen = 0;
                // Pins the result array so the GC cannot move it while native code writes into it.
                fixed (float* pfBuff = &result[0])
                {
                    // The pointer is valid only inside this fixed block. The native call must
                    // finish before the block ends.
                    IntPtr pBuff = new IntPtr(pfBuff);
                    // The return value is the number of points found. Each point takes two
                    // consecutive floats in the buffer, x first, then y.
                    nRealLen = getSmallPointsDll(pGray, pcGray.Width, pcGray.Height, nPointWidth, nThreshold, pBuff, nBuffLen);
                }

                //=============读取坐标
                ret = new PointF[nRealLen];
                // Point i is read from floats 2i and 2i+1. For example, point 3 comes from
                // result[6] and result[7].
                for (int i = 0; i < nRealLen; i++)
                {
                    // x value of point i.
                    ret[i].X = result[i * 2];
                    // y value of point i.
                    ret[i].Y = result[i * 2 + 1];
                }

                //=============释放资源
                if (((pcGray.Width + 3) >> 2) << 2 != pcGray.Width)
                    Marshal.FreeHGlobal(pGray);
                // Unlocked after the packed copy is freed. The same width test as the allocation
                // decides whether a free is needed.
                pcGray.UnlockBits(gray);
            }
            else
                LastError = "图片只支持8位灰度格式.";
            // Returns an empty array on rejection and the converted points on success.
            return ret;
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
        /// MATCH3X匹配算法,寻找模板在图像中的位置
        /// </summary>
        /// <param name="pcGray">原图像,8bit灰度</param>
        /// <param name="pcMark">模板,8bit灰度</param>
        /// <param name="nScaleAccDeg">角度查找精度,0-3,0要求最高</param>
        /// <param name="nSampleAcc">图像均分,2-255,移动匹配时图像分块大小(分块越小将能先匹配出来准确匹配的区域,但是有可能不是真正的匹配区域,考虑到图像变形需要设置1-2.)</param>
        /// <param name="fPosX">输出匹配的位置x</param>
        /// <param name="fPosY">输出匹配的位置y</param>
        /// <param name="bUseSrcMask">图像是否使用mask</param>
        /// <param name="bUseTmplMask">模板是否使用mask</param>
        /// <returns>匹配度(整个原图像为分母),没有找到返回-1</returns>
        public static unsafe float findMark(Bitmap pcGray, Bitmap pcMark, int nScaleAccDeg, int nSampleAcc, ref float fPosX, ref float fPosY, bool bUseSrcMask, bool bUseTmplMask)
        {
            //判断格式是否合法
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                // Format errors return -1, the same value the native search uses for "not found".
                // LastError tells the two apart.
                LastError = "Src bitmap must be 8 bit gray.";
                // Neither bitmap has been locked yet, so an early return needs no cleanup.
                return -1;
            }
            // The template is checked before anything is locked, so a bad template also leaves
            // both bitmaps untouched.
            if (pcMark.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                // This message names the template, so the caller can tell which input was
                // rejected.
                LastError = "Mark bitmap must be 8 bit gray.";
                // fPosX and fPosY are left unchanged on this path.
                return -1;
            }

            //图片
            System.Drawing.Imaging.BitmapData gray = pcGray.LockBits(
                new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGray.PixelFormat);
            // When the width is a multiple of 4, Scan0 is used directly. The doc comment on the
            // native side asks for 4-byte-aligned data.
            IntPtr puchGray = gray.Scan0;

            //如果宽度不4对齐,获取的时候需要4对齐并且转换为非4对齐的灰度图
            if (((pcGray.Width + 3) >> 2) << 2 != pcGray.Width)
            {
                // For other widths a packed Width*Height copy is made. The same width test decides
                // the free below, so the two must stay in step.
                puchGray = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                // The padded rows are compacted. Width 13 has a 16-byte stride, and 13 bytes of
                // each row are kept.
                GrayAligned2GrayDll(gray.Scan0, puchGray, pcGray.Width, pcGray.Height);
            }

            //模板
            System.Drawing.Imaging.BitmapData mark = pcMark.LockBits(
                new System.Drawing.Rectangle(0, 0, pcMark.Width, pcMark.Height),
                System.Drawing.Imaging.ImageLockMode.ReadWrite, pcMark.PixelFormat);
            // The template follows the same alignment rule as the source image.
            IntPtr puchMark = mark.Scan0;

            //如果宽度不4对齐,获取的时候需要4对齐并且转换为非4对齐的灰度图
            if (((pcMark.Width + 3) >> 2) << 2 != pcMark.Width)
            {
                // The packed template copy has its own allocation, freed separately from the image
                // copy.
                puchMark = Marshal.AllocHGlobal(pcMark.Width * pcMark.Height);
                // The template rows are compacted the same way as the image rows.
                GrayAligned2GrayDll(mark.Scan0, puchMark, pcMark.Width, pcMark.Height);
            }

            //结果
            int[] rt = new int[2];
            // Holds the native match score. A result of -1 means no match.
            float fProgress;
            // Pins the two-int position array during the native call.
            fixed (int* pnrt = rt)
            {
                // Native code writes the match x into element 0 and y into element 1.
                IntPtr pnResult = new IntPtr(pnrt);
                //寻找模板
                fProgress = findMarkDll(puchGray, pcGray.Width, pcGray.Height, puchMark,
                        pcMark.Width, pcMark.Height, nScaleAccDeg, nSampleAcc, pnResult, bUseSrcMask, bUseTmplMask);
                // The position comes back as integer pixels and is widened to float. It is written
                // even when no match is found.
                fPosX = rt[0];
                // y of the match position.
                fPosY = rt[1];
            }

            //释放资源
            if (((pcGray.Width + 3) >> 2) << 2 != pcGray.Width)
                Marshal.FreeHGlobal(puchGray);
            // The source is unlocked only after the packed copy is freed and the native call is
            // done.
            pcGray.UnlockBits(gray);
            if (((pcMark.Width + 3) >> 2) << 2 != pcMark.Width)
                Marshal.FreeHGlobal(puchMark);
            // The template is unlocked last. Both bitmaps are locked for the whole search.
            pcMark.UnlockBits(mark);
            // Returns the score unchanged. The caller should check for -1 before trusting fPosX
            // and fPosY.
            return fProgress;
        }

        /// <summary>
        /// 匹配时同时计算角度
        /// </summary>
        /// <param name="pcGray">原图像,8bit灰度</param>
        /// <param name="pcMark">模板,8bit灰度</param>
        /// <param name="nScaleAccDeg">角度查找精度,0-3,0要求最高</param>
        /// <param name="nSampleAcc">图像均分,2-255,移动匹配时图像分块大小(分块越小将能先匹配出来准确匹配的区域,但是有可能不是真正的匹配区域,考虑到图像变形需要设置1-2.)</param>
        /// <param name="fPosX">输出匹配的位置x</param>
        /// <param name="fPosY">输出匹配的位置y</param>
        /// <param name="bUseSrcMask">图像是否使用mask</param>
        /// <param name="bUseTmplMask">模板是否使用mask</param>
        /// <param name="fAngle">输出匹配角度</param>
        /// <returns>匹配度(整个原图像为分母),没有找到返回-1</returns>
        public static unsafe float findMarkWithSmallAngle(Bitmap pcGray, Bitmap pcMark, int nScaleAccDeg, int nSampleAcc, ref float fPosX, ref float fPosY, bool bUseSrcMask, bool bUseTmplMask, ref float fAngle)
        {
            //判断格式是否合法
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                // Format checks come before any lock, so no cleanup is needed when returning here.
                LastError = "Src bitmap must be 8 bit gray.";
                // Same -1 value as "not found". LastError distinguishes the cases.
                return -1;
            }
            if (pcMark.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                // The template format is checked separately from the source format.
                LastError = "Mark bitmap must be 8 bit gray.";
                // fAngle, fPosX and fPosY are left untouched on this path.
                return -1;
            }

            //图片
            System.Drawing.Imaging.BitmapData gray = pcGray.LockBits(
                new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGray.PixelFormat);
            // Aligned widths pass Scan0 directly.
            IntPtr puchGray = gray.Scan0;

            //如果宽度不4对齐,获取的时候需要4对齐并且转换为非4对齐的灰度图
            if (((pcGray.Width + 3) >> 2) << 2 != pcGray.Width)
            {
                // Unaligned widths get a packed copy. It is freed below under the identical width
                // test.
                puchGray = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                // Compacts the padded source rows.
                GrayAligned2GrayDll(gray.Scan0, puchGray, pcGray.Width, pcGray.Height);
            }

            //模板
            System.Drawing.Imaging.BitmapData mark = pcMark.LockBits(
                new System.Drawing.Rectangle(0, 0, pcMark.Width, pcMark.Height),
                System.Drawing.Imaging.ImageLockMode.ReadWrite, pcMark.PixelFormat);
            // The template follows the same alignment rule.
            IntPtr puchMark = mark.Scan0;

            //如果宽度不4对齐,获取的时候需要4对齐并且转换为非4对齐的灰度图
            if (((pcMark.Width + 3) >> 2) << 2 != pcMark.Width)
            {
                // The packed template copy is freed below under the same width test.
                puchMark = Marshal.AllocHGlobal(pcMark.Width * pcMark.Height);
                // Compacts the padded template rows.
                GrayAligned2GrayDll(mark.Scan0, puchMark, pcMark.Width, pcMark.Height);
            }

            //结果
            int[] rt = new int[2];
            // Score returned by the native search.
            float fProgress;
            // Pins the caller's ref float, so native code writes the angle straight into the
            // caller's variable.
            fixed (float* pfgrid = &fAngle)
            {
                // The inner fixed pins the position array. Both pointers are live only while the
                // call runs.
                fixed (int* pnrt = rt)
                {
                    // Native code writes x and y into rt[0] and rt[1].
                    IntPtr pnResult = new IntPtr(pnrt);
                    // The angle output points into the caller's fAngle, so no copy-back is needed
                    // afterwards.
                    IntPtr pfAngle = new IntPtr(pfgrid);
                    //寻找模板
                    fProgress = findMarkWithSmallAngleDll(puchGray, pcGray.Width, pcGray.Height, puchMark,
                            pcMark.Width, pcMark.Height, nScaleAccDeg, nSampleAcc, pnResult, bUseSrcMask, bUseTmplMask, pfAngle);
                    // The integer x position is widened to float.
                    fPosX = rt[0];
                    // The integer y position is widened to float.
                    fPosY = rt[1];
                }
            }

            //释放资源
            if (((pcGray.Width + 3) >> 2) << 2 != pcGray.Width)
                Marshal.FreeHGlobal(puchGray);
            // Unlocked after the native call and the free.
            pcGray.UnlockBits(gray);
            if (((pcMark.Width + 3) >> 2) << 2 != pcMark.Width)
                Marshal.FreeHGlobal(puchMark);
            // The template is unlocked last.
            pcMark.UnlockBits(mark);
            // A result of -1 means no match, and the outputs should then be ignored.
            return fProgress;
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

        /// <summary>
        /// 根据标定字符串用采用联合标定方式计算出某个图像坐标的标定板坐标
        /// </summary>
        /// <param name="szCalibrationString">输入,标定字符串</param>
        /// <param name="dX">输入/输出,图像坐标的x值/计算出来的标定板坐标x值</param>
        /// <param name="dY">输入/输出,图像坐标的y值/计算出来的标定板坐标y值</param>
        /// <returns>标定类型为联合标定并且成功计算返回True，否则返回False.</returns>
        public static unsafe bool countPosForMergedCCD(string szCalibrationString, ref double dX, ref double dY)
        {
            // Stays false only if the call is never reached. It is always overwritten by the
            // native result.
            bool rt = false;
            // Two doubles are returned by native code: element 0 is x, element 1 is y.
            double[] pdReturn = new double[2];
            // Pins the result array while native code fills it.
            fixed (double* pdgrid = &pdReturn[0])
            {
                // The string copy lives only for this call and is freed before the fixed block
                // ends.
                IntPtr sCaliString = Marshal.StringToHGlobalAnsi(szCalibrationString);
                IntPtr pReturn = new IntPtr(pdgrid);
                // dX and dY are passed by value here, so the inputs are read before they are
                // overwritten below.
                rt = countPosForMergedCCDDll(sCaliString, dX, dY, pReturn);
                Marshal.FreeHGlobal(sCaliString);
                // The outputs overwrite the input coordinates even when the call fails. On failure
                // they hold whatever the native side left, starting from zeros.
                dX = pdReturn[0];
                dY = pdReturn[1];
            }
            // A fixed message is used instead of getLastError, so the native error text is not
            // reported here.
            if (!rt)
            {
                LastError = "计算位置失败(联合标定).";
            }
            return rt;
        }

        /// <summary>
        /// 根据标定字符串用采用联合标定方式计算出某个图像坐标的标定板坐标
        /// </summary>
        /// <param name="szCalibrationString">输入,标定字符串</param>
        /// <param name="dX">输入/输出,图像坐标的x值/计算出来的标定板坐标x值</param>
        /// <param name="dY">输入/输出,图像坐标的y值/计算出来的标定板坐标y值</param>
        /// <returns>标定类型为联合标定并且成功计算返回True，否则返回False.</returns>
        public static unsafe bool countPhyPosForMergedCCD(string szCalibrationString, ref double dX, ref double dY)
        {
            // Always overwritten by the native call.
            bool rt = false;
            // The native result is x then y.
            double[] pdReturn = new double[2];
            // Pins the result array while native code writes into it.
            fixed (double* pdgrid = &pdReturn[0])
            {
                // An unmanaged ANSI copy of the calibration string.
                IntPtr sCaliString = Marshal.StringToHGlobalAnsi(szCalibrationString);
                IntPtr pReturn = new IntPtr(pdgrid);
                // Same pattern as countPosForMergedCCD but a different native entry point.
                rt = countPhyPosForMergedCCDDll(sCaliString, dX, dY, pReturn);
                Marshal.FreeHGlobal(sCaliString);
                // The inputs are replaced by the native output whether or not the call succeeded.
                dX = pdReturn[0];
                dY = pdReturn[1];
            }
            // Only a fixed message is recorded on failure.
            if (!rt)
            {
                LastError = "计算位置失败(联合标定).";
            }
            return rt;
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

        /// <summary>
        /// 不同高度的图像位置变换
        /// </summary>
        /// <param name="fDisA">标准线距离</param>
        /// <param name="fDisB">转换线距离</param>
        /// <param name="nWidth">图像宽</param>
        /// <param name="nHeight">图像高</param>
        /// <param name="fPixX">检测点X/矩形变换后的X</param>
        /// <param name="fPixY">检测点Y/矩形变换后的Y</param>
        /// <returns>变换后的图像点</returns>
        public static unsafe PointF repositionWithDiffHeight(double fDisA, double fDisB, int nWidth, int nHeight, float fPixX, float fPixY)
        {
            // The point is widened to two doubles because the native side takes double pointers.
            double[] grid = new double[2] { fPixX, fPixY };
            // Pins the pair during the call.
            fixed (double* pgrid = &grid[0])
            {
                // pgrid points to element 0 (x) and pgrid + 1 points to element 1 (y). Native code
                // updates both in place.
                repositionWithDiffHeightDll(fDisA, fDisB, nWidth, nHeight, new IntPtr(pgrid), new IntPtr(pgrid + 1));
            }
            // The doubles are narrowed back to float. There is no success flag, so the result is
            // always returned.
            return new PointF() { X = (float)grid[0], Y = (float)grid[1] };
        }

        /// <summary>
        /// 检测QR码
        /// </summary>
        /// <param name="pcGray">图像data</param>
        /// <param name="acPhyCoords">检测到的物理坐标</param>
        /// <param name="acPixCoords">检测到的图像坐标</param>
        /// <param name="nDenoise">降噪功能</param>
        /// <param name="bSingle">是否按单个图像检测，不加则会检测数条</param>
        /// <returns>检测到的数量</returns>
        public static unsafe int countPosWithQR(Bitmap pcGray, ref PointF[] acPhyCoords, ref PointF[] acPixCoords,
                            int nDenoise, bool bSingle)
        {
            // A wrong format shows a message box and returns 0. The ref arrays are left unchanged.
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                MessageBox.Show("图片不是8位灰度图片,位置:MatchArithm.countPosWithQR");
                return 0;
            }
            // The bitmap stays locked until after the native call and any free of the packed copy.
            System.Drawing.Imaging.BitmapData gray = pcGray.LockBits(
                new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                System.Drawing.Imaging.ImageLockMode.ReadWrite,
                pcGray.PixelFormat);
            // When the stride already equals the width there is no row padding, and Scan0 is
            // passed directly.
            IntPtr puchGray = gray.Scan0;
            // Same test as the width-alignment checks elsewhere, expressed through BitmapData. It
            // must match the free below.
            if (gray.Stride != gray.Width)
            {
                // A packed Width*Height copy is made for native code.
                puchGray = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                // The padded rows are compacted into the packed buffer.
                GrayAligned2GrayDll(gray.Scan0, puchGray, pcGray.Width, pcGray.Height);
            }
            //计算
            float[] acPhyCoord = new float[2000];
            // 2000 floats hold 1000 x,y pairs, which matches the 1000 maximum passed to native
            // code.
            float[] acPixCoord = new float[2000];
            // Number of codes returned by native code.
            int nLen = 0;
            // Pins the physical-coordinate buffer.
            fixed (float* pCoords = &acPhyCoord[0])
            {
                // Pins the pixel-coordinate buffer. Both stay pinned for the whole call.
                fixed (float* pPixs = &acPixCoord[0])
                {
                    // The returned count is the number of filled pairs. Physical and pixel entry i
                    // belong to the same code.
                    nLen = countPosWithQRDll(puchGray, pcGray.Width, pcGray.Height,
                        new IntPtr(pCoords), new IntPtr(pPixs), 1000,
                        nDenoise, bSingle);
                }
            }
            // The same stride test as the allocation decides the free.
            if (gray.Stride != gray.Width)
            {
                Marshal.FreeHGlobal(puchGray);
            }
            // Unlocked after the native work and any free.
            pcGray.UnlockBits(gray);
            // The caller's arrays are replaced with new ones of exactly nLen elements. An empty
            // result gives zero-length arrays.
            acPhyCoords = new PointF[nLen];
            acPixCoords = new PointF[nLen];
            // Pair i is read from floats 2i and 2i+1 of each buffer.
            for (int i = 0; i < nLen; i++)
            {
                acPhyCoords[i].X = acPhyCoord[2 * i];
                acPhyCoords[i].Y = acPhyCoord[2 * i + 1];
                acPixCoords[i].X = acPixCoord[2 * i];
                acPixCoords[i].Y = acPixCoord[2 * i + 1];
            }

            //排序
            for (int i = 0; i < acPhyCoords.Length; i++)
            {
                // The sort key is Y*10000+X, which orders by row first and then by x. For example,
                // (5,2) gives 20005, which sorts before (1,3) at 30001. This holds while x values
                // differ by less than 10000.
                double a = acPhyCoords[i].Y * 10000 + acPhyCoords[i].X;
                // For each position i, later entries with a smaller key are swapped in. After the
                // inner loop, slot i holds the smallest remaining key.
                for (int j = i + 1; j < acPhyCoords.Length; j++)
                {
                    // Key of the candidate entry.
                    double b = acPhyCoords[j].Y * 10000 + acPhyCoords[j].X;
                    // Ties keep their current order.
                    if (b < a)
                    {
                        // a follows the new value at slot i, so later comparisons use the current
                        // minimum.
                        a = b;
                        // The swap moves the physical point.
                        PointF pt = acPhyCoords[j];
                        acPhyCoords[j] = acPhyCoords[i];
                        acPhyCoords[i] = pt;
                        // The pixel array is swapped in step so that pair i still refers to the
                        // same code.
                        pt = acPixCoords[j];
                        acPixCoords[j] = acPixCoords[i];
                        acPixCoords[i] = pt;
                    }
                }
            }
            // Returns the count, equal to the length of both arrays.
            return nLen;
        }

        /// <summary>
        /// 检测QR码,与countPosWithQR相比速度更快
        /// </summary>
        /// <param name="pcGray">图像data</param>
        /// <param name="acPhyCoords">检测到的物理坐标</param>
        /// <param name="acPixCoords">检测到的图像坐标</param>
        /// <param name="nDenoise">降噪功能</param>
        /// <param name="bSingle">是否按单个图像检测，不加则会检测数条</param>
        /// <returns>检测到的数量</returns>
        public static unsafe int countPosWithQRFast(Bitmap pcGray, ref PointF[] acPhyCoords, ref PointF[] acPixCoords,
                            int nDenoise, bool bSingle)
        {
            // A wrong format shows a message box and returns 0 with the ref arrays untouched.
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                MessageBox.Show("图片不是8位灰度图片,位置:CalibrationArithmCaller.countPosWithQRFast");
                return 0;
            }
            // Locked until after the native call and any free.
            System.Drawing.Imaging.BitmapData gray = pcGray.LockBits(
                new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                System.Drawing.Imaging.ImageLockMode.ReadWrite,
                pcGray.PixelFormat);
            // Used directly when the stride equals the width.
            IntPtr puchGray = gray.Scan0;
            // Must match the free test below.
            if (gray.Stride != gray.Width)
            {
                // Packed copy of Width*Height bytes.
                puchGray = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                // Compacts the padded rows.
                GrayAligned2GrayDll(gray.Scan0, puchGray, pcGray.Width, pcGray.Height);
            }
            //计算
            float[] acPhyCoord = new float[2000];
            // 1000 pairs, which matches the 1000 passed as the maximum.
            float[] acPixCoord = new float[2000];
            // Count from native code.
            int nLen = 0;
            // Pins the physical buffer.
            fixed (float* pCoords = &acPhyCoord[0])
            {
                // Pins the pixel buffer.
                fixed (float* pPixs = &acPixCoord[0])
                {
                    // Same contract as countPosWithQR, calling the fast entry point.
                    nLen = countPosWithQRFastDll(puchGray, pcGray.Width, pcGray.Height,
                        new IntPtr(pCoords), new IntPtr(pPixs), 1000,
                        nDenoise, bSingle);
                }
            }
            // Same stride test as the allocation.
            if (gray.Stride != gray.Width)
            {
                Marshal.FreeHGlobal(puchGray);
            }
            // Unlocked after the native work.
            pcGray.UnlockBits(gray);
            // The ref arrays are replaced with arrays of length nLen.
            acPhyCoords = new PointF[nLen];
            acPixCoords = new PointF[nLen];
            // Pair i sits at floats 2i and 2i+1.
            for (int i = 0; i < nLen; i++)
            {
                acPhyCoords[i].X = acPhyCoord[2 * i];
                acPhyCoords[i].Y = acPhyCoord[2 * i + 1];
                acPixCoords[i].X = acPixCoord[2 * i];
                acPixCoords[i].Y = acPixCoord[2 * i + 1];
            }

            //排序
            for (int i = 0; i < acPhyCoords.Length; i++)
            {
                // The key is Y*10000+X, so results come out in row order, then by x.
                double a = acPhyCoords[i].Y * 10000 + acPhyCoords[i].X;
                // Moves the smallest remaining key into slot i.
                for (int j = i + 1; j < acPhyCoords.Length; j++)
                {
                    // Key of the candidate entry.
                    double b = acPhyCoords[j].Y * 10000 + acPhyCoords[j].X;
                    // Equal keys are not swapped.
                    if (b < a)
                    {
                        // Tracks the key now at slot i.
                        a = b;
                        // Swaps the physical points.
                        PointF pt = acPhyCoords[j];
                        acPhyCoords[j] = acPhyCoords[i];
                        acPhyCoords[i] = pt;
                        // The pixel points are swapped in step to keep the pairs matched.
                        pt = acPixCoords[j];
                        acPixCoords[j] = acPixCoords[i];
                        acPixCoords[i] = pt;
                    }
                }
            }
            // Returns the number of codes found.
            return nLen;
        }

        /// <summary>
        /// 检测QR码,与countPosWithQRFast相比速度更快
        /// </summary>
        /// <param name="pcGray">图像data</param>
        /// <param name="acPhyCoords">检测到的物理坐标坐标</param>
        /// <param name="acPixCoords">检测到的图像坐标坐标</param>
        /// <param name="nDenoise">降噪功能</param>
        /// <param name="bSingle">是否按单个图像检测，不加则会检测数条</param>
        /// <returns>检测到的数量</returns>
        public static unsafe int countPosWithQRFastest(Bitmap pcGray, ref PointF[] acPhyCoords, ref PointF[] acPixCoords,
                            int nDenoise, bool bSingle)
        {
            // A wrong format shows a message box and returns 0.
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                MessageBox.Show("图片不是8位灰度图片,位置:CalibrationArithmCaller.countPosWithQRFastest");
                return 0;
            }
            // Locked for the duration of the native work.
            System.Drawing.Imaging.BitmapData gray = pcGray.LockBits(
                new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                System.Drawing.Imaging.ImageLockMode.ReadWrite,
                pcGray.PixelFormat);
            // Used directly when the stride equals the width.
            IntPtr puchGray = gray.Scan0;
            // Must match the free test below.
            if (gray.Stride != gray.Width)
            {
                // Packed Width*Height copy.
                puchGray = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                // Compacts the padded rows.
                GrayAligned2GrayDll(gray.Scan0, puchGray, pcGray.Width, pcGray.Height);
            }
            //计算
            float[] acPhyCoord = new float[2000];
            // 1000 pairs, the maximum passed to native code.
            float[] acPixCoord = new float[2000];
            // Count from native code.
            int nLen = 0;
            // Pins the physical buffer.
            fixed (float* pCoords = &acPhyCoord[0])
            {
                // Pins the pixel buffer.
                fixed (float* pPixs = &acPixCoord[0])
                {
                    // Same contract as countPosWithQR, calling the fastest entry point.
                    nLen = countPosWithQRFastestDll(puchGray, pcGray.Width, pcGray.Height,
                        new IntPtr(pCoords), new IntPtr(pPixs), 1000,
                        nDenoise, bSingle);
                }
            }
            // Same stride test as the allocation.
            if (gray.Stride != gray.Width)
            {
                Marshal.FreeHGlobal(puchGray);
            }
            // Unlocked after the native work.
            pcGray.UnlockBits(gray);
            // Output arrays of exactly nLen elements.
            acPhyCoords = new PointF[nLen];
            acPixCoords = new PointF[nLen];
            // Pair i sits at floats 2i and 2i+1.
            for (int i = 0; i < nLen; i++)
            {
                acPhyCoords[i].X = acPhyCoord[2 * i];
                acPhyCoords[i].Y = acPhyCoord[2 * i + 1];
                acPixCoords[i].X = acPixCoord[2 * i];
                acPixCoords[i].Y = acPixCoord[2 * i + 1];
            }

            //排序
            for (int i = 0; i < acPhyCoords.Length; i++)
            {
                // Row-major key Y*10000+X.
                double a = acPhyCoords[i].Y * 10000 + acPhyCoords[i].X;
                // Moves the smallest remaining key into slot i.
                for (int j = i + 1; j < acPhyCoords.Length; j++)
                {
                    // Key of the candidate entry.
                    double b = acPhyCoords[j].Y * 10000 + acPhyCoords[j].X;
                    // Ties keep their order.
                    if (b < a)
                    {
                        // Tracks the new key at slot i.
                        a = b;
                        // Swaps the physical points.
                        PointF pt = acPhyCoords[j];
                        acPhyCoords[j] = acPhyCoords[i];
                        acPhyCoords[i] = pt;
                        // The pixel points are swapped in step.
                        pt = acPixCoords[j];
                        acPixCoords[j] = acPixCoords[i];
                        acPixCoords[i] = pt;
                    }
                }
            }
            // Returns the number of codes found.
            return nLen;
        }

        /// <summary>
        /// 识读QR码
        /// </summary>
        /// <param name="pcGray">图像data</param>
        /// <param name="bFast">是否快速识别，true-可能能识别到更多码但会出现差错，false-可能识别到更少的码但差错少</param>
        /// <param name="bSingle">是否按单个图像检测，不加则会检测数条</param>
        /// <returns>结果格式为"数量/点位置数量/坐标位置数量/码长度数量"</returns>
        public static string scanQR(Bitmap pcGray, bool bFast, bool bSingle)
        {
            // Returned as-is when the image format is rejected.
            string result = "";
            // Only 8-bit indexed images are accepted.
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                // Shows a message box and returns an empty string.
                MessageBox.Show("图片不是8位灰度图片,位置:MatchArithm.scanQR");
                return result;
            }
            //图片
            System.Drawing.Imaging.BitmapData gray = pcGray.LockBits(
                new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                System.Drawing.Imaging.ImageLockMode.ReadWrite,
                pcGray.PixelFormat);
            // Used directly when the stride equals the width.
            IntPtr puchGray = gray.Scan0;
            // Must match the free test below.
            if (gray.Stride != gray.Width)
            {
                // Packed Width*Height copy.
                puchGray = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                // Compacts the padded rows.
                GrayAligned2GrayDll(gray.Scan0, puchGray, pcGray.Width, pcGray.Height);
            }

            // 10240 bytes receive the decoded text. The same size is passed to native code as the
            // buffer limit.
            IntPtr puchBuff = Marshal.AllocHGlobal(1024 * 10);
            // Native code writes a null-terminated ANSI result into puchBuff, up to nBuffLen
            // bytes.
            scanQRDll(puchGray, pcGray.Width, pcGray.Height, bFast, bSingle, puchBuff, 1024 * 10);
            // Copied into a managed string before the buffer is freed.
            result = Marshal.PtrToStringAnsi(puchBuff);
            // The result buffer is freed before the image is released.
            Marshal.FreeHGlobal(puchBuff);

            // Same stride test as the allocation.
            if (gray.Stride != gray.Width)
            {
                Marshal.FreeHGlobal(puchGray);
            }
            // The image is unlocked last.
            pcGray.UnlockBits(gray);
            // The text format is described in the doc comment of the native import.
            return result;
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
