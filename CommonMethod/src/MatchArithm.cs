/*
 * Passes 8-bit indexed gray bitmaps and polygon vertices to the native MatchArithm.dll, then turns
 * its raw outputs back into points, MatchInfo records, strings and flags. Each image method first
 * checks the pixel format and locks the bitmap. When the width is not a multiple of four, it
 * copies the rows into a packed Width*Height buffer, because the native calls receive only the
 * width and height to describe that buffer; the buffer is freed and the bitmap unlocked before
 * returning. Polygons are flattened into interleaved x,y int arrays and pinned with fixed. A
 * template loaded under an integer ID by loadTemplate is then selected by the same ID in the match
 * and feature calls. Failures that are checked or caught here are reported through LastError plus
 * an empty, null, false or -1 result.
 */
using System;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

//图像匹配相关的算法
namespace CommonMethod
{
    /// <summary>
    /// The only managed state is LastError. All DLL entry points are static, so instances differ
    /// only in the error text they hold.
    /// </summary>
    public class MatchArithm
    {
        #region "??????"
        /// <summary>
        /// One match result. Angle, OffX and OffY come from the native rotate and offset outputs,
        /// and Reliability is the ratio the native match returns. transTmplateCoord2OriginalCoord
        /// and transOriginalCoord2TmplCoord read all three placement values back.
        /// </summary>
        public class MatchInfo
        {
            public float Reliability { get; set; }
            public float Angle { get; set; }
            public float OffX { get; set; }
            public float OffY { get; set; }
        }
        #endregion

        #region "DLL????"
        /// <summary>
        /// transGrayAligned2Gray is called by every image method below when the width is not a
        /// multiple of four, to fill a Width*Height buffer from the locked bitmap. adjustGray alone
        /// calls transGray2GrayAligned, to write its processed buffer back into the bitmap.
        /// </summary>
        [DllImport("MatchArithm.dll", EntryPoint = "transGrayAligned2Gray", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void transGrayAligned2GrayDll(System.IntPtr puchGrayAligned, System.IntPtr puchGray, int nWidth, int nHeight);
        [DllImport("MatchArithm.dll", EntryPoint = "transGray2GrayAligned", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void transGray2GrayAlignedDll(System.IntPtr puchGray, System.IntPtr puchGrayAligned, int nWidth, int nHeight);

        /// <summary>
        /// pnVerts is an interleaved x,y int array: the first nPart1Num pairs are the positive
        /// polygon and the next nPart2Num pairs are the negative polygons, laid out the way
        /// loadTemplate and assessContrast build them.
        /// </summary>
        [DllImport("MatchArithm.dll", EntryPoint = "loadTemplate", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void loadTemplateDll(int nID, System.IntPtr puchGrayTemplate,int nWidthTmpl,int nHeightTmpl, int nBorderContrast,int nMaxBorderCharacter,int nMinBorderAreaSize,System.IntPtr pnVerts,int nPart1Num,int nPart2Num);
        /// <summary>
        /// Fills up to nMaxPointsNum x,y pairs into pnVerts and returns how many it wrote, which is
        /// how getCharactors reads the result.
        /// </summary>
        [DllImport("MatchArithm.dll", EntryPoint = "getCharactors", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int getCharactorsDll(int nID, System.IntPtr pnVerts, int nMaxPointsNum);
        [DllImport("MatchArithm.dll", EntryPoint = "getMainCharactorPos", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int getMainCharactorPosDll(int nID);
        [DllImport("MatchArithm.dll", EntryPoint = "setMainCharactorPos", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void setMainCharactorPosDll(int nID,int nMainPoint);

        /// <summary>
        /// Each of pfRotate, pfOffX and pfOffY points at a single float local in the wrapper. The
        /// float return value becomes MatchInfo.Reliability.
        /// </summary>
        [DllImport("MatchArithm.dll", EntryPoint = "CenterMatchGray8", CallingConvention = CallingConvention.Cdecl)]
        protected static extern float CenterMatchGray8Dll(int nTmplID, System.IntPtr puchGray, int nWidth, int nHeight, float fMaxRotation,float fAngleUnit,float fAngleError, IntPtr pfRotate, IntPtr pfOffX, IntPtr pfOffY );
        /// <summary>
        /// pnSearchROIRect is either IntPtr.Zero or a pointer to four ints ordered Bottom, Top,
        /// Left, Right.
        /// </summary>
        [DllImport("MatchArithm.dll", EntryPoint = "countMatchGray8", CallingConvention = CallingConvention.Cdecl)]
        protected static extern float countMatchGray8Dll(int nID, System.IntPtr puchGray, int nWidth, int nHeight, float fMaxRotation,float fCredibleMatchRatio, IntPtr pfRotate, IntPtr pfOffX, IntPtr pfOffY, int nFlexNum, IntPtr pnSearchROIRect);
        /// <summary>
        /// pfRotate, pfOffX, pfOffY and pfMatchRatio are arrays of nResultNum floats. The int
        /// return value is the number of leading entries the wrapper copies into MatchInfo records.
        /// </summary>
        [DllImport("MatchArithm.dll", EntryPoint = "countMatchGray8Ext", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int countMatchGray8ExtDll(int nTmplID, System.IntPtr puchGray, int nWidth, int nHeight, int nMinDis, float fMaxRotation,float fMinInitMatchRatio, float fMinVerifyMatchRatio,IntPtr pfRotate, IntPtr pfOffX, IntPtr pfOffY, IntPtr pfMatchRatio, int nResultNum, int nFlexNum, IntPtr pnSearchROIRect);

        /// <summary>
        /// pfCoordX and pfCoordY each point at one float that holds the input point on entry; the
        /// wrapper reads the converted point back from them. The native argument order puts source
        /// size before template size.
        /// </summary>
        [DllImport("MatchArithm.dll", EntryPoint = "transTmplCoord2OriginalCoord", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void transTmplCoord2OriginalCoordDll(float fRotate,float fOffX,float fOffY,int nSrcWidth,int nSrcHeight, int nTmplWidth, int nTmplHeight,IntPtr pfCoordX, IntPtr pfCoordY);
        [DllImport("MatchArithm.dll", EntryPoint = "transOriginalCoord2TmplCoord", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void transOriginalCoord2TmplCoordDll(float fRotate, float fOffX, float fOffY, int nSrcWidth, int nSrcHeight, int nTmplWidth, int nTmplHeight, IntPtr pfCoordX, IntPtr pfCoordY);
        
        
        /// <summary>
        /// Writes x,y pairs into pnRtPoints, up to nMaxRtPointNum points, and returns the count.
        /// bWhite receives the wrapper's bBrightTarget flag.
        /// </summary>
        [DllImport("MatchArithm.dll", EntryPoint = "getROIBone", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int getROIBoneDll(System.IntPtr puchGray, int nWidth,int nHeight, int nThreshold,bool bWhite,int nLeakWidth, System.IntPtr pnROIVerts,int nVertNum,IntPtr pnRtPoints,int nMaxRtPointNum,int nPointInteval);
        [DllImport("MatchArithm.dll", EntryPoint = "getCalibrationPoint", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void getCalibrationPointDll(System.IntPtr puchGray, int nWidth, int nHeight,bool bWhiteBackGround, IntPtr pnPixX,IntPtr pnPixY);

        /// <summary>
        /// szCalibrationString must be a null-terminated GB2312 byte buffer. pnPhyX and pnPhyY
        /// carry the current physical position in and the result out. A false return is treated by
        /// the wrapper as a malformed calibration string.
        /// </summary>
        [DllImport("MatchArithm.dll", EntryPoint = "getPhyCoord", CallingConvention = CallingConvention.Cdecl)]
        protected static extern bool getPhyCoordDll(System.IntPtr szCalibrationString, int nPixX, int nPixY,IntPtr pnPhyX,IntPtr pnPhyY);
        /// <summary>
        /// Returns a pointer to null-terminated bytes, which the wrapper scans for at most 300
        /// bytes and decodes as GB2312.
        /// </summary>
        [DllImport("MatchArithm.dll", EntryPoint = "getCalibrationString", CallingConvention = CallingConvention.Cdecl)]
        protected static extern System.IntPtr getCalibrationStringDll(int nPixX1,int nPixY1,int nPhyX1,int nPhyY1,int nPixX2,int nPixY2,int nPhyX2,int nPhyY2, int nHeadPhyX,int nHeadPhyY);
        [DllImport("MatchArithm.dll", EntryPoint = "getPhyCoord4Axis", CallingConvention = CallingConvention.Cdecl)]
        protected static extern bool getPhyCoord4AxisDll(System.IntPtr szCalibrationString, int nPixX, int nPixY, IntPtr pnPhyX, IntPtr pnPhyY,float fAngle);
        [DllImport("MatchArithm.dll", EntryPoint = "getCalibrationString4Axis", CallingConvention = CallingConvention.Cdecl)]
        protected static extern System.IntPtr getCalibrationString4AxisDll(int nPixX1, int nPixY1, int nPhyX1, int nPhyY1, int nPixX2, int nPixY2, int nPhyX2, int nPhyY2,int nHeadPhyX,int nHeadPhyY,int nHeadPhyX180,int nHeadPhyY180);

        /// <summary>
        /// The bool result is mapped by the wrapper to 1 for true and 0 for false.
        /// </summary>
        [DllImport("MatchArithm.dll", EntryPoint = "NeedModifyROIDirection", CallingConvention = CallingConvention.Cdecl)]
        protected static extern bool NeedModifyROIDirectionDll(System.IntPtr puchGray, int nWidth, int nHeight,int nThreshold,bool bInvert,bool bMoreMain, int nStartX,int nStartY,int nEndX,int nEndY, System.IntPtr pnROIVerts, int nVertNum);

        /// <summary>
        /// Works in place on the packed gray buffer, which is why adjustGray copies that buffer
        /// back into the bitmap when the width is padded.
        /// </summary>
        [DllImport("MatchArithm.dll", EntryPoint = "adjustGray8", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void adjustGray8Dll(IntPtr puchGray, int nWidth, int nHeight, bool bUseGamma, float fGamma, bool bUseHistogram, float fBlackCut, float fWhiteCut);

        [DllImport("MatchArithm.dll", EntryPoint = "assessContrast", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int assessContrastDll(IntPtr puchGrayTemplate, int nWidthTmpl, int nHeightTmpl, IntPtr pnVerts, int nPart1Num, int nPart2Num);

        /// <summary>
        /// pnPosition points at two ints receiving the found x and y. The float return value is
        /// passed straight through by findMark.
        /// </summary>
        [DllImport("MatchArithm.dll", EntryPoint = "findMark", CallingConvention = CallingConvention.Cdecl)]
        protected static extern float findMarkDll(IntPtr puchGray, int nWidth, int nHeight, IntPtr puchMark, int nMarkWidth, int nMarkHeight, int nScaleAccDeg,int nSampleAccDeg, IntPtr pnPosition, bool bUseSrcMask, bool bUseTmplMask);

        /// <summary>
        /// Written only on failure paths and never cleared by a successful call, so callers should
        /// read it only right after a call reported failure.
        /// </summary>
        public string LastError { get; set; }
          
        #endregion

        #region "???????"

        /// <summary>
        /// Registers a template image and its region polygons with the native library under nID.
        /// Later calls to getCharactors, getMainCharactorPos, matchGray8, matchGray8Ext and
        /// CenterMatchGray8 select the template by the same ID. On failure the method sets
        /// LastError and returns without signalling anything else.
        /// </summary>
        public void loadTemplate(int nID, Bitmap pcTemplateGray, int nBorderContrast, int nMaxBorderCharacter, int nMinBorderAreaSize,Point[] apcPositiveROIVerts, ArrayList lstNegativeROIs)
        {
            if (pcTemplateGray == null || pcTemplateGray.Width == 0 || pcTemplateGray.Height == 0 || pcTemplateGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片只支持8位灰度图像.";
                return;
            }

            // The vertex count stays zero unless the positive polygon has at least three vertices,
            // and negative polygons with fewer than three vertices are not counted. Example: a
            // 4-vertex positive polygon plus negatives of 3 and 2 vertices gives 4+3 = 7 points,
            // so aPoints has 14 ints.
            int nPointsNum = 0;
            if (apcPositiveROIVerts.Length >= 3)
            {
                nPointsNum = apcPositiveROIVerts.Length;
                if (lstNegativeROIs.Count > 0)
                {
                    for (int i = 0; i < lstNegativeROIs.Count; i++)
                    {
                        Point[] tmpPointArray = (Point[])lstNegativeROIs[i];
                        if(tmpPointArray.Length >=3)
                        {
                            nPointsNum += tmpPointArray.Length;
                        }
                    }
                }
            }

            int[] aPoints = new int[nPointsNum * 2];

            int nIndex = 0;
            
            // Positive vertices fill the first pairs, so the native side can split the array using
            // the positive count passed as nPart1Num.
            if (apcPositiveROIVerts.Length >= 3)
            {
                for (int i = 0; i < apcPositiveROIVerts.Length; i++)
                {
                    aPoints[nIndex * 2] = apcPositiveROIVerts[i].X;
                    aPoints[nIndex * 2 + 1] = apcPositiveROIVerts[i].Y;
                    nIndex++;
                }
            }
            
            // Negative polygons are appended in list order, as counted above: only behind a positive
            // polygon, skipping any with fewer than three vertices. nNegativePointsNum is the total passed as nPart2Num; in the 4,3,2 example
            // it ends at 3, with the triangle at pairs 4 to 6.
            int nNegativePointsNum = 0;
            if(apcPositiveROIVerts.Length >= 3 && lstNegativeROIs.Count > 0)
            {
                for(int i=0;i<lstNegativeROIs.Count;i++)
                {
                    // Each list entry is cast to Point[], so an entry of any other type throws
                    // InvalidCastException here, outside the try block.
                    Point[] tmpPointArray = (Point[])lstNegativeROIs[i];
                    if (tmpPointArray.Length >= 3)
                    {
                        for (int j = 0; j < tmpPointArray.Length; j++)
                        {
                            aPoints[nIndex * 2] = tmpPointArray[j].X;
                            aPoints[nIndex * 2 + 1] = tmpPointArray[j].Y;
                            nIndex++;
                            nNegativePointsNum++;
                        }
                    }
                }
            }



            // The lock stays held until after the native call, because destPtr may be Scan0
            // itself.
            BitmapData bmpData = pcTemplateGray.LockBits(new Rectangle(0, 0, pcTemplateGray.Width, pcTemplateGray.Height),ImageLockMode.ReadWrite, pcTemplateGray.PixelFormat);

            IntPtr destPtr = bmpData.Scan0;
            // GDI+ pads each 8bpp row to a multiple of four bytes. Example: width 10 gives
            // (10+3)/4*4 = 12, which differs from 10, so the rows are copied into a packed buffer
            // of 10*Height bytes. Width 12 gives 12, so Scan0 is passed directly.
            if ((pcTemplateGray.Width + 3) / 4 * 4 != pcTemplateGray.Width)
            {
                destPtr = Marshal.AllocHGlobal(pcTemplateGray.Width * pcTemplateGray.Height); 
                transGrayAligned2GrayDll(bmpData.Scan0, destPtr, pcTemplateGray.Width, pcTemplateGray.Height);
            }
            
            try
            {
                // A zero-length array cannot be pinned with &aPoints[0], so an empty vertex list
                // goes through the else branch with IntPtr.Zero and zero counts.
                if (aPoints.Length > 0)
                {
                    unsafe
                    {
                        fixed (int* aPointPtr = &aPoints[0])
                        {
                            IntPtr pctmp = new IntPtr(aPointPtr);


                            loadTemplateDll(nID, destPtr, pcTemplateGray.Width, pcTemplateGray.Height, nBorderContrast, nMaxBorderCharacter, nMinBorderAreaSize, pctmp, apcPositiveROIVerts.Length, nNegativePointsNum);

                        }
                    }
                }
                else
                {
                    loadTemplateDll(nID, destPtr, pcTemplateGray.Width, pcTemplateGray.Height, nBorderContrast, nMaxBorderCharacter, nMinBorderAreaSize, IntPtr.Zero, 0,0);
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }

            // The same width test decides whether destPtr is a buffer allocated here, which must
            // be freed, or Scan0, which belongs to the bitmap.
            if ((pcTemplateGray.Width + 3) / 4 * 4 != pcTemplateGray.Width)
            {
                Marshal.FreeHGlobal(destPtr);
            }
            pcTemplateGray.UnlockBits(bmpData);

        }

        /// <summary>
        /// Builds the same positive-then-negative vertex array as loadTemplate and returns the
        /// native contrast score for the template image within those polygons. It returns 0 on a
        /// format error and also when the native call throws, with LastError set in both cases.
        /// </summary>
        public int assessContrast(Bitmap pcTemplateGray, Point[] apcPositiveROIVerts, ArrayList lstNegativeROIs)
        {
            int nResult = 0;
            if (pcTemplateGray == null || pcTemplateGray.Width == 0 || pcTemplateGray.Height == 0 || pcTemplateGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片只支持8位灰度图像.";
                return 0;
            }

            // Same counting rule as loadTemplate: positive polygons need at least three vertices
            // to be counted, and negatives with fewer than three vertices are dropped.
            int nPointsNum = 0;
            if (apcPositiveROIVerts.Length >= 3)
            {
                nPointsNum = apcPositiveROIVerts.Length;
                if (lstNegativeROIs.Count > 0)
                {
                    for (int i = 0; i < lstNegativeROIs.Count; i++)
                    {
                        Point[] tmpPointArray = (Point[])lstNegativeROIs[i];
                        if (tmpPointArray.Length >= 3)
                        {
                            nPointsNum += tmpPointArray.Length;
                        }
                    }
                }
            }

            int[] aPoints = new int[nPointsNum * 2];

            int nIndex = 0;

            if (apcPositiveROIVerts.Length >= 3)
            {
                for (int i = 0; i < apcPositiveROIVerts.Length; i++)
                {
                    aPoints[nIndex * 2] = apcPositiveROIVerts[i].X;
                    aPoints[nIndex * 2 + 1] = apcPositiveROIVerts[i].Y;
                    nIndex++;
                }
            }

            int nNegativePointsNum = 0;
            if (apcPositiveROIVerts.Length >= 3 && lstNegativeROIs.Count > 0)
            {
                for (int i = 0; i < lstNegativeROIs.Count; i++)
                {
                    Point[] tmpPointArray = (Point[])lstNegativeROIs[i];
                    if (tmpPointArray.Length >= 3)
                    {
                        for (int j = 0; j < tmpPointArray.Length; j++)
                        {
                            aPoints[nIndex * 2] = tmpPointArray[j].X;
                            aPoints[nIndex * 2 + 1] = tmpPointArray[j].Y;
                            nIndex++;
                            nNegativePointsNum++;
                        }
                    }
                }
            }

            

            BitmapData bmpData = pcTemplateGray.LockBits(new Rectangle(0, 0, pcTemplateGray.Width, pcTemplateGray.Height), ImageLockMode.ReadWrite, pcTemplateGray.PixelFormat);

            IntPtr destPtr = bmpData.Scan0; 
            if ((pcTemplateGray.Width + 3) / 4 * 4 != pcTemplateGray.Width)
            {
                destPtr = Marshal.AllocHGlobal(pcTemplateGray.Width * pcTemplateGray.Height); 
                transGrayAligned2GrayDll(bmpData.Scan0, destPtr, pcTemplateGray.Width, pcTemplateGray.Height);
            }
           

            try
            {
                // The pinned branch passes the array and both counts. The empty branch passes
                // IntPtr.Zero and a positive count of 0.
                if (aPoints.Length > 0)
                {
                    unsafe
                    {
                        fixed (int* aPointPtr = &aPoints[0])
                        {
                            IntPtr pctmp = new IntPtr(aPointPtr);


                            nResult = assessContrastDll(destPtr, pcTemplateGray.Width, pcTemplateGray.Height, pctmp, apcPositiveROIVerts.Length, nNegativePointsNum);

                        }
                    }
                }
                else
                {
                    nResult = assessContrastDll(destPtr, pcTemplateGray.Width, pcTemplateGray.Height, IntPtr.Zero, 0, nNegativePointsNum);
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }

            // Frees the packed copy only when one was allocated, then releases the bitmap lock.
            if ((pcTemplateGray.Width + 3) / 4 * 4 != pcTemplateGray.Width)
            {
                Marshal.FreeHGlobal(destPtr);
            }
         
            pcTemplateGray.UnlockBits(bmpData);
            

            return nResult;
        }


        /// <summary>
        /// Asks the native library for the feature points of template nID. It reserves room for
        /// nMaxPointsNum points as interleaved ints, for example 50 points as 100 ints, and
        /// converts only the count the DLL reports into Points. nMaxPointsNum must be at least 1 so
        /// that aPoints[0] exists to pin.
        /// </summary>
        public System.Drawing.Point[] getCharactors(int nID, int nMaxPointsNum)
        {
            System.Drawing.Point[] apcPtr = new Point[0];
            int[] aPoints = new int[nMaxPointsNum * 2];
            unsafe
            {
                fixed (int* aPointPtr = &aPoints[0])
                {
                    IntPtr pctmp = new IntPtr(aPointPtr);
                    int nCharNum = getCharactorsDll(nID, pctmp, nMaxPointsNum);
                    apcPtr = new Point[nCharNum];
                    for (int i = 0; i < nCharNum; i++)
                    {
                        // Pair i sits at indices 2i and 2i+1, so point 3 comes from aPoints[6] and
                        // aPoints[7].
                        apcPtr[i] = new Point(aPoints[i * 2], aPoints[i * 2 + 1]);
                    }
                }
            }
            return apcPtr;
        }

        /// <summary>
        /// Thin pass-through. The returned index refers to the template registered under nID.
        /// </summary>
        public int getMainCharactorPos(int nID)
        {
            return getMainCharactorPosDll(nID);
        }

        /// <summary>
        /// Thin pass-through that sets the main point index for template nID. It changes only
        /// native state, nothing held here.
        /// </summary>
        public void setMainCharactorPos(int nID,int nMainPoint)
        {
            setMainCharactorPosDll(nID, nMainPoint);
        }

        /// <summary>
        /// Finds up to 100 occurrences of template nID in pcGray and returns one MatchInfo per
        /// result the DLL reports. The array is empty on a format error or when the native call
        /// throws, because nResultNum then stays 0.
        /// </summary>
        public MatchInfo[] matchGray8Ext(int nID, Bitmap pcGray, float fMaxRot, int nMinDis,float fMinInitMatchRatio, float fMinVerifyMatchRatio, int nFlexNum, Rectangle pcSearchROI)
        {
            MatchInfo[] matchInfo = new MatchInfo[0];
            if (pcGray == null || pcGray.Width == 0 || pcGray.Height == 0 || pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片只支持8位灰度图像.";
                return matchInfo;
            }

            BitmapData bmpData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);


            // Each output array holds 100 floats, matching the 100 passed as nResultNum, so the
            // DLL cannot be told to write more entries than these arrays hold.
            float[] fRotate = new float[100];
            float[] fOffX = new float[100];
            float[] fOffY = new float[100];
            float[] fMatchRatio = new float[100];
            IntPtr pfRotate = IntPtr.Zero;
            IntPtr pfOffX = IntPtr.Zero;
            IntPtr pfOffY = IntPtr.Zero;
            IntPtr pfMatchRatio = IntPtr.Zero;


            IntPtr destPtr = bmpData.Scan0;
            int nResultNum = 0;
            if ((pcGray.Width + 3) / 4 * 4 != pcGray.Width)
            {
                destPtr = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                transGrayAligned2GrayDll(bmpData.Scan0, destPtr, pcGray.Width, pcGray.Height);
            }
            unsafe
            {
                // All four arrays stay pinned for the whole native call, since the DLL writes
                // through the raw pointers built inside these fixed blocks.
                fixed (float* fRotatePtr = &fRotate[0])
                {
                    fixed (float* fOffXPtr = &fOffX[0])
                    {
                        fixed (float* fOffYPtr = &fOffY[0])
                        {
                            fixed (float* fMatchRatioPtr = &fMatchRatio[0])
                            {
                                pfRotate = new IntPtr(fRotatePtr);
                                pfOffX = new IntPtr(fOffXPtr);
                                pfOffY = new IntPtr(fOffYPtr);
                                pfMatchRatio = new IntPtr(fMatchRatioPtr);
                                try
                                {
                                    // A search rectangle is used only when its area exceeds 10
                                    // pixels. Example: 3x3 = 9 searches the whole image through
                                    // IntPtr.Zero, while 4x3 = 12 passes the rectangle.
                                    if (pcSearchROI.Width * pcSearchROI.Height > 10)
                                    {
                                        // The native side expects the edges ordered Bottom, Top,
                                        // Left, Right, not the usual X, Y, Width, Height.
                                        int[] pnSearchROIRect = new int[4] { pcSearchROI.Bottom, pcSearchROI.Top, pcSearchROI.Left, pcSearchROI.Right };
                                        fixed (int* pnSearchROIRectPtr = &pnSearchROIRect[0])
                                        {
                                            IntPtr pvSearchROIRectPtr = new IntPtr(pnSearchROIRectPtr);
                                            nResultNum = countMatchGray8ExtDll(nID, destPtr, pcGray.Width, pcGray.Height, nMinDis, fMaxRot, fMinInitMatchRatio, fMinVerifyMatchRatio, pfRotate, pfOffX, pfOffY, pfMatchRatio, 100,nFlexNum, pvSearchROIRectPtr);
                                        }
                                    }
                                    else
                                    {
                                        nResultNum = countMatchGray8ExtDll(nID, destPtr, pcGray.Width, pcGray.Height, nMinDis, fMaxRot, fMinInitMatchRatio, fMinVerifyMatchRatio, pfRotate, pfOffX, pfOffY, pfMatchRatio, 100,nFlexNum, IntPtr.Zero);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LastError = ex.Message;
                                }
                            }
                        }
                    }
                }
            }

            // Only the first nResultNum entries of each array are meaningful; the rest keep their
            // zero initial values.
            matchInfo = new MatchInfo[nResultNum];
            for (int i = 0; i < nResultNum; i++)
            {
                matchInfo[i] = new MatchInfo();
                matchInfo[i].Angle = fRotate[i];
                matchInfo[i].OffX = fOffX[i];
                matchInfo[i].OffY = fOffY[i];
                matchInfo[i].Reliability = fMatchRatio[i];
            }

            if ((pcGray.Width + 3) / 4 * 4 != pcGray.Width)
            { 
                Marshal.FreeHGlobal(destPtr); 
            }
            pcGray.UnlockBits(bmpData);

            return matchInfo;
        }

        /// <summary>
        /// Runs the native centre match for template nID over the whole image and returns a single
        /// MatchInfo. It returns null on a format error or if the native call throws.
        /// </summary>
        public unsafe MatchInfo CenterMatchGray8(int nID, Bitmap pcGray, float fMaxRot)
        {
            MatchInfo matchInfo = null;
            if (pcGray == null || pcGray.Width == 0 || pcGray.Height == 0 || pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片只支持8位灰度图像.";
                return matchInfo;
            }

            BitmapData bmpData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite,
                pcGray.PixelFormat);

            // These are stack locals of an unsafe method, so their addresses can be taken without
            // fixed and handed to the DLL as output slots.
            float fRatio = 0f;
            float fRotate = 0f;
            float fOffX = 0f;
            float fOffY = 0f;


            IntPtr pfRotate = IntPtr.Zero;
            IntPtr pfOffX = IntPtr.Zero;
            IntPtr pfOffY = IntPtr.Zero;

            IntPtr destPtr = bmpData.Scan0;
            if ((pcGray.Width + 3) / 4 * 4 != pcGray.Width)
            {
                destPtr = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                transGrayAligned2GrayDll(bmpData.Scan0, destPtr, pcGray.Width, pcGray.Height);
            }

            pfRotate = new IntPtr(&fRotate);
            pfOffX = new IntPtr(&fOffX);
            pfOffY = new IntPtr(&fOffY);
            try
            {
                // The angle unit and angle error are fixed at 3 and 0.01 here, so callers control
                // only the maximum rotation.
                fRatio = CenterMatchGray8Dll(nID, destPtr, pcGray.Width, pcGray.Height, fMaxRot,3,0.01f, pfRotate, pfOffX, pfOffY);

                matchInfo = new MatchInfo();
                matchInfo.Angle = fRotate;
                matchInfo.OffX = fOffX;
                matchInfo.OffY = fOffY;
                matchInfo.Reliability = fRatio;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }
            if ((pcGray.Width + 3) / 4 * 4 != pcGray.Width)
            {
                Marshal.FreeHGlobal(destPtr);
            }
         
            pcGray.UnlockBits(bmpData);

            return matchInfo;
        }

        /// <summary>
        /// Single best match of template nID, optionally limited to a search rectangle. It returns
        /// null on a format error or native exception, and otherwise a MatchInfo whose Reliability
        /// is the native return value, whatever its size.
        /// </summary>
        public unsafe MatchInfo matchGray8(int nID, Bitmap pcGray, float fMaxRot,float fCredibleMatchRatio, int nFlexNum, Rectangle pcSearchROI)
        {
            MatchInfo matchInfo = null;
            if (pcGray == null || pcGray.Width == 0 || pcGray.Height == 0 || pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片只支持8位灰度图像.";
                return matchInfo;
            }

            BitmapData bmpData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite,
                pcGray.PixelFormat);

            float fRatio = 0f;
            float fRotate = 0f;
            float fOffX = 0f;
            float fOffY = 0f;


            IntPtr pfRotate = IntPtr.Zero;
            IntPtr pfOffX = IntPtr.Zero;
            IntPtr pfOffY = IntPtr.Zero;

            IntPtr destPtr =bmpData.Scan0;
            if ((pcGray.Width + 3) / 4 * 4 != pcGray.Width)
            {
                destPtr =Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                transGrayAligned2GrayDll(bmpData.Scan0, destPtr, pcGray.Width, pcGray.Height);
            }

            pfRotate = new IntPtr(&fRotate);
            pfOffX = new IntPtr(&fOffX);
            pfOffY = new IntPtr(&fOffY);
            try
            {
                // Same area rule as matchGray8Ext: an area of 10 or less searches the whole image.
                if (pcSearchROI.Width * pcSearchROI.Height > 10)
                {
                    // Edges ordered Bottom, Top, Left, Right for the native side.
                    int[] pnSearchROIRect = new int[4] { pcSearchROI.Bottom, pcSearchROI.Top, pcSearchROI.Left, pcSearchROI.Right };
                    fixed (int* pnSearchROIRectPtr = &pnSearchROIRect[0])
                    {
                        IntPtr pvSearchROIRectPtr = new IntPtr(pnSearchROIRectPtr);

                        fRatio = countMatchGray8Dll(nID, destPtr, pcGray.Width, pcGray.Height, fMaxRot, fCredibleMatchRatio, pfRotate, pfOffX, pfOffY, nFlexNum, pvSearchROIRectPtr);
                    }
                }
                else
                {
                    fRatio = countMatchGray8Dll(nID, destPtr, pcGray.Width, pcGray.Height, fMaxRot, fCredibleMatchRatio, pfRotate, pfOffX, pfOffY, nFlexNum, IntPtr.Zero);
                }

                matchInfo = new MatchInfo();
                matchInfo.Angle = fRotate;
                matchInfo.OffX = fOffX;
                matchInfo.OffY = fOffY;
                matchInfo.Reliability = fRatio;

            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }
            if ((pcGray.Width + 3) / 4 * 4 != pcGray.Width)
            {
                Marshal.FreeHGlobal(destPtr);
            }

            pcGray.UnlockBits(bmpData);
            

            return matchInfo;
        }

        /// <summary>
        /// Maps pcPoint from template coordinates into source image coordinates using the angle and
        /// offsets of a match, and overwrites pcPoint with the result. It returns false only for a
        /// null match or a caught exception.
        /// </summary>
        public unsafe bool transTmplateCoord2OriginalCoord(MatchInfo pcMatchInfo, int nTmplWidth, int nTmplHeight, int nSrcWidth, int nSrcHeight,ref PointF pcPoint)
        {
            if (pcMatchInfo == null)
            {
                LastError = "参数pcMatchInfo不能为空.";
                return false;
            }

            bool bResult = true;
            try
            {
                // The point is copied into float locals because the DLL reads the input from, and
                // writes the output through, the same two addresses.
                float fOffX = pcPoint.X;
                float fOffY = pcPoint.Y;
                IntPtr pctmp1 = new IntPtr(&fOffX);
                IntPtr pctmp2 = new IntPtr(&fOffY);
                transTmplCoord2OriginalCoordDll(pcMatchInfo.Angle, pcMatchInfo.OffX, pcMatchInfo.OffY,nSrcWidth,nSrcHeight, nTmplWidth, nTmplHeight, pctmp1, pctmp2);
                // The casts truncate toward zero before storing back into the PointF. Example:
                // 12.7 becomes 12 and -3.6 becomes -3, so the result always has whole-number
                // coordinates.
                pcPoint.X = (int)fOffX;
                pcPoint.Y = (int)fOffY;
            } 
            catch(Exception ex)
            {
                LastError = ex.Message;
                bResult = false;
            }


            return bResult;
        }
        /// <summary>
        /// Inverse direction of transTmplateCoord2OriginalCoord. It takes the same arguments and
        /// converts pcPoint in place from source coordinates to template coordinates.
        /// </summary>
        public unsafe bool transOriginalCoord2TmplCoord(MatchInfo pcMatchInfo, int nTmplWidth, int nTmplHeight, int nSrcWidth, int nSrcHeight, ref PointF pcPoint)
        {
            if (pcMatchInfo == null)
            {
                LastError = "参数pcMatchInfo不能为空.";
                return false;
            }

            bool bResult = true;
            try
            {
                float fOffX = pcPoint.X;
                float fOffY = pcPoint.Y;
                IntPtr pctmp1 = new IntPtr(&fOffX);
                IntPtr pctmp2 = new IntPtr(&fOffY);
                transOriginalCoord2TmplCoordDll(pcMatchInfo.Angle, pcMatchInfo.OffX, pcMatchInfo.OffY, nSrcWidth, nSrcHeight, nTmplWidth, nTmplHeight, pctmp1, pctmp2);
                // Same truncation toward zero as the forward conversion: fractional parts are
                // dropped.
                pcPoint.X = (int)fOffX;
                pcPoint.Y = (int)fOffY;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                bResult = false;
            }


            return bResult;
        }

        /// <summary>
        /// Builds a calibration string from two pixel/physical point pairs and a head position. The
        /// result is the text later passed to transPixCoord2PhysicalCoord. It returns an empty
        /// string if an exception is caught.
        /// </summary>
        public string getCalibrationString(Point pcPix1,Point pcPhy1,Point pcPix2,Point pcPhy2,Point pcHeadPhy)
        {
            String strValue = "";
            try
            {

                IntPtr MyData = getCalibrationStringDll(pcPix1.X, pcPix1.Y, pcPhy1.X, pcPhy1.Y, pcPix2.X, pcPix2.Y, pcPhy2.X, pcPhy2.Y,pcHeadPhy.X,pcHeadPhy.Y);
                unsafe
                {
                    byte* pbyMyData = (byte*)(MyData.ToPointer());
                    int n = 0;
                    // Looks for the terminator within the first 300 bytes. If none is found, n
                    // stays 0 and the result is an empty string rather than a truncated one.
                    for (int i = 0; i < 300; i++)
                    {
                        if (pbyMyData[i] == '\0')
                        {
                            n = i;
                            break;
                        }
                    }

                    byte[] bytMyData = new byte[n];

                    for (int j = 0; j < n; j++)
                    {
                        bytMyData[j] = pbyMyData[j];
                    }
                    // Decoded as GB2312, the same code page the transPixCoord2PhysicalCoord
                    // methods use to encode the string back into bytes.
                    strValue = System.Text.Encoding.GetEncoding("GB2312").GetString(bytMyData);
                }
            }
            catch(Exception ex)
            {
                LastError = ex.Message;
            }
            return strValue;
        }

        /// <summary>
        /// Same as getCalibrationString, but with a second head position, pcHeadPhy180. The
        /// resulting string pairs with transPixCoord2PhysicalCoord4Axis.
        /// </summary>
        public string getCalibrationString4Axis(Point pcPix1, Point pcPhy1, Point pcPix2, Point pcPhy2, Point pcHeadPhy,Point pcHeadPhy180)
        {
            String strValue = "";
            try
            {

                IntPtr MyData = getCalibrationString4AxisDll(pcPix1.X, pcPix1.Y, pcPhy1.X, pcPhy1.Y, pcPix2.X, pcPix2.Y, pcPhy2.X, pcPhy2.Y,pcHeadPhy.X,pcHeadPhy.Y,pcHeadPhy180.X,pcHeadPhy180.Y);
                unsafe
                {
                    byte* pbyMyData = (byte*)(MyData.ToPointer());
                    int n = 0;
                    // Same 300-byte terminator scan: a string without a terminator in range comes
                    // back empty.
                    for (int i = 0; i < 300; i++)
                    {
                        if (pbyMyData[i] == '\0')
                        {
                            n = i;
                            break;
                        }
                    }
                    byte[] bytMyData = new byte[n];
                    for (int j = 0; j < n; j++)
                    {
                        bytMyData[j] = pbyMyData[j];
                    }
                    strValue = System.Text.Encoding.GetEncoding("GB2312").GetString(bytMyData);
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }
            return strValue;
        }

        /// <summary>
        /// Runs the native calibration point search and writes the pixel position into pcPoint. Any
        /// valid 8-bit bitmap yields true, because the native call reports no success value. Only a
        /// wrong format, size or null bitmap yields false.
        /// </summary>
        public unsafe bool findFlagPoint(Bitmap pcGray, bool bWhiteBackGround, ref Point pcPoint)
        {
            if (pcGray != null && pcGray.Width != 0 && pcGray.Height != 0 && pcGray.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                BitmapData bmpData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);

                IntPtr destPtr = bmpData.Scan0;
                if ((pcGray.Width + 3) / 4 * 4 != pcGray.Width)
                {
                    destPtr = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                    transGrayAligned2GrayDll(bmpData.Scan0, destPtr, pcGray.Width, pcGray.Height);
                }

                // The locals start at 0, so pcPoint receives 0,0 for any coordinate the DLL does
                // not write.
                int nX = 0;
                int nY = 0;

                IntPtr pnPixX =new System.IntPtr(&nX);
                IntPtr pnPixY = new System.IntPtr(&nY);

                getCalibrationPointDll(destPtr, pcGray.Width, pcGray.Height, bWhiteBackGround, pnPixX, pnPixY);

                pcPoint.X = nX;
                pcPoint.Y = nY;
                if ((pcGray.Width + 3) / 4 * 4 != pcGray.Width)
                {
                    Marshal.FreeHGlobal(destPtr);
                }

                pcGray.UnlockBits(bmpData);
                return true;
            }

            LastError = "图片只支持8位灰度格式.";
            return false;
        }


        /// <summary>
        /// Converts a pixel position into a physical position using a calibration string and the
        /// current physical position. It returns false and leaves pcDestPoint untouched if the DLL
        /// rejects the string or an exception is caught; a null string, for example, throws in
        /// GetBytes and ends up in the catch.
        /// </summary>
        public unsafe bool transPixCoord2PhysicalCoord(string strCalibrationString, Point pcCurPhyCoord, Point pcPixCoord, ref Point pcDestPoint)
        {
            bool bResult = true;
            try
            {
                byte[] bytCalibrationString = System.Text.Encoding.GetEncoding("GB2312").GetBytes(strCalibrationString);


                // One extra byte is allocated for the terminating zero written on the next lines,
                // because the native side reads a null-terminated byte string.
                IntPtr ptrCalibrationString = Marshal.AllocHGlobal(bytCalibrationString.Length + 1);
                Marshal.Copy(bytCalibrationString, 0, ptrCalibrationString, bytCalibrationString.Length);
                Marshal.WriteByte(ptrCalibrationString, bytCalibrationString.Length, 0);

                int nX = 0;
                int nY = 0;
                // The current physical position is passed in through the same slots the result
                // comes back in, so the locals are seeded with it before the call.
                nX = pcCurPhyCoord.X;
                nY = pcCurPhyCoord.Y;

                IntPtr pnPhyX = new System.IntPtr(&nX);
                IntPtr pnPhyY = new System.IntPtr(&nY);
                if (getPhyCoordDll(ptrCalibrationString, pcPixCoord.X, pcPixCoord.Y, pnPhyX, pnPhyY))
                {
                    pcDestPoint.X = nX;
                    pcDestPoint.Y = nY;
                }
                else
                {
                    LastError = "标定串格式错误";

                    bResult = false;
                }
                Marshal.FreeHGlobal(ptrCalibrationString);
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                bResult = false;
            }

            return bResult;
        }
        /// <summary>
        /// Same flow as transPixCoord2PhysicalCoord, plus fAngle forwarded to the 4-axis native
        /// call. It pairs with strings from getCalibrationString4Axis.
        /// </summary>
        public unsafe bool transPixCoord2PhysicalCoord4Axis(string strCalibrationString, Point pcCurPhyCoord, Point pcPixCoord, ref Point pcDestPoint, float fAngle)
        {
            bool bResult = true;
            try
            {
                byte[] bytCalibrationString = System.Text.Encoding.GetEncoding("GB2312").GetBytes(strCalibrationString);


                // Length plus one for the terminator written right after the copy.
                IntPtr ptrCalibrationString = Marshal.AllocHGlobal(bytCalibrationString.Length + 1);
                Marshal.Copy(bytCalibrationString, 0, ptrCalibrationString, bytCalibrationString.Length);
                Marshal.WriteByte(ptrCalibrationString, bytCalibrationString.Length, 0);

                int nX = 0;
                int nY = 0;
                nX = pcCurPhyCoord.X;
                nY = pcCurPhyCoord.Y;

                IntPtr pnPhyX = new System.IntPtr(&nX);
                IntPtr pnPhyY = new System.IntPtr(&nY);
                if (getPhyCoord4AxisDll(ptrCalibrationString, pcPixCoord.X, pcPixCoord.Y, pnPhyX, pnPhyY,fAngle))
                {
                    pcDestPoint.X = nX;
                    pcDestPoint.Y = nY;
                }
                else
                {
                    LastError = "标定串格式错误";

                    bResult = false;
                }
                Marshal.FreeHGlobal(ptrCalibrationString);
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Traces the skeleton of the polygon region in pcGray and returns its points. The result
        /// is empty, with LastError set, when the polygon has fewer than three vertices or the
        /// bitmap is not 8-bit indexed.
        /// </summary>
        public Point[] getROIBone(Bitmap pcGray, Point[] pcROIVerts, int nThreshold, int nPointInteval,bool bBrightTarget)
        {
            Point[] apcPoint = new Point[0];
            int nPixCount = pcROIVerts.Length;
            if (nPixCount >= 3)
            {
                if (pcGray.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
                {
                    int[] aVerts = new int[nPixCount * 2];
                    for(int i=0;i<nPixCount;i++)
                    {
                        aVerts[i * 2] = pcROIVerts[i].X;
                        aVerts[i * 2 + 1] = pcROIVerts[i].Y;
                    }

                    // 1000 ints hold 500 x,y pairs, matching the 500 maximum passed to the DLL.
                    int[] aPoints = new int[1000];
                    int nRtPointNum = 0;
                    BitmapData bmpData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite,
                        pcGray.PixelFormat);

                    IntPtr destPtr = bmpData.Scan0;
                    if ((pcGray.Width + 3) / 4 * 4 != pcGray.Width)
                    {
                        destPtr = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                        transGrayAligned2GrayDll(bmpData.Scan0, destPtr, pcGray.Width, pcGray.Height);
                    }

                    unsafe
                    {
                        fixed (int* fpVerts = &aVerts[0])
                        {
                            fixed (int* fpPoint = &aPoints[0])
                            {
                                IntPtr ptrVerts = new IntPtr(fpVerts);
                                IntPtr ptrPoint =new IntPtr(fpPoint);

                                // The leak width is fixed at 2. bBrightTarget is forwarded as the
                                // native bWhite flag.
                                nRtPointNum = getROIBoneDll(destPtr, pcGray.Width, pcGray.Height, nThreshold, bBrightTarget, 2, ptrVerts, nPixCount, ptrPoint, 500, nPointInteval);
                            }
                        }
                    }
                    if ((pcGray.Width + 3) / 4 * 4 != pcGray.Width)
                    {
                        Marshal.FreeHGlobal(destPtr);
                    }

                    pcGray.UnlockBits(bmpData);
                    // Only the count returned by the DLL is converted. Example: a return of 3
                    // reads aPoints[0] to aPoints[5].
                    apcPoint = new Point[nRtPointNum];
                    for (int i = 0; i < nRtPointNum; i++)
                    {
                        apcPoint[i] = new Point(aPoints[i * 2], aPoints[i * 2 + 1]);
                    } 
                }
                else
                {
                    LastError = "图像必须为8位灰度";    
                }
            }
            else
            {
                LastError = "ROI顶点数量不得少于3个";  
            }

            return apcPoint;
        }

        /// <summary>
        /// Returns 1 when the native test says the region direction should change, 0 when it says
        /// not, and -1 with LastError when the polygon has fewer than three vertices or the image
        /// is not 8-bit indexed.
        /// </summary>
        public int NeedModifyROIDirection(Bitmap pcGray, Point[] pcROIVerts, Point pcStart, Point pcEnd, int nThreshold, bool bInvert, bool bMoreMain)
        {
            int nResult = 0;
            int nPixCount = pcROIVerts.Length;
            if (nPixCount >= 3)
            {
                if (pcGray.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
                {
                    int[] aVerts = new int[nPixCount * 2];
                    for (int i = 0; i < nPixCount; i++)
                    {
                        aVerts[i * 2] = pcROIVerts[i].X;
                        aVerts[i * 2 + 1] = pcROIVerts[i].Y;
                    }

                    BitmapData bmpData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);

                    IntPtr destPtr = bmpData.Scan0;
                    if ((pcGray.Width + 3) / 4 * 4 != pcGray.Width)
                    {
                        destPtr = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                        transGrayAligned2GrayDll(bmpData.Scan0, destPtr, pcGray.Width, pcGray.Height);
                    }

                    unsafe
                    {
                        fixed (int* fpVerts = &aVerts[0])
                        {
                            IntPtr ptrVerts = new IntPtr(fpVerts);

                            // pcStart and pcEnd are passed as separate x and y ints, along with
                            // the flattened vertex array.
                            if (NeedModifyROIDirectionDll(destPtr, pcGray.Width, pcGray.Height, nThreshold, bInvert, bMoreMain, pcStart.X, pcStart.Y, pcEnd.X, pcEnd.Y, ptrVerts, nPixCount))
                            {
                                nResult = 1;
                            }
                        }
                    }
                    if ((pcGray.Width + 3) / 4 * 4 != pcGray.Width)
                    {
                        Marshal.FreeHGlobal(destPtr);
                    }
                    pcGray.UnlockBits(bmpData);
                }
                else
                {
                    nResult =-1;
                    LastError = "图像必须为8位灰度";
                }
            }
            else
            {
                nResult = -1;
                LastError = "ROI顶点数量不得少于3个";
            }

            return nResult;
        }
        /// <summary>
        /// Applies the native gamma and histogram adjustment to pcGray in place. It returns true
        /// whenever the format is 8-bit indexed, since the native call reports no status.
        /// </summary>
        public bool adjustGray(Bitmap pcGray, bool bUseGamma, float fGamma, bool bUseHistogram, float fBlackCut, float fWhiteCut)
        {
            bool bResult = false;
            if (pcGray.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                BitmapData bmpData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite,
                     pcGray.PixelFormat);

                IntPtr destPtr = bmpData.Scan0;
                if ((pcGray.Width + 3) / 4 * 4 != pcGray.Width)
                {
                    destPtr = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                    transGrayAligned2GrayDll(bmpData.Scan0, destPtr, pcGray.Width, pcGray.Height);
                }

                adjustGray8Dll(destPtr, pcGray.Width, pcGray.Height, bUseGamma, fGamma, bUseHistogram, fBlackCut, fWhiteCut);

                // For padded widths the adjustment ran on the packed copy, so it must be copied
                // back into Scan0 before the buffer is freed; otherwise the bitmap would be left
                // unchanged.
                if ((pcGray.Width + 3) / 4 * 4 != pcGray.Width)
                {
                    transGray2GrayAlignedDll(destPtr, bmpData.Scan0, pcGray.Width, pcGray.Height);
                    Marshal.FreeHGlobal(destPtr);
                }
                pcGray.UnlockBits(bmpData);

                bResult = true;
            }
            else
            {
                bResult = false;
                LastError = "图像必须为8位灰度";
            }

            return bResult;
        }

        /// <summary>
        /// Searches pcGray for the pcMark image and writes the found position into fPosX and fPosY.
        /// It returns the native score, or -1 with LastError when either bitmap is not 8-bit
        /// indexed. The two format checks run before any lock is taken.
        /// </summary>
        public float findMark(Bitmap pcGray, Bitmap pcMark,int nScaleAccDeg,int nSampleAcc, ref float fPosX, ref float fPosY, bool bUseSrcMask, bool bUseTmplMask)
        {
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "Src bitmap must be 8 bit gray.";
                return -1;
            }

            if (pcMark.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "Mark bitmap must be 8 bit gray.";
                return -1;
            }


            BitmapData bmpData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite,
                    pcGray.PixelFormat);
            IntPtr destPtr = bmpData.Scan0;  
            if ((pcGray.Width + 3) / 4 * 4 != pcGray.Width)
            { 
                destPtr = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                transGrayAligned2GrayDll(bmpData.Scan0, destPtr, pcGray.Width, pcGray.Height);
            }

            // The mark bitmap gets its own lock and, when its width is padded, its own packed
            // buffer. Its width test is independent of the source image, so either, both or
            // neither may need copying.
            BitmapData bmpData1 = pcMark.LockBits(new Rectangle(0, 0, pcMark.Width, pcMark.Height), ImageLockMode.ReadWrite,
                pcMark.PixelFormat);
            IntPtr destPtr1 = bmpData1.Scan0; 
            if ((pcMark.Width + 3) / 4 * 4 != pcMark.Width)
            {
                destPtr1 = Marshal.AllocHGlobal(pcMark.Width * pcMark.Height); 
                transGrayAligned2GrayDll(bmpData1.Scan0, destPtr1, pcMark.Width, pcMark.Height);
            }
           

            float fRet = 0;
            int[] aPos = new int[2];
            unsafe
            {
                fixed (int* fpPoint = &aPos[0])
                {
                    IntPtr ptrPos = new IntPtr(fpPoint);

                    fRet = findMarkDll(destPtr, pcGray.Width, pcGray.Height, destPtr1, pcMark.Width, pcMark.Height, nScaleAccDeg,nSampleAcc, ptrPos, bUseSrcMask, bUseTmplMask);
                    // The DLL reports whole-pixel ints, so the float outputs always hold whole
                    // numbers.
                    fPosX = aPos[0];
                    fPosY = aPos[1];
                }
            }

            // Each image's packed buffer is freed and its lock released separately, using that
            // image's own width test.
            if ((pcGray.Width + 3) / 4 * 4 != pcGray.Width)
            {
                Marshal.FreeHGlobal(destPtr);
            }
            pcGray.UnlockBits(bmpData);
            if ((pcMark.Width + 3) / 4 * 4 != pcMark.Width)
            {
                Marshal.FreeHGlobal(destPtr1);
            }
            pcMark.UnlockBits(bmpData1);

            return fRet;
        }

        #endregion
    }
}
