/*
 * Stand-in for the maker's native BarCode.dll (not available): the entry points BarCodeCaller
 * imports. scan reads 1D barcodes and QR codes through Debian's libzbar, scanDPM Data Matrix codes
 * through libdmtx (native_common.h). Mono maps BarCode.dll to libBarCode.so.
 */
#include "../native_common.h"

/*
 * Decoded texts, one a line. szFormat names one symbology as zbar does ("QR-Code", "EAN-13",
 * "CODE-128", ...); null or empty reads all. bTryHard is not needed by zbar. False when nothing
 * is found.
 */
unsigned char scan(const unsigned char *puchGray, int nWidth, int nStride, int nHeight, unsigned char bMultiCode,
                   unsigned char bTryHard, const char *szFormat, char *szBuff, int nBuffLen)
{
    zbar_symbol_type_t enOnly = ZBAR_NONE;
    if (szFormat != NULL && szFormat[0] != 0)
    {
        for (int n = 1; n <= ZBAR_SYMBOL; n++)
            if (strcmp(zbar_get_symbol_name((zbar_symbol_type_t)n), szFormat) == 0)
                enOnly = (zbar_symbol_type_t)n;
        if (enOnly == ZBAR_NONE)
        {
            szBuff[0] = 0;
            setLastError("unknown barcode format");
            return 0;
        }
    }
    size_t nUsed = 0;
    szBuff[0] = 0;
    zbar_image_t *pImage = zbarScan(puchGray, nWidth, nStride, nHeight, enOnly);
    for (const zbar_symbol_t *pSym = zbar_image_first_symbol(pImage); pSym != NULL; pSym = zbar_symbol_next(pSym))
        if (!appendLine(szBuff, nBuffLen, &nUsed, zbar_symbol_get_data(pSym)) || !bMultiCode)
            break;
    zbar_image_destroy(pImage);
    setLastError(nUsed ? "" : "no code found");
    return nUsed > 0;
}
