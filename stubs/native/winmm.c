/* Stand-in for the Windows multimedia timer (winmm.dll) that Net.Core's PrecisionTimer calls:
 * timeGetDevCaps, timeSetEvent (periodic or one-shot, calling the callback on a thread of its
 * own at the period asked) and timeKillEvent. Built as libwinmm.so, found on LD_LIBRARY_PATH. */
#include <pthread.h>
#include <time.h>

#define TIME_PERIODIC 1
#define MAX_TIMERS 64

typedef void (*TimeProc)(int id, int msg, int user, int param1, int param2);

typedef struct
{
    int used;
    int killed;
    int delay;
    int user;
    int mode;
    TimeProc proc;
    pthread_t thread;
    pthread_mutex_t lock;
} Timer;

typedef struct
{
    int periodMin;
    int periodMax;
} TimerCaps;

static Timer timers[MAX_TIMERS];
static pthread_mutex_t table_lock = PTHREAD_MUTEX_INITIALIZER;

int timeGetDevCaps(TimerCaps *caps, int size)
{
    if (!caps || size < (int)sizeof(TimerCaps))
        return 97; /* TIMERR_NOCANDO */
    caps->periodMin = 1;
    caps->periodMax = 1000000;
    return 0;
}

static void *run_timer(void *argument)
{
    Timer *timer = (Timer *)argument;
    int id = (int)(timer - timers) + 1;
    struct timespec next;
    int done = 0;

    clock_gettime(CLOCK_MONOTONIC, &next);
    while (!done)
    {
        next.tv_sec += timer->delay / 1000;
        next.tv_nsec += (long)(timer->delay % 1000) * 1000000L;
        if (next.tv_nsec >= 1000000000L)
        {
            next.tv_sec++;
            next.tv_nsec -= 1000000000L;
        }
        clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &next, NULL);
        pthread_mutex_lock(&timer->lock);
        if (!timer->killed)
            timer->proc(id, 0, timer->user, 0, 0);
        done = timer->killed || timer->mode != TIME_PERIODIC;
        pthread_mutex_unlock(&timer->lock);
    }
    pthread_mutex_lock(&table_lock);
    pthread_mutex_destroy(&timer->lock);
    timer->used = 0;
    pthread_mutex_unlock(&table_lock);
    return NULL;
}

int timeSetEvent(int delay, int resolution, TimeProc proc, int user, int mode)
{
    int i;
    (void)resolution;
    if (!proc || delay < 1)
        return 0;
    pthread_mutex_lock(&table_lock);
    for (i = 0; i < MAX_TIMERS && timers[i].used; i++)
        ;
    if (i == MAX_TIMERS)
    {
        pthread_mutex_unlock(&table_lock);
        return 0;
    }
    timers[i].used = 1;
    timers[i].killed = 0;
    timers[i].delay = delay;
    timers[i].user = user;
    timers[i].mode = mode;
    timers[i].proc = proc;
    pthread_mutex_init(&timers[i].lock, NULL);
    if (pthread_create(&timers[i].thread, NULL, run_timer, &timers[i]) != 0)
    {
        pthread_mutex_destroy(&timers[i].lock);
        timers[i].used = 0;
        pthread_mutex_unlock(&table_lock);
        return 0;
    }
    pthread_detach(timers[i].thread);
    pthread_mutex_unlock(&table_lock);
    return i + 1;
}

/* After it returns no further callback starts. Called from the timer's own callback (as a
 * one-shot PrecisionTimer stops itself) it only marks the timer. */
int timeKillEvent(int id)
{
    Timer *timer;
    if (id < 1 || id > MAX_TIMERS || !timers[id - 1].used)
        return 96; /* TIMERR_NOCANDO */
    timer = &timers[id - 1];
    if (pthread_equal(pthread_self(), timer->thread))
        timer->killed = 1;
    else
    {
        pthread_mutex_lock(&timer->lock);
        timer->killed = 1;
        pthread_mutex_unlock(&timer->lock);
    }
    return 0;
}
