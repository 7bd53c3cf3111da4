/* Stand-in for the DL8 SDK library (DL8.dll), which drives DL8 wall controllers (one dual-link DVI
 * input, eight outputs) over USB. Neither the library nor the device is on this machine: this keeps
 * each attached DL8's settings in memory as the device would, and gives fixed readings for what
 * only the hardware measures (health, link status, connected outputs, the monitors' preferred
 * timings). The DL8s attached are the serial numbers in WD_DL8, comma-separated. Entry points:
 * those the program calls. */

#include "stub.h"

#define DL8_OUTPUTS 8

typedef struct { uint32_t Size; uint8_t HardwareVersion; uint16_t FirmwareVersion; } SYSTEMINFO;
typedef struct { uint32_t Size; float Temperature, Volts50, Volts33; } SYSTEMHEALTH;

typedef struct {
    char serial[SERIAL_LEN];
    char name[512];
    VDIF inputTiming;
    int inputMode, equalisation;
} Device;

#define ATTACHED "WD_DL8"
#include "devices.h"

static void device_init(Device *d)
{
    strcpy(d->name, "DL8");
    d->inputTiming = timing1080p;
}

uint32_t DL8Load(void **library) { *library = SDK_LIBRARY; return ERROR_NO_ERROR; }
uint32_t DL8Free(void *library) { return library == SDK_LIBRARY ? ERROR_NO_ERROR : ERROR_INVALID_HANDLE; }

uint32_t DL8DeviceGetCount(void *library, uint32_t *count) { return library_count(library, count); }
uint32_t DL8DeviceGetSerialNumber(void *library, uint32_t index, char *serial) { return library_serial(library, index, serial, SERIAL_LEN); }
uint32_t DL8DeviceOpen(void *library, uint32_t index, void **handle) { return library_open(library, index, handle); }
uint32_t DL8DeviceClose(void *handle) { return close_handle(handle); }

uint32_t DL8DeviceGetFriendlyName(void *handle, char *name) { DEVICE(handle); copy_text(name, d->name, 512); return 0; }
uint32_t DL8DeviceSetFriendlyName(void *handle, const char *name) { DEVICE(handle); copy_text(d->name, name, sizeof d->name); return 0; }

uint32_t DL8DeviceGetSystemInfo(void *handle, SYSTEMINFO *info)
{
    DEVICE(handle);
    *info = (SYSTEMINFO){ sizeof(SYSTEMINFO), 3, 0x0210 };
    return ERROR_NO_ERROR;
}

uint32_t DL8DeviceGetSystemHealth(void *handle, SYSTEMHEALTH *health)
{
    DEVICE(handle);
    *health = (SYSTEMHEALTH){ sizeof(SYSTEMHEALTH), 41.5f, 5.02f, 3.31f };
    return ERROR_NO_ERROR;
}

uint32_t DL8DeviceUpdateFlash(void *handle) { DEVICE(handle); return ERROR_NO_ERROR; }

uint32_t DL8InputGetPreferredTimings(void *handle, VDIF *timing, int *mode)
{
    DEVICE(handle);
    *timing = d->inputTiming;
    *mode = d->inputMode;
    return ERROR_NO_ERROR;
}

uint32_t DL8InputSetPreferredTimings(void *handle, const VDIF *timing, int mode)
{
    DEVICE(handle);
    d->inputTiming = *timing;
    d->inputMode = mode;
    return ERROR_NO_ERROR;
}

uint32_t DL8InputGetEqualisation(void *handle, int *value) { DEVICE(handle); *value = d->equalisation; return 0; }
uint32_t DL8InputSetEqualisation(void *handle, int value) { DEVICE(handle); d->equalisation = value; return 0; }

/* A source is plugged in and sends a single-link signal. */
uint32_t DL8InputGetDualLinkStatus(void *handle, int *hotplugDetect, int *signalPresent, int *dualLink)
{
    DEVICE(handle);
    *hotplugDetect = 1;
    *signalPresent = 1;
    *dualLink = 0;
    return ERROR_NO_ERROR;
}

uint32_t DL8OutputGetPreferredTimings(void *handle, uint32_t output, VDIF *timing, int *mode)
{
    DEVICE(handle);
    CHECK_OUTPUT(output, DL8_OUTPUTS);
    *timing = timing1080p;
    *mode = 0;
    return ERROR_NO_ERROR;
}

/* A monitor on every output: one bit an output. */
uint32_t DL8GetConnectedOutputs(void *handle, uint32_t *connectedOutputs)
{
    DEVICE(handle);
    *connectedOutputs = (1u << DL8_OUTPUTS) - 1;
    return ERROR_NO_ERROR;
}
