/*
 * Stand-in for the maker's native CalibrationArithm.dll (not available): the entry points that
 * CalibrationArithmCaller calls on the QR levelling path. Image copies are done here; QR codes are
 * found by Debian's libzbar. A code's pixel position is the centre of its corners; its physical
 * position is the two numbers its text carries, written "X,Y" (e.g. "12.5,-3").
 * Mono maps CalibrationArithm.dll to libCalibrationArithm.so (see mono.dllmap.config).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <zbar.h>

static char s_szLastError[512] = "";

static void setLastError(const char *szText)
{
    snprintf(s_szLastError, sizeof(s_szLastError), "%s", szText);
}

const char *getLastError(void)
{
    return s_szLastError;
}

/* Rows of an 8-bit image padded to 4 bytes -> packed rows of nWidth bytes. */
void GrayAligned2Gray(const unsigned char *puchGrayAligned, unsigned char *puchGray, int nWidth, int nHeight)
{
    int nStride = (nWidth + 3) & ~3;
    for (int y = 0; y < nHeight; y++)
        memcpy(puchGray + (size_t)y * nWidth, puchGrayAligned + (size_t)y * nStride, nWidth);
}

/* Packed 8-bit rows -> rows padded to 4 bytes. */
void Gray2GrayAligned(const unsigned char *puchGray, unsigned char *puchGrayAligned, int nWidth, int nHeight)
{
    int nStride = (nWidth + 3) & ~3;
    for (int y = 0; y < nHeight; y++)
        memcpy(puchGrayAligned + (size_t)y * nStride, puchGray + (size_t)y * nWidth, nWidth);
}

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

/* Scans a packed 8-bit image; the caller frees the image with zbar_image_destroy. */
static zbar_image_t *scan(const unsigned char *puchGray, int nWidth, int nHeight)
{
    zbar_image_scanner_t *pScanner = zbar_image_scanner_create();
    zbar_image_scanner_set_config(pScanner, ZBAR_NONE, ZBAR_CFG_ENABLE, 0);
    zbar_image_scanner_set_config(pScanner, ZBAR_QRCODE, ZBAR_CFG_ENABLE, 1);
    zbar_image_t *pImage = zbar_image_create();
    zbar_image_set_format(pImage, zbar_fourcc('Y', '8', '0', '0'));
    zbar_image_set_size(pImage, nWidth, nHeight);
    zbar_image_set_data(pImage, puchGray, (unsigned long)nWidth * nHeight, NULL);
    zbar_scan_image(pScanner, pImage);
    zbar_image_scanner_destroy(pScanner);
    return pImage;
}

/* Pairs X,Y into pfPhyCoords / pfPixCoords; returns the number of codes written. nDenoise is not used. */
int countPosWithQR(const unsigned char *puchGray, int nWidth, int nHeight, float *pfPhyCoords, float *pfPixCoords,
                   int nMaxCoordNum, int nDenoise, unsigned char bSingle)
{
    int nCount = 0;
    zbar_image_t *pImage = scan(puchGray, nWidth, nHeight);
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

/* Decoded texts, one a line, into puchBuff (always null-terminated). */
void scanQR(const unsigned char *puchGray, int nWidth, int nHeight, int bFast, int bSingle, char *puchBuff, int nBuffLen)
{
    size_t nUsed = 0;
    zbar_image_t *pImage = scan(puchGray, nWidth, nHeight);
    puchBuff[0] = 0;
    for (const zbar_symbol_t *pSym = zbar_image_first_symbol(pImage); pSym != NULL; pSym = zbar_symbol_next(pSym))
    {
        int n = snprintf(puchBuff + nUsed, nBuffLen - nUsed, "%s%s", nUsed ? "\n" : "", zbar_symbol_get_data(pSym));
        if (n < 0 || nUsed + n >= (size_t)nBuffLen)
            break;
        nUsed += n;
        if (bSingle)
            break;
    }
    zbar_image_destroy(pImage);
}
