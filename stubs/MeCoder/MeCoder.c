/*
 * Stand-in for the maker's native MeCoder.dll, which no registry serves. It exports DoEncode and
 * DoDecode as MeCoder.cs imports them: each takes a UTF-16 file path and writes its result beside
 * the input as "<path>.enc" or "<path>.dec". The encoding is plain Base64; an input that is not
 * Base64 leaves no ".dec" file.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static const char s_szAlphabet[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

/* UTF-16 path from the marshaller to a UTF-8 path with the suffix added; NULL on failure. */
static char *ToUtf8Path(const uint16_t *pwszPath, const char *szSuffix)
{
    size_t nLen = 0;
    while (pwszPath[nLen] != 0) { nLen++; }
    char *szPath = malloc(nLen * 4 + strlen(szSuffix) + 1);
    if (szPath == NULL) { return NULL; }

    size_t nOut = 0;
    for (size_t i = 0; i < nLen; i++)
    {
        uint32_t c = pwszPath[i];
        if (c >= 0xD800 && c <= 0xDBFF && i + 1 < nLen && pwszPath[i + 1] >= 0xDC00 && pwszPath[i + 1] <= 0xDFFF)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (pwszPath[++i] - 0xDC00);
        }
        if (c < 0x80) { szPath[nOut++] = (char)c; }
        else if (c < 0x800) { szPath[nOut++] = (char)(0xC0 | (c >> 6)); szPath[nOut++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { szPath[nOut++] = (char)(0xE0 | (c >> 12)); szPath[nOut++] = (char)(0x80 | ((c >> 6) & 0x3F)); szPath[nOut++] = (char)(0x80 | (c & 0x3F)); }
        else { szPath[nOut++] = (char)(0xF0 | (c >> 18)); szPath[nOut++] = (char)(0x80 | ((c >> 12) & 0x3F)); szPath[nOut++] = (char)(0x80 | ((c >> 6) & 0x3F)); szPath[nOut++] = (char)(0x80 | (c & 0x3F)); }
    }
    strcpy(szPath + nOut, szSuffix);
    return szPath;
}

/* Whole file into memory; NULL when it cannot be read. */
static unsigned char *ReadAll(const char *szPath, size_t *pnSize)
{
    FILE *fp = fopen(szPath, "rb");
    if (fp == NULL) { return NULL; }
    unsigned char *pData = NULL;
    size_t nSize = 0, nRead;
    unsigned char buf[4096];
    while ((nRead = fread(buf, 1, sizeof(buf), fp)) > 0)
    {
        unsigned char *pNew = realloc(pData, nSize + nRead + 1);
        if (pNew == NULL) { free(pData); fclose(fp); return NULL; }
        pData = pNew;
        memcpy(pData + nSize, buf, nRead);
        nSize += nRead;
    }
    fclose(fp);
    if (pData == NULL) { pData = malloc(1); }
    *pnSize = nSize;
    return pData;
}

static void WriteAll(const char *szPath, const unsigned char *pData, size_t nSize)
{
    FILE *fp = fopen(szPath, "wb");
    if (fp == NULL) { return; }
    fwrite(pData, 1, nSize, fp);
    fclose(fp);
}

/* Splits the UTF-16 path into the input and output paths and reads the input. */
static unsigned char *OpenPair(const uint16_t *pwszPath, const char *szSuffix, char **pszIn, char **pszOut, size_t *pnSize)
{
    *pszIn = pwszPath ? ToUtf8Path(pwszPath, "") : NULL;
    *pszOut = pwszPath ? ToUtf8Path(pwszPath, szSuffix) : NULL;
    return (*pszIn && *pszOut) ? ReadAll(*pszIn, pnSize) : NULL;
}

void DoEncode(const uint16_t *pwszPath)
{
    char *szIn, *szOut;
    size_t nSize = 0;
    unsigned char *pData = OpenPair(pwszPath, ".enc", &szIn, &szOut, &nSize);
    char *szText = pData ? malloc((nSize + 2) / 3 * 4 + 1) : NULL;
    if (szText != NULL)
    {
        size_t nOut = 0;
        for (size_t i = 0; i < nSize; i += 3)
        {
            uint32_t v = (uint32_t)pData[i] << 16;
            if (i + 1 < nSize) { v |= (uint32_t)pData[i + 1] << 8; }
            if (i + 2 < nSize) { v |= pData[i + 2]; }
            szText[nOut++] = s_szAlphabet[(v >> 18) & 0x3F];
            szText[nOut++] = s_szAlphabet[(v >> 12) & 0x3F];
            szText[nOut++] = (i + 1 < nSize) ? s_szAlphabet[(v >> 6) & 0x3F] : '=';
            szText[nOut++] = (i + 2 < nSize) ? s_szAlphabet[v & 0x3F] : '=';
        }
        WriteAll(szOut, (unsigned char *)szText, nOut);
    }
    free(szText);
    free(pData);
    free(szIn);
    free(szOut);
}

void DoDecode(const uint16_t *pwszPath)
{
    char *szIn, *szOut;
    size_t nSize = 0;
    unsigned char *pData = OpenPair(pwszPath, ".dec", &szIn, &szOut, &nSize);
    unsigned char *pResult = pData ? malloc(nSize / 4 * 3 + 1) : NULL;
    /* Whitespace such as a trailing newline is allowed; anything else must be whole groups of
       four alphabet characters, with "=" padding only at the end. */
    size_t nOut = 0, nGroup = 0, nPad = 0;
    uint32_t v = 0;
    int bValid = (pResult != NULL);
    for (size_t i = 0; bValid && i < nSize; i++)
    {
        unsigned char c = pData[i];
        if (c == ' ' || c == '\t' || c == '\r' || c == '\n') { continue; }
        const char *pPos = (c != 0) ? strchr(s_szAlphabet, c) : NULL;
        if (c == '=' && nGroup >= 2) { nPad++; }
        else if (pPos == NULL || nPad > 0) { bValid = 0; break; }
        v = (v << 6) | (pPos ? (uint32_t)(pPos - s_szAlphabet) : 0);
        if (++nGroup == 4)
        {
            pResult[nOut++] = (unsigned char)(v >> 16);
            if (nPad < 2) { pResult[nOut++] = (unsigned char)(v >> 8); }
            if (nPad < 1) { pResult[nOut++] = (unsigned char)v; }
            nGroup = 0;
            v = 0;
            if (nPad > 0) { nPad = 3; } /* nothing may follow a padded group */
        }
    }
    if (bValid && nGroup == 0)
    {
        WriteAll(szOut, pResult, nOut);
    }
    free(pResult);
    free(pData);
    free(szIn);
    free(szOut);
}
