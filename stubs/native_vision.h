/*
 * Shared by the native stand-ins that measure images and fit calibrations (CalibrationArithm,
 * ArithmLib, MatchArithm; each includes it after native_common.h): affine fits from point pairs
 * and calibration strings that keep the fitted numbers, 8-connected blobs above a threshold,
 * small points, and template matching by normalised cross-correlation.
 */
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

/* Rotates v by dAngle degrees. */
static void rotate(double *v, double dAngle)
{
    double r = dAngle * M_PI / 180.0, x = v[0], y = v[1];
    v[0] = x * cos(r) - y * sin(r);
    v[1] = x * sin(r) + y * cos(r);
}

/* A "TRANSLATEROTATE" string: the feature at the pixel, seen by a stage at (dPhyX, dPhyY) turned by dAngle degrees, in physical coordinates. */
static int stagePosition(const char *szString, double dPhyX, double dPhyY, double dPixX, double dPixY, double dAngle, double *pdReturn)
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

/* The centroid of the pixels that differ from the ground (dark on a white ground, else bright), rounded; -1 when there are none. */
static void markCentroid(const unsigned char *puchGray, int nWidth, int nHeight, int bWhiteGround, int *pnPixX, int *pnPixY)
{
    double dSumX = 0, dSumY = 0;
    long n = 0;
    for (int y = 0; y < nHeight; y++)
        for (int x = 0; x < nWidth; x++)
            if ((puchGray[(size_t)y * nWidth + x] < 128) == (bWhiteGround != 0))
            {
                dSumX += x;
                dSumY += y;
                n++;
            }
    *pnPixX = n ? (int)lround(dSumX / n) : -1;
    *pnPixY = n ? (int)lround(dSumY / n) : -1;
}

/*
 * Calls fn for every 8-connected blob of pixels >= nThreshold (bAbove) or < nThreshold, with its
 * area, coordinate sums and bounding box.
 */
typedef void (*BlobFn)(void *pCtx, long nArea, double dSumX, double dSumY, int nMinX, int nMinY, int nMaxX, int nMaxY);

static void forEachBlob(const unsigned char *puchGray, int nWidth, int nHeight, int nThreshold, int bAbove, BlobFn fn, void *pCtx)
{
    size_t nPixels = (size_t)nWidth * nHeight;
    unsigned char *puchSeen = calloc(nPixels, 1);
    int *pnStack = malloc(nPixels * sizeof(int));
#define IN_BLOB(k) ((puchGray[k] >= nThreshold) == (bAbove != 0))
    for (size_t nStart = 0; nStart < nPixels; nStart++)
    {
        if (puchSeen[nStart] || !IN_BLOB(nStart))
            continue;
        long nArea = 0, nTop = 0;
        double dSumX = 0, dSumY = 0;
        int nMinX = nWidth, nMinY = nHeight, nMaxX = -1, nMaxY = -1;
        pnStack[nTop++] = (int)nStart;
        puchSeen[nStart] = 1;
        while (nTop > 0)
        {
            int n = pnStack[--nTop], x = n % nWidth, y = n / nWidth;
            nArea++;
            dSumX += x;
            dSumY += y;
            nMinX = x < nMinX ? x : nMinX;
            nMaxX = x > nMaxX ? x : nMaxX;
            nMinY = y < nMinY ? y : nMinY;
            nMaxY = y > nMaxY ? y : nMaxY;
            for (int dy = -1; dy <= 1; dy++)
                for (int dx = -1; dx <= 1; dx++)
                {
                    int nx = x + dx, ny = y + dy;
                    if (nx < 0 || ny < 0 || nx >= nWidth || ny >= nHeight)
                        continue;
                    size_t k = (size_t)ny * nWidth + nx;
                    if (!puchSeen[k] && IN_BLOB(k))
                    {
                        puchSeen[k] = 1;
                        pnStack[nTop++] = (int)k;
                    }
                }
        }
        fn(pCtx, nArea, dSumX, dSumY, nMinX, nMinY, nMaxX, nMaxY);
    }
#undef IN_BLOB
    free(pnStack);
    free(puchSeen);
}

typedef struct { int nMaxArea; float *pfBuff; int nBuffLen; int nCount; } SmallPoints;

static void addSmallPoint(void *pCtx, long nArea, double dSumX, double dSumY, int nMinX, int nMinY, int nMaxX, int nMaxY)
{
    SmallPoints *p = pCtx;
    if (nArea <= p->nMaxArea && 2 * p->nCount + 1 < p->nBuffLen)
    {
        p->pfBuff[2 * p->nCount] = (float)(dSumX / nArea);
        p->pfBuff[2 * p->nCount + 1] = (float)(dSumY / nArea);
        p->nCount++;
    }
}

/*
 * Blobs of pixels >= nThreshold no larger than nPointWidth squared: their centroids as x, y pairs
 * into pfBuff (at most nBuffLen floats). Returns the number of points.
 */
int getSmallPoints(const unsigned char *puchGray, int nWidth, int nHeight, int nPointWidth, int nThreshold, float *pfBuff, int nBuffLen)
{
    SmallPoints ctx = {nPointWidth * nPointWidth, pfBuff, nBuffLen, 0};
    forEachBlob(puchGray, nWidth, nHeight, nThreshold, 1, addSmallPoint, &ctx);
    return ctx.nCount;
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

