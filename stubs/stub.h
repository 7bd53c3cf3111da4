/* Shared by the device SDK stand-ins (X4.c, DL8.c, FX4.c): the SDK's error codes and the timing
 * structure as Mono marshals it (CharSet.Auto strings are one byte a character on Linux). */

#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define SERIAL_LEN 64
#define MAX_DEVICES 32
#define MAX_HANDLES 4096

#define ERROR_BASE 0x01170000u
#define ERROR_NO_ERROR 0u
#define ERROR_BUFFER_TOO_SMALL (ERROR_BASE + 1)
#define ERROR_INVALID_HANDLE (ERROR_BASE + 2)
#define ERROR_INVALID_DEVICE (ERROR_BASE + 3)
#define ERROR_INVALID_INPUT (ERROR_BASE + 4)
#define ERROR_INVALID_OUTPUT (ERROR_BASE + 5)

/* CommonInterface.VDIF: 192 bytes, two bytes of padding after Flags. */
typedef struct {
    uint32_t HorFrequency, VerFrequency, PixelClock;
    uint16_t Flags;
    uint32_t HorAddrTime, HorRightBorder, HorFrontPorch, HorSyncTime, HorBackPorch, HorLeftBorder;
    uint32_t VerAddrTime, VerBottomBorder, VerFrontPorch, VerSyncTime, VerBackPorch, VerTopBorder;
    char Description[128];
} VDIF;

/* The timing a device reports for what only the hardware measures, and starts with. */
static const VDIF timing1080p = {
    67500, 60, 148500000, 0x0006 /* H and V sync positive */,
    1920, 0, 88, 44, 148, 0, 1080, 0, 4, 5, 36, 0, "1920x1080 60Hz"
};

