/* Stand-in support: reads the device file named by PINPAD_SIM (key=value lines), which says what
   is connected and presented. The stand-ins read it on every call. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Copies the value of key into out; 0 when the file or the key is missing. */
static int sim_get(const char *key, char *out, size_t size)
{
    const char *path = getenv("PINPAD_SIM");
    char line[4096];
    size_t klen = strlen(key);
    FILE *f;
    if (path == NULL || (f = fopen(path, "r")) == NULL)
        return 0;
    while (fgets(line, sizeof line, f)) {
        if (strncmp(line, key, klen) == 0 && line[klen] == '=') {
            char *value = line + klen + 1;
            value[strcspn(value, "\r\n")] = '\0';
            snprintf(out, size, "%s", value);
            fclose(f);
            return 1;
        }
    }
    fclose(f);
    return 0;
}

static int sim_is(const char *key, const char *expected)
{
    char value[256];
    return sim_get(key, value, sizeof value) && strcmp(value, expected) == 0;
}

static long sim_number(const char *key, long fallback)
{
    char value[64];
    return sim_get(key, value, sizeof value) ? strtol(value, NULL, 10) : fallback;
}
