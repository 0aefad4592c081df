/* Stand-in for the parts of Windows' kernel32 that the programs call, for Mono's
   DllImport("kernel32") on Linux. Libraries are loaded with dlopen; there are no 8.3 names; SIGHUP and SIGTERM
   stand for the logoff and shutdown console events. */
#include <dlfcn.h>
#include <pthread.h>
#include <signal.h>
#include <stdint.h>
#include <string.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_BAD_EXE_FORMAT 193

static __thread int last_error;
static uint32_t error_mode;

uint32_t SetErrorMode(uint32_t mode)
{
    uint32_t previous = error_mode;
    error_mode = mode;
    return previous;
}

void *LoadLibrary(const char *path)
{
    void *module = dlopen(path, RTLD_NOW);
    if (module == NULL)
        last_error = access(path, F_OK) == 0 ? ERROR_BAD_EXE_FORMAT : ERROR_FILE_NOT_FOUND;
    return module;
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}

int GetLastError(void)
{
    return last_error;
}

/* Returns the length copied, or the size needed (with its terminator) when the buffer is too small. */
int GetShortPathName(const char *path, char *buffer, int size)
{
    int length = (int)strlen(path);
    if (access(path, F_OK) != 0)
    {
        last_error = ERROR_FILE_NOT_FOUND;
        return 0;
    }
    if (buffer == NULL || size <= length)
        return length + 1;
    memcpy(buffer, path, length + 1);
    return length;
}

#define CTRL_LOGOFF_EVENT 5
#define CTRL_SHUTDOWN_EVENT 6

static int (*ctrl_handler)(int);
static int signal_pipe[2] = { -1, -1 };

static void on_signal(int signo)
{
    char event = signo == SIGHUP ? CTRL_LOGOFF_EVENT : CTRL_SHUTDOWN_EVENT;
    if (write(signal_pipe[1], &event, 1) < 0) { }
}

/* Calls the handler from a thread of its own, not inside the signal handler. */
static void *dispatch(void *unused)
{
    char event;
    while (read(signal_pipe[0], &event, 1) == 1)
        if (ctrl_handler != NULL)
            ctrl_handler(event);
    return unused;
}

int SetConsoleCtrlHandler(int (*handler)(int), int add)
{
    ctrl_handler = add ? handler : NULL;
    if (add && signal_pipe[0] < 0) {
        pthread_t thread;
        struct sigaction action;
        if (pipe(signal_pipe) != 0)
            return 0;
        pthread_create(&thread, NULL, dispatch, NULL);
        memset(&action, 0, sizeof action);
        action.sa_handler = on_signal;
        sigaction(SIGHUP, &action, NULL);
        sigaction(SIGTERM, &action, NULL);
    }
    return 1;
}
