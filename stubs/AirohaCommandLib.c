/*
 * Stand-in for the vendor's AirohaCommandLib.dll, which sends commands to the USB devices: here
 * the simulated devices of stubdevices.h. Only the export that the updater calls.
 */
#include "stubdevices.h"

/* Resets the device; true when it is plugged in. */
int ResetDevice(uint16_t vid, uint16_t pid)
{
    return device_present(vid, pid);
}
