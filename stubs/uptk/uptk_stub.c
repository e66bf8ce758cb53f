/*
 * STAND-IN for the native UPTK_Extension.dll (the device-communication library that FensaRa's
 * UPTK_Extension_Wrapper imports). Built with gcc into libUPTK_Extension.so, which Mono loads for
 * "UPTK_Extension.dll" from the exe's folder. It exports only the functions the programs reach
 * (plus lstrlenA, which the FensaRa marshalers import from kernel32).
 *
 * It plays a small site with no network traffic: three devices on 127.0.0.11-13 with their own
 * state (capability bits, configuration timestamp and system id, key timestamp, alive flag), the
 * PC's local device (capability bits, keys, loaded configuration), and the standard-interface
 * request/response bus: each request gets a new id and its response comes back through the
 * registered callback on another thread, as the real library does (one delivery thread for the process).
 * The PC's key file (SetSecurityDataPath) gets the site's keys once they are handed over (key import,
 * owner/installer key distribution), in this stand-in's form (keys_write); StartOfflineMode loads them.
 * The device map (SetUPTKMapsFilePath) gets the descriptors as EnumDevicesOnBuffer gives them, after
 * discovery and at each change: the site, or a loaded map's devices, and the added ones (empty after an erase
 * until the next discovery).
 *
 * Configuration files are plain text in this stand-in (the real ones are encrypted):
 *     NORVIDOR_CONFIGURATION
 *     version=3.1.0
 *     password=<installer password>
 *     timestamp=<configuration time, seconds since 1970>
 *     systemid=<creation time = system id>
 *     (any other lines, e.g. the configurator's avatarnodes=, are kept as they are)
 *
 * To answer a new standard-interface command, write a handler and add a row to g_handlers.
 * UPTK_STUB_PORTS (comma list) replaces the ports CheckUPTKPortsInUse looks at.
 * UPTK_STUB_CLOCK_OFFSET (seconds) puts the site's clock off the PC's until a set-date command;
 * UPTK_STUB_INTERNET=1 gives the devices an internet link (otherwise their internet check answers "ko").
 * UPTK_STUB_VIRGIN=1 starts the site unconfigured (no configuration, no keys), as a new installation.
 * The site's keys: owner (administrator) key Admin123456 until another is distributed, installer key the
 * configuration's password (admin; none on a virgin site). Calls given another key fail.
 * More site states: UPTK_STUB_UPS=1 adds a 1060.1 power supply with a UPS (=battery: on battery, which
 * drains 1 % a minute), UPTK_STUB_AUTOTEST_FAILURE=1 makes the entrance panel fail its autotest,
 * UPTK_STUB_DEVICES=N makes the site N devices (more apartment stations, up to 64),
 * UPTK_STUB_SERVER_MODE=1 puts the decoder in server mode (until serverless mode is forced).
 * Each change of a device is notified (SystemStatusNotify to a registered client, DESCRIPTORS_MAP_CHANGED).
 * StubResetSite() (tests only: several programs share one test process) puts the site back as it starts
 * (the PC's own device is left as the program set it).
 * The firmware-update component and the tag channel (ReadTAG) are in uptk_update.c.
 */
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <stdint.h>
#include <time.h>
#include <pthread.h>
#include <unistd.h>

#define API __attribute__((visibility("default")))
typedef unsigned char u8;                       /* [return: MarshalAs(I1)] bool */
typedef int BOOL32;                             /* default bool parameter = 4-byte Win32 BOOL */

typedef void (*pfnStdIntReceiveData)(int nMessageType, int nIdMessage, const char *sComponent,
    const char *sCommand, const char *sSubCommand, const char *sParams, const char *sData,
    int nLenData, const char *sEvtResponse, const char *sResponse, const char *sRegister0,
    const char *sRegister1);

typedef struct { char *site, *block, *stair, *floor, *apt; } TOPOLOGICODE;
typedef struct {
    char *sPathFileResult; int nTypeLocate; int DeviceType; int Capability;
    char *sSearchString; int nTimeoutResponse; TOPOLOGICODE topoCode;
} LOCATEDEVICES;
typedef struct { int devType; char *model, *name, *description, *ip, *mac, *version; } REMOTE_DEVINFO;

#define STUB_UPTK_VERSION "9.9.9"
#define LISTENING_PORT 46000
#define MSG_RESPONSE 1
#define MSG_NOTIFY 2

/* capability bits (the wrapper's CapabilityType / _DeviceCapabilities numbers) */
#define CAP_CALL_RX_AUDIO 0
#define CAP_CALL_TX_AUDIO 2
#define CAP_DIAGNOSTIC_SERVER 14
#define CAP_CONFIG_SOURCE 31
#define CAP_CONFIG_RECEIVER 33
#define CAP_DATETIMESYNC_SERVICE 43
#define CAP_DEVICE_LOCKED 57
#define CAP_WORKING_IN_SERVER_MODE 69
#define CAP_AUTOTEST_FAILURE 70
#define CAP_CONFIG_MENU_ACCESSIBLE 82
#define CAP_EXTCAP_RST_ALL 106
#define CAP_EXTCAP_CONFIG_CLEAR 107
#define CAP_EXTCAP_FACT_RESET 108
#define CAP_DATETIMESYNC_SOURCE 56

/* ---------- state ---------- */
typedef struct {
    char version[32];
    char password[128];
    long timestamp;
    long systemid;
    char rest[1024];                            /* the other lines, kept as they are */
} config_t;

typedef struct {
    const char *model, *name, *ip, *mac;
    char fw[16];                                /* firmware version: a firmware update changes it */
    int devType;
    u8 caps[32];
    int alive;
    config_t cfg;                               /* timestamp 0 = not configured */
    long keysTs;
    long bootTime;                              /* uptime counts from here; a reboot resets it */
    const char *failure;                        /* autotest failure description, NULL = passed */
    long upsOnBattery;                          /* 1060.1: since when on battery, 0 = on mains */
    char topo[6][16];                           /* its topologic code: site, block, stair, floor, apt, device */
    int inMap;                                  /* named by the loaded map */
} device_t;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
/* one callback per standard-interface user in the process (a test process hosts several programs) */
#define MAX_CB 4
static pfnStdIntReceiveData g_cbs[MAX_CB];
static int g_next_id = 1;
#define MAX_DEV 64
static device_t g_devs[MAX_DEV];
static int g_ndev;
#define NDEV g_ndev
static char g_names[MAX_DEV][3][24];            /* name, ip, mac of the added devices */
/* The map: the site as the discovery finds it, or the devices of a loaded map (the site's ones answer,
 * the others are kept as the map describes them); plus the devices AddRemoteDeviceDescriptor gave it. */
static device_t g_kept[MAX_DEV];                /* the map's devices the site lacks, and the added ones */
static char g_kept_s[MAX_DEV][4][64];           /* their model, name, ip, mac */
static int g_nkept, g_map_loaded, g_map_erased; /* erased: the map file stays empty until the next discovery */
static int g_site_ready;
static char g_owner_key[128], g_installer_key[128];
#define DEFAULT_OWNER_KEY "Admin123456"

static u8 g_local_caps[32];
static long g_local_keysTs;
static config_t g_local_cfg;                    /* timestamp 0 = none loaded */
static int g_server_status;                     /* UPTKServerStatus: 0 SERVERLESS, 2 WITH_SERVER */
static char g_local_mac[64] = "02:00:00:00:00:01";
static char g_local_ip[64] = "127.0.0.1";
static int g_local_devtype;                     /* McastDevType the PC provisioned as */
static char g_local_topo[6][16] = { "0", "0", "0", "0", "0", "0" };
static long g_clock_offset;                     /* site clock minus PC clock, s (env UPTK_STUB_CLOCK_OFFSET) */
static int g_status_registered;                 /* a client asked for SystemStatusNotify */
static char g_keys_path[1024], g_maps_path[1024];  /* the PC's key file and device map (SetSecurityDataPath, SetUPTKMapsFilePath) */
static void notify_status(const char *mac);
static void notify_descriptor(const device_t *d, int isnew);
void fup_reset(void);                           /* uptk_update.c */
const char *fup_command(const char *sub, char **p, int np);
static int env_on(const char *name) { const char *v = getenv(name); return v && *v && strcmp(v, "0"); }

static void cap_set(u8 *caps, int id, int on)
{
    if (id < 0 || id >= 256) return;
    if (on) caps[id / 8] |= (u8)(1u << (id % 8)); else caps[id / 8] &= (u8)~(1u << (id % 8));
}
static int cap_get(const u8 *caps, int id) { return id >= 0 && id < 256 && (caps[id / 8] >> (id % 8)) & 1; }

static void site_init(void)                     /* called with g_lock held */
{
    static const config_t site_cfg = { "3.1.0", "admin", 1700000000, 1690000000 };
    if (g_site_ready) return;
    g_site_ready = 1;
    device_t d0 = { "1717.21", "Entrance panel", "127.0.0.11", "02:00:00:00:00:11", "2.4.1", 0 };
    device_t d1 = { "1760.10", "Apartment 1", "127.0.0.12", "02:00:00:00:00:12", "2.4.1", 1 };
    device_t d2 = { "1060.84", "Decoder", "127.0.0.13", "02:00:00:00:00:13", "1.8.0", 10 };
    device_t ps = { "1060.1", "Power supply", "127.0.0.14", "02:00:00:00:00:14", "1.2.0", 10 };
    int virgin = env_on("UPTK_STUB_VIRGIN");
    memset(g_devs, 0, sizeof g_devs);
    g_devs[0] = d0; g_devs[1] = d1; g_devs[2] = d2;
    g_ndev = 3;
    if (env_on("UPTK_STUB_UPS")) {
        g_devs[g_ndev++] = ps;
        if (!strcmp(getenv("UPTK_STUB_UPS"), "battery")) g_devs[3].upsOnBattery = (long)time(NULL);
    }
    int want = getenv("UPTK_STUB_DEVICES") ? atoi(getenv("UPTK_STUB_DEVICES")) : 0;
    for (; g_ndev < want && g_ndev < MAX_DEV; g_ndev++) {       /* more apartment stations */
        char (*n)[24] = g_names[g_ndev];
        snprintf(n[0], 24, "Apartment %d", g_ndev - 1);
        snprintf(n[1], 24, "127.0.0.%d", 11 + g_ndev);
        snprintf(n[2], 24, "02:00:00:00:00:%02d", (11 + g_ndev) % 100);
        device_t d = { "1760.10", n[0], n[1], n[2], "2.4.1", 1 };
        g_devs[g_ndev] = d;
        cap_set(g_devs[g_ndev].caps, CAP_CONFIG_RECEIVER, 1);
    }
    for (int i = 0; i < NDEV; i++) {
        g_devs[i].alive = 1;
        g_devs[i].bootTime = (long)time(NULL);
        for (int t = 0; t < 6; t++) strcpy(g_devs[i].topo[t], "0");
        if (!virgin) {
            g_devs[i].cfg = site_cfg;
            g_devs[i].keysTs = 1695000000;
        }
        cap_set(g_devs[i].caps, CAP_CALL_RX_AUDIO, 1);
        cap_set(g_devs[i].caps, CAP_DIAGNOSTIC_SERVER, 1);
        cap_set(g_devs[i].caps, CAP_CONFIG_MENU_ACCESSIBLE, 1);
    }
    cap_set(g_devs[0].caps, CAP_CALL_TX_AUDIO, 1);
    cap_set(g_devs[0].caps, CAP_CONFIG_SOURCE, 1);          /* the panel distributes the configuration */
    cap_set(g_devs[0].caps, CAP_DATETIMESYNC_SERVICE, 1);
    cap_set(g_devs[1].caps, CAP_CONFIG_RECEIVER, 1);
    if (env_on("UPTK_STUB_SERVER_MODE")) cap_set(g_devs[2].caps, CAP_WORKING_IN_SERVER_MODE, 1);
    if (env_on("UPTK_STUB_AUTOTEST_FAILURE")) {
        g_devs[0].failure = "Camera module not responding";
        cap_set(g_devs[0].caps, CAP_AUTOTEST_FAILURE, 1);
    }
    snprintf(g_owner_key, sizeof g_owner_key, "%s", DEFAULT_OWNER_KEY);
    snprintf(g_installer_key, sizeof g_installer_key, "%s", virgin ? "" : site_cfg.password);
    g_clock_offset = getenv("UPTK_STUB_CLOCK_OFFSET") ? atol(getenv("UPTK_STUB_CLOCK_OFFSET")) : 0;
}

API void StubResetSite(void)
{
    pthread_mutex_lock(&g_lock);
    g_site_ready = 0;
    g_server_status = 0;
    g_nkept = g_map_loaded = g_map_erased = 0;
    site_init();
    notify_status(NULL);
    pthread_mutex_unlock(&g_lock);
    fup_reset();
}

API void StubSetClockOffset(long seconds)       /* tests: the site's clock off the PC's, as UPTK_STUB_CLOCK_OFFSET does at start */
{
    pthread_mutex_lock(&g_lock);
    g_clock_offset = seconds;
    pthread_mutex_unlock(&g_lock);
}

static device_t *find_dev(const char *mac, const char *ip)
{
    for (int i = 0; i < NDEV; i++)
        if ((mac && mac[0] && strcasecmp(g_devs[i].mac, mac) == 0) || (ip && ip[0] && strcmp(g_devs[i].ip, ip) == 0))
            return &g_devs[i];
    return NULL;
}

static char *dup_s(const char *s) { return strdup(s ? s : ""); }

/* ---------- configuration files ---------- */
static int config_read(const char *path, config_t *c)      /* 0 ok, -4 missing or damaged */
{
    FILE *f = path ? fopen(path, "r") : NULL;
    char line[512];
    int header = 0;
    if (!f) return -4;
    memset(c, 0, sizeof *c);
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (!header) { header = strcmp(line, "NORVIDOR_CONFIGURATION") == 0; if (!header) break; continue; }
        if (!strncmp(line, "version=", 8)) snprintf(c->version, sizeof c->version, "%s", line + 8);
        else if (!strncmp(line, "password=", 9)) snprintf(c->password, sizeof c->password, "%s", line + 9);
        else if (!strncmp(line, "timestamp=", 10)) c->timestamp = atol(line + 10);
        else if (!strncmp(line, "systemid=", 9)) c->systemid = atol(line + 9);
        else if (strlen(c->rest) + strlen(line) + 2 < sizeof c->rest) strcat(strcat(c->rest, line), "\n");
    }
    fclose(f);
    return header && c->version[0] ? 0 : -4;
}

static int config_write(const char *path, const config_t *c)
{
    FILE *f = path ? fopen(path, "w") : NULL;
    if (!f) return -1;
    fprintf(f, "NORVIDOR_CONFIGURATION\nversion=%s\npassword=%s\ntimestamp=%ld\nsystemid=%ld\n%s",
            c->version, c->password, c->timestamp, c->systemid, c->rest);
    fclose(f);
    return 0;
}

/* ---------- asynchronous delivery through the standard-interface callback ---------- */
/* One thread delivers the notifications in the order of their delivery time (those due at the same time
 * in the order posted). It ends once nothing has been pending for a while (NOTE_IDLE_MS): a foreign thread
 * left attached to Mono in native code stops Environment.Exit, which waits for it to reach managed code;
 * the next notification starts it again. */
#define NOTE_IDLE_MS 2000
typedef struct note { int type, id; long long due; char *s[6]; void (*fill)(struct note *); struct note *next; } note_t;
static pthread_mutex_t g_qlock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_qcond;
static pthread_once_t g_qonce = PTHREAD_ONCE_INIT;
static note_t *g_queue;                         /* sorted by due */
static int g_qthread;                           /* the delivery thread runs */

static long long now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000LL + t.tv_nsec / 1000000;
}
static void *note_thread(void *unused)
{
    for (;;) {
        long long idle = now_ms() + NOTE_IDLE_MS;
        pthread_mutex_lock(&g_qlock);
        while (!g_queue || g_queue->due > now_ms()) {
            long long until = g_queue ? g_queue->due : idle;
            struct timespec t = { until / 1000, until % 1000 * 1000000 };
            if (!g_queue && now_ms() >= idle) { g_qthread = 0; pthread_mutex_unlock(&g_qlock); return NULL; }
            pthread_cond_timedwait(&g_qcond, &g_qlock, &t);
        }
        note_t *n = g_queue;
        g_queue = n->next;
        pthread_mutex_unlock(&g_qlock);
        if (n->fill) n->fill(n);                /* what is computed when the answer is posted */
        pthread_mutex_lock(&g_lock);
        pfnStdIntReceiveData cbs[MAX_CB];
        memcpy(cbs, g_cbs, sizeof cbs);
        pthread_mutex_unlock(&g_lock);
        for (int i = 0; i < MAX_CB; i++)
            if (cbs[i])
                cbs[i](n->type, n->id, n->s[0], n->s[1], n->s[2], n->s[3], n->s[4], (int)strlen(n->s[4]), "", n->s[5], "", "");
        for (int i = 0; i < 6; i++) free(n->s[i]);
        free(n);
    }
    return NULL;
}
static void note_start(void)
{
    pthread_condattr_t a;
    pthread_condattr_init(&a);
    pthread_condattr_setclock(&a, CLOCK_MONOTONIC);
    pthread_cond_init(&g_qcond, &a);
}
static void post_fill(int type, int id, const char *comp, const char *cmd, const char *sub,
                      const char *par, const char *data, const char *resp, int delay_ms, void (*fill)(note_t *))
{
    note_t *n = calloc(1, sizeof *n), **at;
    const char *v[6] = { comp, cmd, sub, par, data, resp };
    n->type = type; n->id = id; n->due = now_ms() + delay_ms; n->fill = fill;
    for (int i = 0; i < 6; i++) n->s[i] = dup_s(v[i]);
    pthread_once(&g_qonce, note_start);
    pthread_mutex_lock(&g_qlock);
    for (at = &g_queue; *at && (*at)->due <= n->due; at = &(*at)->next) ;
    n->next = *at;
    *at = n;
    pthread_t t;
    if (!g_qthread && pthread_create(&t, NULL, note_thread, NULL) == 0) { g_qthread = 1; pthread_detach(t); }
    pthread_cond_signal(&g_qcond);
    pthread_mutex_unlock(&g_qlock);
}
static void post(int type, int id, const char *comp, const char *cmd, const char *sub,
                 const char *par, const char *data, const char *resp, int delay_ms)
{
    post_fill(type, id, comp, cmd, sub, par, data, resp, delay_ms, NULL);
}

/* ---------- descriptors ---------- */
static void caps_hex(const u8 *bits, char *out) { for (int i = 0; i < 32; i++) sprintf(out + 2 * i, "%02X", bits[i]); }

static void append_desc(char **buf, size_t *cap, size_t *len, const char *model, const char *name,
                        const char *ip, const char *mac, const char *fw, int devType, const u8 *bits,
                        long cfgTs, long systemid, long keysTs, int alive, const char (*topo)[16])
{
    char hex[65], item[2048];
    caps_hex(bits, hex);
    int n = snprintf(item, sizeof item,
        "<descriptor><model>%s</model><localMac>%s</localMac><name>%s</name>"
        "<description>%s</description><ipAddr>%s</ipAddr><macAddr>%s</macAddr>"
        "<listeningPort>%d</listeningPort><devType>%d</devType><subType>0</subType>"
        "<osType>Linux</osType><version>%s</version><uptkVersion>%s</uptkVersion>"
        "<capabilities>%s</capabilities><site>%s</site><block>%s</block><stair>%s</stair>"
        "<floor>%s</floor><apt>%s</apt><dev>%s</dev><stringData>{\"systemid\":\"%ld\"}</stringData>"
        "<configTimestamp>%ld</configTimestamp><timestamp>%ld</timestamp>"
        "<keysTs>%ld</keysTs><count>%d</count><interval>60</interval><multiple>1</multiple>"
        "</descriptor>",
        model, g_local_mac, name, name, ip, mac, LISTENING_PORT, devType, fw, STUB_UPTK_VERSION, hex,
        topo[0], topo[1], topo[2], topo[3], topo[4], topo[5],
        systemid, cfgTs, (long)time(NULL), keysTs, alive ? 1 : -2);
    if (*len + (size_t)n + 1 > *cap) { *cap = (*len + (size_t)n + 1) * 2; *buf = realloc(*buf, *cap); }
    memcpy(*buf + *len, item, (size_t)n + 1);
    *len += (size_t)n;
}

static device_t *kept_device(const char *mac, int add)     /* called with g_lock held: the kept device with that mac (add: a new one when none) */
{
    int i = 0;
    while (i < g_nkept && strcasecmp(g_kept[i].mac, mac)) i++;
    if (i == g_nkept && (!add || i == MAX_DEV)) return NULL;
    if (i == g_nkept) {
        char (*s)[64] = g_kept_s[g_nkept++];
        memset(&g_kept[i], 0, sizeof g_kept[i]);
        snprintf(s[3], sizeof s[3], "%s", mac);
        g_kept[i].model = s[0]; g_kept[i].name = s[1]; g_kept[i].ip = s[2]; g_kept[i].mac = s[3];
        for (int t = 0; t < 6; t++) strcpy(g_kept[i].topo[t], "0");
    }
    return &g_kept[i];
}

static int site_listed(const device_t *d)       /* called with g_lock held: a site device the map lists (no kept device in its place) */
{
    return !g_map_erased && (!g_map_loaded || d->inMap) && !kept_device(d->mac, 0);
}

static void kept_alive(device_t *d)             /* a kept device is alive if the site has a device at its address */
{
    device_t *s = find_dev(d->mac, d->ip);
    d->alive = s && s->alive;
}

static char *site_descriptors(int *count)       /* called with g_lock held: the map's devices */
{
    size_t cap = 8192, len = 0;
    char *b = malloc(cap);
    len = (size_t)sprintf(b, "<descriptors>");
    *count = 0;
    for (int i = 0; i < NDEV + g_nkept; i++) {
        device_t *d = i < NDEV ? &g_devs[i] : &g_kept[i - NDEV];
        if (i < NDEV && !site_listed(d)) continue;
        if (i >= NDEV) kept_alive(d);
        append_desc(&b, &cap, &len, d->model, d->name, d->ip, d->mac, d->fw, d->devType, d->caps, d->cfg.timestamp,
                    d->cfg.systemid, d->keysTs, d->alive, d->topo);
        ++*count;
    }
    if (len + 16 > cap) b = realloc(b, cap = len + 16);
    strcpy(b + len, "</descriptors>");
    return b;
}

static void maps_write(void)                    /* called with g_lock held: the device map, as EnumDevicesOnBuffer gives it (empty: no device) */
{
    FILE *f = g_maps_path[0] ? fopen(g_maps_path, "w") : NULL;
    int n;
    if (!f) return;
    char *b = site_descriptors(&n);
    if (n) fputs(b, f);
    fclose(f);
    free(b);
}

API int EnumDevicesOnBuffer(const LOCATEDEVICES *loc, char **buffer, const char *localMac)
{
    int n;
    pthread_mutex_lock(&g_lock);
    site_init();
    g_map_erased = 0;
    *buffer = site_descriptors(&n);
    maps_write();
    pthread_mutex_unlock(&g_lock);
    return n;
}

API int GetLocalDeviceDescriptorOnBuffer(char **buffer, const char *localMac)
{
    size_t cap = 4096, len = 0;
    char *b = malloc(cap);
    len = (size_t)sprintf(b, "<descriptors>");
    pthread_mutex_lock(&g_lock);
    site_init();
    append_desc(&b, &cap, &len, "PC", "Installer tool", g_local_ip, g_local_mac, STUB_UPTK_VERSION, 28,
                g_local_caps, g_local_cfg.timestamp, g_local_cfg.systemid, g_local_keysTs, 1, g_local_topo);
    pthread_mutex_unlock(&g_lock);
    if (len + 16 > cap) b = realloc(b, cap = len + 16);
    strcpy(b + len, "</descriptors>");
    *buffer = b;
    return 1;
}

API int GetSubtypeFromTypeVersionModel(int type, const char *version, const char *model) { return 0; }

API int IsDeviceInConfiguration(const char *mac)
{   /* 0 = the device holds the configuration the PC has loaded, -1 = not */
    pthread_mutex_lock(&g_lock);
    site_init();
    device_t *d = find_dev(mac, NULL);
    int in = d && g_local_cfg.timestamp > 0 && d->cfg.systemid == g_local_cfg.systemid;
    pthread_mutex_unlock(&g_lock);
    return in ? 0 : -1;
}

API int AddRemoteDeviceDescriptor(const char *localMac, const REMOTE_DEVINFO *d)
{   /* the map keeps the descriptor given (in the place of a device with its mac) */
    if (!d || !d->mac || !d->mac[0]) return -1;
    pthread_mutex_lock(&g_lock);
    site_init();
    device_t *m = find_dev(d->mac, NULL);      /* new: the map lists no device with its mac */
    int isnew = !kept_device(d->mac, 0) && !(m && site_listed(m));
    device_t *k = kept_device(d->mac, 1);
    if (k) {
        char (*s)[64] = g_kept_s[k - g_kept];
        snprintf(s[0], sizeof s[0], "%s", d->model ? d->model : "");
        snprintf(s[1], sizeof s[1], "%s", d->name ? d->name : "");
        snprintf(s[2], sizeof s[2], "%s", d->ip ? d->ip : "");
        snprintf(k->fw, sizeof k->fw, "%s", d->version ? d->version : "");
        k->devType = d->devType;
        kept_alive(k);
        maps_write();
        notify_descriptor(k, isnew);
    }
    pthread_mutex_unlock(&g_lock);
    return k ? 0 : -1;
}

/* ---------- start-up, discovery, provisioning ---------- */
API int InitStandardInterface(pfnStdIntReceiveData cb)
{
    pthread_mutex_lock(&g_lock);
    int i, free_slot = -1;
    for (i = 0; i < MAX_CB && g_cbs[i] != cb; i++)
        if (!g_cbs[i] && free_slot < 0) free_slot = i;
    if (i == MAX_CB && free_slot >= 0) g_cbs[free_slot] = cb;
    site_init();
    pthread_mutex_unlock(&g_lock);
    return 0;
}
API void CloseStandardInterface(pfnStdIntReceiveData cb)
{
    pthread_mutex_lock(&g_lock);
    for (int i = 0; i < MAX_CB; i++) if (g_cbs[i] == cb) g_cbs[i] = NULL;
    pthread_mutex_unlock(&g_lock);
}
API int InitUptk(void) { return 0; }
API int ShutdownUPTK(void)
{   /* the callbacks stay registered: UPTKManager starts again after a shutdown without calling
       InitStandardInterface a second time */
    return 0;
}
API int InitLocalLogs(const char *path) { return 0; }
API int EnableLocalLog(const char *tag) { return 0; }
API int SubscribeStandardInterfaceNotification(const char *component) { return 0; }

static int server_notice_param(char *par, size_t size, int with_kind)
{
    device_t *d = &g_devs[0];
    int locked = cap_get(d->caps, CAP_DEVICE_LOCKED);
    return snprintf(par, size, with_kind ? "%s|%s|%s|server" : "%s|%s|%s", d->mac, d->ip, locked ? "locked" : "unlocked");
}

API int StartServerDiscovery(const char *mac)
{   /* EndOfDiscovery: parameter "mac|ip|locked|unlocked", sData = UPTKServerStatus number */
    char par[160], status[16];
    pthread_mutex_lock(&g_lock);
    site_init();
    server_notice_param(par, sizeof par, 0);
    snprintf(status, sizeof status, "%d", g_server_status);
    g_map_erased = 0;
    maps_write();
    pthread_mutex_unlock(&g_lock);
    /* the manager subscribes to the topic only after this call returns */
    post(MSG_NOTIFY, 0, "UPTK_HANDLER_STD_INT", "EndOfDiscovery", "", par, status, "", 300);
    return 0;
}

API int ConnectToRemoteSystem(const char *localMac, const char *proxyIP, const char *pwd, int64_t systemID)
{   /* the proxy must be a device of the site holding that system id, and pwd the site's installer key */
    char par[160];
    pthread_mutex_lock(&g_lock);
    site_init();
    device_t *d = find_dev(NULL, proxyIP);
    int known = d != NULL && d->alive, ok = known && d->cfg.systemid == systemID && g_installer_key[0] && !strcmp(pwd ? pwd : "", g_installer_key);
    server_notice_param(par, sizeof par, 1);
    pthread_mutex_unlock(&g_lock);
    if (ok) post(MSG_NOTIFY, 0, "UPTK_HANDLER_STD_INT", "ConnectedToRemoteSystem", "", par, "", "", 300);
    else if (known) post(MSG_NOTIFY, 0, "UPTK_HANDLER_STD_INT", "RemoteAccessUnauthorized", "", "", "", "", 300);
    else post(MSG_NOTIFY, 0, "UPTK_HANDLER_STD_INT", "RemoteSystemUnavailable", "", "", "", "", 300);
    return 0;
}

/* The PC's key file, in this stand-in's form:
 *     UPTK_STUB_KEYS
 *     owner=<owner key>
 *     installer=<installer key>
 *     timestamp=<keys time> */
static void keys_write(void)                    /* called with g_lock held, once the site's keys are handed over */
{
    FILE *f = g_keys_path[0] ? fopen(g_keys_path, "w") : NULL;
    if (!f) return;
    fprintf(f, "UPTK_STUB_KEYS\nowner=%s\ninstaller=%s\ntimestamp=%ld\n", g_owner_key, g_installer_key, g_local_keysTs);
    fclose(f);
}

API int StartOfflineMode(const char *keys, const char *uptk, const char *lastMac, const char *online)
{   /* the keys of the key file (-1 when it is missing or holds none): the site answers with them */
    FILE *f = keys ? fopen(keys, "r") : NULL;
    char line[512], owner[128] = "", installer[128] = "";
    long ts = 0;
    int header = 0;
    if (!f) return -1;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (!header) { header = strcmp(line, "UPTK_STUB_KEYS") == 0; if (!header) break; continue; }
        if (!strncmp(line, "owner=", 6)) snprintf(owner, sizeof owner, "%s", line + 6);
        else if (!strncmp(line, "installer=", 10)) snprintf(installer, sizeof installer, "%s", line + 10);
        else if (!strncmp(line, "timestamp=", 10)) ts = atol(line + 10);
    }
    fclose(f);
    if (!header || !owner[0] || ts <= 0) return -1;
    pthread_mutex_lock(&g_lock);
    site_init();
    snprintf(g_owner_key, sizeof g_owner_key, "%s", owner);
    snprintf(g_installer_key, sizeof g_installer_key, "%s", installer);
    g_local_keysTs = ts;
    snprintf(g_keys_path, sizeof g_keys_path, "%s", keys);
    pthread_mutex_unlock(&g_lock);
    return 0;
}

API int StartProvisioning(const char *path, const char *ip, const char *mac, const char *name,
                          const char *descr, const char *ver, int devType)
{
    pthread_mutex_lock(&g_lock);
    if (mac && mac[0]) snprintf(g_local_mac, sizeof g_local_mac, "%s", mac);
    if (ip && ip[0]) snprintf(g_local_ip, sizeof g_local_ip, "%s", ip);
    g_local_devtype = devType;
    pthread_mutex_unlock(&g_lock);
    return 0;
}
API void SetUPTKMapsFilePath(const char *path, const char *mac)
{
    pthread_mutex_lock(&g_lock);
    snprintf(g_maps_path, sizeof g_maps_path, "%s", path ? path : "");
    pthread_mutex_unlock(&g_lock);
}
API void SetSecurityDataPath(const char *path, const char *mac, const char *prev)
{
    pthread_mutex_lock(&g_lock);
    snprintf(g_keys_path, sizeof g_keys_path, "%s", path ? path : "");
    pthread_mutex_unlock(&g_lock);
}
API int SetConfDataPathAndInterface(const char *path, const char *mac) { return 0; }
static void map_forget(void)                    /* called with g_lock held: the map forgets the devices a loaded map or an add gave it */
{
    g_nkept = g_map_loaded = 0;
    for (int i = 0; i < NDEV; i++) g_devs[i].inMap = 0;
}
static void xml_text(const char *from, const char *end, const char *tag, char *out, size_t size)
{   /* the text of <tag> between from and end ("" when none) */
    char open[32];
    snprintf(open, sizeof open, "<%s>", tag);
    const char *t = strstr(from, open);
    out[0] = 0;
    if (t && t < end) snprintf(out, size, "%.*s", (int)strcspn(t + strlen(open), "<"), t + strlen(open));
}
API void EraseDevicesMaps(const char *mac)
{   /* the map is empty (and so its file) until the next discovery */
    pthread_mutex_lock(&g_lock);
    map_forget();
    g_map_erased = 1;
    maps_write();
    pthread_mutex_unlock(&g_lock);
}
API u8 RequestUPTKMapsToServer(const char *mac)
{   /* only a server has the maps: the site's devices are serverless (none is of type SERVER) */
    return 0;
}
API int LoadMapsFromBuffer(const u8 *data, int size, const char *mac)
{   /* maps in this stand-in's form (the <descriptors> of EnumDevicesOnBuffer): the map becomes their devices
     * (the site's answer, the others are kept as described); the number of devices, -1 for anything else */
    static const char *topo_tags[6] = { "site", "block", "stair", "floor", "apt", "dev" };
    char *b = data && size > 0 ? strndup((const char *)data, (size_t)size) : NULL;
    int n = -1;
    if (b && strstr(b, "<descriptors>")) {
        n = 0;
        pthread_mutex_lock(&g_lock);
        site_init();
        map_forget();
        g_map_loaded = 1;
        g_map_erased = 0;
        for (char *m = strstr(b, "<descriptor>"), *end; m && (end = strstr(m, "</descriptor>")); m = strstr(end, "<descriptor>")) {
            char mac_s[32], type[16];
            device_t *d, *k = NULL;
            xml_text(m, end, "macAddr", mac_s, sizeof mac_s);
            if ((d = find_dev(mac_s, NULL))) d->inMap = 1;
            else if (mac_s[0] && (k = kept_device(mac_s, 1))) {
                char (*s)[64] = g_kept_s[k - g_kept];
                xml_text(m, end, "model", s[0], sizeof s[0]);
                xml_text(m, end, "name", s[1], sizeof s[1]);
                xml_text(m, end, "ipAddr", s[2], sizeof s[2]);
                xml_text(m, end, "version", k->fw, sizeof k->fw);
                xml_text(m, end, "devType", type, sizeof type);
                k->devType = atoi(type);
                for (int t = 0; t < 6; t++) xml_text(m, end, topo_tags[t], k->topo[t], sizeof k->topo[t]);
            }
            n += d || k;
        }
        maps_write();
        pthread_mutex_unlock(&g_lock);
    }
    free(b);
    return n;
}

/* ---------- capabilities ---------- */
static void reset_devices(const char *mac, int keys_too)   /* called with g_lock held */
{
    for (int i = 0; i < NDEV; i++) {
        if (mac && strcasecmp(g_devs[i].mac, mac) != 0) continue;
        memset(&g_devs[i].cfg, 0, sizeof g_devs[i].cfg);
        if (keys_too) g_devs[i].keysTs = 0;
    }
    if (!mac && keys_too) {                     /* no device keeps the site's keys */
        snprintf(g_owner_key, sizeof g_owner_key, "%s", DEFAULT_OWNER_KEY);
        g_installer_key[0] = 0;
    }
    notify_status(mac);
}

static void factory_reset(const char *mac)      /* called with g_lock held; mac NULL = every device */
{   /* the device restarts unlocked, without configuration and keys */
    for (int i = 0; i < NDEV; i++) {
        if (!g_devs[i].alive || (mac && strcasecmp(g_devs[i].mac, mac) != 0)) continue;
        g_devs[i].bootTime = (long)time(NULL);
        cap_set(g_devs[i].caps, CAP_DEVICE_LOCKED, 0);
    }
    reset_devices(mac, 1);
}

API int SetLocalCap(int id, BOOL32 val, const char *localMac)
{
    if (id < 0 || id >= 256) return -1;
    pthread_mutex_lock(&g_lock);
    cap_set(g_local_caps, id, val);
    /* the reset requests act on every device at once */
    if (val && id == CAP_EXTCAP_FACT_RESET) factory_reset(NULL);
    else if (val && id == CAP_EXTCAP_RST_ALL) reset_devices(NULL, 1);
    else if (val && id == CAP_EXTCAP_CONFIG_CLEAR) reset_devices(NULL, 0);
    pthread_mutex_unlock(&g_lock);
    return 0;
}
API int SetLocalCapEx(int id, BOOL32 val, const char *localMac, char **holderIP, char **holderMAC, char **holderModel)
{   /* 4 = another device holds the capability */
    int held = -1;
    pthread_mutex_lock(&g_lock);
    for (int i = 0; i < NDEV && val; i++) if (cap_get(g_devs[i].caps, id)) { held = i; break; }
    *holderIP = dup_s(held >= 0 ? g_devs[held].ip : "");
    *holderMAC = dup_s(held >= 0 ? g_devs[held].mac : "");
    *holderModel = dup_s(held >= 0 ? g_devs[held].model : "");
    pthread_mutex_unlock(&g_lock);
    return held >= 0 ? 4 : SetLocalCap(id, val, localMac);
}

/* ---------- configuration and keys ---------- */
API int GetConfigTimeStamp(void)
{
    pthread_mutex_lock(&g_lock); long ts = g_local_cfg.timestamp; pthread_mutex_unlock(&g_lock);
    return ts > 0 ? (int)ts : -1;
}
API int GetConfigCreationTimeStamp(void)
{
    pthread_mutex_lock(&g_lock); long id = g_local_cfg.timestamp > 0 ? g_local_cfg.systemid : 0; pthread_mutex_unlock(&g_lock);
    return (int)id;
}
API u8 getUPTKVersion(char **version) { *version = dup_s(STUB_UPTK_VERSION); return 1; }

API int CheckNorviDorVersion(const char *file, const char *pwd, char **result, const char *work)
{   /* 0 and the format version; -1 wrong password; -4 missing or damaged */
    config_t c;
    int r = config_read(file, &c);
    if (r == 0 && strcmp(c.password, pwd ? pwd : "") != 0) r = -1;
    *result = dup_s(r == 0 ? c.version : "");
    return r;
}

API int SetConfDataFromFile(const char *path, const char *pwd, BOOL32 bypassTs)
{   /* 0 ok; -1 wrong password; -3 older than the loaded one (unless bypassed); -4 damaged */
    config_t c;
    int r = config_read(path, &c);
    if (r) return r;
    if (strcmp(c.password, pwd ? pwd : "") != 0) return -1;
    pthread_mutex_lock(&g_lock);
    if (!bypassTs && g_local_cfg.timestamp > c.timestamp) r = -3;
    else { g_local_cfg = c; notify_status(NULL); }   /* which devices are in the configuration changes */
    pthread_mutex_unlock(&g_lock);
    return r;
}

static int remote_config(const char *ip, const char *mac, const char *file, int set)
{   /* -1 not configured or no answer, -2 could not write the file */
    config_t c;
    pthread_mutex_lock(&g_lock);
    site_init();
    device_t *d = find_dev(mac, ip);
    int r = (d && d->alive && d->cfg.timestamp > 0) ? 0 : -1;
    if (r == 0) { c = d->cfg; if (set) { g_local_cfg = c; notify_status(NULL); } }
    pthread_mutex_unlock(&g_lock);
    if (r == 0 && file && file[0] && config_write(file, &c) < 0) r = -2;
    return r;
}
API int GetRemoteConfiguration(const char *lm, const char *ip, const char *mac, int tmo, const char *file)
{
    return remote_config(ip, mac, file, 0);
}
API int GetAndSetRemoteConfiguration(const char *lm, const char *ip, const char *mac, int tmo, const char *file)
{
    return remote_config(ip, mac, file, 1);
}

API int GetRemoteKeys(const char *lm, const char *ip, const char *mac, int tmo, const char *pwd)
{   /* -1 no answer (also to another owner key than the site's); -3 the device distributes no keys */
    pthread_mutex_lock(&g_lock);
    site_init();
    device_t *d = find_dev(mac, ip);
    int r = !d || !d->alive || strcmp(pwd ? pwd : "", g_owner_key) ? -1 : d->keysTs <= 0 ? -3 : 0;
    if (r == 0) { g_local_keysTs = d->keysTs; keys_write(); }
    pthread_mutex_unlock(&g_lock);
    return r;
}

static void distribute_keys(void)               /* called with g_lock held */
{
    long now = (long)time(NULL);
    g_local_keysTs = now;
    for (int i = 0; i < NDEV; i++) if (g_devs[i].alive) g_devs[i].keysTs = now;
    keys_write();
}
static int is_owner(const char *key) { return !strcmp(key ? key : "", g_owner_key); }   /* called with g_lock held */
static void set_key(char *dst, const char *key) { snprintf(dst, sizeof g_owner_key, "%s", key ? key : ""); }
API int SetAndDistributeOwnerKey(const char *lm, const char *oldOwner, const char *newOwner)
{   /* -1 the old owner key is not the site's; a new owner key other than the default one locks the
     * devices, the default one unlocks them */
    pthread_mutex_lock(&g_lock);
    int r = is_owner(oldOwner) ? 0 : -1;
    if (r == 0) {
        set_key(g_owner_key, newOwner);
        distribute_keys();
        for (int i = 0; i < NDEV; i++)
            if (g_devs[i].alive) cap_set(g_devs[i].caps, CAP_DEVICE_LOCKED, strcmp(g_owner_key, DEFAULT_OWNER_KEY) != 0);
        notify_status(NULL);
    }
    pthread_mutex_unlock(&g_lock);
    return r;
}
API int SetAndDistributeInstallerKey(const char *lm, const char *owner, const char *installer)
{   /* -1 the owner key is not the site's */
    pthread_mutex_lock(&g_lock);
    int r = is_owner(owner) ? 0 : -1;
    if (r == 0) { set_key(g_installer_key, installer); distribute_keys(); notify_status(NULL); }
    pthread_mutex_unlock(&g_lock);
    return r;
}
API int SetAndDistributeNewInstallerKeyAndConf(const char *lm, const char *adm, const char *inst, BOOL32 upd, const char *file)
{   /* the file is the configuration to distribute with the new keys; -1 the owner key is not the site's */
    config_t c;
    int r = config_read(file, &c);
    if (r) return r;
    pthread_mutex_lock(&g_lock);
    if (!is_owner(adm)) { pthread_mutex_unlock(&g_lock); return -1; }
    set_key(g_installer_key, inst);
    distribute_keys();
    g_local_cfg = c;
    for (int i = 0; i < NDEV; i++) if (g_devs[i].alive) g_devs[i].cfg = c;
    notify_status(NULL);
    pthread_mutex_unlock(&g_lock);
    return 0;
}
API int ResetAllRemoteKeysAndConf(void)
{
    pthread_mutex_lock(&g_lock); reset_devices(NULL, 1); pthread_mutex_unlock(&g_lock);
    return 0;
}
API int ResetSingleRemoteKeysAndConf(const char *mac)
{
    pthread_mutex_lock(&g_lock);
    int r = find_dev(mac, NULL) ? 0 : -1;
    if (r == 0) reset_devices(mac, 1);
    pthread_mutex_unlock(&g_lock);
    return r;
}

API int WriteToDeviceTAG(const u8 *data, int size, const char *mac, const char *tags, const char *ip,
                         BOOL32 enc, const char *localMac, BOOL32 compat)
{   /* the tags the devices play: "&%FACTORY_RESET%$" FACTORY_RESET to one device, "&$NORVIDOR_CMD$%"
     * lock_/unlock_norvidor_access (the configuration menu of the VDP devices) to MULTI_MAC = all.
     * Returns the bytes written, -1 when no device takes the message. */
    char msg[64];
    snprintf(msg, sizeof msg, "%.*s", data && size > 0 ? size : 0, data ? (const char *)data : "");
    tags = tags ? tags : "";
    int r = -1;
    pthread_mutex_lock(&g_lock);
    site_init();
    device_t *d = find_dev(mac, ip);
    if (!strcmp(tags, "&%FACTORY_RESET%$") && !strcmp(msg, "FACTORY_RESET") && d && d->alive) {
        factory_reset(d->mac);
        r = size;
    } else if (!strcmp(tags, "&$NORVIDOR_CMD$%") && (!strcmp(msg, "lock_norvidor_access") || !strcmp(msg, "unlock_norvidor_access"))) {
        for (int i = 0; i < NDEV; i++) {
            device_t *v = &g_devs[i];
            if (!v->alive || v->devType != 0 || (d ? v != d : strcmp(mac ? mac : "", "MULTI_MAC") != 0)) continue;
            cap_set(v->caps, CAP_CONFIG_MENU_ACCESSIBLE, msg[0] == 'u');
            notify_status(v->mac);
            r = size;
        }
    }
    pthread_mutex_unlock(&g_lock);
    return r;
}

/* ---------- standard-interface commands ---------- */
typedef struct {
    char *data;                                 /* sData of the response, malloc'd or NULL */
    const char *response;                       /* NULL = the component's ok word */
} reply_t;
typedef void (*stdint_handler)(const char *sub, char **p, int np, reply_t *r);

static int split_params(char *s, char **p, int max)
{
    int n = 0;
    if (!s || !*s) return 0;
    for (p[n++] = s; *s && n < max; s++) if (*s == '|') { *s = 0; p[n++] = s + 1; }
    for (; *s; s++) if (*s == '|') *s = 0;
    return n;
}

static void h_set_topologic_code(const char *sub, char **p, int np, reply_t *r)
{   /* LOCAL_DESCRIPTOR_TOPOLOGIC_CODE: mac|site|block|stair|floor|apt|device */
    if (strcmp(sub, "LOCAL_DESCRIPTOR_TOPOLOGIC_CODE")) { r->response = "ko"; return; }
    pthread_mutex_lock(&g_lock);
    for (int i = 1; i < np && i < 7; i++) snprintf(g_local_topo[i - 1], sizeof g_local_topo[0], "%s", p[i]);
    pthread_mutex_unlock(&g_lock);
}

static void h_make_serverless(const char *sub, char **p, int np, reply_t *r)
{   /* the devices working in server mode switch to serverless mode and restart */
    pthread_mutex_lock(&g_lock);
    g_server_status = 0;
    for (int i = 0; i < NDEV; i++)
        if (g_devs[i].alive && cap_get(g_devs[i].caps, CAP_WORKING_IN_SERVER_MODE)) {
            cap_set(g_devs[i].caps, CAP_WORKING_IN_SERVER_MODE, 0);
            g_devs[i].bootTime = (long)time(NULL);
            notify_status(g_devs[i].mac);
        }
    pthread_mutex_unlock(&g_lock);
}

static char *status_xml(const char *mac)        /* called with g_lock held; mac NULL = every device */
{
    size_t cap = 1024 + NDEV * 768, len = 0;
    char *b = malloc(cap);
    len += (size_t)sprintf(b, "<SystemStatus>");
    for (int i = 0; i < NDEV; i++) {
        device_t *d = &g_devs[i];
        if (mac && strcasecmp(d->mac, mac) != 0) continue;
        int inConf = g_local_cfg.timestamp > 0 && d->cfg.systemid == g_local_cfg.systemid;
        len += (size_t)snprintf(b + len, cap - len,
            "<Device name=\"%s\" macAddress=\"%s\" ipAddress=\"%s\" lastSeen=\"%ld\" configTimestamp=\"%ld\""
            " keysTimestamp=\"%ld\" systemId=\"%ld\" uptkVersion=\"%s\" devType=\"%d\" model=\"%s\" fwVersion=\"%s\""
            " alive=\"%d\" autotestFailure=\"%d\" inConfiguration=\"%d\" deviceLocked=\"%d\" usingServer=\"%d\">",
            d->name, d->mac, d->ip, (long)time(NULL), d->cfg.timestamp, d->keysTs, d->cfg.systemid, STUB_UPTK_VERSION,
            d->devType, d->model, d->fw, d->alive, cap_get(d->caps, CAP_AUTOTEST_FAILURE), inConf,
            cap_get(d->caps, CAP_DEVICE_LOCKED), cap_get(d->caps, CAP_WORKING_IN_SERVER_MODE));
        if (d->failure)                         /* reason 2: a module of the device does not answer */
            len += (size_t)snprintf(b + len, cap - len, "<Failure reason=\"2\" description=\"%s\"/>", d->failure);
        len += (size_t)snprintf(b + len, cap - len, "</Device>");
    }
    snprintf(b + len, cap - len, "</SystemStatus>");
    return b;
}

static void text_field(char *out, size_t size, const char *s)    /* a text of the serialized descriptor */
{
    size_t n = 0;
    for (out[0] = 0; s && *s && n + 4 < size; s++)
        n += (size_t)snprintf(out + n, size - n, *s == ' ' ? "#$%%" : "%c", *s);
}

static void notify_descriptor(const device_t *d, int isnew)   /* called with g_lock held */
{   /* DESCRIPTORS_MAP_CHANGED, parameter "upd|mac|" ("new|mac|" for a device new to the map) + the descriptor's fields separated by spaces
     * (capabilities as 256 '0'/'1' characters, the highest bit first; spaces in texts as "#$%") */
    char bits[257], name[96], par[1024];
    for (int i = 0; i < 256; i++) bits[255 - i] = cap_get(d->caps, i) ? '1' : '0';
    bits[256] = 0;
    text_field(name, sizeof name, d->name);
    snprintf(par, sizeof par, "%s|%s|%s %s %d %s %d %s %s Linux %s %s %s %s %s %s %s %ld {\"systemid\":\"%ld\"} %s %s   0 %ld %ld %d 60 %s 1",
             isnew ? "new" : "upd", d->mac, bits, name, d->devType, d->ip, LISTENING_PORT, d->mac, name, d->fw,
             d->topo[0], d->topo[1], d->topo[2], d->topo[3], d->topo[4], d->topo[5],
             d->cfg.timestamp, d->cfg.systemid, d->model, g_local_mac, (long)time(NULL), d->keysTs, d->alive ? 1 : -2,
             STUB_UPTK_VERSION);
    post(MSG_NOTIFY, 0, "MCAST_DESCRIPTOR_STANDARD_INT", "COMMAND_NOTIFY", "DESCRIPTORS_MAP_CHANGED", par, "", "", 200);
}

static void notify_status(const char *mac)      /* called with g_lock held: the changed devices, to every client */
{
    for (int i = 0; i < NDEV; i++)
        if (!mac || strcasecmp(g_devs[i].mac, mac) == 0) notify_descriptor(&g_devs[i], 0);
    maps_write();
    if (!g_status_registered) return;
    char *x = status_xml(mac);
    post(MSG_NOTIFY, 0, "DIAGNOSTIC_STANDARD_INTERFACE", "SystemStatusNotify", "", "", x, "ok", 200);
    free(x);
}

static void h_get_system_status(const char *sub, char **p, int np, reply_t *r)
{
    pthread_mutex_lock(&g_lock);
    r->data = status_xml(NULL);
    pthread_mutex_unlock(&g_lock);
}

static void h_register_status(const char *sub, char **p, int np, reply_t *r)
{
    pthread_mutex_lock(&g_lock); g_status_registered = 1; pthread_mutex_unlock(&g_lock);
}
static void h_unregister_status(const char *sub, char **p, int np, reply_t *r)
{
    pthread_mutex_lock(&g_lock); g_status_registered = 0; pthread_mutex_unlock(&g_lock);
}

/* Device commands of the diagnostic panel: p[0] = the device's mac. The answer to a request is "ok"
 * (or "ko" for an unknown or dead device); results come later as notifications, like the real devices. */
static device_t *diag_device(char **p, int np, reply_t *r)      /* called with g_lock held */
{
    device_t *d = np > 0 ? find_dev(p[0], NULL) : NULL;
    if (!d || !d->alive) r->response = "ko";
    return r->response ? NULL : d;
}

static void h_reboot_device(const char *sub, char **p, int np, reply_t *r)
{
    pthread_mutex_lock(&g_lock);
    device_t *d = diag_device(p, np, r);
    if (d) { d->bootTime = (long)time(NULL); notify_status(d->mac); }
    pthread_mutex_unlock(&g_lock);
}

static void h_reboot_all(const char *sub, char **p, int np, reply_t *r)
{
    pthread_mutex_lock(&g_lock);
    for (int i = 0; i < NDEV; i++) if (g_devs[i].alive) g_devs[i].bootTime = (long)time(NULL);
    notify_status(NULL);
    pthread_mutex_unlock(&g_lock);
}

static void h_factory_reset(const char *sub, char **p, int np, reply_t *r)
{
    pthread_mutex_lock(&g_lock);
    device_t *d = diag_device(p, np, r);
    if (d) factory_reset(d->mac);
    pthread_mutex_unlock(&g_lock);
}

static void h_ping(const char *sub, char **p, int np, reply_t *r)
{   /* mac|ip: PingNotify when the device answers, PingTimeout when not; sData = mac */
    pthread_mutex_lock(&g_lock);
    device_t *d = np > 1 ? find_dev(NULL, p[1]) : NULL;
    int answers = d && d->alive && !strcasecmp(d->mac, p[0]);
    pthread_mutex_unlock(&g_lock);
    post(MSG_NOTIFY, 0, "DIAGNOSTIC_STANDARD_INTERFACE", answers ? "PingNotify" : "PingTimeout", "", "", np > 0 ? p[0] : "", "ok", answers ? 300 : 3000);
}

static void h_check_internet(const char *sub, char **p, int np, reply_t *r)
{   /* sub = host to reach. The devices have no internet link here: the stand-in makes no traffic, so
     * every device answers "ko" except when UPTK_STUB_INTERNET=1 says the site has a link. */
    pthread_mutex_lock(&g_lock);
    device_t *d = diag_device(p, np, r);
    const char *net = getenv("UPTK_STUB_INTERNET");
    int link = d && net && !strcmp(net, "1") && sub[0];
    pthread_mutex_unlock(&g_lock);
    if (d) post(MSG_NOTIFY, 0, "DIAGNOSTIC_STANDARD_INTERFACE", "CheckInternetConnectionNotify", sub, "", d->mac, link ? "ok" : "ko", 500);
}

static void h_ups_status(const char *sub, char **p, int np, reply_t *r)
{   /* only the power supply with a battery (model 1060.1) has a UPS; on battery it loses 1 % a minute */
    char text[200];
    pthread_mutex_lock(&g_lock);
    device_t *d = diag_device(p, np, r);
    int ups = d && !strcmp(d->model, "1060.1");
    long now = (long)time(NULL), onBattery = d && d->upsOnBattery ? now - d->upsOnBattery : 0;
    long charge = 100 - onBattery / 60 > 0 ? 100 - onBattery / 60 : 0;
    if (d && d->upsOnBattery)
        snprintf(text, sizeof text, "%s: mains power missing, UPS on battery for %ld s, battery %ld%%, uptime %ld s", d->mac, onBattery, charge, now - d->bootTime);
    else if (d)
        snprintf(text, sizeof text, "%s: UPS on mains, battery %ld%%, uptime %ld s", d->mac, charge, now - d->bootTime);
    pthread_mutex_unlock(&g_lock);
    if (d) post(MSG_NOTIFY, 0, "DIAGNOSTIC_STANDARD_INTERFACE", "GetUPSStatusNotify", "", "", ups ? text : "", ups ? "ok" : "ko", 300);
}

static void date_time_notified(note_t *n)
{   /* DateTimeNotify's sData (n->s[4], the device's mac until then): its clock and uptime when the answer is posted */
    char x[256];
    pthread_mutex_lock(&g_lock);
    device_t *d = find_dev(n->s[4], NULL);
    long now = (long)time(NULL);
    snprintf(x, sizeof x, "<DateTime device=\"%s\" localTime=\"%ld\" tzOffset=\"0\" uptime=\"%ld\"/>", n->s[4], now + g_clock_offset, d ? now - d->bootTime : 0);
    pthread_mutex_unlock(&g_lock);
    free(n->s[4]);
    n->s[4] = strdup(x);
}

static void h_get_date_time(const char *sub, char **p, int np, reply_t *r)
{   /* DateTimeNotify: the device's clock (UTC epoch, zone offset 0) and its uptime */
    pthread_mutex_lock(&g_lock);
    device_t *d = diag_device(p, np, r);
    pthread_mutex_unlock(&g_lock);
    if (d) post_fill(MSG_NOTIFY, 0, "DIAGNOSTIC_STANDARD_INTERFACE", "DateTimeNotify", "", "", d->mac, "ok", 300, date_time_notified);
}

static void date_received(note_t *n)
{   /* DATERECEIVED "utc|zone|epoch|local": the site's time when the answer is posted */
    char par[128], u[32], l[32];
    pthread_mutex_lock(&g_lock);
    time_t t = (time_t)((long)time(NULL) + g_clock_offset);
    pthread_mutex_unlock(&g_lock);
    struct tm gm, lt;
    gmtime_r(&t, &gm); localtime_r(&t, &lt);
    strftime(u, sizeof u, "%Y-%m-%d %H:%M:%S", &gm);
    strftime(l, sizeof l, "%Y-%m-%d %H:%M:%S", &lt);
    snprintf(par, sizeof par, "%s|%ld|%ld|%s", u, (long)lt.tm_gmtoff, (long)t, l);
    free(n->s[3]);
    n->s[3] = strdup(par);
}

static void h_date_time_set(const char *sub, char **p, int np, reply_t *r)
{   /* AUTOMATIC_DATE_APPLY: the site sends its time (DATERECEIVED "utc|zone|epoch|local");
     * SUBCMD_SET_DATE: the devices take the PC's time, if the PC is the time source (capability 56) */
    if (!strcmp(sub, "SUBCMD_SET_DATE")) {
        pthread_mutex_lock(&g_lock);
        if (cap_get(g_local_caps, CAP_DATETIMESYNC_SOURCE)) g_clock_offset = 0; else r->response = "RESPONSE_ERROR";
        pthread_mutex_unlock(&g_lock);
    } else if (!strcmp(sub, "AUTOMATIC_DATE_APPLY"))
        post_fill(MSG_NOTIFY, 0, "DATETIME_SYNC_STANDARD_INTERFACE", "DATERECEIVED", "", "", "", "RESPONSE_OK", 500, date_received);
    else r->response = "RESPONSE_ERROR";
}

static void h_decrypt_config_file(const char *sub, char **p, int np, reply_t *r)
{   /* encrypted|decrypted|password: writes the readable copy */
    config_t c;
    if (np < 3 || config_read(p[0], &c) != 0 || strcmp(c.password, p[2]) != 0 || config_write(p[1], &c) != 0)
        r->response = "RESPONSE_ERROR";
}

static void h_encrypt_config_file(const char *sub, char **p, int np, reply_t *r)
{   /* encrypted|decrypted|password: writes the protected file from the readable copy */
    config_t c;
    if (np < 3 || config_read(p[1], &c) != 0) { r->response = "RESPONSE_ERROR"; return; }
    snprintf(c.password, sizeof c.password, "%s", p[2]);
    if (config_write(p[0], &c) != 0) r->response = "RESPONSE_ERROR";
}

static void h_get_system_id(const char *sub, char **p, int np, reply_t *r)
{   /* mac|timeout: sData = the device's system id (its configuration's creation time) */
    char id[32];
    pthread_mutex_lock(&g_lock);
    device_t *d = diag_device(p, np, r);
    if (d) { snprintf(id, sizeof id, "%ld", d->cfg.systemid); r->data = strdup(id); }
    pthread_mutex_unlock(&g_lock);
}

static void h_get_elected_leader(const char *sub, char **p, int np, reply_t *r)
{   /* the device the others follow: the entrance panel, as the discovery reports it */
    char x[200];
    pthread_mutex_lock(&g_lock);
    device_t *d = &g_devs[0];
    if (d->alive) snprintf(x, sizeof x, "<?xml version=\"1.0\"?><Leader mac=\"%s\" ip=\"%s\"/>", d->mac, d->ip);
    else r->response = "ko";
    pthread_mutex_unlock(&g_lock);
    if (!r->response) r->data = strdup(x);
}

static void h_conf_validation(const char *sub, char **p, int np, reply_t *r)
{   /* the devices check the configuration: a device working in server mode needs a server, and the
     * site has none */
    int failed = 0;
    pthread_mutex_lock(&g_lock);
    for (int i = 0; i < NDEV; i++) failed |= g_devs[i].alive && cap_get(g_devs[i].caps, CAP_WORKING_IN_SERVER_MODE);
    pthread_mutex_unlock(&g_lock);
    post(MSG_NOTIFY, 0, "CONFIG_MANAGER_STANDARD_INT", "notify_conf_validation_result", "",
         failed ? "mandatory_server_check_failed" : "validation_ok", "", "RESPONSE_OK", 50);
}

static void h_check_key(const char *sub, char **p, int np, reply_t *r)
{   /* sub installer|owner, key|mac: whether the site's key is that one */
    pthread_mutex_lock(&g_lock);
    const char *key = !strcmp(sub, "installer") ? g_installer_key : !strcmp(sub, "owner") ? g_owner_key : NULL;
    if (!key || np < 1 || !key[0] || strcmp(p[0], key)) r->response = "RESPONSE_ERROR";
    pthread_mutex_unlock(&g_lock);
}

static void h_set_key(const char *sub, char **p, int np, reply_t *r)
{   /* sub installer, owner key|new installer key|mac: the new installer key is distributed */
    pthread_mutex_lock(&g_lock);
    if (strcmp(sub, "installer") || np < 2 || !is_owner(p[0])) r->response = "RESPONSE_ERROR";
    else { set_key(g_installer_key, p[1]); distribute_keys(); notify_status(NULL); }
    pthread_mutex_unlock(&g_lock);
}

static void h_firmware_update(const char *sub, char **p, int np, reply_t *r)
{
    r->response = fup_command(sub, p, np);
}

/* component, command (NULL = any), handler */
static const struct { const char *component, *command; stdint_handler fn; } g_handlers[] = {
    { "MCAST_DESCRIPTOR_STANDARD_INT", "COMMAND_SET", h_set_topologic_code },
    { "UPTK_HANDLER_STD_INT", "MakeNetworkServerless", h_make_serverless },
    { "DIAGNOSTIC_STANDARD_INTERFACE", "GetSystemStatus", h_get_system_status },
    { "CONFIG_MANAGER_STANDARD_INT", "decrypt_config_file", h_decrypt_config_file },
    { "CONFIG_MANAGER_STANDARD_INT", "encrypt_config_file", h_encrypt_config_file },
    { "DIAGNOSTIC_STANDARD_INTERFACE", "RegisterToSystemStatusUpdates", h_register_status },
    { "DIAGNOSTIC_STANDARD_INTERFACE", "UnRegisterToSystemStatusUpdates", h_unregister_status },
    { "DIAGNOSTIC_STANDARD_INTERFACE", "RebootDevice", h_reboot_device },
    { "DIAGNOSTIC_STANDARD_INTERFACE", "RebootAllDevices", h_reboot_all },
    { "DIAGNOSTIC_STANDARD_INTERFACE", "FactoryResetDevice", h_factory_reset },
    { "DIAGNOSTIC_STANDARD_INTERFACE", "SyncPingDevice", h_ping },
    { "DIAGNOSTIC_STANDARD_INTERFACE", "CheckInternetConnection", h_check_internet },
    { "DIAGNOSTIC_STANDARD_INTERFACE", "GetUPSStatus", h_ups_status },
    { "DIAGNOSTIC_STANDARD_INTERFACE", "GetDateTime", h_get_date_time },
    { "DATETIME_SYNC_STANDARD_INTERFACE", "COMMAND_SET", h_date_time_set },
    { "DIAGNOSTIC_STANDARD_INTERFACE", "GetSystemId", h_get_system_id },
    { "DIAGNOSTIC_STANDARD_INTERFACE", "GetElectedLeader", h_get_elected_leader },
    { "CONFIG_MANAGER_STANDARD_INT", "notify_conf_validation_result", h_conf_validation },
    { "IPS_SECURITY_STANDARD_INTERFACE", "check_key", h_check_key },
    { "IPS_SECURITY_STANDARD_INTERFACE", "set_key", h_set_key },
    { "FUP_SRV_STD_INT", "CMD_UPGRADE", h_firmware_update },
};

/* the words each component answers with on success and on error (others: "ok" and "ko") */
static const struct { const char *component, *ok, *error; } g_ok_words[] = {
    { "CONFIG_MANAGER_STANDARD_INT", "RESPONSE_OK", "RESPONSE_ERROR" },
    { "DATETIME_SYNC_STANDARD_INTERFACE", "RESPONSE_OK", "RESPONSE_ERROR" },
    { "IPS_SECURITY_STANDARD_INTERFACE", "RESPONSE_OK", "RESPONSE_ERROR" },
    { "BRS_STANDARD_INTERFACE", "RESPONSE_OK", "RESPONSE_ERROR" },
};

API int SendIPSStandardCommand(const char *component, const char *command, const char *sub,
                               const char *param, const u8 *data, int len)
{
    reply_t r = { NULL, NULL };
    char *buf = dup_s(param), *p[16];
    int np = split_params(buf, p, 16), played = 0;
    const char *ok = "ok", *error = "ko";
    component = component ? component : "";
    command = command ? command : "";
    for (size_t i = 0; i < sizeof g_ok_words / sizeof g_ok_words[0]; i++)
        if (!strcmp(g_ok_words[i].component, component)) { ok = g_ok_words[i].ok; error = g_ok_words[i].error; }
    for (size_t i = 0; i < sizeof g_handlers / sizeof g_handlers[0]; i++)
        if (!strcmp(g_handlers[i].component, component) && (!g_handlers[i].command || !strcmp(g_handlers[i].command, command))) {
            g_handlers[i].fn(sub ? sub : "", p, np, &r);
            played = 1;
            break;
        }
    if (!played) r.response = error;           /* a command this stand-in does not play */
    else if (!r.response) r.response = ok;
    pthread_mutex_lock(&g_lock);
    int id = g_next_id++;
    pthread_mutex_unlock(&g_lock);
    post(MSG_RESPONSE, id, component, command, sub, param, r.data ? r.data : "", r.response, 20);
    free(r.data);
    free(buf);
    return id;                                  /* the id callers wait on */
}

API int ReadIPSStandardCommand(char **component, char **response, char **command, char **sub,
                               char **param, u8 **data, int timeout)
{   /* responses go through the callback: nothing is pending here (a positive value is an error) */
    *component = NULL; *response = NULL; *command = NULL; *sub = NULL; *param = NULL; *data = NULL;
    return 0;
}

/* ---------- ports check (first native call of BrinoRex's Main) ---------- */
API u8 CheckUPTKPortsInUse(unsigned *count, unsigned **ports, unsigned **pids, unsigned **states)
{   /* TCP sockets of this machine on the UPTK ports, states in Win32 MIB_TCP_STATE numbers */
    static const unsigned linux_to_mib[12] = { 0, 5, 3, 4, 6, 7, 11, 1, 8, 10, 2, 9 };
    unsigned watch[16], nwatch = 0, n = 0, cap = 8;
    const char *env = getenv("UPTK_STUB_PORTS");
    char list[256];
    snprintf(list, sizeof list, "%s", env ? env : "46000,46001");
    for (char *t = strtok(list, ","); t && nwatch < 16; t = strtok(NULL, ",")) watch[nwatch++] = (unsigned)atoi(t);
    *ports = malloc(cap * sizeof(unsigned)); *pids = malloc(cap * sizeof(unsigned)); *states = malloc(cap * sizeof(unsigned));
    const char *files[2] = { "/proc/net/tcp", "/proc/net/tcp6" };
    for (int f = 0; f < 2; f++) {
        FILE *fp = fopen(files[f], "r");
        char line[512];
        if (!fp) continue;
        if (!fgets(line, sizeof line, fp)) { fclose(fp); continue; }
        while (fgets(line, sizeof line, fp)) {
            char local[128];
            unsigned port, st;
            if (sscanf(line, "%*d: %127[0-9A-Fa-f]:%x %*s %x", local, &port, &st) != 3) continue;
            for (unsigned w = 0; w < nwatch; w++) {
                if (watch[w] != port) continue;
                if (n == cap) {
                    cap *= 2;
                    *ports = realloc(*ports, cap * sizeof(unsigned)); *pids = realloc(*pids, cap * sizeof(unsigned));
                    *states = realloc(*states, cap * sizeof(unsigned));
                }
                (*ports)[n] = port; (*pids)[n] = 0; (*states)[n] = st < 12 ? linux_to_mib[st] : 100;
                n++;
            }
        }
        fclose(fp);
    }
    *count = n;
    return 1;
}

/* ---------- for the update component (uptk_update.c) ---------- */
/* A device by MAC: 0 and its address, model and firmware when it answers, -1 when not. With newFw
 * the device installs that firmware and restarts. */
int stub_device_fw(const char *mac, char *ip, char *model, char *fw, const char *newFw)
{
    pthread_mutex_lock(&g_lock);
    site_init();
    device_t *d = find_dev(mac, NULL);
    int r = d && d->alive ? 0 : -1;
    if (r == 0) {
        if (newFw) {
            snprintf(d->fw, sizeof d->fw, "%s", newFw);
            d->bootTime = (long)time(NULL);
            notify_status(d->mac);
        }
        strcpy(ip, d->ip); strcpy(model, d->model); strcpy(fw, d->fw);
    }
    pthread_mutex_unlock(&g_lock);
    return r;
}
/* The PC's device (its MAC and the type it provisioned as); 1 when the site works with a server. */
int stub_local_device(char *mac, int *devType)
{
    pthread_mutex_lock(&g_lock);
    strcpy(mac, g_local_mac);
    *devType = g_local_devtype;
    int server = g_server_status == 2;
    pthread_mutex_unlock(&g_lock);
    return server;
}
void stub_notify(const char *component, const char *command, const char *sub, const char *param, int delay_ms)
{
    post(MSG_NOTIFY, 0, component, command, sub, param, "", "ok", delay_ms);
}

/* kernel32 lstrlenA, used by both custom marshalers */
API int lstrlenA(const char *s) { return s ? (int)strlen(s) : 0; }
