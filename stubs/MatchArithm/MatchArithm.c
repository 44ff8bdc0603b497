/*
 * Stand-in for the maker's native MatchArithm.dll (not available): the entry points
 * CommonMethod.MatchArithm imports. Real: image copies, mark finding (native_vision.h),
 * template/original coordinate transforms, the calibration point, the two-point calibration and
 * gray adjustment. A plain stand-in: the matching engine with trained templates and characters
 * (loadTemplate, getCharactors, *MatchGray8*, getROIBone, NeedModifyROIDirection) and the 4-axis
 * calibration; they find nothing (0, -1 or false) and say so through getLastError.
 * Mono maps MatchArithm.dll to libMatchArithm.so.
 */
#include "../native_common.h"
#include "../native_vision.h"

void transGrayAligned2Gray(const unsigned char *puchGrayAligned, unsigned char *puchGray, int nWidth, int nHeight)
{
    GrayAligned2Gray(puchGrayAligned, puchGray, nWidth, nHeight);
}

void transGray2GrayAligned(const unsigned char *puchGray, unsigned char *puchGrayAligned, int nWidth, int nHeight)
{
    Gray2GrayAligned(puchGray, puchGrayAligned, nWidth, nHeight);
}

/*
 * A template placed in the source image turned by fRotate degrees about its centre, which lies at
 * the source centre moved by (fOffX, fOffY): template coordinates to source coordinates and back.
 */
void transTmplCoord2OriginalCoord(float fRotate, float fOffX, float fOffY, int nSrcWidth, int nSrcHeight, int nTmplWidth, int nTmplHeight, float *pfX, float *pfY)
{
    double v[2] = {*pfX - nTmplWidth / 2.0, *pfY - nTmplHeight / 2.0};
    rotate(v, fRotate);
    *pfX = (float)(v[0] + nSrcWidth / 2.0 + fOffX);
    *pfY = (float)(v[1] + nSrcHeight / 2.0 + fOffY);
}

void transOriginalCoord2TmplCoord(float fRotate, float fOffX, float fOffY, int nSrcWidth, int nSrcHeight, int nTmplWidth, int nTmplHeight, float *pfX, float *pfY)
{
    double v[2] = {*pfX - nSrcWidth / 2.0 - fOffX, *pfY - nSrcHeight / 2.0 - fOffY};
    rotate(v, -fRotate);
    *pfX = (float)(v[0] + nTmplWidth / 2.0);
    *pfY = (float)(v[1] + nTmplHeight / 2.0);
}

/* The centroid of the calibration mark: dark pixels on a white background, else bright ones; -1 when none. */
void getCalibrationPoint(const unsigned char *puchGray, int nWidth, int nHeight, unsigned char bWhiteBackGround, int *pnPixX, int *pnPixY)
{
    markCentroid(puchGray, nWidth, nHeight, bWhiteBackGround, pnPixX, pnPixY);
}

/*
 * Two pairs fix scale, rotation and offset (pixel y against physical y as seen); the head's
 * physical position at calibration is kept and subtracted, so getPhyCoord gives positions
 * relative to the head: "HEAD:a,b,c,d,e,f".
 */
const char *getCalibrationString(int nPixX1, int nPixY1, int nPhyX1, int nPhyY1, int nPixX2, int nPixY2, int nPhyX2, int nPhyY2, int nHeadPhyX, int nHeadPhyY)
{
    double adPix[] = {nPixX1, nPixY1, nPixX2, nPixY2, nPixX1 - (nPixY2 - nPixY1), nPixY1 + (nPixX2 - nPixX1)};
    double adPhy[] = {nPhyX1 - nHeadPhyX, nPhyY1 - nHeadPhyY, nPhyX2 - nHeadPhyX, nPhyY2 - nHeadPhyY,
                      nPhyX1 - (nPhyY2 - nPhyY1) - nHeadPhyX, nPhyY1 + (nPhyX2 - nPhyX1) - nHeadPhyY};
    double ad[6];
    if (!fitAffine(adPix, adPhy, 3, ad))
    {
        setLastError("the two pixel points are the same");
        return NULL;
    }
    return makeString("HEAD", ad, 6);
}

int getPhyCoord(const char *szString, int nPixX, int nPixY, int *pnPhyX, int *pnPhyY)
{
    double ad[6], adOut[2];
    if (!readString(szString, "HEAD", ad, 6))
        return 0;
    apply(ad, nPixX, nPixY, adOut);
    *pnPhyX = (int)lround(adOut[0]);
    *pnPhyY = (int)lround(adOut[1]);
    return 1;
}

/* Gamma (out = 255 * (in/255)^(1/fGamma)) and/or a histogram stretch that cuts fBlackCut and fWhiteCut (fractions) off the ends, in place. */
void adjustGray8(unsigned char *puchGray, int nWidth, int nHeight, unsigned char bUseGamma, float fGamma, unsigned char bUseHistogram, float fBlackCut, float fWhiteCut)
{
    size_t nPixels = (size_t)nWidth * nHeight;
    int nLow = 0, nHigh = 255;
    if (bUseHistogram && nPixels > 0)
    {
        size_t anHist[256] = {0}, nSum = 0;
        for (size_t i = 0; i < nPixels; i++)
            anHist[puchGray[i]]++;
        for (nLow = 0; nLow < 255 && (nSum += anHist[nLow]) <= fBlackCut * nPixels; nLow++)
            ;
        for (nSum = 0, nHigh = 255; nHigh > nLow && (nSum += anHist[nHigh]) <= fWhiteCut * nPixels; nHigh--)
            ;
    }
    unsigned char auchLut[256];
    for (int v = 0; v < 256; v++)
    {
        double d = nHigh > nLow ? (v - nLow) / (double)(nHigh - nLow) : v / 255.0;
        d = d < 0 ? 0 : d > 1 ? 1 : d;
        if (bUseGamma && fGamma > 0)
            d = pow(d, 1.0 / fGamma);
        auchLut[v] = (unsigned char)lround(255 * d);
    }
    for (size_t i = 0; i < nPixels; i++)
        puchGray[i] = auchLut[puchGray[i]];
}

/* The template's contrast: its brightest minus its darkest gray (the vertices are not needed here). */
int assessContrast(const unsigned char *puchGrayTemplate, int nWidthTmpl, int nHeightTmpl, const int *pnVerts, int nPart1Num, int nPart2Num)
{
    int nMin = 255, nMax = 0;
    for (size_t i = 0; i < (size_t)nWidthTmpl * nHeightTmpl; i++)
    {
        nMin = puchGrayTemplate[i] < nMin ? puchGrayTemplate[i] : nMin;
        nMax = puchGrayTemplate[i] > nMax ? puchGrayTemplate[i] : nMax;
    }
    return nMax >= nMin ? nMax - nMin : 0;
}

/* ---------- plain stand-ins: trained matching engine and 4-axis calibration ---------- */

#define ENGINE "the template/character matching engine is not available in this stand-in"

void loadTemplate(int nID, const unsigned char *puchGrayTemplate, int nWidthTmpl, int nHeightTmpl, int nBorderContrast, int nMaxBorderCharacter,
                  int nMinBorderAreaSize, const int *pnVerts, int nPart1Num, int nPart2Num) { setLastError(ENGINE); }
int getCharactors(int nID, int *pnVerts, int nMaxPointsNum) { setLastError(ENGINE); return 0; }
int getMainCharactorPos(int nID) { setLastError(ENGINE); return -1; }
void setMainCharactorPos(int nID, int nMainPoint) { setLastError(ENGINE); }
float CenterMatchGray8(int nTmplID, const unsigned char *puchGray, int nWidth, int nHeight, float fMaxRotation, float fAngleUnit, float fAngleError,
                       float *pfRotate, float *pfOffX, float *pfOffY) { setLastError(ENGINE); return -1; }
float countMatchGray8(int nID, const unsigned char *puchGray, int nWidth, int nHeight, float fMaxRotation, float fCredibleMatchRatio, float *pfRotate,
                      float *pfOffX, float *pfOffY, int nFlexNum, const int *pnSearchROIRect) { setLastError(ENGINE); return -1; }
int countMatchGray8Ext(int nTmplID, const unsigned char *puchGray, int nWidth, int nHeight, int nMinDis, float fMaxRotation, float fMinInitMatchRatio,
                       float fMinVerifyMatchRatio, float *pfRotate, float *pfOffX, float *pfOffY, float *pfMatchRatio, int nResultNum, int nFlexNum,
                       const int *pnSearchROIRect) { setLastError(ENGINE); return 0; }
int getROIBone(const unsigned char *puchGray, int nWidth, int nHeight, int nThreshold, unsigned char bWhite, int nLeakWidth, const int *pnROIVerts,
               int nVertNum, int *pnRtPoints, int nMaxRtPointNum, int nPointInteval) { setLastError(ENGINE); return 0; }
int NeedModifyROIDirection(const unsigned char *puchGray, int nWidth, int nHeight, int nThreshold, unsigned char bInvert, unsigned char bMoreMain,
                           int nStartX, int nStartY, int nEndX, int nEndY, const int *pnROIVerts, int nVertNum) { setLastError(ENGINE); return 0; }
const char *getCalibrationString4Axis(int a, int b, int c, int d, int e, int f, int g, int h, int i, int j, int k, int l)
{
    setLastError("the 4-axis calibration is not available in this stand-in");
    return NULL;
}
int getPhyCoord4Axis(const char *szString, int nPixX, int nPixY, int *pnPhyX, int *pnPhyY, float fAngle)
{
    setLastError("the 4-axis calibration is not available in this stand-in");
    return 0;
}
