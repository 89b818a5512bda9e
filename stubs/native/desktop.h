/* Stand-in for the Windows desktop (user32, kernel32): a plain desktop whose windows are listed, one
 * per line as "class<TAB>title<TAB>process", in the file named by RS_DESKTOP_WINDOWS; a window's handle
 * is its line number. What the program does to the desktop is written, one readable line each, to the
 * file named by RS_DESKTOP_LOG (stderr when unset). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_WINDOWS 64
/* A window's process ID is this plus its handle: above Linux's largest pid_max, so no real process has it. */
#define PROCESS_BASE 4194304

typedef struct
{
    char cls[128];
    char title[256];
    char process[128];
} window_t;

/* Reads the window list again on every call, so a test may change it between two actions. */
static inline int read_windows(window_t *windows)
{
    const char *path = getenv("RS_DESKTOP_WINDOWS");
    FILE *file = path ? fopen(path, "r") : NULL;
    char line[600];
    int count = 0;
    if (!file)
        return 0;
    while (count < MAX_WINDOWS && fgets(line, sizeof line, file))
    {
        char *cls = strtok(line, "\t\r\n"), *title = strtok(NULL, "\t\r\n"), *process = strtok(NULL, "\t\r\n");
        if (!cls)
            continue;
        snprintf(windows[count].cls, sizeof windows[count].cls, "%s", cls);
        snprintf(windows[count].title, sizeof windows[count].title, "%s", title ? title : "");
        snprintf(windows[count].process, sizeof windows[count].process, "%s", process ? process : "");
        count++;
    }
    fclose(file);
    return count;
}

#include <stdarg.h>

/* Writes one line to the log file named by the environment variable (stderr when it is unset). */
static inline void log_to(const char *variable, const char *format, va_list args)
{
    const char *path = getenv(variable);
    FILE *file = path ? fopen(path, "a") : stderr;
    if (!file)
        return;
    vfprintf(file, format, args);
    fputc('\n', file);
    if (file != stderr)
        fclose(file);
}

/* Writes one line to the desktop log (the devices' stand-ins and kernel32 log there too). */
static inline void desktop_log(const char *format, ...)
{
    va_list args;
    va_start(args, format);
    log_to("RS_DESKTOP_LOG", format, args);
    va_end(args);
}
