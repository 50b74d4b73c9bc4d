/*
 * Stand-in for the vendor's AirohaHidCoreLib.dll, the SDK that reads and updates the firmware of
 * the USB dongle and, through it, of the headset. It drives the simulated devices of
 * stubdevices.h: one session at a time, whose thread reports through the session's result
 * callback; a transfer reads the image's package information, sends no data to a device that
 * already holds the image (a second line of its file names that version) and then starts the
 * ping task, and a completed update writes the image's version into the device file. Only the
 * exports that the updater calls.
 */
#include "stubdevices.h"
#include <errno.h>
#include <pthread.h>
#include <time.h>

/* The numbers of MelriZa's AIROHA_EVENT and AIROHA_STATUS. */
enum
{
    EVT_AIROHA_MODULE_FOUND = 1,
    EVT_FW_VERSION = 2,
    EVT_COMMON_FW_VERSION = 3,
    EVT_DFU_PROGRESS = 4,
    EVT_POLICY_INFO = 6
};
enum
{
    STATUS_SUCCESS = 0,
    STATUS_IO_ERROR = 2,
    STATUS_DFU_UPDATING = 4,
    STATUS_DFU_COMPLETED = 5,
    STATUS_DFU_INVALID_FW_VERSION = 8,
    STATUS_DFU_INVALID_FW_LEN = 9
};
enum { AIR_MANAGER_BY_USB = 2 };

typedef struct
{
    int32_t msgID;
    int32_t statusCode;
    double extra1;
    double extra2;
    char extra3[512];
} Result;

typedef void (*ResultCallback)(Result result);

typedef struct
{
    uint16_t vid;
    uint16_t pid;
    int32_t conn_dev_type;
    int32_t target_dev_type;
    void *log_cb;
    ResultCallback result_cb;
} INIT_PARAM;

/* Package information at the start of an image: ic_name 64, fw_name 64, version 28 bytes. */
#define VERSION_OFFSET 128
#define VERSION_SIZE 28

enum job { JOB_FOUND, JOB_INFO, JOB_TRANSFER, JOB_APPLY };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t wake = PTHREAD_COND_INITIALIZER;
static int last_handle;

/* The one session; every field is guarded by lock. */
static struct
{
    int open;
    int stopping;
    int handle;
    uint16_t vid;
    uint16_t pid;
    int usb;
    ResultCallback callback;
    pthread_t thread;
    enum job jobs[16];
    int job_count;
    char agent_path[4096];
    char image_version[VERSION_SIZE + 1];
} session;

/* Calls the result callback, never once the session is closing. Holds lock. */
static void report(int msg_id, int status, const char *text)
{
    Result result;

    if (session.stopping)
        return;
    memset(&result, 0, sizeof result);
    result.msgID = msg_id;
    result.statusCode = status;
    snprintf(result.extra3, sizeof result.extra3, "%s", text);
    session.callback(result);
}

/* Waits ms milliseconds; false when the session closes meanwhile. Holds lock. */
static int pause_ms(int ms)
{
    struct timespec until;

    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += ms / 1000;
    until.tv_nsec += (ms % 1000) * 1000000L;
    if (until.tv_nsec >= 1000000000L)
    {
        until.tv_sec++;
        until.tv_nsec -= 1000000000L;
    }
    while (!session.stopping && pthread_cond_timedwait(&wake, &lock, &until) != ETIMEDOUT)
    {
    }
    return !session.stopping;
}

/* Reads a line of the device file: 1, the version it reports; 2, the version of an image it
 * holds, received but not applied. */
static int read_device_line(int line, char *text, size_t size)
{
    char path[4096];
    FILE *file;
    int ok = 0;

    if (device_path(path, sizeof path, session.vid, session.pid) && (file = fopen(path, "r")) != NULL)
    {
        do
            ok = fgets(text, (int)size, file) != NULL;
        while (ok && --line > 0);
        fclose(file);
        if (ok)
            text[strcspn(text, "\r\n")] = '\0';
    }
    return ok;
}

/* Reads the version from the image's package information: digits and dots only. */
static int read_image_version(void)
{
    char header[VERSION_OFFSET + VERSION_SIZE];
    FILE *file = fopen(session.agent_path, "rb");
    size_t length = 0;

    if (file != NULL)
    {
        length = fread(header, 1, sizeof header, file);
        fclose(file);
    }
    if (length < sizeof header)
        return 0;
    memcpy(session.image_version, header + VERSION_OFFSET, VERSION_SIZE);
    session.image_version[VERSION_SIZE] = '\0';
    return session.image_version[0] != '\0' &&
        strspn(session.image_version, "0123456789.") == strlen(session.image_version);
}

/* Sends the image, unless the device already holds it, then starts the ping task. */
static void transfer(void)
{
    char text[8];
    char held[256];

    if (!read_image_version())
    {
        report(EVT_DFU_PROGRESS, STATUS_DFU_INVALID_FW_VERSION, "");
        return;
    }
    if (!read_device_line(2, held, sizeof held) || strcmp(held, session.image_version) != 0)
    {
        for (int percent = 10; percent <= 100; percent += 10)
        {
            if (!pause_ms(150))
                return;
            if (!device_present(session.vid, session.pid))
            {
                report(EVT_DFU_PROGRESS, STATUS_DFU_INVALID_FW_LEN, "");
                return;
            }
            snprintf(text, sizeof text, "%d", percent);
            report(EVT_DFU_PROGRESS, STATUS_DFU_UPDATING, text);
        }
    }
    report(EVT_POLICY_INFO, STATUS_SUCCESS, "start task FotaPingTask");
}

/* The device reboots into the new firmware; an unplugged one never comes back. */
static void apply(void)
{
    char path[4096];
    FILE *file;

    if (!pause_ms(1000) || !device_path(path, sizeof path, session.vid, session.pid) ||
        access(path, F_OK) != 0 || (file = fopen(path, "w")) == NULL)
        return;
    fprintf(file, "v%s\n", session.image_version);
    fclose(file);
    report(EVT_DFU_PROGRESS, STATUS_DFU_COMPLETED, "");
}

static void *session_thread(void *unused)
{
    char version[256];

    (void)unused;
    pthread_mutex_lock(&lock);
    while (!session.stopping)
    {
        if (session.job_count == 0)
        {
            pthread_cond_wait(&wake, &lock);
            continue;
        }
        enum job job = session.jobs[0];
        memmove(session.jobs, session.jobs + 1, --session.job_count * sizeof session.jobs[0]);
        switch (job)
        {
        case JOB_FOUND:
            if (pause_ms(300))
                report(EVT_AIROHA_MODULE_FOUND, STATUS_SUCCESS, "");
            break;
        case JOB_INFO:
            if (read_device_line(1, version, sizeof version))
                report(session.usb ? EVT_FW_VERSION : EVT_COMMON_FW_VERSION, STATUS_SUCCESS, version);
            else
                report(session.usb ? EVT_FW_VERSION : EVT_COMMON_FW_VERSION, STATUS_IO_ERROR, "");
            break;
        case JOB_TRANSFER:
            transfer();
            break;
        case JOB_APPLY:
            apply();
            break;
        }
    }
    pthread_mutex_unlock(&lock);
    return NULL;
}

/* Queues a job for the open session that owns handle. */
static void queue_job(int handle, enum job job)
{
    pthread_mutex_lock(&lock);
    if (session.open && handle == session.handle && session.job_count < 16)
    {
        session.jobs[session.job_count++] = job;
        pthread_cond_broadcast(&wake);
    }
    pthread_mutex_unlock(&lock);
}

/* Ends the session and waits for its thread, so no callback runs after it returns. */
void CloseAirohaSDKEx(void)
{
    pthread_t thread;
    int was_open;

    pthread_mutex_lock(&lock);
    was_open = session.open;
    thread = session.thread;
    session.open = 0;
    session.stopping = 1;
    pthread_cond_broadcast(&wake);
    pthread_mutex_unlock(&lock);

    if (was_open && !pthread_equal(thread, pthread_self()))
        pthread_join(thread, NULL);
}

/* Opens the session on a plugged-in device; -1 when it is not there. */
int32_t InitializeAirohaSDKEx(INIT_PARAM init_param)
{
    if (!device_present(init_param.vid, init_param.pid))
        return -1;

    CloseAirohaSDKEx();

    pthread_mutex_lock(&lock);
    session.open = 1;
    session.stopping = 0;
    session.handle = ++last_handle;
    session.vid = init_param.vid;
    session.pid = init_param.pid;
    session.usb = init_param.conn_dev_type == AIR_MANAGER_BY_USB;
    session.callback = init_param.result_cb;
    session.agent_path[0] = '\0';
    session.jobs[0] = JOB_FOUND;
    session.job_count = 1;
    pthread_create(&session.thread, NULL, session_thread, NULL);
    pthread_mutex_unlock(&lock);
    return 0;
}

int32_t GetDeviceHandleEx(INIT_PARAM init_param)
{
    int32_t handle = -1;

    pthread_mutex_lock(&lock);
    if (session.open && session.vid == init_param.vid && session.pid == init_param.pid)
        handle = session.handle;
    pthread_mutex_unlock(&lock);
    return handle;
}

void RequestDFUInfoEx(int32_t handle)
{
    queue_job(handle, JOB_INFO);
}

/* The battery level and the target are accepted as they are: a simulated device needs neither. */
void SetBatteryLevelEx(int32_t handle, int32_t level)
{
    (void)handle;
    (void)level;
}

void SetTargetDeviceEx(int32_t handle, uint8_t target)
{
    (void)handle;
    (void)target;
}

void SetDfuAgentFilepathEx(int32_t handle, const char *path)
{
    pthread_mutex_lock(&lock);
    if (session.open && handle == session.handle)
        snprintf(session.agent_path, sizeof session.agent_path, "%s", path);
    pthread_mutex_unlock(&lock);
}

void StartDataTransferEx(int32_t handle)
{
    queue_job(handle, JOB_TRANSFER);
}

void ApplyNewFirmwareEx(int32_t handle, int32_t battery_level)
{
    (void)battery_level;
    queue_job(handle, JOB_APPLY);
}
