using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CalibrationArithmCaller
{
    /// <summary>
    /// Thin wrapper over CalibrationArithm.dll. The raw entry points are protected externs, so only
    /// this class and subclasses can call them. The public static methods handle the marshalling:
    /// they lock bitmaps, pin managed buffers, copy ANSI strings to unmanaged memory, and unpack
    /// results into PointF or double values.
    /// </summary>
    public class CalibrationArithm
    {
        [DllImport("ntdll.dll", EntryPoint = "memset")]
        protected static extern IntPtr memset(IntPtr _Dst, int _Val, uint _Size);
        [DllImport("ntdll.dll", EntryPoint = "memcpy")]
        protected static extern IntPtr memcpy(System.IntPtr dest, System.IntPtr src, uint _Size);

        /// <summary>
        /// Returns a pointer to an ANSI string owned by the native library. It is read with
        /// PtrToStringAnsi and never freed here.
        /// </summary>
        [DllImport("CalibrationArithm.dll", EntryPoint = "getLastError", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr getLastErrorDll();

        /// <summary>
        /// 从对齐字节的灰度图像数据获取非对齐字节的灰度数据
        /// </summary>
        /// <param name="puchGrayAligned">输入,已对齐的灰度数据数据</param>
        /// <param name="puchGray">输出,非对齐的灰度数据</param>
        /// <param name="nWidth">输入,灰度数据宽,单位字节</param>
        /// <param name="nHeight">输入,灰度数据高,单位字节</param>
        [DllImport("CalibrationArithm.dll", EntryPoint = "GrayAligned2Gray", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void GrayAligned2GrayDll(IntPtr puchGrayAligned, IntPtr puchGray, int nWidth, int nHeight);

        /// <summary>
        /// 从非对齐字节的灰度图像数据获取已对齐字节的灰度数据
        /// </summary>
        /// <param name="puchGray">输入,非对齐字节对齐的灰度数据</param>
        /// <param name="puchGrayAligned">输出,已对齐字节对齐的灰度数据</param>
        /// <param name="nWidth">输入,灰度数据宽(已对齐的宽),单位字节</param>
        /// <param name="nHeight">输入,灰度数据高,单位字节</param>
        /// <returns>空</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "Gray2GrayAligned", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void Gray2GrayAlignedDll(IntPtr puchGray, IntPtr puchGrayAligned, int nWidth, int nHeight);

        /// <summary>
        /// 从剔除倒序后的的图像数据取得灰度图像数据
        /// </summary>
        /// <param name="puchDIB">输入,已剔除倒序的图像PBYTE数据,数据已按字节对齐.灰度数据(1个字节/像素).</param>
        /// <param name="puchGray">输出,灰度数据,已按字节对齐.</param>
        /// <param name="nWidth">输入,图像数据宽(已对齐的宽),单位字节</param>
        /// <param name="nHeight">输入,图像数据高,单位字节</param>
        /// <returns>空</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "DIB2Gray", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DIB2GrayDll(IntPtr puchDIB, IntPtr puchGray, int nWidth, int nHeight);

        /// <summary>
        /// 根据标定板坐标和图像坐标计算联合标定所需的标定字符串
        /// </summary>
        /// <param name="dAx">标定板坐标x1</param>
        /// <param name="dAy">标定板坐标y1</param>
        /// <param name="dCx">标定板坐标x2</param>
        /// <param name="dCy">标定板坐标y2</param>
        /// <param name="dBx">标定板坐标x3</param>
        /// <param name="dBy">标定板坐标y3</param>
        /// <param name="dAPixx">图像坐标x1</param>
        /// <param name="dAPixy">图像坐标y1</param>
        /// <param name="dBPixx">图像坐标x2</param>
        /// <param name="dBPixy">图像坐标y2</param>
        /// <param name="dCPixx">图像坐标x3</param>
        /// <param name="dCPixy">图像坐标y3</param>
        /// <param name="dDx">标定板坐标x4</param>
        /// <param name="dDy">标定板坐标y4</param>
        /// <param name="dEx">标定板坐标x5</param>
        /// <param name="dEy">标定板坐标y5</param>
        /// <param name="dFx">标定板坐标x6</param>
        /// <param name="dFy">标定板坐标y6</param>
        /// <param name="dDPixx">图像坐标x4</param>
        /// <param name="dDPixy">图像坐标y4</param>
        /// <param name="dEPixx">图像坐标x5</param>
        /// <param name="dEPixy">图像坐标y5</param>
        /// <param name="dFPixx">图像坐标x6</param>
        /// <param name="dFPixy">图像坐标y6</param>
        /// <returns>计算成功返回标定字符串,失败返回"".</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countCalibrationStringForMergedCCD", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr countCalibrationStringForMergedCCDDll(double dAx, double dAy,
                      double dBx, double dBy,
                      double dCx, double dCy,
                      double dAPixx, double dAPixy,
                      double dBPixx, double dBPixy,
                      double dCPixx, double dCPixy,
                      double dDx, double dDy,
                      double dEx, double dEy,
                      double dFx, double dFy,
                      double dDPixx, double dDPixy,
                      double dEPixx, double dEPixy,
                      double dFPixx, double dFPixy);

        /// <summary>
        /// 根据标定字符串用采用联合标定方式计算出某个图像坐标的标定板坐标
        /// </summary>
        /// <param name="szCalibrationString">标定字符串</param>
        /// <param name="dX">输入,某个图像坐标的x值</param>
        /// <param name="dY">输入,某个图像坐标的y值</param>
        /// <param name="pdReturn">输出,计算出来的标定板坐标</param>
        /// <returns>标定类型为联合标定并且成功计算返回True，否则返回False.</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPosForMergedCCD", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool countPosForMergedCCDDll(IntPtr szCalibrationString, double dX, double dY, IntPtr pdReturn);

        /// <summary>
        /// 根据标定字符串用采用联合标定方式计算出某个图像坐标的标定板坐标
        /// </summary>
        /// <param name="szCalibrationString">标定字符串</param>
        /// <param name="dX">输入,某个图像坐标的x值</param>
        /// <param name="dY">输入,某个图像坐标的y值</param>
        /// <param name="pdReturn">输出,计算出来的标定板坐标</param>
        /// <returns>标定类型为联合标定并且成功计算返回True，否则返回False.</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPhyPosForMergedCCD", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool countPhyPosForMergedCCDDll(IntPtr szCalibrationString, double dX, double dY, IntPtr pdReturn);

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
        /// 在图像中矩形变换
        /// </summary>
        /// <param name="pcPoints">点数组，长度为4，按左上、右上、右下、左下</param>
        /// <param name="fWHRatio">长宽比值</param>
        /// <param name="cRt">矩形变换前要检测的点/矩形变换后检测点的计算结果</param>
        /// <returns>是否成功</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "ProjectCorrect", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool ProjectCorrectDll(float fX1, float fY1, float fX2, float fY2, float fX3, float fY3, float fX4, float fY4, float fWHRation, IntPtr pdReturn);

        /// <summary>
        /// 不同高度的图像位置变换
        /// </summary>
        /// <param name="fDisA">标准线距离</param>
        /// <param name="fDisB">转换线距离</param>
        /// <param name="nWidth">图像宽</param>
        /// <param name="nHeight">图像高</param>
        /// <param name="pfPixX">检测点X/矩形变换后的X</param>
        /// <param name="pfPixY">检测点Y/矩形变换后的Y</param>
        [DllImport("CalibrationArithm.dll", EntryPoint = "repositionWithDiffHeight", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void repositionWithDiffHeightDll(double fDisA, double fDisB, int nWidth, int nHeight, IntPtr pfPixX, IntPtr pfPixY);

        /// <summary>
        /// 用格式化字符串校正网格
        /// </summary>
        /// <param name="pchFormatedString">输入的格式化字符串</param>
        /// <param name="pfMatrix2f">矩阵</param>
        /// <param name="nWidth">图像宽</param>
        /// <param name="nHeight">图像高</param>
        /// <param name="nGridSize">网格尺寸</param>
        /// <returns>是否成功,失败返回的时确认错误的格式化字符串</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countRectifyMatrix", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool countRectifyMatrixDll(IntPtr pchFormatedString, IntPtr pfMatrix2f, int nWidth, int nHeight, int nGridSize);

        /// <summary>
        /// 由校正矩阵将灰度图像8bit位校正到目标图像
        /// </summary>
        /// <param name="puchGray">输入灰度图</param>
        /// <param name="puchDstGray">输出灰度图，可传入源图像指针做为输出</param>
        /// <param name="pfCorrectMatrix">校正矩阵</param>
        /// <param name="nWidth">图像宽</param>
        /// <param name="nHeight">图像高</param>
        /// <param name="bUseCuda">是否使用CUDA模式</param>
        [DllImport("CalibrationArithm.dll", EntryPoint = "correctFromMtxGray8", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void correctFromMtxGray8Dll(IntPtr puchGray, IntPtr puchDstGray,
                                      IntPtr pfCorrectMatrix,
                                      int nWidth, int nHeight, [MarshalAs(UnmanagedType.I1)] bool bUseCuda);

        /// <summary>
        /// 将图像坐标转换为物理坐标
        /// </summary>
        /// <param name="pfCorrectMatrix">矩阵</param>
        /// <param name="nWidth">图像宽</param>
        /// <param name="nHeight">图像高</param>
        /// <param name="pfPosX">图像/物理坐标X</param>
        /// <param name="pfPosY">图像/物理坐标Y</param>
        [DllImport("CalibrationArithm.dll", EntryPoint = "transPosFromMatrix", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void transPosFromMatrixDll(IntPtr pfCorrectMatrix, int nWidth, int nHeight, IntPtr pfPosX, IntPtr pfPosY);

        /// <summary>
        /// 检测QR码
        /// </summary>
        /// <param name="puchGray">图像data</param>
        /// <param name="nWidth">图像宽</param>
        /// <param name="nHeight">图像高</param>
        /// <param name="pfPhyCoords">检测到的物理坐标</param>
        /// <param name="pfPixCoords">检测到的图像坐标</param>
        /// <param name="nMaxCoordNum">最大数量</param>
        /// <param name="nDenoise">降噪功能</param>
        /// <param name="bSingle">是否按单个图像检测，不加则会检测数条</param>
        /// <returns>检测到的数量</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPosWithQR", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int countPosWithQRDll(IntPtr puchGray, int nWidth, int nHeight,
                               IntPtr pfPhyCoords, IntPtr pfPixCoords, int nMaxCoordNum,
                               int nDenoise, [MarshalAs(UnmanagedType.I1)] bool bSingle);

        /// <summary>
        /// 检测QR码,与countPosWithQR相比速度更快
        /// </summary>
        /// <param name="puchGray">图像data</param>
        /// <param name="nWidth">图像宽</param>
        /// <param name="nHeight">图像高</param>
        /// <param name="pfPhyCoords">检测到的物理坐标</param>
        /// <param name="pfPixCoords">检测到的图像坐标</param>
        /// <param name="nMaxCoordNum">最大数量</param>
        /// <param name="nDenoise">降噪功能</param>
        /// <param name="bSingle">是否按单个图像检测，不加则会检测数条</param>
        /// <returns>检测到的数量</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPosWithQRFast", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int countPosWithQRFastDll(IntPtr puchGray, int nWidth, int nHeight,
                               IntPtr pfPhyCoords, IntPtr pfPixCoords, int nMaxCoordNum,
                               int nDenoise, [MarshalAs(UnmanagedType.I1)] bool bSingle);

        /// <summary>
        /// 检测QR码,与countPosWithQRFast相比速度更快
        /// </summary>
        /// <param name="puchGray">图像data</param>
        /// <param name="nWidth">图像宽</param>
        /// <param name="nHeight">图像高</param>
        /// <param name="pfPhyCoords">检测到的物理坐标</param>
        /// <param name="pfPixCoords">检测到的图像坐标</param>
        /// <param name="nMaxCoordNum">最大数量</param>
        /// <param name="nDenoise">降噪功能</param>
        /// <param name="bSingle">是否按单个图像检测，不加则会检测数条</param>
        /// <returns>检测到的数量</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPosWithQRFastest", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int countPosWithQRFastestDll(IntPtr puchGray, int nWidth, int nHeight,
                               IntPtr pfPhyCoords, IntPtr pfPixCoords, int nMaxCoordNum,
                               int nDenoise, [MarshalAs(UnmanagedType.I1)] bool bSingle);


        /// <summary>
        /// 识读QR码
        /// </summary>
        /// <param name="puchGray">图像data</param>
        /// <param name="nWidth">图像宽</param>
        /// <param name="nHeight">图像高</param>
        /// <param name="bFast">是否快速识别，true-可能能识别到更多码但会出现差错，false-可能识别到更少的码但差错少</param>
        /// <param name="bSingle">是否按单个图像检测，不加则会检测数条</param>
        /// <param name="puchBuff">返回识别到的码，格式为"数量/点位置数量/坐标位置数量/码长度数量"</param>
        /// <param name="nBuffLen">puchBuff缓冲区最大长度</param>
        [DllImport("CalibrationArithm.dll", EntryPoint = "scanQR", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void scanQRDll(IntPtr puchGray, int nWidth, int nHeight, bool bFast, bool bSingle, IntPtr puchBuff, int nBuffLen);


        /// <summary>
        /// 根据标定字符串用平移标定方式计算标定字符串
        /// </summary>
        /// <param name="dPixX1">输入,图像坐标1,x值</param>
        /// <param name="dPixY1">输入,图像坐标1,y值</param>
        /// <param name="dPhyX1">输入,标定板坐标1,x值</param>
        /// <param name="dPhyY1">输入,标定板坐标1,y值</param>
        /// <param name="dPixX2">输入,图像坐标2,x值</param>
        /// <param name="dPixY2">输入,图像坐标2,y值</param>
        /// <param name="dPhyX2">输入,标定板坐标2,x值</param>
        /// <param name="dPhyY2">输入,标定板坐标2,y值</param>
        /// <param name="dPixX3">输入,图像坐标3,x值</param>
        /// <param name="dPixY3">输入,图像坐标3,y值</param>
        /// <param name="dPhyX3">输入,标定板坐标3,x值</param>
        /// <param name="dPhyY3">输入,标定板坐标3,y值</param>
        /// <returns>计算成功返回标定字符串,失败返回"".</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countCalibrationStringForTranslate", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr countCalibrationStringForTranslateDll(double dPixX1, double dPixY1,
                      double dPhyX1, double dPhyY1,
                      double dPixX2, double dPixY2,
                      double dPhyX2, double dPhyY2,
                      double dPixX3, double dPixY3,
                      double dPhyX3, double dPhyY3);

        /// <summary>
        /// 从平移标定字符串获取标定信息:角度,平移是否同方向
        /// </summary>
        /// <param name="szCalibrationString">输入,标定字符串</param>
        /// <param name="pfAngle">输出,存储角度信息的指针</param>
        /// <param name="pnSameCoordType">输出,平移是否同方向1为是,-1为否</param>
        /// <returns>如果是平移标定并成功获取信息返回True,失败返回False.</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "getInfoFromCalibrationStringOfTranslate", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool getInfoFromCalibrationStringOfTranslateDll(IntPtr szCalibrationString, IntPtr pfAngle, IntPtr pnSameCoordType);

        /// <summary>
        /// 根据标定字符串用固定相机平移标定方式计算出某个图像坐标的标定板坐标
        /// </summary>
        /// <param name="szCalibrationString">输入,标定字符串</param>
        /// <param name="dPixX">输入,图像坐标的x值</param>
        /// <param name="dPixY">输入,图像坐标的y值</param>
        /// <param name="pdReturn">输出,标定板坐标,pdReturn[0],pdReturn[1]分别为标定板坐标的x,y值</param>
        /// <returns>采用固定相机平移标定并标定成功则返回True,失败返回False.</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPhysicalPosForTranslationFixedCCD", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool countPhysicalPosForTranslationFixedCCDDll(IntPtr szCalibrationString, double dPixX, double dPixY, IntPtr pdReturn);

        /// <summary>
        /// 根据标定字符串和最新的物理坐标用移动相机平移标定方式计算出某个图像坐标的标定板坐标
        /// </summary>
        /// <param name="szCalibrationString">输入,标定字符串</param>
        /// <param name="dPixX">输入,图像坐标的x值</param>
        /// <param name="dPixY">输入,图像坐标的y值</param>
        /// <param name="dPhyX">输入,当前物理坐标的x值</param>
        /// <param name="dPhyY">输入,当前物理坐标的y值</param>
        /// <param name="pdReturn">输出,标定板坐标,pdReturn[0],pdReturn[1]分别为标定板坐标的x,y值</param>
        /// <returns>采用移动相机平移标定并标定成功则返回True,失败返回False.</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPhysicalPosForTranslationMovedCCD", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool countPhysicalPosForTranslationMovedCCDDll(IntPtr szCalibrationString, double dPixX, double dPixY, double dPhyX, double dPhyY, IntPtr pdReturn);

        /// <summary>
        /// 根据标定字符串和最新的物理坐标用移动相机平移标定方式计算出某个图像坐标的标定板坐标(通过参考图像计算)
        /// </summary>
        /// <param name="szCalibrationString">输入,标定字符串</param>
        /// <param name="dPixX">输入,图像坐标的x值</param>
        /// <param name="dPixY">输入,图像坐标的y值</param>
        /// <param name="dPhyX">输入,当前物理坐标的x值</param>
        /// <param name="dPhyY">输入,当前物理坐标的y值</param>
        /// <param name="dNewPixX">输入,最近一次标定或者校正后的参考图像坐标X值</param>
        /// <param name="dNewPixY">输入,最近一次标定或者校正后的参考图像坐标Y值</param>
        /// <param name="pdReturn">输出,标定板坐标,pdReturn[0],pdReturn[1]分别为标定板坐标的x,y值</param>
        /// <returns>采用移动相机平移标定并标定成功则返回True,失败返回False.</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPhysicalPosForTranslationMovedCCDExt", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool countPhysicalPosForTranslationMovedCCDExtDll(IntPtr szCalibrationString, double dPixX, double dPixY, double dPhyX, double dPhyY, double dNewPixX, double dNewPixY, IntPtr pdReturn);

        /// <summary>
        /// 根据标定字符串用固定相机平移旋转标定方式计算标定字符串
        /// </summary>
        /// <param name="dPix1X">输入,图像坐标1,x值</param>
        /// <param name="dPix1Y">输入,图像坐标1,y值</param>
        /// <param name="dPhy1X">输入,标定板坐标1,x值</param>
        /// <param name="dPhy1Y">输入,标定板坐标1,y值</param>
        /// <param name="dPix2X">输入,图像坐标2,x值</param>
        /// <param name="dPix2Y">输入,图像坐标2,y值</param>
        /// <param name="dPhy2X">输入,标定板坐标2,x值</param>
        /// <param name="dPhy2Y">输入,标定板坐标2,y值</param>
        /// <param name="dPix3X">输入,图像坐标3,x值</param>
        /// <param name="dPix3Y">输入,图像坐标3,y值</param>
        /// <param name="dPhy3X">输入,标定板坐标3,x值</param>
        /// <param name="dPhy3Y">输入,标定板坐标3,y值</param>
        /// <param name="dPix4X">输入,图像坐标4,x值</param>
        /// <param name="dPix4Y">输入,图像坐标4,y值</param>
        /// <param name="dPhy4X">输入,标定板坐标4,x值</param>
        /// <param name="dPhy4Y">输入,标定板坐标4,y值</param>
        /// <returns>计算成功返回标定字符串,失败返回"".</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countCalibrationStringForTranslateAndRotate", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr countCalibrationStringForTranslateAndRotateDll(double dPix1X, double dPix1Y,
                      double dPhy1X, double dPhy1Y,
                      double dPix2X, double dPix2Y,
                      double dPhy2X, double dPhy2Y,
                      double dPix3X, double dPix3Y,
                      double dPhy3X, double dPhy3Y,
                      double dPix4X, double dPix4Y,
                      double dPhy4X, double dPhy4Y);

        /// <summary>
        /// 从固定相机平移旋转标定字符串获取标定信息:角度,平移是否同方向
        /// </summary>
        /// <param name="szCalibrationString">输入,标定字符串</param>
        /// <param name="pfAngle">输出,存储角度信息的指针</param>
        /// <param name="pnSameCoordType">输出,平移是否同方向1为是,0为否,-1为异常</param>
        /// <returns>如果是固定相机平移旋转字符串并成功获取信息返回True,失败返回False.</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "getInfoFromCalibrationStringOfTranslateAndRotate", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool getInfoFromCalibrationStringOfTranslateAndRotateDll(IntPtr szCalibrationString, IntPtr pfAngle, IntPtr pnSameCoordType);

        /// <summary>
        /// 根据标定字符串用固定相机平移旋转标定方式计算出某个图像的标定板坐标
        /// </summary>
        /// <param name="szCalibrationString">输入,标定字符串</param>
        /// <param name="dPhyX">输入,图像坐标的x值</param>
        /// <param name="dPhyY">输入,图像坐标的y值</param>
        /// <param name="dPixX">输入,图像物理坐标的x值</param>
        /// <param name="dPixY">输入,图像物理坐标的y值</param>
        /// <param name="dAngle">输入,平移后的旋转角度(逆时针)</param>
        /// <param name="pdReturn">输出,标定板坐标,pdReturn[0],pdReturn[1]分别为标定板坐标的x,y值</param>
        /// <returns>采用固定相机平移旋转标定并标定成功则返回True,失败返回False.</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPhysicalPosForTranslateAndRotate", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool countPhysicalPosForTranslateAndRotateDll(IntPtr szCalibrationString, double dPhyX, double dPhyY, double dPixX, double dPixY, double dAngle, IntPtr pdReturn);


        /// <summary>
        /// 根据标定字符串用移动相机平移旋转标定方式计算标定字符串
        /// </summary>
        /// <param name="dPix1X">输入,图像坐标1,x值</param>
        /// <param name="dPix1Y">输入,图像坐标1,y值</param>
        /// <param name="dPhy1X">输入,标定板坐标1,x值</param>
        /// <param name="dPhy1Y">输入,标定板坐标1,y值</param>
        /// <param name="dPix2X">输入,图像坐标2,x值</param>
        /// <param name="dPix2Y">输入,图像坐标2,y值</param>
        /// <param name="dPhy2X">输入,标定板坐标2,x值</param>
        /// <param name="dPhy2Y">输入,标定板坐标2,y值</param>
        /// <param name="dPix3X">输入,图像坐标3,x值</param>
        /// <param name="dPix3Y">输入,图像坐标3,y值</param>
        /// <param name="dPhy3X">输入,标定板坐标3,x值</param>
        /// <param name="dPhy3Y">输入,标定板坐标3,y值</param>
        /// <param name="dPix4X">输入,图像坐标4,x值</param>
        /// <param name="dPix4Y">输入,图像坐标4,y值</param>
        /// <param name="dPhy4X">输入,标定板坐标4,x值</param>
        /// <param name="dPhy4Y">输入,标定板坐标4,y值</param>
        /// <param name="nWidth">输入,移动的X</param>
        /// <param name="nHeight">输入,移动的Y</param>
        /// <returns>计算成功返回标定字符串,失败返回"".</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countCalibrationStringForTranslateAndRotateMovedCCD", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr countCalibrationStringForTranslateAndRotateMovedCCDDll(double dPix1X, double dPix1Y,
                      double dPhy1X, double dPhy1Y,
                      double dPix2X, double dPix2Y,
                      double dPhy2X, double dPhy2Y,
                      double dPix3X, double dPix3Y,
                      double dPhy3X, double dPhy3Y,
                      double dPix4X, double dPix4Y,
                      double dPhy4X, double dPhy4Y,
                      int nWidth, int nHeight);

        /// <summary>
        /// 从移动相机平移旋转标定字符串获取标定信息:角度,平移是否同方向
        /// </summary>
        /// <param name="szCalibrationString">输入,标定字符串</param>
        /// <param name="pfAngle">输出,存储角度信息的指针</param>
        /// <param name="pnSameCoordType">输出,平移是否同方向1为是,0为否,-1为异常</param>
        /// <returns>如果是移动相机平移旋转字符串并成功获取信息返回True,失败返回False.</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "getInfoFromCalibrationStringOfTranslateAndRotateMovedCCD", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool getInfoFromCalibrationStringOfTranslateAndRotateMovedCCDDll(IntPtr szCalibrationString, IntPtr pfAngle, IntPtr pnSameCoordType);

        /// <summary>
        /// 根据标定字符串用移动相机平移旋转标定方式计算出某个图像的标定板坐标(参考图像坐标)
        /// </summary>
        /// <param name="szCalibrationString">输入,标定字符串</param>
        /// <param name="dPhyX">输入,图像坐标的x值</param>
        /// <param name="dPhyY">输入,图像坐标的y值</param>
        /// <param name="dPixX">输入,图像物理坐标的x值</param>
        /// <param name="dPixY">输入,图像物理坐标的y值</param>
        /// <param name="pdReturn">输出,标定板坐标,pdReturn[0],pdReturn[1]分别为标定板坐标的x,y值</param> 
        /// <param name="fAngle">输入,实时角度(逆时针)</param>
        /// <returns>采用移动相机平移旋转标定并标定成功则返回True,失败返回False.</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPhysicalPosForTranslateAndRotateMovedCCD", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool countPhysicalPosForTranslateAndRotateMovedCCDDll(IntPtr szCalibrationString, double dPhyX, double dPhyY, double dPixX, double dPixY, IntPtr pdReturn, float fAngle);

        /// <summary>
        /// 获取一个图片的若干个未着色点位置
        /// </summary>
        /// <param name="puchGray">灰度图片指针,无法使用Marshal.AllocHGlobal申请的内存地址里的数据转化为指针</param>
        /// <param name="nWidth">灰度图片宽</param>
        /// <param name="nHeight">灰度图片高</param>
        /// <param name="nPointWidth">点宽,建议为腐蚀掉多出来的噪音点和标记点后的图像里面的最大单点面积开平方根</param>
        /// <param name="nThreshold">二值化阈值,小于此值认定为白色,大于等于此值认为黑色</param>
        /// <param name="pfBuff">结果数据Buff,无法使用Marshal.AllocHGlobal申请的内存地址里的数据转化为Buff</param>
        /// <param name="nBuffLen">Buff最大长度</param>
        /// <returns>返回坐标数量,并将结果数据放入结果Buff中</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "getSmallPoints", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int getSmallPointsDll(IntPtr puchGray, int nWidth, int nHeight, int nPointWidth, int nThreshold, IntPtr pfBuff, int nBuffLen);

        /// <summary>
        /// MATCH3X匹配算法,寻找模板在图像中的位置
        /// </summary>
        /// <param name="puchGray">原图像,灰度,内存指针中高宽必须已4字节对齐</param>
        /// <param name="nWidth">原图像宽</param>
        /// <param name="nHeight">原图像高</param>
        /// <param name="puchMark">模板,灰度,内存指针中高宽必须已4字节对齐</param>
        /// <param name="nMarkWidth">模板宽</param>
        /// <param name="nMarkHeight">模板高</param>
        /// <param name="nScaleAccDeg">角度查找精度,0-3,0要求最高</param>
        /// <param name="nSampleAccDeg">图像均分,2-255,移动匹配时图像分块大小(分块越小将能先匹配出来准确匹配的区域,但是有可能不是真正的匹配区域,考虑到图像变形需要设置1-2.)</param>
        /// <param name="pnPosition">输出匹配的位置,pnPosition[0],pnPosition[1]分别为找到的匹配位置的x,y值</param>
        /// <param name="bUseSrcMask">图像是否使用mask</param>
        /// <param name="bUseTmplMask">模板是否使用mask</param>
        /// <returns>匹配度(整个原图像为分母),没有找到返回-1</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "findMark", CallingConvention = CallingConvention.Cdecl)]
        protected static extern float findMarkDll(IntPtr puchGray, int nWidth, int nHeight, IntPtr puchMark, int nMarkWidth, int nMarkHeight, int nScaleAccDeg, int nSampleAccDeg, IntPtr pnPosition, [MarshalAs(UnmanagedType.I1)] bool bUseSrcMask, [MarshalAs(UnmanagedType.I1)] bool bUseTmplMask);

        /// <summary>
        /// MATCH3X匹配算法,寻找模板在图像中的位置,添加小角度寻找功能
        /// </summary>
        /// <param name="puchGray">原图像,灰度,内存指针中高宽必须已4字节对齐</param>
        /// <param name="nWidth">原图像宽</param>
        /// <param name="nHeight">原图像高</param>
        /// <param name="puchMark">模板,灰度,内存指针中高宽必须已4字节对齐</param>
        /// <param name="nMarkWidth">模板宽</param>
        /// <param name="nMarkHeight">模板高</param>
        /// <param name="nScaleAccDeg">角度查找精度,0-3,0要求最高</param>
        /// <param name="nSampleAccDeg">图像均分,2-255,移动匹配时图像分块大小(分块越小将能先匹配出来准确匹配的区域,但是有可能不是真正的匹配区域,考虑到图像变形需要设置1-2.)</param>
        /// <param name="pnPosition">输出匹配的位置,pnPosition[0],pnPosition[1]分别为找到的匹配位置的x,y值</param>
        /// <param name="bUseSrcMask">图像是否使用mask</param>
        /// <param name="bUseTmplMask">模板是否使用mask</param>
        /// <param name="pfAngle">输出匹配的角度</param>
        /// <returns>匹配度(整个原图像为分母),没有找到返回-1</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "findMarkWithSmallAngle", CallingConvention = CallingConvention.Cdecl)]
        protected static extern float findMarkWithSmallAngleDll(IntPtr puchGray, int nWidth, int nHeight, IntPtr puchMark, int nMarkWidth, int nMarkHeight, int nScaleAccDeg, int nSampleAccDeg, IntPtr pnPosition, [MarshalAs(UnmanagedType.I1)] bool bUseSrcMask, [MarshalAs(UnmanagedType.I1)] bool bUseTmplMask, IntPtr pfAngle);

        /// <summary>
        /// 根据标定字符串和某个图像坐标计算出对应的wps坐标
        /// </summary>
        /// <param name="szCalibrationString">标定字符串</param>
        /// <param name="dPixX">某个图像坐标的x值</param>
        /// <param name="dPixY">某个图像坐标的y值</param>
        /// <param name="dPixZ">某个图像坐标的z值/编码器反馈值</param>
        /// <param name="pdPhyX">输出,计算出来的标定板坐标x</param>
        /// <param name="pdPhyY">输出,计算出来的标定板坐标y</param>
        /// <param name="pdPhyZ">输出,计算出来的标定板坐标Z</param>
        /// <returns>标定类型为wps并且成功计算返回True，否则返回False.</returns>
        [DllImport("CalibrationArithm.dll", EntryPoint = "countPhyPosition3D", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool countPhyPosition3DDll(IntPtr szCalibrationString, double dPixX, double dPixY, double dPixZ, ref double pdPhyX, ref double pdPhyY, ref double pdPhyZ);

        /// <summary>
        /// 上次发生的错误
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

        /// <summary>
        /// 用格式化字符串校正网格
        /// </summary>
        /// <param name="strFormatedString">输入的格式化字符串</param>
        /// <param name="pfMatrix2f">矩阵</param>
        /// <param name="nWidth">图像宽</param>
        /// <param name="nHeight">图像高</param>
        /// <param name="nGridSize">网格尺寸</param>
        /// <returns>是否成功</returns>
        public static bool countRectifyMatrix(string strFormatedString, IntPtr pfMatrix2f, int nWidth, int nHeight, int nGridSize = 0)
        {
            // Copied to unmanaged ANSI memory because the native function takes a char pointer. It
            // must be freed below on both the success and the failure path.
            IntPtr pchFormat = Marshal.StringToHGlobalAnsi(strFormatedString);
            // pfMatrix2f is caller-owned unmanaged memory. Its size for the given width, height
            // and grid size is decided by the native library.
            bool rt = countRectifyMatrixDll(pchFormat, pfMatrix2f, nWidth, nHeight, nGridSize);
            // The native error text is read right after the failed call, before anything else can
            // overwrite it.
            if (!rt)
            {
                // LastError is only updated on failure. On success it keeps whatever earlier value
                // it had.
                LastError = getLastError();
            }
            // Freed only after the call has returned, because native code reads the string during
            // the call.
            Marshal.FreeHGlobal(pchFormat);
            // Returns the native result unchanged.
            return rt;
        }

        /// <summary>
        /// 由校正矩阵校正灰度图像
        /// </summary>
        /// <param name="puchGray">输入灰度图</param>
        /// <param name="puchDstGray">输出灰度图</param>
        /// <param name="pfCorrectMatrix">校正矩阵</param>
        /// <param name="nWidth">图像宽</param>
        /// <param name="nHeight">图像高</param>
        /// <param name="bUseCuda">是否使用CUDA模式</param>
        public static void correctFromMtxGray8(IntPtr puchGray, IntPtr puchDstGray,
            IntPtr pfCorrectMatrix, int nWidth, int nHeight, bool bUseCuda)
        {
            // Forwards the pointers as given. The caller must keep both buffers and the matrix
            // alive and correctly sized for nWidth*nHeight for the whole call. The doc comment
            // says the destination may be the same buffer as the source.
            correctFromMtxGray8Dll(puchGray, puchDstGray, pfCorrectMatrix, nWidth, nHeight, bUseCuda);
        }

        /// <summary>
        /// 将图像坐标转换为物理坐标
        /// </summary>
        /// <param name="pfCorrectMatrix">矩阵</param>
        /// <param name="nWidth">图像宽</param>
        /// <param name="nHeight">图像高</param>
        /// <param name="fPosX">输入输出X</param>
        /// <param name="fPosY">输入输出Y</param>
        public static unsafe void transPosFromMatrix(IntPtr pfCorrectMatrix, int nWidth, int nHeight, ref float fPosX, ref float fPosY)
        {
            // The ref parameters are copied into locals because stack locals have fixed addresses.
            // That lets &fX be taken without a fixed statement.
            float fX = fPosX;
            // The local y copy serves the same purpose.
            float fY = fPosY;
            // Native code converts the position in place through the two pointers.
            transPosFromMatrixDll(pfCorrectMatrix, nWidth, nHeight, new IntPtr(&fX), new IntPtr(&fY));
            // The converted x is written back to the caller.
            fPosX = fX;
            // The converted y is written back to the caller.
            fPosY = fY;
        }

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

        /// <summary>
        /// 根据标定板坐标和图像坐标计算联合标定所需的标定字符串
        /// </summary>
        /// <param name="phyAX">标定板坐标1X</param>
        /// <param name="phyAY">标定板坐标1Y</param>
        /// <param name="phyBX">标定板坐标2X</param>
        /// <param name="phyBY">标定板坐标2Y</param>
        /// <param name="phyCX">标定板坐标3X</param>
        /// <param name="phyCY">标定板坐标3Y</param>
        /// <param name="pixAX">图像坐标1X</param>
        /// <param name="pixAY">图像坐标1Y</param>
        /// <param name="pixBX">图像坐标2X</param>
        /// <param name="pixBY">图像坐标2Y</param>
        /// <param name="pixCX">图像坐标3X</param>
        /// <param name="pixCY">图像坐标3Y</param>
        /// <param name="phyDX">标定板坐标4X</param>
        /// <param name="phyDY">标定板坐标4Y</param>
        /// <param name="phyEX">标定板坐标5X</param>
        /// <param name="phyEY">标定板坐标5Y</param>
        /// <param name="phyFX">标定板坐标6X</param>
        /// <param name="phyFY">标定板坐标6Y</param>
        /// <param name="pixDX">图像坐标4X</param>
        /// <param name="pixDY">图像坐标4Y</param>
        /// <param name="pixEX">图像坐标5X</param>
        /// <param name="pixEY">图像坐标5Y</param>
        /// <param name="pixFX">图像坐标6X</param>
        /// <param name="pixFY">图像坐标6Y</param>
        /// <returns>计算成功返回标定字符串,失败返回""</returns>
        public static string countCalibrationStringForMergedCCD(double phyAX, double phyAY,
                      double phyBX, double phyBY,
                      double phyCX, double phyCY,
                      double pixAX, double pixAY,
                      double pixBX, double pixBY,
                      double pixCX, double pixCY,
                      double phyDX, double phyDY,
                      double phyEX, double phyEY,
                      double phyFX, double phyFY,
                      double pixDX, double pixDY,
                      double pixEX, double pixEY,
                      double pixFX, double pixFY)
        {
            // The native call returns a char pointer owned by the library. PtrToStringAnsi copies
            // it and returns null for a zero pointer. The argument order maps phy and pix points A
            // to F onto the native parameter order, so reorder them only together with the import.
            return Marshal.PtrToStringAnsi(
                countCalibrationStringForMergedCCDDll(
                    phyAX, phyAY, phyBX, phyBY, phyCX, phyCY, pixAX, pixAY, pixBX, pixBY, pixCX, pixCY,
                    phyDX, phyDY, phyEX, phyEY, phyFX, phyFY, pixDX, pixDY, pixEX, pixEY, pixFX, pixFY)
                );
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
        /// 根据标定字符串和某个图像坐标计算出对应的wps坐标
        /// </summary>
        /// <param name="strCalibrationString">标定字符串</param>
        /// <param name="dPixX">某个图像坐标的x值</param>
        /// <param name="dPixY">某个图像坐标的y值</param>
        /// <param name="dPixZ">某个图像坐标的z值/编码器反馈值</param>
        /// <param name="pdPhyX">输出,计算出来的标定板坐标x</param>
        /// <param name="pdPhyY">输出,计算出来的标定板坐标y</param>
        /// <param name="pdPhyZ">输出,计算出来的标定板坐标Z</param>
        /// <returns>标定类型为wps并且成功计算返回True，否则返回False.</returns>
        public static bool countPhyPosition3D(string strCalibrationString, double dPixX, double dPixY, double dPixZ, out double pdPhyX, out double pdPhyY, out double pdPhyZ)
        {
            // The outputs start at zero, so a failure that leaves them untouched reports 0,0,0.
            double _dPhyX = 0.0;
            double _dPhyY = 0.0;
            double _dPhyZ = 0.0;
            // Must be freed after the call on every path.
            IntPtr sCaliString = Marshal.StringToHGlobalAnsi(strCalibrationString);
            // The ref doubles are marshalled as pointers to the three locals.
            bool rt = countPhyPosition3DDll(sCaliString, dPixX, dPixY, dPixZ, ref _dPhyX, ref _dPhyY, ref _dPhyZ);
            // Freed right after the call, which is the only place the string is read.
            Marshal.FreeHGlobal(sCaliString);
            // The fixed message blames the string format for any failure.
            if (!rt)
            {
                LastError = "计算位置失败(标定字符串格式错误).";
            }

            // Out parameters must be assigned on every path, so they are set even after a failure.
            pdPhyX = _dPhyX;
            pdPhyY = _dPhyY;
            pdPhyZ = _dPhyZ;

            // Callers should check this before using the three outputs.
            return rt;
        }

        /// <summary>
        /// 根据标定字符串用联合标定法获取影射表
        /// </summary>
        /// <param name="szCalibrationString">输入,标定字符串(xxxxxxxxxxxxxxxxxxxx,xxxxxxxxxxxxxxxxxxxxx)</param>
        /// <param name="pfMap">输出,影射表pfMap=[X0Y0,X0Y1,...,X0Yn,X1Y0,X1Y1,...,X1Yn,...,XmY0,XmY1,...XmYn].</param>
        /// <param name="nWidth">输入,输入的图像宽.</param>
        /// <param name="nHeight">输入,输入的图像高.</param>
        /// <returns>采用联合标定法并且计算成功返回True,否则返回False.</returns>
        public static bool countMapForMergedCCD(string szCalibrationString, IntPtr pfMap, int nWidth, int nHeight)
        {
            // The string is copied for the native call and freed after it.
            IntPtr sCaliString = Marshal.StringToHGlobalAnsi(szCalibrationString);
            // This resolves to the IntPtr overload, which is the extern, because the first
            // argument is an IntPtr and not a string. pfMap must be caller-owned memory large
            // enough for the map of nWidth by nHeight.
            bool rt = countMapForMergedCCD(sCaliString, pfMap, nWidth, nHeight);
            // Freed before the result is examined.
            Marshal.FreeHGlobal(sCaliString);
            if (!rt)
            {
                // A fixed message is used on failure.
                LastError = "计算影射失败(联合标定).";
            }
            // Returns the native result unchanged.
            return rt;
        }

        /// <summary>
        /// 在图像中矩形变换
        /// </summary>
        /// <param name="acPoints">点数组，长度为4，按左上、右上、右下、左下</param>
        /// <param name="fHWRatio">长宽比值</param>
        /// <param name="cRt">矩形变换前要检测的点/矩形变换后检测点的计算结果</param>
        /// <returns>是否成功</returns>
        public static unsafe bool ProjectCorrect(PointF[] acPoints, float fHWRatio, ref PointF cRt)
        {
            // The point to transform is packed into two floats. The native code reads it and
            // writes the transformed point back into the same buffer.
            float[] frt = new float[2] { cRt.X, cRt.Y };
            // Assigned inside the fixed block.
            bool rt;
            // Pins the two-float buffer during the call.
            fixed (float* prt = &frt[0])
            {
                // Points 0 to 3 must be top-left, top-right, bottom-right and bottom-left. Fewer
                // than four points makes acPoints[3] throw before native code runs.
                rt = ProjectCorrectDll(acPoints[0].X, acPoints[0].Y, acPoints[1].X, acPoints[1].Y,
                                acPoints[2].X, acPoints[2].Y, acPoints[3].X, acPoints[3].Y, fHWRatio, new IntPtr(prt));
            }
            // cRt is only updated on success, so on failure the caller keeps the original point.
            if (rt)
            {
                // The transformed x is copied back.
                cRt.X = frt[0];
                // The transformed y is copied back.
                cRt.Y = frt[1];
            }
            // Returns the native result unchanged.
            return rt;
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
        /// 根据标定字符串用平移标定方式计算标定字符串
        /// </summary>
        /// <param name="pcPix1">输入,图像坐标1,x/y</param>
        /// <param name="pcPhy1">输入,标定板坐标1,x/y</param>
        /// <param name="pcPix2">输入,图像坐标2,x/y</param>
        /// <param name="pcPhy2">输入,标定板坐标2,x/y</param>
        /// <param name="pcPix3">输入,图像坐标3,x/y</param>
        /// <param name="pcPhy3">输入,标定板坐标3,x/y</param>
        /// <returns>计算成功返回标定字符串,失败返回""</returns>
        public static string countCalibrationStringForTranslate(PointF pcPix1, PointF pcPhy1, PointF pcPix2, PointF pcPhy2, PointF pcPix3, PointF pcPhy3)
        {
            // Each PointF is widened to double in the order pix, then phy, for each of the three
            // pairs. The native library owns the returned char pointer, and it is copied here.
            return Marshal.PtrToStringAnsi(countCalibrationStringForTranslateDll(pcPix1.X, pcPix1.Y, pcPhy1.X, pcPhy1.Y,
                                                                          pcPix2.X, pcPix2.Y, pcPhy2.X, pcPhy2.Y,
                                                                          pcPix3.X, pcPix3.Y, pcPhy3.X, pcPhy3.Y));
        }

        /// <summary>
        /// 根据标定字符串用固定相机平移标定方式计算出某个图像坐标的标定板坐标
        /// </summary>
        /// <param name="strCalibrationString">输入,标定字符串</param>
        /// <param name="pcPix">输入,图像坐标的x/y值</param>
        /// <param name="pcReturn">输出,标定板坐标,x/y </param>
        /// <returns>采用固定相机平移标定方式并标定成功则返回True，否则返回False.</returns>
        public static unsafe bool countPhysicalPosForTranslationFixedCCD(string strCalibrationString, PointF pcPix, ref PointF pcReturn)
        {
            // Must stay allocated until the native call returns. It is freed at the end.
            IntPtr sCaliString = Marshal.StringToHGlobalAnsi(strCalibrationString);

            // Native code writes x then y here. The values start at zero.
            double[] dRes = new double[2];
            bool bRes;
            // Pins the result pair.
            fixed (double* pdGrid = &dRes[0])
            {
                // Float inputs are widened to double for the native call.
                bRes = countPhysicalPosForTranslationFixedCCDDll(sCaliString, pcPix.X, pcPix.Y, new IntPtr(pdGrid));
            }
            // The output is written whatever bRes is. On failure it holds whatever the native side
            // left, starting from zero.
            pcReturn.X = (float)dRes[0];
            pcReturn.Y = (float)dRes[1];

            // Freed only after the results have been copied.
            Marshal.FreeHGlobal(sCaliString);
            return bRes;
        }

        /// <summary>
        /// 根据标定字符串和最新的物理坐标用移动相机平移标定方式计算出某个图像坐标的标定板坐标
        /// </summary>
        /// <param name="strCalibrationString">输入,标定字符串</param>
        /// <param name="pcPix">输入,图像坐标的x/y值</param>
        /// <param name="pcPhy">输入,当前物理坐标的x/y值</param>
        /// <param name="pcReturn">输出,标定板坐标,x/y </param>
        /// <returns>采用移动相机平移标定方式并标定成功则返回True，否则返回False.</returns>
        public static unsafe bool countPhysicalPosForTranslationMovedCCD(string strCalibrationString, PointF pcPix, PointF pcPhy, ref PointF pcReturn)
        {
            // Freed at the end, after the results are copied.
            IntPtr sCaliString = Marshal.StringToHGlobalAnsi(strCalibrationString);

            // Result pair, x then y, starting at zero.
            double[] dRes = new double[2];
            bool bRes;
            // Pins the result pair.
            fixed (double* pdGrid = &dRes[0])
            {
                // pcPhy is the current physical position and is passed after the pixel point.
                bRes = countPhysicalPosForTranslationMovedCCDDll(sCaliString, pcPix.X, pcPix.Y, pcPhy.X, pcPhy.Y, new IntPtr(pdGrid));
            }
            // Written even when bRes is false.
            pcReturn.X = (float)dRes[0];
            pcReturn.Y = (float)dRes[1];

            // Freed after use.
            Marshal.FreeHGlobal(sCaliString);
            return bRes;
        }

        /// <summary>
        /// 根据标定字符串和最新的物理坐标用移动相机平移标定方式计算出某个图像坐标的标定板坐标(通过参考图像计算)
        /// </summary>
        /// <param name="strCalibrationString">输入,标定字符串</param>
        /// <param name="pcPix">输入,图像坐标的x/y值</param>
        /// <param name="pcPhy">输入,当前物理坐标的x/y值</param>
        /// <param name="pcNewPix">输入,最近一次标定或者校正后的参考图像坐标x/y值</param>
        /// <param name="pcReturn">输出,标定板坐标,x/y </param>
        /// <returns>采用移动相机平移标定方式并标定成功则返回True，否则返回False.</returns>
        public static unsafe bool countPhysicalPosForTranslationMovedCCD(string strCalibrationString, PointF pcPix, PointF pcPhy, PointF pcNewPix, ref PointF pcReturn)
        {
            // Freed at the end.
            IntPtr sCaliString = Marshal.StringToHGlobalAnsi(strCalibrationString);

            // Result pair, starting at zero.
            double[] dRes = new double[2];
            bool bRes;
            // Pins the result pair.
            fixed (double* pdGrid = &dRes[0])
            {
                // This overload calls the Ext entry point. pcNewPix is the reference pixel
                // position and is passed last, before the output pointer.
                bRes = countPhysicalPosForTranslationMovedCCDExtDll(sCaliString, pcPix.X, pcPix.Y, pcPhy.X, pcPhy.Y, pcNewPix.X, pcNewPix.Y, new IntPtr(pdGrid));
            }
            // Written even when bRes is false.
            pcReturn.X = (float)dRes[0];
            pcReturn.Y = (float)dRes[1];

            // Freed after use.
            Marshal.FreeHGlobal(sCaliString);
            return bRes;
        }

        /// <summary>
        /// 根据标定字符串用固定相机平移旋转标定方式计算标定字符串
        /// </summary>
        /// <param name="dPix1">输入,图像坐标1,x/y值</param>
        /// <param name="dPhy1">输入,标定板坐标1,x/y值</param>
        /// <param name="dPix2">输入,图像坐标2,x/y值</param>
        /// <param name="dPhy2">输入,标定板坐标2,x/y值</param>
        /// <param name="dPix3">输入,图像坐标3,x/y值</param>
        /// <param name="dPhy3">输入,标定板坐标3,x/y值</param>
        /// <param name="dPix4">输入,图像坐标4,x/y值</param>
        /// <param name="dPhy4">输入,标定板坐标4,x/y值</param>
        /// <returns>计算成功返回标定字符串,失败返回""</returns>
        public static string countCalibrationStringForTranslateAndRotate(
                PointF dPix1, PointF dPhy1,
                PointF dPix2, PointF dPhy2,
                PointF dPix3, PointF dPhy3,
                PointF dPix4, PointF dPhy4)
        {
            // Pairs are passed pix then phy, for points 1 to 4. The returned native string is
            // copied.
            return Marshal.PtrToStringAnsi(countCalibrationStringForTranslateAndRotateDll(dPix1.X, dPix1.Y, dPhy1.X, dPhy1.Y,
                                                                          dPix2.X, dPix2.Y, dPhy2.X, dPhy2.Y,
                                                                          dPix3.X, dPix3.Y, dPhy3.X, dPhy3.Y,
                                                                          dPix4.X, dPix4.Y, dPhy4.X, dPhy4.Y));
        }

        /// <summary>
        /// 根据标定字符串用固定相机平移旋转标定方式计算出某个图像的标定板坐标
        /// </summary>
        /// <param name="strCalibrationString">标定字符串</param>
        /// <param name="dPhy">输入,图像坐标的x/y值</param>
        /// <param name="dPix">输入,图像物理坐标的x/y值</param>
        /// <param name="dAngle">输入,平移后的旋转角度(逆时针)</param>
        /// <param name="pcReturn">输出,标定板坐标,x/y值</param>
        /// <returns>采用固定相机平移旋转标定方式并标定成功则返回True，否则返回False.</returns>
        public static unsafe bool countPhysicalPosForTranslateAndRotate(string strCalibrationString, PointF dPhy, PointF dPix, double dAngle, ref PointF pcReturn)
        {
            // Freed at the end.
            IntPtr sCaliString = Marshal.StringToHGlobalAnsi(strCalibrationString);

            // Result pair, starting at zero.
            double[] dRes = new double[2];
            bool bRes;
            // Pins the result pair.
            fixed (double* pdGrid = &dRes[0])
            {
                // dPhy goes first and dPix second, matching the native parameter order dPhyX,
                // dPhyY, dPixX, dPixY.
                bRes = countPhysicalPosForTranslateAndRotateDll(sCaliString, dPhy.X, dPhy.Y, dPix.X, dPix.Y, dAngle, new IntPtr(pdGrid));
            }
            // Written even when bRes is false.
            pcReturn.X = (float)dRes[0];
            pcReturn.Y = (float)dRes[1];

            // Freed after use.
            Marshal.FreeHGlobal(sCaliString);
            return bRes;
        }

        /// <summary>
        /// 根据标定字符串用移动相机平移旋转标定方式计算标定字符串
        /// </summary>
        /// <param name="dPix1">输入,图像坐标1,x/y值</param>
        /// <param name="dPhy1">输入,标定板坐标1,x/y值</param>
        /// <param name="dPix2">输入,图像坐标2,x/y值</param>
        /// <param name="dPhy2">输入,标定板坐标2,x/y值</param>
        /// <param name="dPix3">输入,图像坐标3,x/y值</param>
        /// <param name="dPhy3">输入,标定板坐标3,x/y值</param>
        /// <param name="dPix4">输入,图像坐标4,x/y值</param>
        /// <param name="dPhy4">输入,标定板坐标4,x/y值</param>
        /// <param name="nWidth">输入,移动的X</param>
        /// <param name="nHeight">输入,移动的Y</param>
        /// <returns>有效返回标定字符串,无效返回""</returns>
        public static string countCalibrationStringForTranslateAndRotateMovedCCD(
                PointF dPix1, PointF dPhy1,
                PointF dPix2, PointF dPhy2,
                PointF dPix3, PointF dPhy3,
                PointF dPix4, PointF dPhy4,
                int nWidth, int nHeight)
        {
            // nWidth and nHeight follow the four pix/phy pairs, matching the native signature.
            return Marshal.PtrToStringAnsi(countCalibrationStringForTranslateAndRotateMovedCCDDll(dPix1.X, dPix1.Y, dPhy1.X, dPhy1.Y,
                                                                          dPix2.X, dPix2.Y, dPhy2.X, dPhy2.Y,
                                                                          dPix3.X, dPix3.Y, dPhy3.X, dPhy3.Y,
                                                                          dPix4.X, dPix4.Y, dPhy4.X, dPhy4.Y, nWidth, nHeight));
        }

        /// <summary>
        /// 根据标定字符串用移动相机平移旋转标定方式计算出某个图像的标定板坐标
        /// </summary>
        /// <param name="strCalibrationString">标定字符串</param>
        /// <param name="dPhy">输入,图像坐标的x/y值</param>
        /// <param name="fAngle">输入,实时角度(逆时针)</param>
        /// <param name="dPix">输入,最近一次标定或者校正后的图像物理坐标的x/y值</param>
        /// <param name="pcReturn">输出,标定板坐标,x/y值</param>
        /// <returns>采用移动相机平移旋转标定方式并标定成功则返回True，否则返回False.</returns>
        public static unsafe bool countPhysicalPosForTranslateAndRotateMovedCCD(string strCalibrationString, PointF dPhy, float fAngle, PointF dPix, ref PointF pcReturn)
        {
            // Freed at the end.
            IntPtr sCaliString = Marshal.StringToHGlobalAnsi(strCalibrationString);

            // Result pair, starting at zero.
            double[] dRes = new double[2];
            bool bRes;
            // Pins the result pair.
            fixed (double* pdGrid = &dRes[0])
            {
                // In the native signature the angle comes after the output pointer, so it is
                // passed last as a float.
                bRes = countPhysicalPosForTranslateAndRotateMovedCCDDll(sCaliString, dPhy.X, dPhy.Y, dPix.X, dPix.Y, new IntPtr(pdGrid), fAngle);
            }
            // Written even when bRes is false.
            pcReturn.X = (float)dRes[0];
            pcReturn.Y = (float)dRes[1];

            // Freed after use.
            Marshal.FreeHGlobal(sCaliString);
            return bRes;
        }

        /// <summary>
        /// 从固定相机平移旋转标定字符串获取标定信息:角度,平移是否同方向
        /// </summary>
        /// <param name="strCalibrationString">输入,标定字符串</param>
        /// <param name="fAngle">输出,角度信息</param>
        /// <param name="bSameCoordType">输出,平移是否同方向</param>
        /// <returns>如果是固定相机平移旋转字符串并成功获取信息返回True,失败返回False.</returns>
        public static unsafe bool getInfoFromCalibrationStringOfTranslateAndRotate(string strCalibrationString, ref double fAngle, ref bool bSameCoordType)
        {
            // Freed at the end.
            IntPtr sCaliString = Marshal.StringToHGlobalAnsi(strCalibrationString);
            // Receives the angle through a pointer to this stack local.
            double dAngle = 0.0;
            // Native code reports 1 for the same direction, 0 for not, and -1 for an error.
            int nSameType = 0;
            // The addresses of the locals are stable because they are stack variables.
            bool bRt = getInfoFromCalibrationStringOfTranslateAndRotateDll(sCaliString, new IntPtr(&dAngle), new IntPtr(&nSameType));
            // The angle is copied back whether or not the call succeeded. It is 0 if native code
            // never wrote it.
            fAngle = dAngle;
            // Only a positive value counts as the same direction. Both 0 and -1 give false.
            if (nSameType > 0)
            {
                bSameCoordType = true;
            }
            else
            {
                bSameCoordType = false;
            }
            // Freed after the call.
            Marshal.FreeHGlobal(sCaliString);
            return bRt;
        }

        /// <summary>
        /// 从移动相机平移旋转标定字符串获取标定信息:角度,平移是否同方向
        /// </summary>
        /// <param name="strCalibrationString">输入,标定字符串</param>
        /// <param name="fAngle">输出,角度信息</param>
        /// <param name="bSameCoordType">输出,平移是否同方向</param>
        /// <returns>如果是移动相机平移旋转字符串并成功获取信息返回True,失败返回False.</returns>
        public static unsafe bool getInfoFromCalibrationStringOfTranslateAndRotateMovedCCD(string strCalibrationString, ref double fAngle, ref bool bSameCoordType)
        {
            // Freed at the end.
            IntPtr sCaliString = Marshal.StringToHGlobalAnsi(strCalibrationString);
            // Angle output, starting at zero.
            double dAngle = 0.0;
            // Direction flag as 1, 0 or -1.
            int nSameType = 0;
            // Same pattern as the fixed-camera version, calling the moved-camera entry point.
            bool bRt = getInfoFromCalibrationStringOfTranslateAndRotateMovedCCDDll(sCaliString, new IntPtr(&dAngle), new IntPtr(&nSameType));
            // Copied back even on failure.
            fAngle = dAngle;
            // Only a positive flag means the same direction.
            if (nSameType > 0)
            {
                bSameCoordType = true;
            }
            else
            {
                bSameCoordType = false;
            }
            // Freed after the call.
            Marshal.FreeHGlobal(sCaliString);
            return bRt;
        }

        /// <summary>
        /// 从平移标定字符串获取标定信息:角度,平移是否同方向
        /// </summary>
        /// <param name="strCalibrationString">输入,标定字符串</param>
        /// <param name="fAngle">输出,角度信息</param>
        /// <param name="bSameCoordType">输出,平移是否同方向</param>
        /// <returns>如果是平移标定字符串并成功获取信息返回True,失败返回False.</returns>
        public static unsafe bool getInfoFromCalibrationStringOfTranslate(string strCalibrationString, ref double fAngle, ref bool bSameCoordType)
        {
            // Freed at the end.
            IntPtr sCaliString = Marshal.StringToHGlobalAnsi(strCalibrationString);
            // Angle output, starting at zero.
            double dAngle = 0.0;
            // For this calibration type the flag is 1 for the same direction and -1 for not.
            int nSameType = 0;
            // Native code writes through pointers to the two locals.
            bool bRt = getInfoFromCalibrationStringOfTranslateDll(sCaliString, new IntPtr(&dAngle), new IntPtr(&nSameType));
            // Copied back even on failure.
            fAngle = dAngle;
            // A value of 1 gives true. A value of -1, or 0 if never written, gives false.
            if (nSameType > 0)
            {
                bSameCoordType = true;
            }
            else
            {
                bSameCoordType = false;
            }
            // Freed after the call.
            Marshal.FreeHGlobal(sCaliString);
            return bRt;
        }

    }

}
