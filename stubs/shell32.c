/* Stand-in for the Windows host's shell32.dll, built as libshell32.so for Mono on machines without Windows.
   SHGetFileInfoW finds no icon: it zeroes the result, so the launcher shows the application icon. */
#include <stddef.h>
#include <string.h>

void *SHGetFileInfoW(const void *path, unsigned attributes, void *info, unsigned size, unsigned flags) {
 if (info) memset(info, 0, size);
 return NULL;
}
