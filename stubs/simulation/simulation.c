/*
 * Stand-in for the simulation library's two native DLLs, libTime.dll and libSnapshot.dll, which
 * can't be had here. ElleLix.HistClient.CommonTypes.dll.config maps both to this library.
 * The simulated clock is the setting SIM_TIME (UTC seconds since 1970): set, the clock is
 * simulated; unset, it is not. SIM_RESET and SIM_SNAPSHOT_REQUEST give the reset flag and the
 * snapshot request.
 */
#include <stdlib.h>

/* 100-nanosecond intervals from 1601-01-01 to 1970-01-01, the start of a Windows file time. */
#define FILETIME_1970 116444736000000000LL

static long long setting(const char *name)
{
    const char *value = getenv(name);
    return value ? atoll(value) : 0;
}

int baseIsSimTime(void)
{
    return getenv("SIM_TIME") != NULL;
}

int baseTimeSetup(void)
{
    return baseIsSimTime();
}

unsigned int baseGetTime(void)
{
    return (unsigned int)setting("SIM_TIME");
}

long long baseGetFileTime(void)
{
    return FILETIME_1970 + setting("SIM_TIME") * 10000000LL;
}

long long baseGetReset(void)
{
    return setting("SIM_RESET");
}

int sseInitialize(const char *programId, int connectionId)
{
    return 0;
}

int sseGetSnapshotRequest(void)
{
    return (int)setting("SIM_SNAPSHOT_REQUEST");
}
