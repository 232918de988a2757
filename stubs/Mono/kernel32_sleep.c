/* Stand-in for kernel32.dll's Sleep under Mono, which has none: src/App.config maps the
   program's Sleep import here. Sleeps the given milliseconds. */
#include <unistd.h>

void Sleep(int dwMilliseconds)
{
    usleep((useconds_t)dwMilliseconds * 1000);
}
