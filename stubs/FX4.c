/* Stand-in for the FX4 SDK library (FX4.dll), which drives FX4 wall controllers (three inputs, four
 * outputs) over USB. Neither the library nor the device is on this machine: this keeps each
 * attached FX4's settings in memory as the device would, and gives fixed readings for what only the
 * hardware measures (health, genlock, HDCP and HDR status, link training, current timings, the
 * monitors' preferred timings). The FX4s attached are the serial numbers in WD_FX4; those in
 * WD_FX4_BOOTLOADER are attached too but start waiting in their bootloader, where only the upgrade
 * library (FX4DFU.c, built into the same library) sees them. Entry points: those the program
 * calls. */

#include <stdio.h>
#include "stub.h"

#define FX4_INPUTS 3
#define FX4_OUTPUTS 4
#define SMPTE_TIMING_MODE_B 7
#define SDI_LEVEL_B 2

#pragma pack(push, 1)
typedef struct { uint32_t Size, HardwareVersion, FPGAVersion, FirmwareVersion; } SYSTEMINFO;
typedef struct { uint32_t Size; int32_t Temperature; uint16_t PSU_IO_GOOD, PSU_1V2_GOOD, PSU_1V8_GOOD, PSU_3V3_GOOD, FPGAStatus, TempAlarmLevel; } SYSTEMHEALTH;
typedef struct { uint32_t Size; uint8_t DHCP; uint8_t MACAddress[6]; char IPAddress[16], Gateway[16], Subnet[16]; } NETWORK;
typedef struct {
    uint32_t Size, Extension, Mode;
    char Name[14];
    uint8_t SupportYCbCr420, SupportYCbCr422, SupportYCbCr444;
    VDIF VDIF;
    uint8_t Support10bpc, Support12bpc, SupportHDRStatic, SupportBT2020, SupportAudio;
} EDIDCREATE;
#pragma pack(pop)

typedef struct {
    char serial[SERIAL_LEN];
    char name[512];
    char password[128];
    int inBootloader;
    int preferredInput, smoothness;
    uint32_t noSignal;
    NETWORK network;
    VDIF inputTiming[FX4_INPUTS];
    int inputMode[FX4_INPUTS], maxLinkRate[FX4_INPUTS];
    uint32_t hdcpEnabled[FX4_INPUTS];
    uint8_t edid[FX4_INPUTS][256];
    VDIF outputTiming[FX4_OUTPUTS];
    int outputMode[FX4_OUTPUTS], timingSource[FX4_OUTPUTS], imageSource[FX4_OUTPUTS], genlockSource[FX4_OUTPUTS];
    int rotation[FX4_OUTPUTS], flip[FX4_OUTPUTS];
    uint32_t enabled[FX4_OUTPUTS], audioEnabled[FX4_OUTPUTS], colour[FX4_OUTPUTS];
    float cropping[FX4_OUTPUTS][4], activePicture[FX4_OUTPUTS][4]; /* top, left, right, bottom */
} Device;

#define ATTACHED "WD_FX4"
#define WAITING "WD_FX4_BOOTLOADER"
#define AVAILABLE(d) (!(d)->inBootloader)
#include "devices.h"

/* Builds an EDID base block (and, when asked, an empty CEA extension) from a name and a timing. */
static void make_edid(uint8_t edid[256], const char *name, const VDIF *t, int extension)
{
    static const uint8_t header[8] = { 0, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0 };
    uint32_t hBlank = t->HorFrontPorch + t->HorSyncTime + t->HorBackPorch;
    uint32_t vBlank = t->VerFrontPorch + t->VerSyncTime + t->VerBackPorch;
    uint32_t clock = t->PixelClock / 10000;
    uint8_t *dtd = edid + 54, *descriptor = edid + 72;
    size_t length = strlen(name) < 13 ? strlen(name) : 13;

    memset(edid, 0, 256);
    memcpy(edid, header, 8);
    edid[18] = 1;
    edid[19] = 4;
    dtd[0] = clock & 0xFF;
    dtd[1] = clock >> 8;
    dtd[2] = t->HorAddrTime & 0xFF;
    dtd[3] = hBlank & 0xFF;
    dtd[4] = (t->HorAddrTime >> 8 & 0xF) << 4 | (hBlank >> 8 & 0xF);
    dtd[5] = t->VerAddrTime & 0xFF;
    dtd[6] = vBlank & 0xFF;
    dtd[7] = (t->VerAddrTime >> 8 & 0xF) << 4 | (vBlank >> 8 & 0xF);
    dtd[8] = t->HorFrontPorch & 0xFF;
    dtd[9] = t->HorSyncTime & 0xFF;
    dtd[10] = (t->VerFrontPorch & 0xF) << 4 | (t->VerSyncTime & 0xF);
    dtd[17] = 0x18 | (t->Flags & 0x4 ? 0x4 : 0) | (t->Flags & 0x2 ? 0x2 : 0) | (t->Flags & 0x1 ? 0x80 : 0);
    descriptor[3] = 0xFC; /* display name */
    memset(descriptor + 5, ' ', 13);
    memcpy(descriptor + 5, name, length);
    if (length < 13)
        descriptor[5 + length] = '\n';
    edid[126] = extension != 0;
    for (int block = 0; block < (extension ? 2 : 1); block++) {
        uint8_t *b = edid + 128 * block, sum = 0;
        if (block == 1) {
            b[0] = 2;
            b[1] = 3;
            b[2] = 4;
        }
        for (int i = 0; i < 127; i++)
            sum += b[i];
        b[127] = (uint8_t)(256 - sum);
    }
}

static void reset_network(Device *d)
{
    memset(&d->network, 0, sizeof d->network);
    d->network.Size = sizeof(NETWORK);
    d->network.DHCP = 1;
    memcpy(d->network.MACAddress, (uint8_t[6]){ 0x02, 0, 0, 0, 0, (uint8_t)(d - devices + 1) }, 6);
    strcpy(d->network.IPAddress, "0.0.0.0");
    strcpy(d->network.Gateway, "0.0.0.0");
    strcpy(d->network.Subnet, "255.255.255.0");
}

static void reset_edid(Device *d, int input)
{
    char name[14];
    snprintf(name, sizeof name, "FX4 input %d", input + 1);
    make_edid(d->edid[input], name, &timing1080p, 0);
}

static void device_init(Device *d)
{
    strcpy(d->name, "FX4");
    d->inBootloader = env_has(WAITING, d->serial);
    d->preferredInput = -1;
    reset_network(d);
    for (int i = 0; i < FX4_INPUTS; i++) {
        d->inputTiming[i] = timing1080p;
        d->maxLinkRate[i] = 2; /* HBR2 */
        d->hdcpEnabled[i] = 1;
        reset_edid(d, i);
    }
    for (int o = 0; o < FX4_OUTPUTS; o++) {
        d->outputTiming[o] = timing1080p;
        d->enabled[o] = 1;
        d->cropping[o][2] = d->cropping[o][3] = 1.0f;
        d->activePicture[o][2] = d->activePicture[o][3] = 1.0f;
    }
}

/* Device management */

uint32_t FX4DeviceGetCount(uint32_t *count) { return library_count(SDK_LIBRARY, count); }
uint32_t FX4DeviceGetSerialNumber(uint32_t index, char *serial, uint32_t length) { return library_serial(SDK_LIBRARY, index, serial, length); }
uint32_t FX4DeviceOpen(uint32_t index, void **handle) { return library_open(SDK_LIBRARY, index, handle); }
uint32_t FX4DeviceClose(void *handle) { return close_handle(handle); }
uint32_t FX4DeviceGetFriendlyName(void *handle, char *name, uint32_t length) { DEVICE(handle); copy_text(name, d->name, length); return 0; }
uint32_t FX4DeviceSetFriendlyName(void *handle, const char *name) { DEVICE(handle); copy_text(d->name, name, sizeof d->name); return 0; }

uint32_t FX4DeviceGetSystemInfo(void *handle, SYSTEMINFO *info)
{
    DEVICE(handle);
    *info = (SYSTEMINFO){ sizeof(SYSTEMINFO), 1, 0x21, 0x0304 };
    return ERROR_NO_ERROR;
}

uint32_t FX4DeviceGetSystemHealth(void *handle, SYSTEMHEALTH *health)
{
    DEVICE(handle);
    *health = (SYSTEMHEALTH){ sizeof(SYSTEMHEALTH), 48, 1, 1, 1, 1, 1, 1 /* FX4_TEMP_ALARM_LEVEL_NONE */ };
    return ERROR_NO_ERROR;
}

uint32_t FX4DeviceUpdateFlash(void *handle) { DEVICE(handle); return ERROR_NO_ERROR; }
uint32_t FX4DeviceGetSmoothness(void *handle, int *value) { DEVICE(handle); *value = d->smoothness; return 0; }
uint32_t FX4DeviceSetSmoothness(void *handle, int value) { DEVICE(handle); d->smoothness = value; return 0; }
uint32_t FX4DeviceGetPreferredInput(void *handle, int *input) { DEVICE(handle); *input = d->preferredInput; return 0; }

/* -1 means no preferred input. */
uint32_t FX4DeviceSetPreferredInput(void *handle, int input)
{
    DEVICE(handle);
    if (input != -1)
        CHECK_INPUT(input, FX4_INPUTS);
    d->preferredInput = input;
    return ERROR_NO_ERROR;
}

/* The preferred input shows when there is one, else the first. */
uint32_t FX4DeviceGetActiveInput(void *handle, int *input)
{
    DEVICE(handle);
    *input = d->preferredInput < 0 ? 0 : d->preferredInput;
    return ERROR_NO_ERROR;
}

uint32_t FX4DeviceResetSettings(void *handle, uint32_t resetIP, uint32_t resetFriendlyName)
{
    DEVICE(handle);
    if (resetIP)
        reset_network(d);
    if (resetFriendlyName)
        strcpy(d->name, "FX4");
    return ERROR_NO_ERROR;
}

uint32_t FX4DeviceGetNetworkSettings(void *handle, NETWORK *settings) { DEVICE(handle); *settings = d->network; return 0; }

uint32_t FX4DeviceSetNetworkSettings(void *handle, const NETWORK *settings)
{
    DEVICE(handle);
    if (settings->Size != sizeof(NETWORK))
        return ERROR_BUFFER_TOO_SMALL;
    d->network = *settings;
    return ERROR_NO_ERROR;
}

/* The device restarts into its bootloader: it leaves the SDK's reach and its handles close. */
uint32_t FX4DeviceEnterBootloader(void *handle, int method)
{
    DEVICE(handle);
    if (method < 1 || method > 2)
        return ERROR_BASE + 6; /* ERROR_INVALID_METHOD */
    d->inBootloader = 1;
    for (int id = 1; id < nextHandle; id++)
        if (handleOwner[id] == d - devices + 1)
            handleOwner[id] = 0;
    return ERROR_NO_ERROR;
}

uint32_t FX4DeviceSetPassword(void *handle, const char *password) { DEVICE(handle); copy_text(d->password, password, sizeof d->password); return 0; }

/* Inputs */

static void timing_extras(int mode, uint8_t *sdiLevel, uint8_t *colourSpace, uint8_t *colourRange, uint8_t *sampling, uint8_t *bitsPerPixel)
{
    *sdiLevel = mode == SMPTE_TIMING_MODE_B ? SDI_LEVEL_B : 0;
    *colourSpace = *colourRange = *sampling = 0; /* automatic */
    *bitsPerPixel = 8;
}

uint32_t FX4InputGetPreferredTimings(void *handle, uint32_t input, VDIF *timing, int *mode)
{
    DEVICE(handle);
    CHECK_INPUT(input, FX4_INPUTS);
    *timing = d->inputTiming[input];
    *mode = d->inputMode[input];
    return ERROR_NO_ERROR;
}

uint32_t FX4InputGetPreferredTimingsV2(void *handle, uint32_t input, VDIF *timing, int *mode, uint8_t *sdiLevel, uint8_t *colourSpace, uint8_t *colourRange, uint8_t *sampling, uint8_t *bitsPerPixel)
{
    uint32_t result = FX4InputGetPreferredTimings(handle, input, timing, mode);
    if (result == ERROR_NO_ERROR)
        timing_extras(*mode, sdiLevel, colourSpace, colourRange, sampling, bitsPerPixel);
    return result;
}

uint32_t FX4InputSetPreferredTimings(void *handle, uint32_t input, const VDIF *timing, int mode)
{
    DEVICE(handle);
    CHECK_INPUT(input, FX4_INPUTS);
    d->inputTiming[input] = *timing;
    d->inputMode[input] = mode;
    return ERROR_NO_ERROR;
}

uint32_t FX4InputGetCurrentTimings(void *handle, uint32_t input, VDIF *timing, int *mode)
{
    DEVICE(handle);
    CHECK_INPUT(input, FX4_INPUTS);
    *timing = timing1080p;
    *mode = 0;
    return ERROR_NO_ERROR;
}

uint32_t FX4InputGetCurrentTimingsV2(void *handle, uint32_t input, VDIF *timing, int *mode, uint8_t *sdiLevel, uint8_t *colourSpace, uint8_t *colourRange, uint8_t *sampling, uint8_t *bitsPerPixel)
{
    uint32_t result = FX4InputGetCurrentTimings(handle, input, timing, mode);
    if (result == ERROR_NO_ERROR)
        timing_extras(*mode, sdiLevel, colourSpace, colourRange, sampling, bitsPerPixel);
    return result;
}

uint32_t FX4InputHDRStatus(void *handle, uint32_t input, int *status) { DEVICE(handle); CHECK_INPUT(input, FX4_INPUTS); *status = 2 /* NO */; return 0; }
uint32_t FX4InputHDRVersion(void *handle, uint32_t input, int *version) { DEVICE(handle); CHECK_INPUT(input, FX4_INPUTS); *version = 1 /* NONE */; return 0; }
uint32_t FX4InputHDCPStatus(void *handle, uint32_t input, int *status) { DEVICE(handle); CHECK_INPUT(input, FX4_INPUTS); *status = 1 /* NOT_ENCRYPTED */; return 0; }
uint32_t FX4InputHDCPExtStatus(void *handle, uint32_t input, int *status) { DEVICE(handle); CHECK_INPUT(input, FX4_INPUTS); *status = 0 /* NONE */; return 0; }
uint32_t FX4InputHDCPIsEnabled(void *handle, uint32_t input, uint32_t *enabled) { DEVICE(handle); CHECK_INPUT(input, FX4_INPUTS); *enabled = d->hdcpEnabled[input]; return 0; }
uint32_t FX4InputHDCPEnable(void *handle, uint32_t input, int value) { DEVICE(handle); CHECK_INPUT(input, FX4_INPUTS); d->hdcpEnabled[input] = value != 0; return 0; }
uint32_t FX4InputGetMaxLinkRate(void *handle, uint32_t input, int *rate) { DEVICE(handle); CHECK_INPUT(input, FX4_INPUTS); *rate = d->maxLinkRate[input]; return 0; }
uint32_t FX4InputSetMaxLinkRate(void *handle, uint32_t input, int rate) { DEVICE(handle); CHECK_INPUT(input, FX4_INPUTS); d->maxLinkRate[input] = rate; return 0; }
uint32_t FX4InputGetEdid(void *handle, uint32_t input, uint8_t *edid) { DEVICE(handle); CHECK_INPUT(input, FX4_INPUTS); memcpy(edid, d->edid[input], 256); return 0; }
uint32_t FX4InputSetEdid(void *handle, uint32_t input, const uint8_t *edid) { DEVICE(handle); CHECK_INPUT(input, FX4_INPUTS); memcpy(d->edid[input], edid, 256); return 0; }
uint32_t FX4InputResetEdid(void *handle, int input) { DEVICE(handle); CHECK_INPUT(input, FX4_INPUTS); reset_edid(d, input); return 0; }

uint32_t FX4InputCreateEDID(void *handle, uint32_t input, const EDIDCREATE *create)
{
    char name[14];
    DEVICE(handle);
    CHECK_INPUT(input, FX4_INPUTS);
    copy_text(name, create->Name, sizeof name);
    make_edid(d->edid[input], name, &create->VDIF, create->Extension != 0);
    return ERROR_NO_ERROR;
}

/* Outputs */

uint32_t FX4OutputGetPreferredTimings(void *handle, uint32_t output, VDIF *timing, int *mode)
{
    DEVICE(handle);
    CHECK_OUTPUT(output, FX4_OUTPUTS);
    *timing = timing1080p;
    *mode = 0;
    return ERROR_NO_ERROR;
}

uint32_t FX4OutputGetPreferredTimingsV2(void *handle, uint32_t output, VDIF *timing, int *mode, uint8_t *sdiLevel, uint8_t *colourSpace, uint8_t *colourRange, uint8_t *sampling, uint8_t *bitsPerPixel)
{
    uint32_t result = FX4OutputGetPreferredTimings(handle, output, timing, mode);
    if (result == ERROR_NO_ERROR)
        timing_extras(*mode, sdiLevel, colourSpace, colourRange, sampling, bitsPerPixel);
    return result;
}

uint32_t FX4OutputGetCurrentTimings(void *handle, uint32_t output, VDIF *timing, int *mode)
{
    return FX4OutputGetPreferredTimings(handle, output, timing, mode);
}

uint32_t FX4OutputGetCurrentTimingsV2(void *handle, uint32_t output, VDIF *timing, int *mode, uint8_t *sdiLevel, uint8_t *colourSpace, uint8_t *colourRange, uint8_t *sampling, uint8_t *bitsPerPixel)
{
    return FX4OutputGetPreferredTimingsV2(handle, output, timing, mode, sdiLevel, colourSpace, colourRange, sampling, bitsPerPixel);
}

uint32_t FX4OutputGetDefaultTimings(void *handle, uint32_t output, VDIF *timing, int *mode)
{
    DEVICE(handle);
    CHECK_OUTPUT(output, FX4_OUTPUTS);
    *timing = d->outputTiming[output];
    *mode = d->outputMode[output];
    return ERROR_NO_ERROR;
}

uint32_t FX4OutputGetDefaultTimingsV2(void *handle, uint32_t output, VDIF *timing, int *mode, uint8_t *sdiLevel, uint8_t *colourSpace, uint8_t *colourRange, uint8_t *sampling, uint8_t *bitsPerPixel)
{
    uint32_t result = FX4OutputGetDefaultTimings(handle, output, timing, mode);
    if (result == ERROR_NO_ERROR)
        timing_extras(*mode, sdiLevel, colourSpace, colourRange, sampling, bitsPerPixel);
    return result;
}

uint32_t FX4OutputSetDefaultTimings(void *handle, uint32_t output, const VDIF *timing, int mode)
{
    DEVICE(handle);
    CHECK_OUTPUT(output, FX4_OUTPUTS);
    d->outputTiming[output] = *timing;
    d->outputMode[output] = mode;
    return ERROR_NO_ERROR;
}

uint32_t FX4OutputSetTimingSource(void *handle, uint32_t output, int source) { DEVICE(handle); CHECK_OUTPUT(output, FX4_OUTPUTS); d->timingSource[output] = source; return 0; }
uint32_t FX4OutputGetTimingSource(void *handle, uint32_t output, int *source) { DEVICE(handle); CHECK_OUTPUT(output, FX4_OUTPUTS); *source = d->timingSource[output]; return 0; }
/* The timing source in use is the one configured. */
uint32_t FX4OutputGetCurrentTimingSource(void *handle, uint32_t output, int *source) { return FX4OutputGetTimingSource(handle, output, source); }

uint32_t FX4OutputSetCropping(void *handle, uint32_t output, float top, float left, float right, float bottom)
{
    DEVICE(handle);
    CHECK_OUTPUT(output, FX4_OUTPUTS);
    memcpy(d->cropping[output], (float[4]){ top, left, right, bottom }, sizeof d->cropping[output]);
    return ERROR_NO_ERROR;
}

uint32_t FX4OutputGetCropping(void *handle, uint32_t output, float *top, float *left, float *right, float *bottom)
{
    DEVICE(handle);
    CHECK_OUTPUT(output, FX4_OUTPUTS);
    *top = d->cropping[output][0];
    *left = d->cropping[output][1];
    *right = d->cropping[output][2];
    *bottom = d->cropping[output][3];
    return ERROR_NO_ERROR;
}

uint32_t FX4OutputSetActivePicture(void *handle, uint32_t output, float top, float left, float right, float bottom, uint32_t colour)
{
    DEVICE(handle);
    CHECK_OUTPUT(output, FX4_OUTPUTS);
    memcpy(d->activePicture[output], (float[4]){ top, left, right, bottom }, sizeof d->activePicture[output]);
    d->colour[output] = colour;
    return ERROR_NO_ERROR;
}

uint32_t FX4OutputGetActivePicture(void *handle, uint32_t output, float *top, float *left, float *right, float *bottom, uint32_t *colour)
{
    DEVICE(handle);
    CHECK_OUTPUT(output, FX4_OUTPUTS);
    *top = d->activePicture[output][0];
    *left = d->activePicture[output][1];
    *right = d->activePicture[output][2];
    *bottom = d->activePicture[output][3];
    *colour = d->colour[output];
    return ERROR_NO_ERROR;
}

uint32_t FX4OutputSetTransformation(void *handle, uint32_t output, int rotation, int flip)
{
    DEVICE(handle);
    CHECK_OUTPUT(output, FX4_OUTPUTS);
    d->rotation[output] = rotation;
    d->flip[output] = flip;
    return ERROR_NO_ERROR;
}

uint32_t FX4OutputGetTransformation(void *handle, uint32_t output, int *rotation, int *flip)
{
    DEVICE(handle);
    CHECK_OUTPUT(output, FX4_OUTPUTS);
    *rotation = d->rotation[output];
    *flip = d->flip[output];
    return ERROR_NO_ERROR;
}

uint32_t FX4OutputGetGenlockStatus(void *handle, uint32_t output, int *status) { DEVICE(handle); CHECK_OUTPUT(output, FX4_OUTPUTS); *status = 0 /* NONE */; return 0; }
uint32_t FX4OutputGetGenlockSource(void *handle, uint32_t output, int *source) { DEVICE(handle); CHECK_OUTPUT(output, FX4_OUTPUTS); *source = d->genlockSource[output]; return 0; }
uint32_t FX4OutputSetGenlockSource(void *handle, uint32_t output, int source) { DEVICE(handle); CHECK_OUTPUT(output, FX4_OUTPUTS); d->genlockSource[output] = source; return 0; }
uint32_t FX4OutputHDCPStatus(void *handle, uint32_t output, int *status) { DEVICE(handle); CHECK_OUTPUT(output, FX4_OUTPUTS); *status = 1 /* NOT_ENCRYPTED */; return 0; }
uint32_t FX4OutputHDCPExtStatus(void *handle, uint32_t output, int *status) { DEVICE(handle); CHECK_OUTPUT(output, FX4_OUTPUTS); *status = 0 /* NONE */; return 0; }
uint32_t FX4OutputEnable(void *handle, uint32_t output, uint32_t enable) { DEVICE(handle); CHECK_OUTPUT(output, FX4_OUTPUTS); d->enabled[output] = enable; return 0; }
uint32_t FX4OutputIsEnabled(void *handle, uint32_t output, uint32_t *enabled) { DEVICE(handle); CHECK_OUTPUT(output, FX4_OUTPUTS); *enabled = d->enabled[output]; return 0; }
uint32_t FX4OutputAudioEnable(void *handle, uint32_t output, uint32_t enable) { DEVICE(handle); CHECK_OUTPUT(output, FX4_OUTPUTS); d->audioEnabled[output] = enable; return 0; }
uint32_t FX4OutputIsAudioEnabled(void *handle, uint32_t output, uint32_t *enabled) { DEVICE(handle); CHECK_OUTPUT(output, FX4_OUTPUTS); *enabled = d->audioEnabled[output]; return 0; }
uint32_t FX4OutputSetImageSource(void *handle, uint32_t output, int source) { DEVICE(handle); CHECK_OUTPUT(output, FX4_OUTPUTS); d->imageSource[output] = source; return 0; }
uint32_t FX4OutputGetImageSource(void *handle, uint32_t output, int *source) { DEVICE(handle); CHECK_OUTPUT(output, FX4_OUTPUTS); *source = d->imageSource[output]; return 0; }
uint32_t FX4OutputGetNoSignalBehaviour(void *handle, uint32_t *noSignal) { DEVICE(handle); *noSignal = d->noSignal; return 0; }
uint32_t FX4OutputSetNoSignalBehaviour(void *handle, uint32_t noSignal) { DEVICE(handle); d->noSignal = noSignal; return 0; }

/* Each monitor trains at HBR2 on four lanes. */
uint32_t FX4OutputGetCurrentLinkTraining(void *handle, uint32_t output, int *rate, uint32_t *lanes)
{
    DEVICE(handle);
    CHECK_OUTPUT(output, FX4_OUTPUTS);
    *rate = 2;
    *lanes = 4;
    return ERROR_NO_ERROR;
}

/* The upgrade library shares these devices. */
#include "FX4DFU.c"
