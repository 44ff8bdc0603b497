/*
 * Stand-in for the maker's native CalibrationArithm.dll (not available): the entry points that
 * CalibrationArithmCaller imports. Image copies, QR (libzbar) and DPM (libdmtx) scanning come from
 * native_common.h. A code's pixel position is the centre of its corners; its physical
 * position is the two numbers its text carries, written "X,Y" (e.g. "12.5,-3").
 * Mono maps CalibrationArithm.dll to libCalibrationArithm.so (see mono.dllmap.config).
 */
#include "../native_common.h"

/* 24-bit BGR rows padded to 4 bytes -> packed 8-bit gray rows. */
void DIB2Gray(const unsigned char *puchDIB, unsigned char *puchGray, int nWidth, int nHeight)
{
    int nStride = (nWidth * 3 + 3) & ~3;
    for (int y = 0; y < nHeight; y++)
    {
        const unsigned char *p = puchDIB + (size_t)y * nStride;
        for (int x = 0; x < nWidth; x++, p += 3)
            puchGray[(size_t)y * nWidth + x] = (unsigned char)((p[2] * 299 + p[1] * 587 + p[0] * 114) / 1000);
    }
}

/* Pairs X,Y into pfPhyCoords / pfPixCoords; returns the number of codes written. nDenoise is not used. */
int countPosWithQR(const unsigned char *puchGray, int nWidth, int nHeight, float *pfPhyCoords, float *pfPixCoords,
                   int nMaxCoordNum, int nDenoise, unsigned char bSingle)
{
    int nCount = 0;
    zbar_image_t *pImage = zbarScan(puchGray, nWidth, nWidth, nHeight, ZBAR_QRCODE);
    setLastError("");
    for (const zbar_symbol_t *pSym = zbar_image_first_symbol(pImage); pSym != NULL && nCount < nMaxCoordNum;
         pSym = zbar_symbol_next(pSym))
    {
        float fPhyX, fPhyY;
        if (sscanf(zbar_symbol_get_data(pSym), "%f,%f", &fPhyX, &fPhyY) != 2)
        {
            setLastError("QR code text is not \"X,Y\"");
            continue;
        }
        unsigned nCorners = zbar_symbol_get_loc_size(pSym);
        float fX = 0, fY = 0;
        for (unsigned i = 0; i < nCorners; i++)
        {
            fX += zbar_symbol_get_loc_x(pSym, i);
            fY += zbar_symbol_get_loc_y(pSym, i);
        }
        pfPhyCoords[2 * nCount] = fPhyX;
        pfPhyCoords[2 * nCount + 1] = fPhyY;
        pfPixCoords[2 * nCount] = nCorners ? fX / nCorners : 0;
        pfPixCoords[2 * nCount + 1] = nCorners ? fY / nCorners : 0;
        nCount++;
        if (bSingle)
            break;
    }
    if (nCount == 0 && s_szLastError[0] == 0)
        setLastError("no QR code found");
    zbar_image_destroy(pImage);
    return nCount;
}

int countPosWithQRFast(const unsigned char *puchGray, int nWidth, int nHeight, float *pfPhyCoords, float *pfPixCoords,
                       int nMaxCoordNum, int nDenoise, unsigned char bSingle)
{
    return countPosWithQR(puchGray, nWidth, nHeight, pfPhyCoords, pfPixCoords, nMaxCoordNum, nDenoise, bSingle);
}

int countPosWithQRFastest(const unsigned char *puchGray, int nWidth, int nHeight, float *pfPhyCoords, float *pfPixCoords,
                          int nMaxCoordNum, int nDenoise, unsigned char bSingle)
{
    return countPosWithQR(puchGray, nWidth, nHeight, pfPhyCoords, pfPixCoords, nMaxCoordNum, nDenoise, bSingle);
}

/* Decoded QR texts, one a line, into puchBuff (always null-terminated). */
void scanQR(const unsigned char *puchGray, int nWidth, int nHeight, unsigned char bFast, unsigned char bSingle, char *puchBuff, int nBuffLen)
{
    size_t nUsed = 0;
    zbar_image_t *pImage = zbarScan(puchGray, nWidth, nWidth, nHeight, ZBAR_QRCODE);
    puchBuff[0] = 0;
    for (const zbar_symbol_t *pSym = zbar_image_first_symbol(pImage); pSym != NULL; pSym = zbar_symbol_next(pSym))
        if (!appendLine(puchBuff, nBuffLen, &nUsed, zbar_symbol_get_data(pSym)) || bSingle)
            break;
    zbar_image_destroy(pImage);
}

/* ---------- calibrations from point pairs ----------
 * Every calibration string keeps the fitted numbers as text: "<KIND>:a,b,c,d,e,f[,...]" with
 * phyX = a*pixX + b*pixY + c, phyY = d*pixX + e*pixY + f. Strings are returned from a static
 * buffer (the callers copy them); NULL when the points do not fix a transform.
 */
static char s_szCalibration[1024];

/* Least-squares fit of phy = M*pix + t over n >= 3 pairs (exact for 3); 0 when the pixels are collinear. */
static int fitAffine(const double *adPix, const double *adPhy, int n, double ad[6])
{
    double s[3][3] = {{0}}, bx[3] = {0}, by[3] = {0};
    for (int i = 0; i < n; i++)
    {
        double v[3] = {adPix[2 * i], adPix[2 * i + 1], 1};
        for (int r = 0; r < 3; r++)
        {
            for (int c = 0; c < 3; c++)
                s[r][c] += v[r] * v[c];
            bx[r] += v[r] * adPhy[2 * i];
            by[r] += v[r] * adPhy[2 * i + 1];
        }
    }
    double det = s[0][0] * (s[1][1] * s[2][2] - s[1][2] * s[2][1]) - s[0][1] * (s[1][0] * s[2][2] - s[1][2] * s[2][0])
               + s[0][2] * (s[1][0] * s[2][1] - s[1][1] * s[2][0]);
    if (fabs(det) < 1e-9)
        return 0;
    for (int k = 0; k < 2; k++)
    {
        const double *b = k ? by : bx;
        for (int col = 0; col < 3; col++)
        {
            double m[3][3];
            memcpy(m, s, sizeof(m));
            for (int r = 0; r < 3; r++)
                m[r][col] = b[r];
            ad[3 * k + col] = (m[0][0] * (m[1][1] * m[2][2] - m[1][2] * m[2][1]) - m[0][1] * (m[1][0] * m[2][2] - m[1][2] * m[2][0])
                             + m[0][2] * (m[1][0] * m[2][1] - m[1][1] * m[2][0])) / det;
        }
    }
    return 1;
}

/* Formats "<KIND>:" and the numbers into the static buffer. */
static const char *makeString(const char *szKind, const double *ad, int n)
{
    size_t nUsed = snprintf(s_szCalibration, sizeof(s_szCalibration), "%s:", szKind);
    for (int i = 0; i < n; i++)
        nUsed += snprintf(s_szCalibration + nUsed, sizeof(s_szCalibration) - nUsed, "%s%.12g", i ? "," : "", ad[i]);
    setLastError("");
    return s_szCalibration;
}

/* Reads the n numbers of a string of this kind; 0 (and the last error) when it does not parse. */
static int readString(const char *szString, const char *szKind, double *ad, int n)
{
    size_t nKind = strlen(szKind);
    if (szString == NULL || strncmp(szString, szKind, nKind) != 0 || szString[nKind] != ':')
    {
        setLastError("calibration string of another kind or not readable");
        return 0;
    }
    const char *p = szString + nKind + 1;
    for (int i = 0; i < n; i++)
    {
        char *pEnd;
        ad[i] = strtod(p, &pEnd);
        if (pEnd == p || (i < n - 1 && *pEnd != ','))
        {
            setLastError("calibration string of another kind or not readable");
            return 0;
        }
        p = pEnd + 1;
    }
    return 1;
}

static void apply(const double *ad, double dX, double dY, double *pdOut)
{
    pdOut[0] = ad[0] * dX + ad[1] * dY + ad[2];
    pdOut[1] = ad[3] * dX + ad[4] * dY + ad[5];
}

/* Rotation of the pixel x axis in physical coordinates (degrees), and whether both axes keep their handedness. */
static void info(const double *ad, double *pdAngle, int *pnSameCoordType)
{
    *pdAngle = atan2(ad[3], ad[0]) * 180.0 / M_PI;
    *pnSameCoordType = ad[0] * ad[4] - ad[1] * ad[3] > 0 ? 1 : 0;
}

static const char *fitString(const char *szKind, const double *adPairs, int n, const double *adExtra, int nExtra)
{
    double adPix[8], adPhy[8], ad[8];
    for (int i = 0; i < n; i++)
    {
        adPix[2 * i] = adPairs[4 * i] - (nExtra ? adExtra[0] : 0);
        adPix[2 * i + 1] = adPairs[4 * i + 1] - (nExtra ? adExtra[1] : 0);
        adPhy[2 * i] = adPairs[4 * i + 2];
        adPhy[2 * i + 1] = adPairs[4 * i + 3];
    }
    if (!fitAffine(adPix, adPhy, n, ad))
    {
        setLastError("the pixel points lie on one line");
        return NULL;
    }
    for (int i = 0; i < nExtra; i++)
        ad[6 + i] = adExtra[i];
    return makeString(szKind, ad, 6 + nExtra);
}

/* Translation: three pairs (pixel X, Y, physical X, Y). */
const char *countCalibrationStringForTranslate(double x1, double y1, double X1, double Y1, double x2, double y2, double X2, double Y2,
                                               double x3, double y3, double X3, double Y3)
{
    double ad[] = {x1, y1, X1, Y1, x2, y2, X2, Y2, x3, y3, X3, Y3};
    return fitString("TRANSLATE", ad, 3, NULL, 0);
}

unsigned char getInfoFromCalibrationStringOfTranslate(const char *szString, double *pdAngle, int *pnSameCoordType)
{
    double ad[6];
    if (!readString(szString, "TRANSLATE", ad, 6))
        return 0;
    info(ad, pdAngle, pnSameCoordType);
    return 1;
}

/* Fixed camera: the physical position of a pixel. */
unsigned char countPhysicalPosForTranslationFixedCCD(const char *szString, double dPixX, double dPixY, double *pdReturn)
{
    double ad[6];
    if (!readString(szString, "TRANSLATE", ad, 6))
        return 0;
    apply(ad, dPixX, dPixY, pdReturn);
    return 1;
}

/* Camera on the moving axis, calibrated with the axis at 0,0: add the axis position (dPhyX, dPhyY). */
unsigned char countPhysicalPosForTranslationMovedCCD(const char *szString, double dPixX, double dPixY, double dPhyX, double dPhyY, double *pdReturn)
{
    if (!countPhysicalPosForTranslationFixedCCD(szString, dPixX, dPixY, pdReturn))
        return 0;
    pdReturn[0] += dPhyX;
    pdReturn[1] += dPhyY;
    return 1;
}

/* Axis at (dPhyX, dPhyY) sees a feature at pixel (dPixX, dPixY): where the axis must go to see it at (dNewPixX, dNewPixY). */
unsigned char countPhysicalPosForTranslationMovedCCDExt(const char *szString, double dPixX, double dPixY, double dPhyX, double dPhyY,
                                                        double dNewPixX, double dNewPixY, double *pdReturn)
{
    double ad[6];
    if (!readString(szString, "TRANSLATE", ad, 6))
        return 0;
    pdReturn[0] = dPhyX + ad[0] * (dPixX - dNewPixX) + ad[1] * (dPixY - dNewPixY);
    pdReturn[1] = dPhyY + ad[3] * (dPixX - dNewPixX) + ad[4] * (dPixY - dNewPixY);
    return 1;
}

/* Translation and rotation: four pairs, least squares. */
const char *countCalibrationStringForTranslateAndRotate(double x1, double y1, double X1, double Y1, double x2, double y2, double X2, double Y2,
                                                        double x3, double y3, double X3, double Y3, double x4, double y4, double X4, double Y4)
{
    double ad[] = {x1, y1, X1, Y1, x2, y2, X2, Y2, x3, y3, X3, Y3, x4, y4, X4, Y4};
    return fitString("TRANSLATEROTATE", ad, 4, NULL, 0);
}

unsigned char getInfoFromCalibrationStringOfTranslateAndRotate(const char *szString, double *pdAngle, int *pnSameCoordType)
{
    double ad[6];
    if (!readString(szString, "TRANSLATEROTATE", ad, 6))
        return 0;
    info(ad, pdAngle, pnSameCoordType);
    return 1;
}

/* Rotates v by dAngle degrees. */
static void rotate(double *v, double dAngle)
{
    double r = dAngle * M_PI / 180.0, x = v[0], y = v[1];
    v[0] = x * cos(r) - y * sin(r);
    v[1] = x * sin(r) + y * cos(r);
}

/* Stage at (dPhyX, dPhyY) turned by dAngle degrees: the physical position of the feature at the pixel. */
unsigned char countPhysicalPosForTranslateAndRotate(const char *szString, double dPhyX, double dPhyY, double dPixX, double dPixY,
                                                    double dAngle, double *pdReturn)
{
    double ad[6];
    if (!readString(szString, "TRANSLATEROTATE", ad, 6))
        return 0;
    apply(ad, dPixX, dPixY, pdReturn);
    rotate(pdReturn, dAngle);
    pdReturn[0] += dPhyX;
    pdReturn[1] += dPhyY;
    return 1;
}

/* Translation and rotation of a moving camera: the fit is made about the image centre. */
const char *countCalibrationStringForTranslateAndRotateMovedCCD(double x1, double y1, double X1, double Y1, double x2, double y2, double X2, double Y2,
                                                                double x3, double y3, double X3, double Y3, double x4, double y4, double X4, double Y4,
                                                                int nWidth, int nHeight)
{
    double ad[] = {x1, y1, X1, Y1, x2, y2, X2, Y2, x3, y3, X3, Y3, x4, y4, X4, Y4};
    double adCentre[] = {nWidth / 2.0, nHeight / 2.0};
    return fitString("TRANSLATEROTATEMOVED", ad, 4, adCentre, 2);
}

unsigned char getInfoFromCalibrationStringOfTranslateAndRotateMovedCCD(const char *szString, double *pdAngle, int *pnSameCoordType)
{
    double ad[8];
    if (!readString(szString, "TRANSLATEROTATEMOVED", ad, 8))
        return 0;
    info(ad, pdAngle, pnSameCoordType);
    return 1;
}

/* Camera at (dPhyX, dPhyY) turned by fAngle degrees: the physical position of the feature at the pixel. */
unsigned char countPhysicalPosForTranslateAndRotateMovedCCD(const char *szString, double dPhyX, double dPhyY, double dPixX, double dPixY,
                                                            double *pdReturn, float fAngle)
{
    double ad[8];
    if (!readString(szString, "TRANSLATEROTATEMOVED", ad, 8))
        return 0;
    pdReturn[0] = ad[0] * (dPixX - ad[6]) + ad[1] * (dPixY - ad[7]);
    pdReturn[1] = ad[3] * (dPixX - ad[6]) + ad[4] * (dPixY - ad[7]);
    rotate(pdReturn, fAngle);
    pdReturn[0] += dPhyX;
    pdReturn[1] += dPhyY;
    return 1;
}

/* Two cameras over one board: A, B, C seen by the first, D, E, F by the second (physical, then pixel). */
const char *countCalibrationStringForMergedCCD(double dAx, double dAy, double dBx, double dBy, double dCx, double dCy,
                                               double dAPixx, double dAPixy, double dBPixx, double dBPixy, double dCPixx, double dCPixy,
                                               double dDx, double dDy, double dEx, double dEy, double dFx, double dFy,
                                               double dDPixx, double dDPixy, double dEPixx, double dEPixy, double dFPixx, double dFPixy)
{
    double adPix1[] = {dAPixx, dAPixy, dBPixx, dBPixy, dCPixx, dCPixy}, adPhy1[] = {dAx, dAy, dBx, dBy, dCx, dCy};
    double adPix2[] = {dDPixx, dDPixy, dEPixx, dEPixy, dFPixx, dFPixy}, adPhy2[] = {dDx, dDy, dEx, dEy, dFx, dFy};
    double ad[12];
    if (!fitAffine(adPix1, adPhy1, 3, ad) || !fitAffine(adPix2, adPhy2, 3, ad + 6))
    {
        setLastError("the pixel points lie on one line");
        return NULL;
    }
    return makeString("MERGED", ad, 12);
}

/* A pixel of the second camera on the board (calibration-board coordinates). */
unsigned char countPhyPosForMergedCCD(const char *szString, double dX, double dY, double *pdReturn)
{
    double ad[12];
    if (!readString(szString, "MERGED", ad, 12))
        return 0;
    apply(ad + 6, dX, dY, pdReturn);
    return 1;
}

/* A pixel of the second camera in the first camera's image, so both images merge into one. */
unsigned char countPosForMergedCCD(const char *szString, double dX, double dY, double *pdReturn)
{
    double ad[12], adBoard[2];
    if (!readString(szString, "MERGED", ad, 12))
        return 0;
    apply(ad + 6, dX, dY, adBoard);
    double det = ad[0] * ad[4] - ad[1] * ad[3];
    double u = adBoard[0] - ad[2], v = adBoard[1] - ad[5];
    pdReturn[0] = (ad[4] * u - ad[1] * v) / det;
    pdReturn[1] = (-ad[3] * u + ad[0] * v) / det;
    return 1;
}

/* countPosForMergedCCD for every pixel of an nWidth x nHeight image: x, y pairs row by row into pfMap. */
unsigned char countMapForMergedCCD(const char *szString, float *pfMap, int nWidth, int nHeight)
{
    double adPos[2];
    for (int y = 0; y < nHeight; y++)
        for (int x = 0; x < nWidth; x++)
        {
            if (!countPosForMergedCCD(szString, x, y, adPos))
                return 0;
            pfMap[2 * ((size_t)y * nWidth + x)] = (float)adPos[0];
            pfMap[2 * ((size_t)y * nWidth + x) + 1] = (float)adPos[1];
        }
    return 1;
}

/* A point seen on a line at distance fDisB, moved to where it would be on the standard line at fDisA (scaled about the image centre). */
void repositionWithDiffHeight(double fDisA, double fDisB, int nWidth, int nHeight, double *pfPixX, double *pfPixY)
{
    double dScale = fDisA != 0 ? fDisB / fDisA : 1;
    *pfPixX = nWidth / 2.0 + (*pfPixX - nWidth / 2.0) * dScale;
    *pfPixY = nHeight / 2.0 + (*pfPixY - nHeight / 2.0) * dScale;
}

/*
 * Perspective correction: the four points are the corners (clockwise from top left) of a
 * rectangle whose width is fWHRation times its height; the point in pfReturn is moved through the
 * homography that maps the corners onto that rectangle (width = first edge's length).
 */
unsigned char ProjectCorrect(float fX1, float fY1, float fX2, float fY2, float fX3, float fY3, float fX4, float fY4, float fWHRation, float *pfReturn)
{
    double dW = hypot(fX2 - fX1, fY2 - fY1), dH = fWHRation > 0 ? dW / fWHRation : 0;
    double src[4][2] = {{fX1, fY1}, {fX2, fY2}, {fX3, fY3}, {fX4, fY4}}, dst[4][2] = {{0, 0}, {dW, 0}, {dW, dH}, {0, dH}};
    double m[8][9];
    for (int i = 0; i < 4; i++)
    {
        double x = src[i][0], y = src[i][1], u = dst[i][0], v = dst[i][1];
        double r1[9] = {x, y, 1, 0, 0, 0, -u * x, -u * y, u}, r2[9] = {0, 0, 0, x, y, 1, -v * x, -v * y, v};
        memcpy(m[2 * i], r1, sizeof(r1));
        memcpy(m[2 * i + 1], r2, sizeof(r2));
    }
    for (int c = 0; c < 8; c++)
    {
        int p = c;
        for (int r = c + 1; r < 8; r++)
            if (fabs(m[r][c]) > fabs(m[p][c]))
                p = r;
        if (fabs(m[p][c]) < 1e-12)
        {
            setLastError("the four points do not span a quadrilateral");
            return 0;
        }
        for (int k = 0; k < 9; k++)
        {
            double t = m[c][k];
            m[c][k] = m[p][k];
            m[p][k] = t;
        }
        for (int r = 0; r < 8; r++)
            if (r != c)
            {
                double f = m[r][c] / m[c][c];
                for (int k = c; k < 9; k++)
                    m[r][k] -= f * m[c][k];
            }
    }
    double h[8];
    for (int i = 0; i < 8; i++)
        h[i] = m[i][8] / m[i][i];
    double x = pfReturn[0], y = pfReturn[1], w = h[6] * x + h[7] * y + 1;
    pfReturn[0] = (float)((h[0] * x + h[1] * y + h[2]) / w);
    pfReturn[1] = (float)((h[3] * x + h[4] * y + h[5]) / w);
    return 1;
}

/* ---------- small points and marks ---------- */

/*
 * Blobs of pixels >= nThreshold (8-connected) no larger than nPointWidth squared: their centroids
 * as x, y pairs into pfBuff (at most nBuffLen floats). Returns the number of points.
 */
int getSmallPoints(const unsigned char *puchGray, int nWidth, int nHeight, int nPointWidth, int nThreshold, float *pfBuff, int nBuffLen)
{
    size_t nPixels = (size_t)nWidth * nHeight;
    unsigned char *puchSeen = calloc(nPixels, 1);
    int *pnStack = malloc(nPixels * sizeof(int));
    int nCount = 0;
    for (size_t nStart = 0; nStart < nPixels; nStart++)
    {
        if (puchSeen[nStart] || puchGray[nStart] < nThreshold)
            continue;
        long nArea = 0, nTop = 0;
        double dSumX = 0, dSumY = 0;
        pnStack[nTop++] = (int)nStart;
        puchSeen[nStart] = 1;
        while (nTop > 0)
        {
            int n = pnStack[--nTop], x = n % nWidth, y = n / nWidth;
            nArea++;
            dSumX += x;
            dSumY += y;
            for (int dy = -1; dy <= 1; dy++)
                for (int dx = -1; dx <= 1; dx++)
                {
                    int nx = x + dx, ny = y + dy;
                    if (nx < 0 || ny < 0 || nx >= nWidth || ny >= nHeight)
                        continue;
                    size_t k = (size_t)ny * nWidth + nx;
                    if (!puchSeen[k] && puchGray[k] >= nThreshold)
                    {
                        puchSeen[k] = 1;
                        pnStack[nTop++] = (int)k;
                    }
                }
        }
        if (nArea <= (long)nPointWidth * nPointWidth && 2 * nCount + 1 < nBuffLen)
        {
            pfBuff[2 * nCount] = (float)(dSumX / nArea);
            pfBuff[2 * nCount + 1] = (float)(dSumY / nArea);
            nCount++;
        }
    }
    free(pnStack);
    free(puchSeen);
    return nCount;
}

/*
 * Normalised cross-correlation of the mark, turned by dAngle degrees about its centre (pixels that
 * turn out of the mark are left out), at every place in the image; the best place's centre goes to
 * pnPosition. Returns the best score (0..1).
 */
static float matchAt(const unsigned char *puchGray, int nWidth, int nHeight, const unsigned char *puchMark, int nMarkWidth,
                     int nMarkHeight, double dAngle, int *pnPosition)
{
    double r = dAngle * M_PI / 180.0, c = cos(r), s = sin(r), cx = (nMarkWidth - 1) / 2.0, cy = (nMarkHeight - 1) / 2.0;
    int *pnIndex = malloc(sizeof(int) * nMarkWidth * nMarkHeight);
    double *pdMark = malloc(sizeof(double) * nMarkWidth * nMarkHeight);
    int n = 0;
    double dMean = 0, dVar = 0, dBest = -1;
    for (int y = 0; y < nMarkHeight; y++)
        for (int x = 0; x < nMarkWidth; x++)
        {
            int mx = (int)lround(cx + (x - cx) * c + (y - cy) * s), my = (int)lround(cy - (x - cx) * s + (y - cy) * c);
            if (mx < 0 || my < 0 || mx >= nMarkWidth || my >= nMarkHeight)
                continue;
            pnIndex[n] = y * nWidth + x;
            pdMark[n] = puchMark[my * nMarkWidth + mx];
            dMean += pdMark[n++];
        }
    dMean /= n;
    for (int i = 0; i < n; i++)
    {
        pdMark[i] -= dMean;
        dVar += pdMark[i] * pdMark[i];
    }
    for (int y = 0; y + nMarkHeight <= nHeight; y++)
        for (int x = 0; x + nMarkWidth <= nWidth; x++)
        {
            const unsigned char *p = puchGray + (size_t)y * nWidth + x;
            double dSum = 0, dSum2 = 0, dCross = 0;
            for (int i = 0; i < n; i++)
            {
                double v = p[pnIndex[i]];
                dSum += v;
                dSum2 += v * v;
                dCross += v * pdMark[i];
            }
            double dImgVar = dSum2 - dSum * dSum / n;
            double dScore = dImgVar > 0 && dVar > 0 ? dCross / sqrt(dImgVar * dVar) : 0;
            if (dScore > dBest)
            {
                dBest = dScore;
                pnPosition[0] = x + nMarkWidth / 2;
                pnPosition[1] = y + nMarkHeight / 2;
            }
        }
    free(pnIndex);
    free(pdMark);
    return (float)dBest;
}

/* The mark's best place (its centre) in the image; -1 when no place scores 0.5 or more. The accuracy and mask arguments are not needed here. */
float findMark(const unsigned char *puchGray, int nWidth, int nHeight, const unsigned char *puchMark, int nMarkWidth, int nMarkHeight,
               int nScaleAccDeg, int nSampleAccDeg, int *pnPosition, unsigned char bUseSrcMask, unsigned char bUseTmplMask)
{
    pnPosition[0] = pnPosition[1] = 0;
    if (nMarkWidth > nWidth || nMarkHeight > nHeight)
    {
        setLastError("the mark is larger than the image");
        return -1;
    }
    float fScore = matchAt(puchGray, nWidth, nHeight, puchMark, nMarkWidth, nMarkHeight, 0, pnPosition);
    setLastError(fScore >= 0.5f ? "" : "mark not found");
    return fScore >= 0.5f ? fScore : -1;
}

/* As findMark, also trying the mark turned by -10..10 degrees in 1 degree steps; the best angle goes to pfAngle. */
float findMarkWithSmallAngle(const unsigned char *puchGray, int nWidth, int nHeight, const unsigned char *puchMark, int nMarkWidth, int nMarkHeight,
                             int nScaleAccDeg, int nSampleAccDeg, int *pnPosition, unsigned char bUseSrcMask, unsigned char bUseTmplMask, float *pfAngle)
{
    float fBest = -1;
    pnPosition[0] = pnPosition[1] = 0;
    if (nMarkWidth > nWidth || nMarkHeight > nHeight)
    {
        setLastError("the mark is larger than the image");
        return -1;
    }
    for (int nAngle = -10; nAngle <= 10; nAngle++)
    {
        int anPos[2];
        float fScore = matchAt(puchGray, nWidth, nHeight, puchMark, nMarkWidth, nMarkHeight, nAngle, anPos);
        if (fScore > fBest)
        {
            fBest = fScore;
            pnPosition[0] = anPos[0];
            pnPosition[1] = anPos[1];
            *pfAngle = (float)nAngle;
        }
    }
    setLastError(fBest >= 0.5f ? "" : "mark not found");
    return fBest >= 0.5f ? fBest : -1;
}

/* ---------- plain stand-ins: work of the maker's own formats ---------- */

/* Rectify matrices come from strings in the maker's own format, which this stand-in cannot read. */
unsigned char countRectifyMatrix(const char *pchFormatedString, float *pfMatrix2f, int nWidth, int nHeight, int nGridSize)
{
    setLastError("rectify strings of the maker's format are not supported by this stand-in");
    return 0;
}

/* Without a rectify matrix the image is copied unchanged. */
void correctFromMtxGray8(const unsigned char *puchGray, unsigned char *puchDstGray, const float *pfCorrectMatrix, int nWidth, int nHeight, unsigned char bUseCuda)
{
    memmove(puchDstGray, puchGray, (size_t)nWidth * nHeight);
}

/* Without a rectify matrix a point keeps its position. */
void transPosFromMatrix(const float *pfCorrectMatrix, int nWidth, int nHeight, float *pfPosX, float *pfPosY)
{
}

/* Laser-3D calibration strings are the maker's own: refused. */
unsigned char countPhyPosition3D(const char *szString, double dPixX, double dPixY, double dPixZ, double *pdPhyX, double *pdPhyY, double *pdPhyZ)
{
    setLastError("3D calibration strings are not supported by this stand-in");
    return 0;
}
