/* Stand-in for the Windows kernel32.dll: only LoadLibrary, which OpenVrApi's constructor
   imports, here loading the library through dlopen. Built to kernel32.dll.so by Stubs.csproj. */
#include <dlfcn.h>

void *LoadLibrary(const char *path)
{
    return dlopen(path, RTLD_NOW | RTLD_GLOBAL);
}
