// Stand-in for the Windows audio device, winmm's waveOut functions: no sound is made; each stream
// plays its buffers against a monotonic clock (at the stream's rate, paused time not counted) and
// marks them WHDR_DONE when played. A background thread updates open streams every 10 ms so the
// flag changes without a call. If WINMM_LOG_DIR is set (read at each open), each stream records its
// calls, one line each, into <dir>/stream-<pid>-<n>.log; a write of 16-bit samples logs its byte
// count and its peak absolute sample.
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef uint32_t DWORD, UINT, MMRESULT;
typedef uint16_t WORD;
#pragma pack(push, 2)
typedef struct { WORD wFormatTag, nChannels; DWORD nSamplesPerSec, nAvgBytesPerSec; WORD nBlockAlign, wBitsPerSample, cbSize; } WAVEFORMATEX;
#pragma pack(pop)
typedef struct WAVEHDR { char *lpData; DWORD dwBufferLength, dwBytesRecorded; uintptr_t dwUser; DWORD dwFlags, dwLoops; struct WAVEHDR *lpNext; uintptr_t reserved; } WAVEHDR;
_Static_assert(sizeof(WAVEFORMATEX) == 18 && sizeof(WAVEHDR) == 48, "Windows x64 layouts");
enum { WHDR_DONE = 1, WHDR_PREPARED = 2, WHDR_INQUEUE = 0x10 };
enum { MMSYSERR_NOERROR = 0, MMSYSERR_INVALHANDLE = 5, MMSYSERR_INVALPARAM = 11, WAVERR_BADFORMAT = 32, WAVERR_STILLPLAYING = 33, WAVERR_UNPREPARED = 34 };

// played counts sample frames of the head buffer; queue is the list of written buffers (lpNext).
typedef struct Stream { struct Stream *next; FILE *log; double rate, played, last; DWORD block, bits; int paused; WAVEHDR *queue; } Stream, *HWAVEOUT;

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static pthread_once_t once = PTHREAD_ONCE_INIT;
static Stream *streams;
static int opened;

static double now(void) { struct timespec t; clock_gettime(CLOCK_MONOTONIC, &t); return t.tv_sec + t.tv_nsec / 1e9; }

static void say(Stream *s, const char *fmt, ...)
{
    if (!s->log) return;
    va_list a; va_start(a, fmt); vfprintf(s->log, fmt, a); va_end(a);
    fputc('\n', s->log); fflush(s->log);
}

static void finish(WAVEHDR *h) { h->dwFlags = (h->dwFlags | WHDR_DONE) & ~WHDR_INQUEUE; }

// Brings the stream's clock to now; finished buffers leave the queue marked done.
static void advance(Stream *s)
{
    double t = now();
    if (!s->paused) s->played += (t - s->last) * s->rate;
    s->last = t;
    while (s->queue && s->played >= s->queue->dwBufferLength / s->block)
    {
        s->played -= s->queue->dwBufferLength / s->block;
        finish(s->queue); s->queue = s->queue->lpNext;
        say(s, "done");
    }
    if (!s->queue) s->played = 0;
}

static void *tick(void *arg)
{
    for (;;)
    {
        pthread_mutex_lock(&mu);
        for (Stream *s = streams; s; s = s->next) advance(s);
        pthread_mutex_unlock(&mu);
        usleep(10000);
    }
    return arg;
}

static void start(void) { pthread_t t; pthread_create(&t, NULL, tick, NULL); pthread_detach(t); }

// Every call takes the lock and brings its stream up to date first.
static Stream *enter(HWAVEOUT h)
{
    pthread_mutex_lock(&mu);
    for (Stream *s = streams; s; s = s->next) if (s == h) { advance(s); return s; }
    return NULL;
}
static MMRESULT leave(MMRESULT r) { pthread_mutex_unlock(&mu); return r; }

MMRESULT waveOutOpen(HWAVEOUT *phwo, UINT device, const WAVEFORMATEX *f, uintptr_t callback, uintptr_t instance, DWORD flags)
{
    if (!phwo || !f) return MMSYSERR_INVALPARAM;
    if (f->wFormatTag != 1 || !f->nBlockAlign || !f->nSamplesPerSec) return WAVERR_BADFORMAT;
    pthread_once(&once, start);
    Stream *s = calloc(1, sizeof *s);
    s->rate = f->nSamplesPerSec; s->block = f->nBlockAlign; s->bits = f->wBitsPerSample; s->last = now();
    const char *dir = getenv("WINMM_LOG_DIR");
    pthread_mutex_lock(&mu);
    int n = ++opened;
    if (dir && *dir)
    {
        char path[4096];
        mkdir(dir, 0777);
        snprintf(path, sizeof path, "%s/stream-%d-%04d.log", dir, (int)getpid(), n);
        s->log = fopen(path, "w");
    }
    s->next = streams; streams = s; *phwo = s;
    say(s, "open rate=%u channels=%u bits=%u", f->nSamplesPerSec, f->nChannels, f->wBitsPerSample);
    return leave(MMSYSERR_NOERROR);
}

MMRESULT waveOutPrepareHeader(HWAVEOUT h, WAVEHDR *p, UINT size)
{
    Stream *s = enter(h); if (!s) return leave(MMSYSERR_INVALHANDLE);
    if (!p || size < sizeof(WAVEHDR)) return leave(MMSYSERR_INVALPARAM);
    p->dwFlags |= WHDR_PREPARED;
    return leave(MMSYSERR_NOERROR);
}

MMRESULT waveOutUnprepareHeader(HWAVEOUT h, WAVEHDR *p, UINT size)
{
    Stream *s = enter(h); if (!s) return leave(MMSYSERR_INVALHANDLE);
    if (!p || size < sizeof(WAVEHDR)) return leave(MMSYSERR_INVALPARAM);
    if (p->dwFlags & WHDR_INQUEUE) return leave(WAVERR_STILLPLAYING);
    p->dwFlags &= ~WHDR_PREPARED;
    return leave(MMSYSERR_NOERROR);
}

MMRESULT waveOutWrite(HWAVEOUT h, WAVEHDR *p, UINT size)
{
    Stream *s = enter(h); if (!s) return leave(MMSYSERR_INVALHANDLE);
    if (!p || size < sizeof(WAVEHDR)) return leave(MMSYSERR_INVALPARAM);
    if (!(p->dwFlags & WHDR_PREPARED)) return leave(WAVERR_UNPREPARED);
    p->dwFlags = (p->dwFlags | WHDR_INQUEUE) & ~WHDR_DONE; p->lpNext = NULL;
    WAVEHDR **tail = &s->queue;
    while (*tail) tail = &(*tail)->lpNext;
    *tail = p;
    int peak = 0;
    for (DWORD i = 0; s->bits == 16 && i + 1 < p->dwBufferLength; i += 2)
    {
        int v = abs(*(int16_t *)(p->lpData + i));
        if (v > peak) peak = v;
    }
    say(s, "write %u peak %d", p->dwBufferLength, peak);
    advance(s);
    return leave(MMSYSERR_NOERROR);
}

MMRESULT waveOutPause(HWAVEOUT h)
{
    Stream *s = enter(h); if (!s) return leave(MMSYSERR_INVALHANDLE);
    s->paused = 1;
    say(s, "pause");
    return leave(MMSYSERR_NOERROR);
}

MMRESULT waveOutRestart(HWAVEOUT h)
{
    Stream *s = enter(h); if (!s) return leave(MMSYSERR_INVALHANDLE);
    s->paused = 0;
    say(s, "restart");
    return leave(MMSYSERR_NOERROR);
}

// Stops playback: every queued buffer is marked done at once.
MMRESULT waveOutReset(HWAVEOUT h)
{
    Stream *s = enter(h); if (!s) return leave(MMSYSERR_INVALHANDLE);
    for (WAVEHDR *p = s->queue; p; p = p->lpNext) finish(p);
    s->queue = NULL; s->played = 0;
    say(s, "reset");
    return leave(MMSYSERR_NOERROR);
}

MMRESULT waveOutClose(HWAVEOUT h)
{
    Stream *s = enter(h); if (!s) return leave(MMSYSERR_INVALHANDLE);
    if (s->queue) return leave(WAVERR_STILLPLAYING);
    say(s, "close");
    if (s->log) fclose(s->log);
    Stream **link = &streams;
    while (*link != s) link = &(*link)->next;
    *link = s->next;
    free(s);
    return leave(MMSYSERR_NOERROR);
}
