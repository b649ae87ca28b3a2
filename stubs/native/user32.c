/*
 * Stand-in for user32.dll, Windows' keyboard and window calls, which Mono does not have. Built as
 * libuser32.so beside the programs, where Mono finds DllImport("user32.dll"), it exports the three
 * functions that the code declares (005's NativeMethods, SoldaZa's TouchPad) and answers from the
 * machine description (STUBS_MACHINE): its "lockKeys" list, the lock keys that are on ("CapsLock",
 * "NumLock", "ScrollLock"), and its "windows" list, the titles of the top-level windows. There is
 * no window system here: a simulated key goes to no window.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include "description.h"

#define VK_CAPITAL 0x14
#define VK_NUMLOCK 0x90
#define VK_SCROLL 0x91

static int same(const uint16_t *a, const uint16_t *b)
{
    while (*a != 0 && *a == *b) {
        a++;
        b++;
    }
    return *a == *b;
}

/* The place (from 1) of name in the description's list of strings "part", or 0 when it is not there. */
static int listed(const char *part, const uint16_t *name)
{
    char *text = read_description(getenv("STUBS_MACHINE"));
    if (text == NULL || name == NULL) {
        free(text);
        return 0;
    }
    int place = 0;
    const char *p = field(text, part);
    if (p != NULL && *p == '[') {
        uint16_t item[256];
        p = skip_space(p + 1);
        for (int i = 1; place == 0 && (p = read_string(p, item)) != NULL; i++) {
            if (same(item, name))
                place = i;
            p = skip_space(p);
            if (*p == ',')
                p = skip_space(p + 1);
        }
    }
    free(text);
    return place;
}

/* The low bit is set for a lock key that is on. */
short GetKeyState(int virtual_key)
{
    const uint16_t *name = virtual_key == VK_CAPITAL ? u"CapsLock"
                         : virtual_key == VK_NUMLOCK ? u"NumLock"
                         : virtual_key == VK_SCROLL ? u"ScrollLock" : NULL;
    return name != NULL && listed("lockKeys", name) ? 1 : 0;
}

/* A top-level window by its title (the class is not described): its handle, or zero. */
void *FindWindowW(const uint16_t *class_name, const uint16_t *window_name)
{
    (void)class_name;
    return (void *)(intptr_t)listed("windows", window_name);
}

void keybd_event(uint8_t virtual_key, uint8_t scan_code, uint32_t flags, int32_t extra_info)
{
    (void)virtual_key;
    (void)scan_code;
    (void)flags;
    (void)extra_info;
}
