/*
 * Stand-in for the native UVCDeviceControl.dll: cameras are the lines of the text file named by
 * UVC_DEVICES, "<display name>=<hex bytes of extension unit 11>". Built by gcc into
 * libUVCDeviceControl.so, which Mono loads for "UVCDeviceControl.dll".
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_DEVICES 64
#define MAX_LINE 4096

static char aLines[MAX_DEVICES][MAX_LINE];

static int LoadDevices(void)
{
    const char *pPath = getenv("UVC_DEVICES");
    FILE *pFile = pPath ? fopen(pPath, "r") : NULL;
    int nCount = 0;
    if (!pFile)
        return 0;
    while (nCount < MAX_DEVICES && fgets(aLines[nCount], MAX_LINE, pFile))
    {
        aLines[nCount][strcspn(aLines[nCount], "\r\n")] = 0;
        if (strchr(aLines[nCount], '='))
            nCount++;
    }
    fclose(pFile);
    return nCount;
}

static int FindDevice(int nCount, const char *strDisplayname)
{
    for (int i = 0; i < nCount; i++)
    {
        size_t nLength = strchr(aLines[i], '=') - aLines[i];
        if (strlen(strDisplayname) == nLength && strncmp(aLines[i], strDisplayname, nLength) == 0)
            return i;
    }
    return -1;
}

static int ReadUnit(const char *strLine, unsigned char *ArrayContent)
{
    const char *p = strchr(strLine, '=') + 1;
    char *pEnd;
    int nSize = 0;
    for (long nValue = strtol(p, &pEnd, 16); pEnd != p; nValue = strtol(p, &pEnd, 16))
    {
        ArrayContent[nSize++] = (unsigned char)nValue;
        p = pEnd;
    }
    return nSize;
}

void *CreateInstance(void)
{
    return malloc(1);
}

void DisposeInstance(void *pInstance)
{
    free(pInstance);
}

int GetDeviceCount(void *pInstance, int *nCount)
{
    *nCount = LoadDevices();
    return 1;
}

int GetDeviceDisplayName(void *pInstance, int nIndex, char *strDisplayname)
{
    if (nIndex < 0 || nIndex >= LoadDevices())
        return 0;
    *strchr(aLines[nIndex], '=') = 0;
    strcpy(strDisplayname, aLines[nIndex]);
    return 1;
}

int GetExtensionUnit(void *pInstance, const char *strDisplayname, int nID, unsigned char *ArrayContent, int *nSize)
{
    int nIndex = FindDevice(LoadDevices(), strDisplayname);
    if (nID != 11 || nIndex < 0)
        return 0;
    *nSize = ReadUnit(aLines[nIndex], ArrayContent);
    return 1;
}

int SetExtensionUnit(void *pInstance, const char *strDisplayname, int nID, const unsigned char *ArrayContent, int nSize)
{
    unsigned char aUnit[MAX_LINE];
    int nCount = LoadDevices();
    int nIndex = FindDevice(nCount, strDisplayname);
    FILE *pFile;
    if (nID != 11 || nIndex < 0 || !(pFile = fopen(getenv("UVC_DEVICES"), "w")))
        return 0;
    int nUnitSize = ReadUnit(aLines[nIndex], aUnit);
    memcpy(aUnit, ArrayContent, nSize < nUnitSize ? nSize : nUnitSize);
    for (int i = 0; i < nCount; i++)
    {
        if (i != nIndex)
        {
            fprintf(pFile, "%s\n", aLines[i]);
            continue;
        }
        *strchr(aLines[i], '=') = 0;
        fprintf(pFile, "%s=", aLines[i]);
        for (int j = 0; j < nUnitSize; j++)
            fprintf(pFile, j ? " %02X" : "%02X", aUnit[j]);
        fprintf(pFile, "\n");
    }
    fclose(pFile);
    return 1;
}
