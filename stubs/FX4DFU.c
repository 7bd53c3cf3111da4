/* Stand-in for the FX4 upgrade library (FX4DFU.dll), which writes firmware to FX4s waiting in their
 * bootloader, over USB DFU or over the network. It is built into the FX4 stand-in's library
 * (libFX4.so, with libFX4DFU.so a link to it) because the two share the devices: an FX4 sent to
 * its bootloader by FX4DeviceEnterBootloader waits here, and FX4DFU_Jump sends it back.
 * Over USB, the devices waiting are the attached FX4s in their bootloader; over the network, those
 * a context registered with FX4DFU_AddDevice. Files are named with Windows paths: '\' separates.
 * Every call returns 0 on success. */

#define FX4DFU_METHOD_USB_DFU 0
#define FX4DFU_METHOD_UDP_BFTP 1

typedef void (*ProgressCallback)(void *arg, uint32_t percent);

typedef struct {
    int networkCount;
    char networkAddress[MAX_DEVICES][SERIAL_LEN], networkSerial[MAX_DEVICES][SERIAL_LEN];
    char selected[SERIAL_LEN]; /* serial number of the selected device, "" before a selection */
    uint8_t *image;            /* what the selected device holds after a write */
    long imageLength;
    int verified;
    ProgressCallback progress;
    void *progressArg;
} Context;

/* The serial numbers of the devices waiting for this method. */
static int waiting(Context *ctx, uint32_t method, char list[][SERIAL_LEN])
{
    Device *all[MAX_DEVICES];
    int count = 0;
    if (method == FX4DFU_METHOD_USB_DFU) {
        int n = attached(all, 0);
        for (int i = 0; i < n; i++)
            if (all[i]->inBootloader)
                strcpy(list[count++], all[i]->serial);
    } else if (method == FX4DFU_METHOD_UDP_BFTP) {
        for (; count < ctx->networkCount; count++)
            strcpy(list[count], ctx->networkSerial[count]);
    } else {
        return -1;
    }
    return count;
}

/* Reads a whole file named with a Windows path. */
static uint8_t *read_file(const char *windowsPath, long *length)
{
    char path[4096];
    copy_text(path, windowsPath, sizeof path);
    for (char *c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    FILE *file = fopen(path, "rb");
    if (!file)
        return NULL;
    fseek(file, 0, SEEK_END);
    *length = ftell(file);
    rewind(file);
    uint8_t *data = malloc(*length + 1);
    if (data && fread(data, 1, *length, file) != (size_t)*length) {
        free(data);
        data = NULL;
    }
    fclose(file);
    return data;
}

int32_t FX4DFU_Init(Context **ctx, uint32_t debug)
{
    (void)debug;
    *ctx = calloc(1, sizeof(Context));
    return *ctx ? 0 : -1;
}

int32_t FX4DFU_Close(Context *ctx)
{
    if (!ctx)
        return -1;
    free(ctx->image);
    free(ctx);
    return 0;
}

int32_t FX4DFU_DeviceCount(Context *ctx, uint32_t method, uint32_t *count)
{
    char list[MAX_DEVICES][SERIAL_LEN];
    int n = waiting(ctx, method, list);
    if (n < 0)
        return -1;
    *count = n;
    return 0;
}

int32_t FX4DFU_SelectDevice(Context *ctx, uint32_t method, int32_t index)
{
    char list[MAX_DEVICES][SERIAL_LEN];
    int n = waiting(ctx, method, list);
    if (index < 0 || index >= n)
        return -1;
    strcpy(ctx->selected, list[index]);
    free(ctx->image);
    ctx->image = NULL;
    ctx->verified = 0;
    return 0;
}

int32_t FX4DFU_AddDevice(Context *ctx, const char *address, const char *serialNumber)
{
    if (ctx->networkCount == MAX_DEVICES || !address || !serialNumber)
        return -1;
    copy_text(ctx->networkAddress[ctx->networkCount], address, SERIAL_LEN);
    copy_text(ctx->networkSerial[ctx->networkCount++], serialNumber, SERIAL_LEN);
    return 0;
}

int32_t FX4DFU_RegisterProgressCallback(Context *ctx, ProgressCallback callback, void *arg)
{
    ctx->progress = callback;
    ctx->progressArg = arg;
    return 0;
}

int32_t FX4DFU_GetSerialNumber(Context *ctx, char *serialNumber, uint32_t length)
{
    if (!ctx->selected[0])
        return -1;
    copy_text(serialNumber, ctx->selected, length);
    return 0;
}

int32_t FX4DFU_WriteFile(Context *ctx, const char *filename)
{
    long length;
    uint8_t *data = ctx->selected[0] ? read_file(filename, &length) : NULL;
    if (!data)
        return -1;
    free(ctx->image);
    ctx->image = NULL;
    ctx->verified = 0;
    for (uint32_t percent = 0; percent <= 100; percent += 10)
        if (ctx->progress)
            ctx->progress(ctx->progressArg, percent);
    ctx->image = data;
    ctx->imageLength = length;
    return 0;
}

int32_t FX4DFU_VerifyFile(Context *ctx, const char *filename)
{
    long length;
    uint8_t *data = ctx->image ? read_file(filename, &length) : NULL;
    if (!data)
        return -1;
    ctx->verified = length == ctx->imageLength && memcmp(data, ctx->image, length) == 0;
    free(data);
    return ctx->verified ? 0 : -1;
}

/* Starts the written firmware: the device leaves its bootloader and is an FX4 again. */
int32_t FX4DFU_Jump(Context *ctx, uint32_t address)
{
    (void)address;
    if (!ctx->verified)
        return -1;
    for (int i = 0; i < deviceCount; i++)
        if (strcmp(devices[i].serial, ctx->selected) == 0)
            devices[i].inBootloader = 0;
    ctx->selected[0] = 0;
    ctx->verified = 0;
    return 0;
}
