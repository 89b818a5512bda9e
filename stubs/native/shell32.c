/* Stand-in for shell32.dll (see desktop.h): what the shell is asked to open is written to the desktop
 * log, as "shell OPERATION FILE". */
#include "desktop.h"

intptr_t ShellExecuteA(intptr_t window, const char *operation, const char *file, const char *parameters, const char *directory, int show)
{
    desktop_log("shell %s %s", operation ? operation : "open", file);
    return 33; /* above 32: done */
}
