/* Stand-in for the Windows host's user32.dll, built as libuser32.so for Mono on machines without Windows.
   It has only the functions that Moonlight Launcher imports. No window here receives a posted message or a hotkey. */
#include <stdint.h>

/* The same number for the same text, in the range Windows gives registered messages (0xC000-0xFFFF). */
int RegisterWindowMessageW(const uint16_t *text) {
 uint32_t hash = 2166136261u;
 for (; text && *text; text++) hash = (hash ^ *text) * 16777619u;
 return 0xC000 + (int)(hash % 0x4000);
}
int PostMessage(void *window, int message, void *wparam, void *lparam) { return 0; }
int RegisterHotKey(void *window, int id, int modifiers, int key) { return 0; }
int UnregisterHotKey(void *window, int id) { return 0; }
int DestroyIcon(void *icon) { return 0; }
