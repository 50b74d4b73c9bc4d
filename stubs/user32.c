/*
 * Stand-in for the part of Windows' user32.dll that the updater calls: RegisterDeviceNotification.
 * It watches the device folder of stubdevices.h and, as Windows does when a USB device comes or
 * goes, posts WM_DEVICECHANGE with a DEV_BROADCAST_DEVICEINTERFACE to the registered window. The
 * message travels the way Mono's Windows Forms on X11 posts its own: an X ClientMessage of type
 * _SWF_PostMessageAtom carrying window, message, wParam and lParam.
 */
#define _GNU_SOURCE
#include "stubdevices.h"
#include <X11/Xlib.h>
#include <ctype.h>
#include <dirent.h>
#include <pthread.h>
#include <sys/mman.h>

#define WM_DEVICECHANGE 0x0219
#define DBT_DEVICEARRIVAL 0x8000
#define DBT_DEVICEREMOVECOMPLETE 0x8004
#define DBT_DEVTYP_DEVICEINTERFACE 5

#define MAX_DEVICES 64
#define NAME_SIZE 10
#define SLOT_SIZE 512
#define SLOT_COUNT 64

/* GUID_DEVINTERFACE_USB_DEVICE as it lies in memory. */
static const unsigned char usb_device_class[16] =
{
    0x10, 0xbf, 0xdc, 0xa5, 0x30, 0x65, 0xd2, 0x11, 0x90, 0x1f, 0x00, 0xc0, 0x4f, 0xb9, 0x51, 0xed
};

/* A ClientMessage carries 32-bit values, so the broadcasts live in a ring mapped below 2 GiB. */
static unsigned char *slots;
static unsigned next_slot;
static pthread_once_t slots_once = PTHREAD_ONCE_INIT;

static void map_slots(void)
{
    for (uintptr_t address = 0x10000000; slots == NULL && address < 0x70000000; address += 0x100000)
    {
        void *mapped = mmap((void *)address, SLOT_SIZE * SLOT_COUNT, PROT_READ | PROT_WRITE,
            MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
        if (mapped == (void *)address)
            slots = mapped;
        else if (mapped != MAP_FAILED)
            munmap(mapped, SLOT_SIZE * SLOT_COUNT);
    }
}

struct watch
{
    Window window;
    char folder[4096];
};

/* A device file is named <VID>_<PID>, four hex digits each. */
static int is_device_name(const char *name)
{
    for (int i = 0; i < 9; i++)
    {
        if (i == 4 ? name[i] != '_' : !isxdigit((unsigned char)name[i]))
            return 0;
    }
    return name[9] == '\0';
}

static int scan(const char *folder, char names[][NAME_SIZE])
{
    DIR *dir = opendir(folder);
    struct dirent *entry;
    int count = 0;

    if (dir == NULL)
        return 0;
    while ((entry = readdir(dir)) != NULL && count < MAX_DEVICES)
    {
        if (is_device_name(entry->d_name))
            strcpy(names[count++], entry->d_name);
    }
    closedir(dir);
    return count;
}

static int contains(char names[][NAME_SIZE], int count, const char *name)
{
    for (int i = 0; i < count; i++)
    {
        if (strcmp(names[i], name) == 0)
            return 1;
    }
    return 0;
}

static void post(Display *display, Atom post_atom, Window window, long change, const char *device)
{
    unsigned char *broadcast = slots + (__sync_fetch_and_add(&next_slot, 1) % SLOT_COUNT) * SLOT_SIZE;
    char name[128];
    int32_t header[3];
    XEvent event;
    int length;

    length = snprintf(name, sizeof name, "\\\\?\\USB#VID_%.4s&PID_%.4s#%.4s%.4s#{a5dcbf10-6530-11d2-901f-00c04fb951ed}",
        device, device + 5, device, device + 5);
    header[0] = 28 + 2 * (length + 1);
    header[1] = DBT_DEVTYP_DEVICEINTERFACE;
    header[2] = 0;
    memcpy(broadcast, header, sizeof header);
    memcpy(broadcast + 12, usb_device_class, sizeof usb_device_class);
    for (int i = 0; i <= length; i++)
    {
        uint16_t c = (unsigned char)name[i];
        memcpy(broadcast + 28 + 2 * i, &c, 2);
    }

    memset(&event, 0, sizeof event);
    event.xclient.type = ClientMessage;
    event.xclient.window = window;
    event.xclient.message_type = post_atom;
    event.xclient.format = 32;
    event.xclient.data.l[0] = (long)window;
    event.xclient.data.l[1] = WM_DEVICECHANGE;
    event.xclient.data.l[2] = change;
    event.xclient.data.l[3] = (long)(uintptr_t)broadcast;
    XSendEvent(display, window, False, NoEventMask, &event);
    XFlush(display);
}

/* Polls the folder until the window is destroyed. */
static void *watch_thread(void *argument)
{
    struct watch *watch = argument;
    char before[MAX_DEVICES][NAME_SIZE], now[MAX_DEVICES][NAME_SIZE];
    int before_count, now_count;
    Display *display = XOpenDisplay(NULL);
    XEvent event;
    Atom post_atom;

    if (display == NULL || slots == NULL)
    {
        free(watch);
        return NULL;
    }
    post_atom = XInternAtom(display, "_SWF_PostMessageAtom", False);
    XSelectInput(display, watch->window, StructureNotifyMask);
    before_count = scan(watch->folder, before);

    for (;;)
    {
        usleep(200000);

        /* The round trip brings in the window's DestroyNotify before anything is posted to it. */
        XSync(display, False);
        while (XPending(display))
        {
            XNextEvent(display, &event);
            if (event.type == DestroyNotify && event.xdestroywindow.window == watch->window)
            {
                XCloseDisplay(display);
                free(watch);
                return NULL;
            }
        }

        now_count = scan(watch->folder, now);
        for (int i = 0; i < now_count; i++)
        {
            if (!contains(before, before_count, now[i]))
                post(display, post_atom, watch->window, DBT_DEVICEARRIVAL, now[i]);
        }
        for (int i = 0; i < before_count; i++)
        {
            if (!contains(now, now_count, before[i]))
                post(display, post_atom, watch->window, DBT_DEVICEREMOVECOMPLETE, before[i]);
        }
        memcpy(before, now, sizeof now);
        before_count = now_count;
    }
}

/* Watches for every device interface class, whatever the filter and flags ask. */
void *RegisterDeviceNotification(void *recipient, void *filter, uint32_t flags)
{
    struct watch *watch = calloc(1, sizeof *watch);
    pthread_t thread;

    (void)filter;
    (void)flags;
    pthread_once(&slots_once, map_slots);
    watch->window = (Window)(uintptr_t)recipient;
    stub_path(watch->folder, sizeof watch->folder, ".");
    pthread_create(&thread, NULL, watch_thread, watch);
    pthread_detach(thread);
    return watch;
}
