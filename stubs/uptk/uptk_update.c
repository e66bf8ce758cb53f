/*
 * STAND-IN, part of the native UPTK_Extension.dll stand-in (built with uptk_stub.c into
 * libUPTK_Extension.so): the firmware-update component of the site's devices and the tag channel
 * they report on.
 *
 * Commands (standard interface, component FUP_SRV_STD_INT, command CMD_UPGRADE, parameter
 * "mac|ip|localMac[|url|version]" as DorroVan's FWUpdateManager sends them):
 *   SMART_UPDATE, SAFE_DOWNLOAD  the device fetches its firmware from url (ftp:// or tftp://, with the
 *                                small clients below, from the device's own address 127.0.0.x), goes
 *                                through the substates of the smart or safe path, restarts with the
 *                                new version (discovery shows it) and reports IDLE; a fetch that fails
 *                                leaves it in DOWNLOAD_ERROR with the reason until a CANCEL
 *   FLEX_OPTIONS                 "mac|ip|localMac|options": FLEXOPTIONS_SETTING, FLEXOPTIONS_COMPLETED
 *   CANCEL                       stops a running job or clears an error: CANCEL_CONFIRMED, then IDLE
 *   GET_STATUS                   the device reports where it is
 *   GET_DIRECTOR_INFO            FUP_SRV_CARRIER_EVENT/DIRECTOR_INFO "leaderMac|devType|subType|server|caps":
 *                                the site has no firmware-upgrade director of its own, so the updater
 *                                PC that asks (the local device) leads
 * Other sub-commands (GET_MUP_INFO, ASK_DEV_STATUS: only a remote firmware server answers them) and
 * commands to an unknown or dead device get the answer "ko".
 * Reports go into a queue that ReadTAG hands out, one per call: data "SUBSTATE|progress|version|info"
 * with the device's MAC and IP.
 */
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <stdarg.h>
#include <errno.h>
#include <time.h>
#include <pthread.h>
#include <unistd.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <netinet/in.h>
#include <arpa/inet.h>

#define API __attribute__((visibility("default")))
typedef unsigned char u8;

/* uptk_stub.c */
int stub_device_fw(const char *mac, char *ip, char *model, char *fw, const char *newFw);
int stub_local_device(char *mac, int *devType);
void stub_notify(const char *component, const char *command, const char *sub, const char *param, int delay_ms);

#define STEP_MS 200                             /* time a device spends in each step */
#define NET_TIMEOUT_S 20                        /* a busy updater PC answers slowly */

/* ---------- tag channel ---------- */
typedef struct report { struct report *next; char mac[32], ip[32], text[256]; } report_t;
static pthread_mutex_t q_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t q_cond = PTHREAD_COND_INITIALIZER;
static report_t *q_head, *q_tail;
static int q_len;

static void queue_report(const char *mac, const char *ip, const char *text)
{
    report_t *r = calloc(1, sizeof *r);
    snprintf(r->mac, sizeof r->mac, "%s", mac);
    snprintf(r->ip, sizeof r->ip, "%s", ip);
    snprintf(r->text, sizeof r->text, "%s", text);
    pthread_mutex_lock(&q_lock);
    if (q_len >= 256) { report_t *old = q_head; q_head = old->next; free(old); q_len--; }   /* nobody reads */
    if (q_tail && q_head) q_tail->next = r; else q_head = r;
    q_tail = r;
    q_len++;
    pthread_cond_signal(&q_cond);
    pthread_mutex_unlock(&q_lock);
}

API int ReadTAG(int timeout, char **mac, char **tags, char **ip, char **localMac, u8 **data)
{   /* the next report within timeout ms: its length, or 0 */
    struct timespec ts;
    report_t *r;
    *mac = *tags = *ip = *localMac = NULL;
    *data = NULL;
    clock_gettime(CLOCK_REALTIME, &ts);
    ts.tv_sec += timeout / 1000;
    ts.tv_nsec += (long)(timeout % 1000) * 1000000;
    if (ts.tv_nsec >= 1000000000) { ts.tv_sec++; ts.tv_nsec -= 1000000000; }
    pthread_mutex_lock(&q_lock);
    while (!q_head && pthread_cond_timedwait(&q_cond, &q_lock, &ts) == 0) ;
    if ((r = q_head) != NULL) { q_head = r->next; q_len--; }
    pthread_mutex_unlock(&q_lock);
    if (!r) return 0;
    int n = (int)strlen(r->text), type;
    char local[64];
    stub_local_device(local, &type);
    *data = malloc(4 + (size_t)n);              /* the ByteArrayMarshaler layout: length, then the bytes */
    for (int i = 0; i < 4; i++) (*data)[i] = (u8)(n >> (8 * i));
    memcpy(*data + 4, r->text, (size_t)n);
    *mac = strdup(r->mac); *ip = strdup(r->ip); *tags = strdup("ROBS"); *localMac = strdup(local);
    free(r);
    return n;
}

/* ---------- the devices' update state ---------- */
typedef struct {
    char mac[32];
    char state[24];                             /* the substate GET_STATUS reports */
    int progress;
    char info[160];
    int running, cancel;
} fupdev_t;
static pthread_mutex_t s_lock = PTHREAD_MUTEX_INITIALIZER;
static fupdev_t g_fup[64];                      /* as many as the site may have (UPTK_STUB_DEVICES) */
static int g_nfup;
static unsigned g_gen;                          /* a site reset ends the jobs of the site before */

static fupdev_t *fup_dev(const char *mac)       /* called with s_lock held */
{
    for (int i = 0; i < g_nfup; i++) if (!strcasecmp(g_fup[i].mac, mac)) return &g_fup[i];
    if (g_nfup == (int)(sizeof g_fup / sizeof g_fup[0])) return NULL;
    fupdev_t *f = &g_fup[g_nfup++];
    memset(f, 0, sizeof *f);
    snprintf(f->mac, sizeof f->mac, "%s", mac);
    strcpy(f->state, "IDLE");
    return f;
}

void fup_reset(void)
{
    pthread_mutex_lock(&s_lock);
    g_nfup = 0;
    g_gen++;
    pthread_mutex_unlock(&s_lock);
    pthread_mutex_lock(&q_lock);
    while (q_head) { report_t *r = q_head; q_head = r->next; free(r); }
    q_tail = NULL; q_len = 0;
    pthread_mutex_unlock(&q_lock);
}

typedef struct {
    char mac[32], ip[32], fw[32], url[256], version[32], options[128];
    int kind;                                   /* 0 smart, 1 safe, 2 flex options */
    unsigned gen;
    int last_step;                              /* last progress step reported while fetching */
} job_t;
enum { SMART, SAFE, FLEX };

/* Sets the device's state and reports it; 0 while its job is to go on, -1 once cancelled or reset. */
static int set_state(job_t *j, const char *state, int progress, const char *info)
{
    char text[256];
    pthread_mutex_lock(&s_lock);
    fupdev_t *f = j->gen == g_gen ? fup_dev(j->mac) : NULL;
    int go = f && !f->cancel;
    if (go) {
        snprintf(f->state, sizeof f->state, "%s", state);
        f->progress = progress;
        snprintf(f->info, sizeof f->info, "%s", info);
    }
    pthread_mutex_unlock(&s_lock);
    if (!go) return -1;
    snprintf(text, sizeof text, "%s|%d|%s|%s", state, progress, j->fw, info);
    queue_report(j->mac, j->ip, text);
    return 0;
}

/* ---------- firmware fetch, from the device's own address ---------- */
static int net_socket(const char *bindIp, int type)
{
    int s = socket(AF_INET, type, 0);
    struct timeval tv = { NET_TIMEOUT_S, 0 };
    struct sockaddr_in a = { .sin_family = AF_INET };
    if (s < 0) return -1;
    setsockopt(s, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
    setsockopt(s, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof tv);
    inet_pton(AF_INET, bindIp, &a.sin_addr);
    bind(s, (struct sockaddr *)&a, sizeof a);
    return s;
}

static int tcp_connect(job_t *j, struct sockaddr_in *to, char *err, size_t n)
{
    int s = net_socket(j->ip, SOCK_STREAM);
    if (s >= 0 && connect(s, (struct sockaddr *)to, sizeof *to) == 0) return s;
    snprintf(err, n, "connect %s:%d: %s", inet_ntoa(to->sin_addr), ntohs(to->sin_port), strerror(errno));
    if (s >= 0) close(s);
    return -1;
}

/* Reads a (possibly multi-line) FTP reply into line: its code, or -1 when the connection ends. */
static int ftp_reply(int s, char *line, size_t size)
{
    char first[4] = "";
    for (;;) {
        size_t n = 0;
        char c;
        while (recv(s, &c, 1, 0) == 1 && c != '\n') if (n + 1 < size && c != '\r') line[n++] = c;
        line[n] = 0;
        if (n == 0) return -1;
        if (!first[0]) memcpy(first, line, 3);
        if (n >= 4 && !strncmp(line, first, 3) && line[3] == ' ') return atoi(line);
        if (n == 3 && !strncmp(line, first, 3)) return atoi(line);
    }
}

static int ftp_cmd(int s, char *line, size_t size, const char *fmt, ...)
{
    char cmd[320];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(cmd, sizeof cmd - 2, fmt, ap);
    va_end(ap);
    strcat(cmd, "\r\n");
    if (send(s, cmd, strlen(cmd), MSG_NOSIGNAL) < 0) return -1;
    return ftp_reply(s, line, size);
}

static int job_cancelled(job_t *j)
{
    pthread_mutex_lock(&s_lock);
    fupdev_t *f = j->gen == g_gen ? fup_dev(j->mac) : NULL;
    int cancelled = !f || f->cancel;
    pthread_mutex_unlock(&s_lock);
    return cancelled;
}

/* Reports the fetch's progress in steps of 25% (of an unknown size: 0% only); -1 once cancelled. */
static int fetch_progress(job_t *j, long got, long total)
{
    int step = total > 0 ? (int)(100 * got / total) / 25 * 25 : 0;
    if (step <= j->last_step) return job_cancelled(j) ? -1 : 0;
    j->last_step = step;
    return set_state(j, j->kind == SAFE ? "S_DOWNLOADING" : "DOWNLOADING", step, "");
}

static long ftp_get(job_t *j, struct sockaddr_in *server, const char *file, char *err, size_t n)
{
    char line[512];
    long total = -1, got = 0;
    int code, p[6], d = -1, s = tcp_connect(j, server, err, n);
    if (s < 0) return -1;
    if ((code = ftp_reply(s, line, sizeof line)) != 220
        || ((code = ftp_cmd(s, line, sizeof line, "USER anonymous")) != 230 && code != 331)
        || (code == 331 && (code = ftp_cmd(s, line, sizeof line, "PASS device@%s", j->ip)) != 230)
        || (code = ftp_cmd(s, line, sizeof line, "TYPE I")) != 200)
        goto fail;
    if (ftp_cmd(s, line, sizeof line, "SIZE %s", file) == 213) total = atol(line + 4);
    char *a;
    if ((code = ftp_cmd(s, line, sizeof line, "PASV")) != 227 || !(a = strchr(line, '('))
        || sscanf(a, "(%d,%d,%d,%d,%d,%d)", &p[0], &p[1], &p[2], &p[3], &p[4], &p[5]) != 6)
        goto fail;
    struct sockaddr_in data = *server;          /* the passive port on the server's address */
    data.sin_port = htons((unsigned short)(p[4] * 256 + p[5]));
    if ((d = tcp_connect(j, &data, err, n)) < 0) { close(s); return -1; }
    if ((code = ftp_cmd(s, line, sizeof line, "RETR %s", file)) != 150 && code != 125) goto fail;
    char buf[8192];
    ssize_t r;
    while ((r = recv(d, buf, sizeof buf, 0)) > 0) {
        got += r;
        if (fetch_progress(j, got, total) < 0) { snprintf(err, n, "cancelled"); got = -1; break; }
    }
    close(d);
    d = -1;
    if (got >= 0 && (code = ftp_reply(s, line, sizeof line)) != 226) goto fail;
    ftp_cmd(s, line, sizeof line, "QUIT");
    close(s);
    return got;
fail:
    snprintf(err, n, code < 0 ? "ftp: connection lost" : "ftp: %s", line);
    if (d >= 0) close(d);
    close(s);
    return -1;
}

static long tftp_get(job_t *j, struct sockaddr_in *server, const char *file, char *err, size_t n)
{
    unsigned char pkt[600], buf[1024];
    struct sockaddr_in peer = *server, from;
    socklen_t fl;
    int s = net_socket(j->ip, SOCK_DGRAM), retries = 0, havePeer = 0;
    unsigned short expected = 1;
    long got = 0;
    size_t len = (size_t)snprintf((char *)pkt + 2, sizeof pkt - 2, "%s%coctet%c", file, 0, 0) + 2;
    pkt[0] = 0; pkt[1] = 1;                     /* RRQ */
    if (s < 0) { snprintf(err, n, "tftp: %s", strerror(errno)); return -1; }
    sendto(s, pkt, len, 0, (struct sockaddr *)&peer, sizeof peer);
    for (;;) {
        fl = sizeof from;
        ssize_t r = recvfrom(s, buf, sizeof buf, 0, (struct sockaddr *)&from, &fl);
        if (r < 0) {
            if (++retries > 3) { snprintf(err, n, "tftp: no answer from %s:%d", inet_ntoa(server->sin_addr), ntohs(server->sin_port)); break; }
            sendto(s, pkt, len, 0, (struct sockaddr *)&peer, sizeof peer);
            continue;
        }
        if (r < 4 || (havePeer && from.sin_port != peer.sin_port)) continue;
        int op = buf[0] << 8 | buf[1], block = buf[2] << 8 | buf[3];
        if (op == 5) { buf[r - 1] = 0; snprintf(err, n, "tftp: error %d %s", block, (char *)buf + 4); break; }
        if (op != 3) continue;
        if (!havePeer) { peer = from; havePeer = 1; }
        if (block == expected) { got += r - 4; expected++; retries = 0; }
        pkt[0] = 0; pkt[1] = 4; pkt[2] = buf[2]; pkt[3] = buf[3];          /* ACK (again, for a repeated block) */
        len = 4;
        sendto(s, pkt, len, 0, (struct sockaddr *)&peer, sizeof peer);
        if (fetch_progress(j, got, -1) < 0) { snprintf(err, n, "cancelled"); break; }
        if (block == (unsigned short)(expected - 1) && r - 4 < 512) { close(s); return got; }
    }
    close(s);
    return -1;
}

/* Fetches the firmware at the job's url: its size, or -1 and the reason in err. */
static long fetch(job_t *j, char *err, size_t n)
{
    char scheme[8], host[64], file[192];
    int port = 0;
    struct sockaddr_in server = { .sin_family = AF_INET };
    if (sscanf(j->url, "%7[a-z]://%63[^:/]:%d/%191s", scheme, host, &port, file) != 4
        && (port = 0, sscanf(j->url, "%7[a-z]://%63[^:/]/%191s", scheme, host, file)) != 3) {
        snprintf(err, n, "bad firmware url <%s>", j->url);
        return -1;
    }
    int ftp = !strcmp(scheme, "ftp");
    if (!ftp && strcmp(scheme, "tftp")) { snprintf(err, n, "unsupported protocol %s", scheme); return -1; }
    server.sin_port = htons((unsigned short)(port ? port : ftp ? 21 : 69));
    if (!strcmp(host, "localhost")) strcpy(host, "127.0.0.1");
    if (inet_pton(AF_INET, host, &server.sin_addr) != 1 || (ntohl(server.sin_addr.s_addr) >> 24) != 127) {
        snprintf(err, n, "%s: no route to host", host);   /* the devices sit on 127.0.0.0/8 */
        return -1;
    }
    long size = ftp ? ftp_get(j, &server, file, err, n) : tftp_get(j, &server, file, err, n);
    if (size == 0) snprintf(err, n, "empty firmware image %s", file);
    return size > 0 ? size : -1;
}

/* ---------- jobs ---------- */
static void end_job(job_t *j, const char *state)  /* the device is free again, in state */
{
    pthread_mutex_lock(&s_lock);
    fupdev_t *f = j->gen == g_gen ? fup_dev(j->mac) : NULL;
    if (f) {
        f->running = 0;
        if (f->cancel) { f->cancel = 0; state = "CANCEL_CONFIRMED"; }
        snprintf(f->state, sizeof f->state, "%s", state);
        if (!strcmp(state, "CANCEL_CONFIRMED")) f->progress = 0, f->info[0] = 0;
    }
    pthread_mutex_unlock(&s_lock);
    if (f && !strcmp(state, "CANCEL_CONFIRMED")) {
        char text[128];
        snprintf(text, sizeof text, "CANCEL_CONFIRMED|0|%s|", j->fw);
        queue_report(j->mac, j->ip, text);
        pthread_mutex_lock(&s_lock);
        if ((f = j->gen == g_gen ? fup_dev(j->mac) : NULL) && !f->running) strcpy(f->state, "IDLE");
        pthread_mutex_unlock(&s_lock);
    }
}

static void *job_thread(void *arg)
{
    static const char *smart[] = { "DOWNLOAD_COMPLETED", "UPDATE_SETTING", "UPDATING", "REBOOT_SET", "REBOOTING", NULL };
    static const char *safe[] = { "S_DOWNLOAD_READY", "S_UPDATE_SETTING", "REBOOTING", NULL };
    job_t *j = arg;
    char err[200] = "", ip[64], model[32], fw[32];
    const char *end = "IDLE";
    if (j->kind == FLEX) {
        if (set_state(j, "FLEXOPTIONS_SETTING", 0, j->options) == 0) {
            usleep(STEP_MS * 1000);
            set_state(j, "FLEXOPTIONS_COMPLETED", 100, "");
        }
        goto done;
    }
    if (set_state(j, j->kind == SAFE ? "S_DOWNLOAD_SET" : "DOWNLOAD_SET", 0, "") < 0) goto done;
    usleep(STEP_MS * 1000);
    j->last_step = -1;
    if (fetch(j, err, sizeof err) < 0) {
        if (set_state(j, "DOWNLOAD_ERROR", j->last_step < 0 ? 0 : j->last_step, err) == 0) end = "DOWNLOAD_ERROR";
        goto done;
    }
    for (const char **step = j->kind == SAFE ? safe : smart; *step; step++) {
        if (set_state(j, *step, 100, "") < 0) goto done;
        usleep(STEP_MS * 1000);
    }
    /* the restart: the device comes back with the new firmware, unless the site was reset meanwhile */
    pthread_mutex_lock(&s_lock);
    int current = j->gen == g_gen;
    pthread_mutex_unlock(&s_lock);
    if (current && stub_device_fw(j->mac, ip, model, fw, j->version) == 0) {
        snprintf(j->fw, sizeof j->fw, "%s", fw);
        set_state(j, "IDLE", 0, "");
    }
done:
    end_job(j, end);
    free(j);
    return NULL;
}

static void status_report(const char *mac, const char *ip, const char *fw)
{
    char text[256];
    pthread_mutex_lock(&s_lock);
    fupdev_t *f = fup_dev(mac);
    if (f) snprintf(text, sizeof text, "%s|%d|%s|%s", f->state, f->progress, fw, f->info);
    pthread_mutex_unlock(&s_lock);
    if (f) queue_report(mac, ip, text);
}

/* The update component's commands (uptk_stub.c's handler table): the answer word, NULL for ok. */
const char *fup_command(const char *sub, char **p, int np)
{
    char ip[64], model[32], fw[32];
    if (!strcmp(sub, "GET_DIRECTOR_INFO")) {
        char mac[64], par[160];
        int devType, server = stub_local_device(mac, &devType);
        snprintf(par, sizeof par, "%s|%d|0|%d|", mac, devType, server);
        stub_notify("FUP_SRV_STD_INT", "FUP_SRV_CARRIER_EVENT", "DIRECTOR_INFO", par, 300);
        return NULL;
    }
    int update = !strcmp(sub, "SMART_UPDATE") || !strcmp(sub, "SAFE_DOWNLOAD"), flex = !strcmp(sub, "FLEX_OPTIONS");
    if (!update && !flex && strcmp(sub, "CANCEL") && strcmp(sub, "GET_STATUS")) return "ko";
    if (np < 1 || stub_device_fw(p[0], ip, model, fw, NULL) != 0) return "ko";
    if (!strcmp(sub, "GET_STATUS")) { status_report(p[0], ip, fw); return NULL; }

    pthread_mutex_lock(&s_lock);
    fupdev_t *f = fup_dev(p[0]);
    int running = f && f->running, failed = f && !running && strcmp(f->state, "IDLE");
    if (f && !strcmp(sub, "CANCEL")) {
        if (running) f->cancel = 1;
        else { strcpy(f->state, "IDLE"); f->progress = 0; f->info[0] = 0; }
    }
    int start = f && !running && !failed && (update ? np >= 5 : flex && np >= 4);
    if (start) { f->running = 1; f->progress = 0; f->info[0] = 0; }
    unsigned gen = g_gen;
    pthread_mutex_unlock(&s_lock);
    if (!f) return "ko";
    if (!strcmp(sub, "CANCEL")) {
        if (!running) {
            char text[128];
            snprintf(text, sizeof text, "CANCEL_CONFIRMED|0|%s|", fw);
            queue_report(p[0], ip, text);
        }
        return NULL;
    }
    if (!start) {                               /* busy, or in error until cancelled: it says where it is */
        status_report(p[0], ip, fw);
        return running || failed ? NULL : "ko";
    }
    job_t *j = calloc(1, sizeof *j);
    snprintf(j->mac, sizeof j->mac, "%s", p[0]);
    snprintf(j->ip, sizeof j->ip, "%s", ip);
    snprintf(j->fw, sizeof j->fw, "%s", fw);
    if (flex) snprintf(j->options, sizeof j->options, "%s", p[3]);
    else { snprintf(j->url, sizeof j->url, "%s", p[3]); snprintf(j->version, sizeof j->version, "%s", p[4]); }
    j->kind = flex ? FLEX : !strcmp(sub, "SAFE_DOWNLOAD") ? SAFE : SMART;
    j->gen = gen;
    pthread_t t;
    if (pthread_create(&t, NULL, job_thread, j) != 0) { end_job(j, "IDLE"); free(j); return "ko"; }
    pthread_detach(t);
    return NULL;
}
