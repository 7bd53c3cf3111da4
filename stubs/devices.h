/* Shared by the device SDK stand-ins (X4.c, DL8.c, FX4.c): the devices attached to this PC, which
 * the run chooses by environment variable, and the handles the SDK opens to them.
 *
 * Before including this file, a stand-in includes stub.h and defines Device (starting with
 * char serial[SERIAL_LEN]), ATTACHED (the variable listing its attached serial numbers,
 * comma-separated) and optionally WAITING (a second list of attached devices) and AVAILABLE(d)
 * (whether the SDK can see an attached device now). It then defines device_init, which gives a
 * new device its power-on settings. A device keeps its settings in memory for the life of the
 * process, across being unplugged and plugged in again. */

#define SDK_LIBRARY ((void *)(intptr_t)0x5344)

#ifndef AVAILABLE
#define AVAILABLE(d) 1
#endif

static Device devices[MAX_DEVICES];
static int deviceCount;
/* Device number + 1 of each open handle, 0 when closed. Handles are never reused. */
static int handleOwner[MAX_HANDLES];
static int nextHandle = 1;

static void device_init(Device *d);

/* Appends the comma-separated serial numbers of an environment variable to list. */
static int env_list(const char *var, char list[][SERIAL_LEN], int n)
{
    const char *v = getenv(var);
    while (v && *v && n < MAX_DEVICES) {
        size_t len = strcspn(v, ",");
        if (len > 0 && len < SERIAL_LEN) {
            memcpy(list[n], v, len);
            list[n++][len] = 0;
        }
        v += len;
        if (*v == ',')
            v++;
    }
    return n;
}

__attribute__((unused)) static int env_has(const char *var, const char *serial)
{
    char list[MAX_DEVICES][SERIAL_LEN];
    int n = env_list(var, list, 0);
    for (int i = 0; i < n; i++)
        if (strcmp(list[i], serial) == 0)
            return 1;
    return 0;
}

/* The device of that serial number, met for the first time at power-on. */
static Device *device(const char *serial)
{
    for (int i = 0; i < deviceCount; i++)
        if (strcmp(devices[i].serial, serial) == 0)
            return &devices[i];
    if (deviceCount == MAX_DEVICES)
        return NULL;
    Device *d = &devices[deviceCount++];
    memset(d, 0, sizeof *d);
    strcpy(d->serial, serial);
    device_init(d);
    return d;
}

/* The attached devices, in the order the run lists them; with seen, only those the SDK sees. */
static int attached(Device *out[], int seen)
{
    char list[MAX_DEVICES][SERIAL_LEN];
    int n = env_list(ATTACHED, list, 0), count = 0;
#ifdef WAITING
    n = env_list(WAITING, list, n);
#endif
    for (int i = 0; i < n; i++) {
        Device *d = device(list[i]);
        if (d && (!seen || AVAILABLE(d)))
            out[count++] = d;
    }
    return count;
}

static Device *enumerated(uint32_t index)
{
    Device *list[MAX_DEVICES];
    return index < (uint32_t)attached(list, 1) ? list[index] : NULL;
}

static void *open_handle(Device *d)
{
    if (nextHandle == MAX_HANDLES)
        return NULL;
    handleOwner[nextHandle] = (int)(d - devices) + 1;
    return (void *)(intptr_t)nextHandle++;
}

/* The device behind an open handle; a handle to a device that has gone is closed. */
static Device *handle_device(void *handle)
{
    intptr_t id = (intptr_t)handle;
    if (id <= 0 || id >= nextHandle || !handleOwner[id])
        return NULL;
    Device *d = &devices[handleOwner[id] - 1], *list[MAX_DEVICES];
    int n = attached(list, 1);
    for (int i = 0; i < n; i++)
        if (list[i] == d)
            return d;
    handleOwner[id] = 0;
    return NULL;
}

static uint32_t close_handle(void *handle)
{
    if (!handle_device(handle))
        return ERROR_INVALID_HANDLE;
    handleOwner[(intptr_t)handle] = 0;
    return ERROR_NO_ERROR;
}

/* Copies a string into a caller's buffer of size bytes. */
static void copy_text(char *to, const char *from, size_t size);

/* The SDK's enumeration; the families whose calls take no library handle pass SDK_LIBRARY. */
static uint32_t library_count(void *library, uint32_t *count)
{
    Device *list[MAX_DEVICES];
    if (library != SDK_LIBRARY)
        return ERROR_INVALID_HANDLE;
    *count = attached(list, 1);
    return ERROR_NO_ERROR;
}

static uint32_t library_serial(void *library, uint32_t index, char *serial, size_t size)
{
    Device *d = library == SDK_LIBRARY ? enumerated(index) : NULL;
    if (!d)
        return ERROR_INVALID_DEVICE;
    copy_text(serial, d->serial, size);
    return ERROR_NO_ERROR;
}

static uint32_t library_open(void *library, uint32_t index, void **handle)
{
    Device *d = library == SDK_LIBRARY ? enumerated(index) : NULL;
    if (!d)
        return ERROR_INVALID_DEVICE;
    *handle = open_handle(d);
    return ERROR_NO_ERROR;
}

static void copy_text(char *to, const char *from, size_t size)
{
    if (size == 0)
        return;
    size_t length = strnlen(from, size - 1);
    memcpy(to, from, length);
    to[length] = 0;
}

/* Opens the handle's device into d, or returns ERROR_INVALID_HANDLE. */
#define DEVICE(handle) Device *d = handle_device(handle); if (!d) return ERROR_INVALID_HANDLE
#define CHECK_INPUT(i, count) if ((uint32_t)(i) >= (count)) return ERROR_INVALID_INPUT
#define CHECK_OUTPUT(o, count) if ((uint32_t)(o) >= (count)) return ERROR_INVALID_OUTPUT
