/*
 * Shared by the native stand-ins under stubs/ (each C file includes it): last-error text, copies
 * between packed and 4-byte-aligned 8-bit rows, QR/barcode scanning through Debian's libzbar and
 * Data Matrix (DPM) scanning through libdmtx, texts joined one a line.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>
#include <zbar.h>
#include <dmtx.h>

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

/* Appends szText as a new line of puchBuff; 0 when it no longer fits. */
static int appendLine(char *puchBuff, int nBuffLen, size_t *pnUsed, const char *szText)
{
    int n = snprintf(puchBuff + *pnUsed, nBuffLen - *pnUsed, "%s%s", *pnUsed ? "\n" : "", szText);
    if (n < 0 || *pnUsed + n >= (size_t)nBuffLen)
        return 0;
    *pnUsed += n;
    return 1;
}

/*
 * Scans 8-bit rows nStride bytes apart with zbar, for one symbology (ZBAR_NONE: all). The caller
 * frees the image with zbar_image_destroy.
 */
static zbar_image_t *zbarScan(const unsigned char *puchGray, int nWidth, int nStride, int nHeight, zbar_symbol_type_t enOnly)
{
    unsigned char *puchPacked = malloc((size_t)nWidth * nHeight);
    for (int y = 0; y < nHeight; y++)
        memcpy(puchPacked + (size_t)y * nWidth, puchGray + (size_t)y * nStride, nWidth);
    zbar_image_scanner_t *pScanner = zbar_image_scanner_create();
    if (enOnly != ZBAR_NONE)
    {
        zbar_image_scanner_set_config(pScanner, ZBAR_NONE, ZBAR_CFG_ENABLE, 0);
        zbar_image_scanner_set_config(pScanner, enOnly, ZBAR_CFG_ENABLE, 1);
    }
    zbar_image_t *pImage = zbar_image_create();
    zbar_image_set_format(pImage, zbar_fourcc('Y', '8', '0', '0'));
    zbar_image_set_size(pImage, nWidth, nHeight);
    zbar_image_set_data(pImage, puchPacked, (unsigned long)nWidth * nHeight, zbar_image_free_data);
    zbar_scan_image(pScanner, pImage);
    zbar_image_scanner_destroy(pScanner);
    return pImage;
}

/* Data Matrix texts of a packed 8-bit image, one a line; bFast gives up sooner. */
void scanDPM(const unsigned char *puchGray, int nWidth, int nHeight, unsigned char bFast, unsigned char bSingle, char *puchBuff, int nBuffLen)
{
    size_t nUsed = 0;
    puchBuff[0] = 0;
    DmtxImage *pImage = dmtxImageCreate((unsigned char *)puchGray, nWidth, nHeight, DmtxPack8bppK);
    dmtxImageSetProp(pImage, DmtxPropImageFlip, DmtxFlipNone);
    DmtxDecode *pDecode = dmtxDecodeCreate(pImage, 1);
    DmtxTime tTimeout = dmtxTimeAdd(dmtxTimeNow(), bFast ? 500 : 3000);
    DmtxRegion *pRegion;
    while ((pRegion = dmtxRegionFindNext(pDecode, &tTimeout)) != NULL)
    {
        DmtxMessage *pMessage = dmtxDecodeMatrixRegion(pDecode, pRegion, DmtxUndefined);
        int bMore = 1;
        if (pMessage != NULL)
        {
            char szText[4096];
            size_t nLen = pMessage->outputIdx < sizeof(szText) - 1 ? pMessage->outputIdx : sizeof(szText) - 1;
            memcpy(szText, pMessage->output, nLen);
            szText[nLen] = 0;
            bMore = appendLine(puchBuff, nBuffLen, &nUsed, szText) && !bSingle;
            dmtxMessageDestroy(&pMessage);
        }
        dmtxRegionDestroy(&pRegion);
        if (!bMore)
            break;
    }
    dmtxDecodeDestroy(&pDecode);
    dmtxImageDestroy(&pImage);
    setLastError(nUsed ? "" : "no Data Matrix code found");
}
