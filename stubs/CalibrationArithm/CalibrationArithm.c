/*
 * Stand-in for the maker's native CalibrationArithm.dll (not available): the entry points that
 * CalibrationArithmCaller imports. Image copies, QR (libzbar) and DPM (libdmtx) scanning come from
 * native_common.h. A code's pixel position is the centre of its corners; its physical
 * position is the two numbers its text carries, written "X,Y" (e.g. "12.5,-3").
 * Mono maps CalibrationArithm.dll to libCalibrationArithm.so (see mono.dllmap.config).
 */
#include "../native_common.h"
#include "../native_vision.h"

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

/* Stage at (dPhyX, dPhyY) turned by dAngle degrees: the physical position of the feature at the pixel. */
unsigned char countPhysicalPosForTranslateAndRotate(const char *szString, double dPhyX, double dPhyY, double dPixX, double dPixY,
                                                    double dAngle, double *pdReturn)
{
    return stagePosition(szString, dPhyX, dPhyY, dPixX, dPixY, dAngle, pdReturn);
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
