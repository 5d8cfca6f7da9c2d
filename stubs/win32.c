/* Stand-in for the Windows calls that the app makes and Mono lacks (user32's IsWindowVisible,
   SendMessage and RedrawWindow; kernel32's GlobalMemoryStatusEx). Built as libuser32.so beside
   the app on non-Windows builds. */
#include <stdint.h>
#include <sys/sysinfo.h>

int IsWindowVisible(void *window) { return 0; }

intptr_t SendMessage(void *window, int message, intptr_t wparam, intptr_t lparam) { return 0; }

int RedrawWindow(void *window, void *update, void *region, unsigned flags) { return 1; }

struct memory_status {
    uint32_t length, load;
    uint64_t total, available, page, available_page, virtual_total, available_virtual, extended;
};

int GlobalMemoryStatusEx(struct memory_status *status)
{
    struct sysinfo info;
    if (sysinfo(&info) != 0) return 0;
    status->total = (uint64_t)info.totalram * info.mem_unit;
    return 1;
}
