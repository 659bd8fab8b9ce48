/* Stand-in for the vendor's native licence library (PasCheck), which can't be had here.
 * Like the licence server it stands for, it grants nothing: every licence is refused.
 * Codes are ERROR_CODE_ENUM's. Returned strings are malloc'd: .NET frees them with free().
 * Build: gcc -shared -fPIC -o stubs/libPasCheck.so stubs/PasCheck.c */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum
{
    ERROR_ACTIVATION_CODE_INVALID = 5,
    ERROR_QUERY_MACHINECODE = 8,
    ERROR_LICENSE_VERIFY_FAILURE = 100,
    ERROR_ACTIVATION_STATE_UNBIND = 170,
    ERROR_INVALID_PARAM = 200
};

/* Fields in ActivateInfo's order. */
struct ActivateInfo
{
    char *activationCode;
    char *curretnDate;
    char *licenseCode;
    char *machineCode;
    char *product;
    char *usableDate;
    char *versionIndex;
    char *versionNumber;
};

static int missing(const char *text)
{
    return text == NULL || text[0] == '\0';
}

int activeV2(const char *machineCode, const char *licenseCode, int versionIndex)
{
    (void)versionIndex;
    if (missing(machineCode) || missing(licenseCode))
        return ERROR_INVALID_PARAM;
    return ERROR_ACTIVATION_CODE_INVALID;
}

char *getEncryptedLicenseInformation(const char *machineCode, const char *heads)
{
    char code[16];
    (void)heads;
    snprintf(code, sizeof code, "%d", missing(machineCode) ? ERROR_INVALID_PARAM : ERROR_ACTIVATION_STATE_UNBIND);
    return strdup(code);
}

int activeOfflineV2(const char *machineCode, const char *licenseCode, int versionIndex)
{
    (void)versionIndex;
    if (missing(machineCode) || missing(licenseCode))
        return ERROR_INVALID_PARAM;
    return ERROR_LICENSE_VERIFY_FAILURE;
}

int checkingOnline(const char *licenseCode)
{
    if (missing(licenseCode))
        return ERROR_INVALID_PARAM;
    return ERROR_ACTIVATION_STATE_UNBIND;
}

int getActivateInfo(struct ActivateInfo *activateInfo)
{
    char line[256];
    FILE *file = fopen("/etc/machine-id", "r");
    int read = file != NULL && fgets(line, sizeof line, file) != NULL;

    if (file != NULL)
        fclose(file);
    memset(activateInfo, 0, sizeof *activateInfo);
    if (read)
        line[strcspn(line, "\r\n")] = '\0';
    if (!read || line[0] == '\0')
        return ERROR_QUERY_MACHINECODE;
    activateInfo->machineCode = strdup(line);
    return ERROR_ACTIVATION_STATE_UNBIND;
}
