/* Stand-in for the USB driver library (SiUSBXp.dll) that the X4 and DL8 SDKs use; the program only
 * reads its version. The version is chosen by the run: WD_USB_DRIVER_VERSION as major.minor
 * (default 3.9), reported as the high word major << 16 | minor and a low word of 0. */

#include <stdio.h>
#include <stdlib.h>

int SI_GetDLLVersion(unsigned int *highVersion, unsigned int *lowVersion)
{
    unsigned int major = 3, minor = 9;
    const char *version = getenv("WD_USB_DRIVER_VERSION");
    if (version && sscanf(version, "%u.%u", &major, &minor) < 1)
        return 1; /* not a version: the call fails */
    *highVersion = major << 16 | minor;
    *lowVersion = 0;
    return 0;
}
