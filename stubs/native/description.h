/*
 * The machine description's reader, shared by the native stand-ins (NativeWrapper.c, wlanapi.c,
 * user32.c): the JSON file that STUBS_MACHINE names, read whole on every call, and the scalar and
 * string values in it.
 */
#ifndef DESCRIPTION_H
#define DESCRIPTION_H

#include <stdint.h>

/* The file at path as text (to be freed), or NULL when path is NULL or the file cannot be read. */
char *read_description(const char *path);

const char *skip_space(const char *p);

/* The value after the first "key": in text, or NULL. */
const char *field(const char *text, const char *key);

/* Reads one number or true/false at p into *value; returns the position after it, or NULL. */
const char *read_value(const char *p, double *value);

/*
 * Reads the JSON string at p (UTF-8) as UTF-16 into out, 256 units with the terminator (a longer
 * string is cut); returns the position after its closing quote, or NULL when p is no string.
 */
const char *read_string(const char *p, uint16_t *out);

#endif
