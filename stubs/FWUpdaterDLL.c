/*
 * Stand-in for the vendor's FWUpdaterDLL.dll, which asks the machine's service manager and
 * Bluetooth adapter. Both are read from the folder of stubdevices.h: a file services/<name> is a
 * running service, and the file bluetooth holds three words 0 or 1 (adapter there, switched on,
 * BLE supported). The flags are 4-byte BOOLs, as the updater marshals them.
 */
#include "stubdevices.h"

/* Stops a running service by removing its file; false when no such service runs. */
int DoStopSvc(const char *servicename)
{
    char name[1024], path[4096];
    snprintf(name, sizeof name, "services/%s", servicename);
    return stub_path(path, sizeof path, name) && unlink(path) == 0;
}

/* Writes all three flags; no bluetooth file means no adapter. */
void HaveBT(int32_t *havebt, int32_t *bton, int32_t *supportble)
{
    char path[4096];
    int have = 0, on = 0, ble = 0;
    FILE *file;

    if (stub_path(path, sizeof path, "bluetooth") && (file = fopen(path, "r")) != NULL)
    {
        if (fscanf(file, "%d %d %d", &have, &on, &ble) != 3)
            have = on = ble = 0;
        fclose(file);
    }
    *havebt = have != 0;
    *bton = on != 0;
    *supportble = ble != 0;
}
