/* Stand-in for the X4 SDK library (X4.dll), which drives X4 wall controllers over USB. Neither the
 * library nor the device is on this machine: this keeps each attached X4's settings in memory as
 * the device would, and gives fixed readings for what only the hardware measures (health, genlock,
 * current timings, the monitors' preferred timings). The X4s attached are the serial numbers in
 * WD_X4, comma-separated. Entry points: those the program calls. */

#include "stub.h"

#define X4_OUTPUTS 4

#pragma pack(push, 1)
typedef struct { uint32_t Size, top, left, right, bottom, transform; } X4OUTPUT;
typedef struct { uint32_t Size; uint8_t HardwareVersion, FPGAVersion; uint16_t FirmwareVersion; } SYSTEMINFO;
typedef struct { uint32_t Size; uint16_t Temperature, Volts50, Volts33, Volts25, Volts18, Volts12; } SYSTEMHEALTH;
#pragma pack(pop)

typedef struct {
    char serial[SERIAL_LEN];
    char name[512];
    VDIF inputTiming;
    int inputMode, equalisation, linkOverride, smoothness, noSignal;
    VDIF outputTiming[X4_OUTPUTS];
    int outputMode[X4_OUTPUTS], timingSource[X4_OUTPUTS], imageSource[X4_OUTPUTS];
    X4OUTPUT slicing[X4_OUTPUTS];
} Device;

#define ATTACHED "WD_X4"
#include "devices.h"

static void device_init(Device *d)
{
    strcpy(d->name, "X4");
    d->inputTiming = timing1080p;
    d->linkOverride = 2; /* DEFAULTLINK */
    for (int o = 0; o < X4_OUTPUTS; o++) {
        d->outputTiming[o] = timing1080p;
        d->timingSource[o] = 0; /* MONITOR */
        /* Each output shows the whole input, in units of 1/65536. */
        d->slicing[o] = (X4OUTPUT){ sizeof(X4OUTPUT), 0, 0, 65536, 65536, 0 };
    }
}

uint32_t X4Load(void **library) { *library = SDK_LIBRARY; return ERROR_NO_ERROR; }
uint32_t X4Free(void *library) { return library == SDK_LIBRARY ? ERROR_NO_ERROR : ERROR_INVALID_HANDLE; }

uint32_t X4DeviceGetCount(void *library, uint32_t *count) { return library_count(library, count); }
uint32_t X4DeviceGetSerialNumber(void *library, uint32_t index, char *serial) { return library_serial(library, index, serial, SERIAL_LEN); }
uint32_t X4DeviceOpen(void *library, uint32_t index, void **handle) { return library_open(library, index, handle); }
uint32_t X4DeviceClose(void *handle) { return close_handle(handle); }

uint32_t X4DeviceGetFriendlyName(void *handle, char *name) { DEVICE(handle); copy_text(name, d->name, 512); return 0; }
uint32_t X4DeviceSetFriendlyName(void *handle, const char *name) { DEVICE(handle); copy_text(d->name, name, sizeof d->name); return 0; }

uint32_t X4DeviceGetSystemInfo(void *handle, SYSTEMINFO *info)
{
    DEVICE(handle);
    *info = (SYSTEMINFO){ sizeof(SYSTEMINFO), 2, 7, 0x0105 };
    return ERROR_NO_ERROR;
}

uint32_t X4DeviceGetSystemHealth(void *handle, SYSTEMHEALTH *health)
{
    DEVICE(handle);
    *health = (SYSTEMHEALTH){ sizeof(SYSTEMHEALTH), 45, 500, 330, 250, 180, 120 };
    return ERROR_NO_ERROR;
}

uint32_t X4DeviceUpdateFlash(void *handle) { DEVICE(handle); return ERROR_NO_ERROR; }
uint32_t X4DeviceGetGenlockStatus(void *handle, int *status) { DEVICE(handle); *status = 0; return 0; }
uint32_t X4DeviceGetGenlockSource(void *handle, int *source) { DEVICE(handle); *source = 0; return 0; }
uint32_t X4DeviceGetSmoothness(void *handle, int *value) { DEVICE(handle); *value = d->smoothness; return 0; }
uint32_t X4DeviceSetSmoothness(void *handle, int value) { DEVICE(handle); d->smoothness = value; return 0; }

uint32_t X4InputGetPreferredTimings(void *handle, VDIF *timing, int *mode)
{
    DEVICE(handle);
    *timing = d->inputTiming;
    *mode = d->inputMode;
    return ERROR_NO_ERROR;
}

uint32_t X4InputSetPreferredTimings(void *handle, const VDIF *timing, int mode)
{
    DEVICE(handle);
    d->inputTiming = *timing;
    d->inputMode = mode;
    return ERROR_NO_ERROR;
}

uint32_t X4InputGetCurrentTimings(void *handle, VDIF *timing, int *mode) { DEVICE(handle); *timing = timing1080p; *mode = 0; return 0; }
uint32_t X4InputGetEqualisation(void *handle, int *value) { DEVICE(handle); *value = d->equalisation; return 0; }
uint32_t X4InputSetEqualisation(void *handle, int value) { DEVICE(handle); d->equalisation = value; return 0; }

/* A dual link is seen when the link is forced dual; reason gives the override in force. */
uint32_t X4InputGetDualLinkStatus(void *handle, int *dualLink, int *reason)
{
    DEVICE(handle);
    *dualLink = d->linkOverride == 1;
    *reason = d->linkOverride;
    return ERROR_NO_ERROR;
}

uint32_t X4InputSetDVILinkState(void *handle, int linkOverride) { DEVICE(handle); d->linkOverride = linkOverride; return 0; }

uint32_t X4OutputGetPreferredTimings(void *handle, uint32_t output, VDIF *timing, int *mode)
{
    DEVICE(handle);
    CHECK_OUTPUT(output, X4_OUTPUTS);
    *timing = timing1080p;
    *mode = 0;
    return ERROR_NO_ERROR;
}

uint32_t X4OutputGetCurrentTimings(void *handle, uint32_t output, VDIF *timing, int *mode)
{
    return X4OutputGetPreferredTimings(handle, output, timing, mode);
}

uint32_t X4OutputGetDefaultTimings(void *handle, uint32_t output, VDIF *timing, int *mode)
{
    DEVICE(handle);
    CHECK_OUTPUT(output, X4_OUTPUTS);
    *timing = d->outputTiming[output];
    *mode = d->outputMode[output];
    return ERROR_NO_ERROR;
}

uint32_t X4OutputSetDefaultTimings(void *handle, uint32_t output, const VDIF *timing, int mode)
{
    DEVICE(handle);
    CHECK_OUTPUT(output, X4_OUTPUTS);
    d->outputTiming[output] = *timing;
    d->outputMode[output] = mode;
    return ERROR_NO_ERROR;
}

uint32_t X4OutputSetTimingSource(void *handle, uint32_t output, int source, uint32_t refOutput)
{
    DEVICE(handle);
    CHECK_OUTPUT(output, X4_OUTPUTS);
    CHECK_OUTPUT(refOutput, X4_OUTPUTS);
    d->timingSource[output] = source;
    return ERROR_NO_ERROR;
}

uint32_t X4OutputGetImageSource(void *handle, uint32_t output, int *source)
{
    DEVICE(handle);
    CHECK_OUTPUT(output, X4_OUTPUTS);
    *source = d->imageSource[output];
    return ERROR_NO_ERROR;
}

uint32_t X4OutputSetImageSource(void *handle, uint32_t output, int source)
{
    DEVICE(handle);
    CHECK_OUTPUT(output, X4_OUTPUTS);
    d->imageSource[output] = source;
    return ERROR_NO_ERROR;
}

uint32_t X4OutputGetNoSignalBehaviour(void *handle, int *state) { DEVICE(handle); *state = d->noSignal; return 0; }
uint32_t X4OutputSetNoSignalBehaviour(void *handle, int state) { DEVICE(handle); d->noSignal = state; return 0; }

/* The slicing gives each output its area of the input and its transform. */
uint32_t X4OutputSetSlicing(void *handle, const X4OUTPUT *outputs)
{
    DEVICE(handle);
    memcpy(d->slicing, outputs, sizeof d->slicing);
    return ERROR_NO_ERROR;
}

uint32_t X4OutputGetTransformation(void *handle, uint32_t output, int *transform)
{
    DEVICE(handle);
    CHECK_OUTPUT(output, X4_OUTPUTS);
    *transform = (int)d->slicing[output].transform;
    return ERROR_NO_ERROR;
}

uint32_t X4OutputGetCropping(void *handle, uint32_t output, uint32_t *top, uint32_t *left, uint32_t *right, uint32_t *bottom)
{
    DEVICE(handle);
    CHECK_OUTPUT(output, X4_OUTPUTS);
    *top = d->slicing[output].top;
    *left = d->slicing[output].left;
    *right = d->slicing[output].right;
    *bottom = d->slicing[output].bottom;
    return ERROR_NO_ERROR;
}
