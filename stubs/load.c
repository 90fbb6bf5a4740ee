/*
 * Part of the stand-in for the native client library (handing on to MariaDB). Under Mono on Linux
 * the driver's kernel32 LoadLibrary import is mapped here (see Sybase.AdoNet4.AseClient.dll.config).
 */
#include <dlfcn.h>
#include "drv.h"

EXPORT void *LoadLibrary(const char *name)
{
	return dlopen(name, RTLD_NOW | RTLD_GLOBAL);
}
