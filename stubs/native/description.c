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
