/* Stand-in for kernel32.dll's SetSystemPowerState, the device's power control that
 * SystemOperationHelper.WarmReset calls: it does not reboot this machine, it only reports the
 * request, on standard error or, where POWER_STATE_LOG names a file, as a line appended there.
 * Built as libkernel32.so and preloaded (stubs/native/env.sh). */
#include <stdio.h>
#include <stdlib.h>

int SetSystemPowerState(const void *state, int flags, int options)
{
    const char *path = getenv("POWER_STATE_LOG");
    FILE *log = path ? fopen(path, "a") : NULL;
    fprintf(log ? log : stderr, "SetSystemPowerState flags 0x%08X options %d\n", flags, options);
    if (log)
        fclose(log);
    (void)state;
    return 1;
}
