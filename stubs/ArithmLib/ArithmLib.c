/*
 * Stand-in for the maker's native ArithmLib.dll (not available): the entry points
 * CommonMethod.CalibrationArithm imports. Real: image copies (native_common.h), two-point and multi-point
 * calibrations, the image centre's physical position, small points, object centres (threshold,
 * 8-connected blobs, centroids) and mark finding (native_vision.h). A plain stand-in: the
 * rectify family (countRectifyString*, setRectifyString*, rectiry*), whose strings and corrections
 * are the maker's own; those return NULL, false or 0 with an error text from getLastError.
 * Mono maps ArithmLib.dll to libArithmLib.so.
 */
#include "../native_common.h"
#include "../native_vision.h"

/* ---------- calibrations ---------- */

/*
 * Two pairs fix scale, rotation and offset: "TRANSLATION:a,b,c,d,e,f" as in native_vision.h. With
 * bSameCoordType false the physical y axis runs against the pixel y axis.
 */
const char *countCalibrationStringForTranslation(double x1, double y1, double X1, double Y1, double x2, double y2, double X2, double Y2,
                                                 unsigned char bSameCoordType)
{
    double s = bSameCoordType ? 1 : -1;
    double dPx = x2 - x1, dPy = s * (y2 - y1), dQx = X2 - X1, dQy = Y2 - Y1, dLen = dPx * dPx + dPy * dPy;
    if (dLen == 0)
    {
        setLastError("the two pixel points are the same");
        return NULL;
    }
    /* complex ratio q/p = scale * e^(i angle) */
    double dRe = (dQx * dPx + dQy * dPy) / dLen, dIm = (dQy * dPx - dQx * dPy) / dLen;
    double ad[6] = {dRe, -dIm * s, 0, dIm, dRe * s, 0};
    ad[2] = X1 - ad[0] * x1 - ad[1] * y1;
    ad[5] = Y1 - ad[3] * x1 - ad[4] * y1;
    return makeString("TRANSLATION", ad, 6);
}

int countPhysicalPosForTranslation(const char *szString, double dPixX, double dPixY, double *pdReturn)
{
    double ad[6];
    if (!readString(szString, "TRANSLATION", ad, 6))
        return 0;
    apply(ad, dPixX, dPixY, pdReturn);
    return 1;
}

/* Three pairs, an affine fit (bSameCoordType follows from the points themselves). */
const char *countCalibrationStringForTranslationAndRotate(double x1, double y1, double X1, double Y1, double x2, double y2, double X2, double Y2,
                                                          double x3, double y3, double X3, double Y3, unsigned char bSameCoordType)
{
    double ad[] = {x1, y1, X1, Y1, x2, y2, X2, Y2, x3, y3, X3, Y3};
    return fitString("TRANSLATEROTATE", ad, 3, NULL, 0);
}

/* Stage at (dPhyX, dPhyY) turned by dAngle degrees: the physical position of the feature at the pixel. */
int countPhysicalPosForTranslationAndRotate(const char *szString, double dPhyX, double dPhyY, double dPixX, double dPixY, double dAngle, double *pdReturn)
{
    return stagePosition(szString, dPhyX, dPhyY, dPixX, dPixY, dAngle, pdReturn);
}

/* The physical position of the image centre, from two pixel/physical pairs (same axis directions). */
int centerPhysicalPosition(int nP1x, int nP1y, double dP1x, double dP1y, int nP2x, int nP2y, double dP2x, double dP2y, int nPicWidth, int nPicHeight, double *pdReturn)
{
    double ad[6];
    if (countCalibrationStringForTranslation(nP1x, nP1y, dP1x, dP1y, nP2x, nP2y, dP2x, dP2y, 1) == NULL)
        return 0;
    readString(s_szCalibration, "TRANSLATION", ad, 6);
    apply(ad, nPicWidth / 2.0, nPicHeight / 2.0, pdReturn);
    return 1;
}

/* ---------- objects ---------- */

typedef struct { int nMinWidth, nMaxWidth; int *pnPositions; int nBuffLen, nCount; long nBestArea; double adBest[2]; } Objects;

static void addObject(void *pCtx, long nArea, double dSumX, double dSumY, int nMinX, int nMinY, int nMaxX, int nMaxY)
{
    Objects *p = pCtx;
    int nW = nMaxX - nMinX + 1, nH = nMaxY - nMinY + 1;
    if (nW < p->nMinWidth || nW > p->nMaxWidth || nH < p->nMinWidth || nH > p->nMaxWidth)
        return;
    if (p->pnPositions != NULL && 2 * p->nCount + 1 < p->nBuffLen)
    {
        p->pnPositions[2 * p->nCount] = (int)lround(dSumX / nArea);
        p->pnPositions[2 * p->nCount + 1] = (int)lround(dSumY / nArea);
    }
    p->nCount++;
    if (nArea > p->nBestArea)
    {
        p->nBestArea = nArea;
        p->adBest[0] = dSumX / nArea;
        p->adBest[1] = dSumY / nArea;
    }
}

/*
 * Centres (rounded centroids, x, y pairs) of the bright blobs (>= nThreshold) whose width and
 * height lie in [nMinWidth, nMaxWidth]. nBrightBorderWidth is not needed here.
 */
int getObjectsCenter(const unsigned char *puchGray, int nWidth, int nHeight, int nBrightBorderWidth, int nThreshold, int nMinWidth, int nMaxWidth,
                     int *pnPositions, int nBuffLen)
{
    Objects ctx = {nMinWidth, nMaxWidth, pnPositions, nBuffLen, 0, 0, {0, 0}};
    forEachBlob(puchGray, nWidth, nHeight, nThreshold, 1, addObject, &ctx);
    return ctx.nCount < nBuffLen / 2 ? ctx.nCount : nBuffLen / 2;
}

/* The centroid of the largest bright blob at least nNoiseSize wide; false when there is none. */
int getObjectCenter(const unsigned char *puchGray, int nWidth, int nHeight, int nBrightBorderWidth, int nThreshold, int nNoiseSize, double *pdReturn)
{
    Objects ctx = {nNoiseSize, nWidth > nHeight ? nWidth : nHeight, NULL, 0, 0, 0, {0, 0}};
    forEachBlob(puchGray, nWidth, nHeight, nThreshold, 1, addObject, &ctx);
    if (ctx.nCount == 0)
    {
        setLastError("no object found");
        return 0;
    }
    pdReturn[0] = ctx.adBest[0];
    pdReturn[1] = ctx.adBest[1];
    return 1;
}

/* The centre of the box around all pixels >= nThreshold (an axis-aligned frame); false when there are none. */
int getObjectFrameCenter(const unsigned char *puchGray, int nWidth, int nHeight, int nThreshold, double *pdReturn)
{
    int nMinX = nWidth, nMinY = nHeight, nMaxX = -1, nMaxY = -1;
    for (int y = 0; y < nHeight; y++)
        for (int x = 0; x < nWidth; x++)
            if (puchGray[(size_t)y * nWidth + x] >= nThreshold)
            {
                nMinX = x < nMinX ? x : nMinX;
                nMaxX = x > nMaxX ? x : nMaxX;
                nMinY = y < nMinY ? y : nMinY;
                nMaxY = y > nMaxY ? y : nMaxY;
            }
    if (nMaxX < 0)
    {
        setLastError("no frame found");
        return 0;
    }
    pdReturn[0] = (nMinX + nMaxX) / 2.0;
    pdReturn[1] = (nMinY + nMaxY) / 2.0;
    return 1;
}

/* The centroid of the pixels that differ from the ground (dark on white ground, else bright). */
void getSmallPoint(const unsigned char *puchGray, int nWidth, int nHeight, unsigned char bWhiteGround, int *pnPixX, int *pnPixY)
{
    markCentroid(puchGray, nWidth, nHeight, bWhiteGround, pnPixX, pnPixY);
}

/* ---------- plain stand-ins: the maker's rectify family ---------- */

static const char *refuseString(void)
{
    setLastError("rectify strings of the maker's format are not supported by this stand-in");
    return NULL;
}

static int refuse(void)
{
    refuseString();
    return 0;
}

const char *countRectifyString(int a, int b, double c, double d, int e, int f, double g, double h, int i, int j, double k, double l,
                               int m, int n, double o, double p, const double *q, int r, const double *s, int t) { return refuseString(); }
const char *countRectifyString1(int a, int b, double c, double d, int e, int f, double g, double h, int i, int j, double k, double l, int m, int n,
                                double o, double p, int q, int r, double s, double t, double u, double v, double w, double x, double y, double z) { return refuseString(); }
const char *countRectifyString2(int a, int b, double c, double d, int e, int f, double g, double h, int i, int j, double k, double l) { return refuseString(); }
const char *countRectifyString3(double a, double b, double c, double d, double e, double f, double g, double h, double i, double j, double k, double l,
                                double m, double n, double o, double p, double q, double r, double s, double t, double u, double v, double w, double x,
                                double y, double z, double aa, double ab, double ac, double ad, int nWidth, int nHeight) { return refuseString(); }
void setRectifyString(const char *sz) { refuse(); }
void setRectifyString1(const char *sz) { refuse(); }
void setRectifyString2(const char *sz) { refuse(); }
void setRectifyString3(const char *sz) { refuse(); }
int rectiry(int a, int b, int c, int d, int e, int f, int g, int h, double dDistance, double *pdReturn) { return refuse(); }
int rectiry1(int a, int b, double c, double d, int e, int f, double g, double h, double *pdReturn) { return refuse(); }
int rectiry2(int nPixX, int nPixY, float fAngle, double *pdReturn) { return refuse(); }
int rectiry3_1(double dPixX, double dPixY, double *pdReturn) { return refuse(); }
int rectiry3_2(double a, double b, double c, double d, float fAngle, double *pdReturn) { return refuse(); }
int rectiry3_3(double a, double b, double c, double d, double e, double f, int nWidth, int nHeight, double *pdReturn) { return refuse(); }
int rectiry4_1(double a, double b, double c, double d, double e, double f, double g, double h, double *p1, double *p2, double *p3, double *p4, float fAngle) { return refuse(); }
float rectiry4_2(double a, double b, double c, double d, double e, double f, double g, double h) { refuse(); return 0; }
void rectiry4_3(double a, double b, double c, double d, double e, double f, double dLen, double *pdPixX, double *pdPixY) { refuse(); }
