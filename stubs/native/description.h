/*
 * The machine description's reader, shared by the native stand-ins (NativeWrapper.c, wlanapi.c):
 * the JSON file that STUBS_MACHINE names, read whole on every call, and the scalar values in it.
 */
#ifndef DESCRIPTION_H
#define DESCRIPTION_H

/* The file at path as text (to be freed), or NULL when path is NULL or the file cannot be read. */
char *read_description(const char *path);

const char *skip_space(const char *p);

/* Reads one number or true/false at p into *value; returns the position after it, or NULL. */
const char *read_value(const char *p, double *value);

#endif
