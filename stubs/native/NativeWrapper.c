/*
 * Stand-in for NativeWrapper.dll, the native device layer (BIOS/EC, battery, audio, SMART,
 * airplane mode), which is not in the repo. Built as libNativeWrapper.so beside the programs, it
 * exports the functions that SoldaZa's reached code declares, with the same signatures, and
 * answers from the machine description (the JSON file named by STUBS_MACHINE), its "native"
 * object: { "FunctionName": value }, a value being a number, true/false, or a list of numbers
 * (for a struct, its fields in order; for the SMART readers, one list per physical drive id).
 * A function the description does not list fails, as the real call would on a machine without
 * that device. The two EC "clear" calls clear the reading for the rest of the process, until
 * STUBS_MACHINE names another file.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "description.h"

#define MAX_VALUES 32

static char cleared_for[4096];
static int caterr_cleared;
static int postcode_cleared;

/* Forgets cleared readings when the description file changes. */
static const char *description_path(void)
{
    const char *path = getenv("STUBS_MACHINE");
    if (path == NULL)
        return NULL;
    if (strcmp(path, cleared_for) != 0) {
        strncpy(cleared_for, path, sizeof(cleared_for) - 1);
        caterr_cleared = 0;
        postcode_cleared = 0;
    }
    return path;
}

/*
 * Looks up "native"."name". For index >= 0 the value is a list of lists and the index-th is
 * taken. Fills values and returns how many there are, or -1 when the function is not listed.
 */
static int lookup(const char *name, int index, double *values)
{
    char *text = read_description(description_path());
    if (text == NULL)
        return -1;
    int count = -1;
    char key[128];
    snprintf(key, sizeof(key), "\"%s\"", name);
    const char *p = strstr(text, "\"native\"");
    if (p != NULL)
        p = strstr(p, key);
    if (p != NULL) {
        p = skip_space(p + strlen(key));
        if (*p == ':') {
            p = skip_space(p + 1);
            if (index >= 0) {
                /* skip to the index-th inner list */
                p = (*p == '[') ? skip_space(p + 1) : NULL;
                for (int i = 0; p != NULL && *p == '[' && i < index; i++) {
                    p = strchr(p, ']');
                    p = (p != NULL) ? skip_space(p + 1) : NULL;
                    p = (p != NULL && *p == ',') ? skip_space(p + 1) : NULL;
                }
                if (p != NULL && *p != '[')
                    p = NULL;
            }
            if (p != NULL && *p == '[') {
                count = 0;
                p = skip_space(p + 1);
                while (p != NULL && *p != ']' && count < MAX_VALUES) {
                    p = read_value(p, &values[count++]);
                    p = (p != NULL) ? skip_space(p) : NULL;
                    if (p != NULL && *p == ',')
                        p++;
                }
                if (p == NULL)
                    count = -1;
            } else if (p != NULL && read_value(p, &values[0]) != NULL) {
                count = 1;
            }
        }
    }
    free(text);
    return count;
}

static int read_flag(const char *name)
{
    double v[MAX_VALUES];
    return lookup(name, -1, v) >= 1 && v[0] != 0;
}

static int read_int(const char *name, int missing)
{
    double v[MAX_VALUES];
    return lookup(name, -1, v) >= 1 ? (int)v[0] : missing;
}

static int read_output(const char *name, unsigned int *output)
{
    double v[MAX_VALUES];
    if (lookup(name, -1, v) < 1)
        return 0;
    *output = (unsigned int)v[0];
    return 1;
}

/* BIOS / EC */
int BrtcGetCapabilities(unsigned int *output) { return read_output("BrtcGetCapabilities", output); }
int EcfcGetCapabilities(unsigned int *output) { return read_output("EcfcGetCapabilities", output); }
int EcfcReadBATTERR(unsigned int *output) { return read_output("EcfcReadBATTERR", output); }

/* A reading that a "clear" call has cleared reads as cleared_value. */
static int read_clearable(const char *name, unsigned int *output, const int *cleared, unsigned int cleared_value)
{
    int listed = read_output(name, output);
    if (listed && *cleared)
        *output = cleared_value;
    return listed;
}

static int clear_reading(const char *name, int *cleared, unsigned int *output)
{
    unsigned int value;
    if (!read_output(name, &value))
        return 0;
    *cleared = 1;
    *output = 0;
    return 1;
}

int EcfcReadCATERR(unsigned int *output) { return read_clearable("EcfcReadCATERR", output, &caterr_cleared, 1); }
int EcfcClearCATERR(unsigned int *output) { return clear_reading("EcfcReadCATERR", &caterr_cleared, output); }
int EcfcReadPostCode(unsigned int *output) { return read_clearable("EcfcReadPostCode", output, &postcode_cleared, 0); }
int EcfcClearPostCode(unsigned int *output) { return clear_reading("EcfcReadPostCode", &postcode_cleared, output); }

/* Network and input devices */
int IsConnectedToInternet(void) { return read_flag("IsConnectedToInternet"); }
int IsAirplaneModeEnable(void) { return read_flag("IsAirplaneModeEnable"); }
int DetectUSBMouse(void) { return read_flag("DetectUSBMouse"); }

/* Audio */
float GetMasterVolumeLevel(void)
{
    double v[MAX_VALUES];
    return lookup("GetMasterVolumeLevel", -1, v) >= 1 ? (float)v[0] : -1.0f;
}

int GetMasterVolumeMute(void) { return read_int("GetMasterVolumeMute", -1); }
int GetMasterMicophoneMute(void) { return read_int("GetMasterMicophoneMute", -1); }
int IsDefaultAudioDeviceHeadphones(void) { return read_int("IsDefaultAudioDeviceHeadphones", -1); }
int IsMasterDeviceEarphone(void) { return read_flag("IsMasterDeviceEarphone"); }

/* Counts of audio endpoints by form factor: twelve ints. */
int GetAudioDeviceNum(int *counts)
{
    double v[MAX_VALUES];
    int n = lookup("GetAudioDeviceNum", -1, v);
    if (n < 0)
        return 0;
    for (int i = 0; i < n && i < 12; i++)
        counts[i] = (int)v[i];
    return 1;
}

/* Battery */
int IsChargeThresholdEnabled(void) { return read_flag("IsChargeThresholdEnabled"); }
int GetBatteryStatus(int idx) { (void)idx; return read_int("GetBatteryStatus", -1); }
int GetIdeaBatteryStatus(void) { return read_int("GetIdeaBatteryStatus", -1); }

/* [capable, enabled, start, stop]; 0 is success. */
int GetBatteryChargeThreshold(int battnum, int *capable, int *enabled, int *start, int *stop)
{
    double v[MAX_VALUES];
    (void)battnum;
    if (lookup("GetBatteryChargeThreshold", -1, v) < 4)
        return -1;
    *capable = (int)v[0];
    *enabled = (int)v[1];
    *start = (int)v[2];
    *stop = (int)v[3];
    return 0;
}

/* SMART: the drive's fields as 64-bit counters (HDD four, SSD fifteen); 0 is success. */
static int read_smart(const char *name, int drive, long long *info, int fields)
{
    double v[MAX_VALUES];
    int n = lookup(name, drive, v);
    if (n < 0)
        return -1;
    for (int i = 0; i < n && i < fields; i++)
        info[i] = (long long)v[i];
    return 0;
}

int GetHDDSmartInfo(int physicalDriveId, long long *info) { return read_smart("GetHDDSmartInfo", physicalDriveId, info, 4); }
int GetSSDSmartInfo(int physicalDriveId, long long *info) { return read_smart("GetSSDSmartInfo", physicalDriveId, info, 15); }
