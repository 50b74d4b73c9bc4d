/*
 * Shared by the stand-ins in stubs/: the simulated devices and machine state live in the folder
 * that the environment variable STUB_DEVICES names (no folder: no devices). A file <VID>_<PID>
 * there, spelled as in the firmware resource file (e.g. 1A2B_0D01), is a plugged-in device and
 * holds the version text that it reports (e.g. v1.0.0), and on a second line the version of an
 * image that it holds, received but not applied; deleting it unplugs the device.
 */
#ifndef STUBDEVICES_H
#define STUBDEVICES_H

#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

/* Writes the path of an entry of the device folder; 0 when STUB_DEVICES names no folder. */
static inline int stub_path(char *path, size_t size, const char *name)
{
    const char *folder = getenv("STUB_DEVICES");
    if (folder == NULL || *folder == '\0')
        return 0;
    snprintf(path, size, "%s/%s", folder, name);
    return 1;
}

static inline int device_path(char *path, size_t size, uint16_t vid, uint16_t pid)
{
    char name[16];
    snprintf(name, sizeof name, "%04X_%04X", vid, pid);
    return stub_path(path, size, name);
}

static inline int device_present(uint16_t vid, uint16_t pid)
{
    char path[4096];
    return device_path(path, sizeof path, vid, pid) && access(path, F_OK) == 0;
}

#endif
