/* The machine description's reader, shared by the native stand-ins; see description.h. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "description.h"

char *read_description(const char *path)
{
    if (path == NULL)
        return NULL;
    FILE *file = fopen(path, "rb");
    if (file == NULL)
        return NULL;
    fseek(file, 0, SEEK_END);
    long size = ftell(file);
    fseek(file, 0, SEEK_SET);
    char *text = calloc(1, size + 1);
    if (text != NULL && fread(text, 1, size, file) != (size_t)size) {
        free(text);
        text = NULL;
    }
    fclose(file);
    return text;
}

const char *skip_space(const char *p)
{
    while (*p == ' ' || *p == '\t' || *p == '\r' || *p == '\n')
        p++;
    return p;
}

const char *field(const char *text, const char *key)
{
    char quoted[64];
    snprintf(quoted, sizeof(quoted), "\"%s\":", key);
    const char *p = strstr(text, quoted);
    return p != NULL ? skip_space(p + strlen(quoted)) : NULL;
}

const char *read_value(const char *p, double *value)
{
    p = skip_space(p);
    if (strncmp(p, "true", 4) == 0) {
        *value = 1;
        return p + 4;
    }
    if (strncmp(p, "false", 5) == 0) {
        *value = 0;
        return p + 5;
    }
    char *end;
    *value = strtod(p, &end);
    return end == p ? NULL : end;
}

const char *read_string(const char *p, uint16_t *out)
{
    int n = 0;
    if (p == NULL || *p != '"') {
        out[0] = 0;
        return NULL;
    }
    for (p++; *p != '\0' && *p != '"'; ) {
        unsigned char c = (unsigned char)*p++;
        uint16_t unit = c;
        if (c == '\\' && *p != '\0')
            unit = c = (unsigned char)*p++;
        if (c >= 0xE0 && p[0] != '\0' && p[1] != '\0') {
            unit = ((c & 0x0F) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F);
            p += 2;
        } else if (c >= 0xC0 && p[0] != '\0') {
            unit = ((c & 0x1F) << 6) | (p[0] & 0x3F);
            p++;
        }
        if (n < 255)
            out[n++] = unit;
    }
    out[n] = 0;
    return *p == '"' ? p + 1 : NULL;
}
