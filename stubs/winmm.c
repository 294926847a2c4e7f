/*
 * Stand-in for Windows' winmm.dll on Linux, built as libwinmm.so: the waveOut functions that
 * src/Native.cs declares, on a plain device with no sound card behind it.
 *
 * Each written buffer is appended as raw PCM to the file named by WINMM_STUB_OUT (nothing is
 * written when it is unset), and its header is marked done (WHDR_DONE) once its playing time has
 * passed, by a timer thread of the device's own; a reset marks every queued header done at once.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <time.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_NOMEM 7
#define WAVERR_STILLPLAYING 33
#define WAVERR_UNPREPARED 34
#define WHDR_DONE 0x01
#define WHDR_PREPARED 0x02
#define WHDR_INQUEUE 0x10
#define QUEUE 16

#pragma pack(push, 2)
typedef struct {
    uint16_t wFormatTag, nChannels;
    uint32_t nSamplesPerSec, nAvgBytesPerSec;
    uint16_t nBlockAlign, wBitsPerSample, cbSize;
} WAVEFORMATEX;
#pragma pack(pop)

typedef struct WAVEHDR {
    char *lpData;
    uint32_t dwBufferLength, dwBytesRecorded;
    uintptr_t dwUser;
    uint32_t dwFlags, dwLoops;
    struct WAVEHDR *lpNext;
    uintptr_t reserved;
} WAVEHDR;

typedef struct {
    pthread_mutex_t lock;
    pthread_cond_t wake;
    pthread_t timer;
    int closing;
    uint32_t bytes_per_sec;
    double busy_until;   /* buffers play one after another */
    int count;
    WAVEHDR *hdr[QUEUE];
    double due[QUEUE];
} Device;

static double now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_REALTIME, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

static void finish(Device *d, int i)
{
    d->hdr[i]->dwFlags = (d->hdr[i]->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE;
    d->hdr[i] = d->hdr[--d->count];
    d->due[i] = d->due[d->count];
}

static void *timer_thread(void *arg)
{
    Device *d = arg;
    pthread_mutex_lock(&d->lock);
    while (!d->closing) {
        double first = 0;
        for (int i = 0; i < d->count;) {
            if (d->due[i] <= now()) { finish(d, i); continue; }
            if (!first || d->due[i] < first) first = d->due[i];
            i++;
        }
        if (!first) { pthread_cond_wait(&d->wake, &d->lock); continue; }
        struct timespec until = { (time_t)first, (long)((first - (time_t)first) * 1e9) };
        pthread_cond_timedwait(&d->wake, &d->lock, &until);
    }
    pthread_mutex_unlock(&d->lock);
    return NULL;
}

int waveOutOpen(Device **out, uint32_t device, const WAVEFORMATEX *format, uintptr_t callback, uintptr_t instance, uint32_t flags)
{
    (void)device; (void)callback; (void)instance; (void)flags;
    Device *d = calloc(1, sizeof *d);
    if (!d) return MMSYSERR_NOMEM;
    pthread_mutex_init(&d->lock, NULL);
    pthread_cond_init(&d->wake, NULL);
    d->bytes_per_sec = format->nAvgBytesPerSec ? format->nAvgBytesPerSec : 1;
    pthread_create(&d->timer, NULL, timer_thread, d);
    *out = d;
    return MMSYSERR_NOERROR;
}

int waveOutPrepareHeader(Device *d, WAVEHDR *h, uint32_t size)
{
    (void)size;
    if (!d) return MMSYSERR_INVALHANDLE;
    h->dwFlags = (h->dwFlags | WHDR_PREPARED) & ~WHDR_DONE;
    return MMSYSERR_NOERROR;
}

int waveOutWrite(Device *d, WAVEHDR *h, uint32_t size)
{
    (void)size;
    if (!d) return MMSYSERR_INVALHANDLE;
    if (!(h->dwFlags & WHDR_PREPARED)) return WAVERR_UNPREPARED;
    const char *path = getenv("WINMM_STUB_OUT");
    if (path && *path) {
        FILE *f = fopen(path, "ab");
        if (f) {
            fwrite(h->lpData, 1, h->dwBufferLength, f);
            fclose(f);
        }
    }
    pthread_mutex_lock(&d->lock);
    if (d->count == QUEUE) {
        pthread_mutex_unlock(&d->lock);
        return MMSYSERR_NOMEM;
    }
    double start = d->busy_until > now() ? d->busy_until : now();
    d->busy_until = start + (double)h->dwBufferLength / d->bytes_per_sec;
    h->dwFlags = (h->dwFlags & ~WHDR_DONE) | WHDR_INQUEUE;
    d->hdr[d->count] = h;
    d->due[d->count++] = d->busy_until;
    pthread_cond_signal(&d->wake);
    pthread_mutex_unlock(&d->lock);
    return MMSYSERR_NOERROR;
}

int waveOutUnprepareHeader(Device *d, WAVEHDR *h, uint32_t size)
{
    (void)size;
    if (!d) return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&d->lock);
    int playing = (h->dwFlags & WHDR_INQUEUE) != 0;
    if (!playing) h->dwFlags &= ~WHDR_PREPARED;
    pthread_mutex_unlock(&d->lock);
    return playing ? WAVERR_STILLPLAYING : MMSYSERR_NOERROR;
}

int waveOutReset(Device *d)
{
    if (!d) return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&d->lock);
    while (d->count) finish(d, 0);
    d->busy_until = 0;
    pthread_mutex_unlock(&d->lock);
    return MMSYSERR_NOERROR;
}

int waveOutClose(Device *d)
{
    if (!d) return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&d->lock);
    if (d->count) {
        pthread_mutex_unlock(&d->lock);
        return WAVERR_STILLPLAYING;
    }
    d->closing = 1;
    pthread_cond_signal(&d->wake);
    pthread_mutex_unlock(&d->lock);
    pthread_join(d->timer, NULL);
    pthread_mutex_destroy(&d->lock);
    pthread_cond_destroy(&d->wake);
    free(d);
    return MMSYSERR_NOERROR;
}
