/*
 * Stand-in for the one Windows API function that the agent imports from kernel32:
 * GetPrivateProfileString, reading a value from an INI file. Built into libkernel32.so
 * beside MelnovoAgent.exe, where Mono looks for "kernel32".
 * Section and key match without case, the value is trimmed, a missing key gives the
 * default ("" for NULL), at most size-1 characters are copied and their count is returned.
 * A '\' in the path is read as '/'.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *trim(char *text)
{
    char *end;
    while (isspace((unsigned char)*text))
        text++;
    end = text + strlen(text);
    while (end > text && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return text;
}

static unsigned int copy_value(const char *value, char *retVal, int size)
{
    size_t count;
    if (retVal == NULL || size <= 0)
        return 0;
    count = strlen(value);
    if (count > (size_t)(size - 1))
        count = (size_t)(size - 1);
    memcpy(retVal, value, count);
    retVal[count] = '\0';
    return (unsigned int)count;
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *def,
                                     char *retVal, int size, const char *filePath)
{
    char path[4096];
    char line[4096];
    char *p;
    FILE *file;
    int inSection = 0;
    unsigned int count;

    if (filePath == NULL || strlen(filePath) >= sizeof(path))
        return copy_value(def ? def : "", retVal, size);
    strcpy(path, filePath);
    for (p = path; *p; p++)
        if (*p == '\\')
            *p = '/';

    file = fopen(path, "r");
    if (file == NULL)
        return copy_value(def ? def : "", retVal, size);

    while (fgets(line, sizeof(line), file) != NULL)
    {
        char *text = trim(line);
        char *equals;
        if (*text == '\0' || *text == ';')
            continue;
        if (*text == '[')
        {
            char *close = strchr(text, ']');
            if (close != NULL)
                *close = '\0';
            inSection = section != NULL && strcasecmp(trim(text + 1), section) == 0;
            continue;
        }
        equals = strchr(text, '=');
        if (!inSection || equals == NULL || key == NULL)
            continue;
        *equals = '\0';
        if (strcasecmp(trim(text), key) == 0)
        {
            count = copy_value(trim(equals + 1), retVal, size);
            fclose(file);
            return count;
        }
    }
    fclose(file);
    return copy_value(def ? def : "", retVal, size);
}
