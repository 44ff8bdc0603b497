/*
 * Stand-in for the maker's native Laser3DArithm.dll (not available): the entry points the
 * laser-3D camera caller imports. Real: Gray16ToGray8 (the high byte of each pixel). A plain
 * stand-in: laser line finding, its calibration and altitudes, which are the maker's own work and
 * would outgrow every caller here; they find nothing (0 or false) and say so through getLastError.
 * Mono maps Laser3DArithm.dll to libLaser3DArithm.so.
 */
#include "../native_common.h"

void createEnv(void)
{
}

void Gray16ToGray8(const unsigned char *puchGray16, unsigned char *puchGray8, int nStride16, int nStride8, int nWidth, int nHeight)
{
    for (int y = 0; y < nHeight; y++)
    {
        const unsigned short *p16 = (const unsigned short *)(puchGray16 + (size_t)y * nStride16);
        for (int x = 0; x < nWidth; x++)
            puchGray8[(size_t)y * nStride8 + x] = (unsigned char)(p16[x] >> 8);
    }
}

#define NO_LASER "laser line measuring is not available in this stand-in"

int countAltitude(const unsigned char *puchGray, int nWidth, int nHeight, int nMaxLaserPixWidth, int nThresh, float *pfAltitude, int bMirror)
{
    setLastError(NO_LASER);
    return 0;
}

unsigned char countCalibrationVerts(const unsigned char *puchGray, int nWidth, int nHeight, int nMaxLaserPixWidth, int nThresh, float fWidthMM,
                                    float fHeightMM, float *pfAltitude, int *pnAltitudeSign, int nMirror)
{
    setLastError(NO_LASER);
    return 0;
}

unsigned char calibration(const unsigned char *puchGray, float *pfMapX, float *pfMapZ, int nWidth, int nHeight, int nMaxLaserPixWidth, int nThresh,
                          float fWidthMM, float fHeightMM, float *pfAltitude, int *pnAltitudeSign, int bMirror)
{
    setLastError(NO_LASER);
    return 0;
}
