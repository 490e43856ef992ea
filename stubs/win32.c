/*
 * STAND-IN, not the project's code: the Windows DLLs (kernel32, user32, setupapi, hid) that the
 * program calls, and the ELVAVEL OC Panel itself, for running under Mono on Linux (see README.md).
 *
 * The panel is plugged in while the file named by $PANEL_IMAGE exists, and boots in EC mode.
 * That file is its memory: MCU bank b, address a at offset b*0x10000 + a; SPI flash page n at
 * 0x30000 + n*512; bytes past the end read 0xFF.
 * Built as libwin32.so; libuser32.so, libhid.so and libsetupapi.so are links to it, and it is
 * preloaded because Mono looks kernel32 functions up in the process itself.
 */
#include <dlfcn.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct { uint32_t cbSize; GUID guid; uint32_t flags; uintptr_t reserved; } SP_DEVICE_INTERFACE_DATA;

#define REPORT 513
#define PAGE 512
#define SPI_BASE 0x30000
#define ICP_MODE 0xBB
#define EC_MODE 0xEC
#define ACCEPTED 0xCE
#define WM_DEVICECHANGE 0x0219
#define DBT_DEVICEARRIVAL 0x8000
#define DBT_DEVICEREMOVECOMPLETE 0x8004
#define DBT_DEVTYP_DEVICEINTERFACE 5

static const GUID hid_guid = { 0x4D1E55B2, 0xF16F, 0x11CF, { 0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };
/* the same vid/pid as CUSB.VID and CUSB.PID */
static const char device_path[] = "\\\\?\\hid#vid_1234&pid_5678#7&1a2b3c4d&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int mode = EC_MODE, session = 1, expect_block, bank;
static unsigned addr, page_index;
static double back_at;                  /* after a jump, the panel is off the bus until then */
static uint8_t queue[8][REPORT], page_buf[PAGE];
static int q_head, q_count;

static double now(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return t.tv_sec + t.tv_nsec / 1e9;
}

static int file_there(void)
{
	const char *f = getenv("PANEL_IMAGE");
	return f && access(f, F_OK) == 0;
}

static int present(void) { return file_there() && now() >= back_at; }

static void reset_bus(void) { session++; q_count = 0; expect_block = 0; }

/* one page of the memory file, read or written at once */
static void memory(long off, uint8_t *buf, int write)
{
	int fd = open(getenv("PANEL_IMAGE"), O_RDWR);
	uint8_t ff[PAGE];
	long size = fd < 0 ? 0 : lseek(fd, 0, SEEK_END);

	memset(ff, 0xFF, PAGE);
	if (!write)
		memcpy(buf, ff, PAGE);
	if (fd < 0)
		return;
	if (write) {
		for (; size < off; size += PAGE)
			pwrite(fd, ff, off - size < PAGE ? off - size : PAGE, size);
		pwrite(fd, buf, PAGE, off);
	} else
		pread(fd, buf, PAGE, off);
	close(fd);
}

static uint8_t *push(void)
{
	uint8_t *r;
	if (q_count == 8) {
		q_head = (q_head + 1) % 8;
		q_count--;
	}
	r = queue[(q_head + q_count++) % 8];
	memset(r, 0, REPORT);
	return r;
}

static void reply(int cmd, int status)
{
	uint8_t *r = push();
	r[1] = cmd;
	r[2] = status;
}

/* the panel's answer to one output report (d = its 512 bytes after the report ID) */
static void panel(const uint8_t *d)
{
	int ok = 1;
	struct stat st;

	if (expect_block) {
		expect_block = 0;
		if (mode == ICP_MODE) {
			memory(bank * 0x10000L + addr, (uint8_t *)d, 1);
			reply(0xAA, ACCEPTED);
			memory(bank * 0x10000L + addr, push() + 1, 0);
		} else {
			memcpy(page_buf, d, PAGE);
			reply(0x01, ACCEPTED);
		}
		return;
	}
	if (d[0] == 0xBB) {
		if (d[1] == 0x00)
			reply(0xBB, mode);
		else if (d[1] == ICP_MODE || d[1] == EC_MODE) {
			mode = d[1];
			reset_bus();
			back_at = now() + 0.5;
		}
		return;
	}
	if (mode == ICP_MODE && d[0] == 0xAB)
		bank = d[1];
	else if (mode == ICP_MODE && d[0] == 0xAA) {
		addr = d[1] << 8 | d[2];
		expect_block = 1;
	} else if (mode == EC_MODE && d[0] == 0x0E) {
		if (stat(getenv("PANEL_IMAGE"), &st) == 0 && st.st_size > SPI_BASE)
			truncate(getenv("PANEL_IMAGE"), SPI_BASE);
	} else if (mode == EC_MODE && d[0] == 0x01) {
		page_index = d[1] << 8 | d[2];
		expect_block = 1;
	} else if (mode == EC_MODE && d[0] == 0x02)
		memory(SPI_BASE + page_index * (long)PAGE, page_buf, 1);
	else if (mode == EC_MODE && d[0] == 0x03) {
		memory(SPI_BASE + page_index * (long)PAGE, page_buf, 0);
		reply(0x03, ACCEPTED);
		memcpy(push() + 1, page_buf, PAGE);
		return;
	} else if (!(mode == EC_MODE && (d[0] == 0x0A || d[0] == 0x0B)))
		ok = 0;
	reply(d[0], ok ? ACCEPTED : 0);
}

/* the device path as UTF-16, with its terminating zero */
static void wide_path(uint8_t *dst)
{
	for (size_t i = 0; i < sizeof device_path; i++) {
		dst[2 * i] = device_path[i];
		dst[2 * i + 1] = 0;
	}
}

/* ---- hid.dll, setupapi.dll ---- */

void HidD_GetHidGuid(GUID *guid) { *guid = hid_guid; }

void *SetupDiGetClassDevsW(const GUID *guid, const void *enumerator, void *parent, uint32_t flags)
{
	return (void *)(intptr_t)(memcmp(guid, &hid_guid, sizeof(GUID)) == 0 && present() ? 2 : 1);
}

int SetupDiEnumDeviceInterfaces(void *set, void *info, const GUID *guid, uint32_t index, SP_DEVICE_INTERFACE_DATA *data)
{
	if ((intptr_t)set != 2 || index != 0)
		return 0;
	data->guid = hid_guid;
	data->flags = 1;
	return 1;
}

int SetupDiGetDeviceInterfaceDetailW(void *set, SP_DEVICE_INTERFACE_DATA *data, uint8_t *detail, uint32_t size, uint32_t *required, void *info)
{
	uint32_t need = 4 + 2 * sizeof device_path;
	if (required)
		*required = need;
	if (!detail || size < need)
		return 0;
	wide_path(detail + 4);
	return 1;
}

int SetupDiDestroyDeviceInfoList(void *set) { return 1; }

/* ---- kernel32.dll: a handle belongs to one session of the panel on the bus ---- */

void *CreateFileW(const uint16_t *name, uint32_t access, uint32_t share, void *security, uint32_t disposition, uint32_t flags, void *template)
{
	size_t i;
	void *h = (void *)(intptr_t)-1;
	for (i = 0; i < sizeof device_path && name[i] == (uint8_t)device_path[i]; i++)
		;
	pthread_mutex_lock(&lock);
	if (i == sizeof device_path && present())
		h = (void *)(intptr_t)(0x1000 + session);
	pthread_mutex_unlock(&lock);
	return h;
}

static int valid(void *h) { return (intptr_t)h == 0x1000 + session && present(); }

int WriteFile(void *h, const uint8_t *buf, uint32_t n, uint32_t *written, void *overlapped)
{
	int ok;
	pthread_mutex_lock(&lock);
	ok = valid(h) && n == REPORT;
	if (ok) {
		panel(buf + 1);
		*written = n;
	}
	pthread_mutex_unlock(&lock);
	return ok;
}

int ReadFile(void *h, uint8_t *buf, uint32_t n, uint32_t *got, void *overlapped)
{
	int ok;
	pthread_mutex_lock(&lock);
	ok = valid(h) && q_count > 0 && n >= REPORT;
	if (ok) {
		memcpy(buf, queue[q_head], REPORT);
		q_head = (q_head + 1) % 8;
		q_count--;
		*got = REPORT;
	}
	pthread_mutex_unlock(&lock);
	return ok;
}

int CloseHandle(void *h) { return 1; }

/* ---- user32.dll: device notifications, posted into the window's queue through Mono ---- */

static struct { void *hwnd; GUID guid; } windows[64];
static int window_count;

/* DEV_BROADCAST_DEVICEINTERFACE with room for the path (DM.DEV_BROADCAST_DEVICEINTERFACE_1) */
static struct { uint32_t size, type, reserved; GUID guid; uint16_t name[255]; } broadcast;

static void post(intptr_t event)
{
	static void *method, *domain;
	static void *(*thread_attach)(void *);
	static void (*thread_detach)(void *);
	static void *(*invoke)(void *, void *, void **, void **);
	void *image, *klass, *exc, *thread;
	int msg = WM_DEVICECHANGE;
	intptr_t lparam = (intptr_t)&broadcast;

	if (!method) {
		void *(*root_domain)(void) = dlsym(RTLD_DEFAULT, "mono_get_root_domain");
		void *(*image_loaded)(const char *) = dlsym(RTLD_DEFAULT, "mono_image_loaded");
		void *(*class_from_name)(void *, const char *, const char *) = dlsym(RTLD_DEFAULT, "mono_class_from_name");
		void *(*method_from_name)(void *, const char *, int) = dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
		thread_attach = dlsym(RTLD_DEFAULT, "mono_thread_attach");
		thread_detach = dlsym(RTLD_DEFAULT, "mono_thread_detach");
		invoke = dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
		if (!root_domain || !image_loaded || !class_from_name || !method_from_name || !thread_attach || !thread_detach || !invoke)
			return;
		domain = root_domain();
		image = image_loaded("System.Windows.Forms");
		klass = image ? class_from_name(image, "System.Windows.Forms", "XplatUI") : NULL;
		method = klass ? method_from_name(klass, "PostMessage", 4) : NULL;
		if (!method)
			return;
		broadcast.size = sizeof broadcast;
		broadcast.type = DBT_DEVTYP_DEVICEINTERFACE;
		broadcast.guid = hid_guid;
		wide_path((uint8_t *)broadcast.name);
	}
	/* attached only while posting: Mono waits at exit for the threads attached to it */
	thread = thread_attach(domain);
	for (int i = 0; i < window_count; i++) {
		void *args[4] = { &windows[i].hwnd, &msg, &event, &lparam };
		if (memcmp(&windows[i].guid, &hid_guid, sizeof(GUID)) == 0)
			invoke(method, NULL, args, &exc);
	}
	thread_detach(thread);
}

/* looks at $PANEL_IMAGE a few times a second: plug, unplug and the jumps of the panel */
static void *watch(void *unused)
{
	int was = present(), had = file_there(), is;
	for (;;) {
		usleep(100000);
		pthread_mutex_lock(&lock);
		if (file_there() != had) {
			had = !had;
			reset_bus();
			mode = EC_MODE;
		}
		is = present();
		pthread_mutex_unlock(&lock);
		if (is != was)
			post(is ? DBT_DEVICEARRIVAL : DBT_DEVICEREMOVECOMPLETE);
		was = is;
	}
	return NULL;
}

void *RegisterDeviceNotificationW(void *hwnd, const uint8_t *filter, uint32_t flags)
{
	static pthread_t watcher;
	pthread_mutex_lock(&lock);
	if (window_count < 64) {
		windows[window_count].hwnd = hwnd;
		memcpy(&windows[window_count].guid, filter + 12, sizeof(GUID));
		window_count++;
	}
	if (!watcher)
		pthread_create(&watcher, NULL, watch, NULL);
	pthread_mutex_unlock(&lock);
	return (void *)(intptr_t)window_count;
}
