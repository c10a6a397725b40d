/*
 * Stand-in for the four kernel32 calls that the program makes, which don't exist off Windows:
 * the profile-string calls read and write INI files, and as a file system here has no 8.3 names,
 * the long and the short form of a path are both the path itself. The stubs project builds it
 * with gcc into libkernel32.so.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

/* Whether the text from start to end, spaces trimmed, is name without regard to case. */
static int same_name(const char *start, const char *end, const char *name)
{
    while (start < end && isspace((unsigned char)*start))
        start++;
    while (end > start && isspace((unsigned char)end[-1]))
        end--;
    return (size_t)(end - start) == strlen(name) && strncasecmp(start, name, end - start) == 0;
}

/* Whether line is a section header "[name]"; if so, whether it names section. */
static int section_line(const char *line, const char *section, int *matches)
{
    const char *open = line + strspn(line, " \t");
    const char *close = strchr(open, ']');
    if (*open != '[' || close == NULL)
        return 0;
    *matches = same_name(open + 1, close, section);
    return 1;
}

/* The value of line when it is "key=value" for key, else NULL. */
static const char *key_value(const char *line, const char *key)
{
    const char *equals = strchr(line, '=');
    return equals != NULL && same_name(line, equals, key) ? equals + 1 : NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *buffer, int size, const char *file)
{
    FILE *in = fopen(file, "r");
    char *line = NULL, *found = NULL;
    size_t capacity = 0;
    int in_section = 0, matches;

    while (in != NULL && found == NULL && getline(&line, &capacity, in) != -1) {
        if (section_line(line, section, &matches))
            in_section = matches;
        else if (in_section && key_value(line, key) != NULL)
            found = strdup(key_value(line, key));
    }
    if (in != NULL)
        fclose(in);
    free(line);

    const char *value = found != NULL ? found : def;
    while (isspace((unsigned char)*value))
        value++;
    int length = strlen(value);
    while (length > 0 && isspace((unsigned char)value[length - 1]))
        length--;
    if (length > size - 1)
        length = size > 0 ? size - 1 : 0;
    if (size > 0) {
        memcpy(buffer, value, length);
        buffer[length] = '\0';
    }
    free(found);
    return length;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    FILE *in = fopen(file, "r");
    char *text = NULL, *line = NULL;
    size_t text_length = 0, capacity = 0;
    FILE *out = open_memstream(&text, &text_length);
    int in_section = 0, written = 0, matches;

    while (in != NULL && getline(&line, &capacity, in) != -1) {
        if (section_line(line, section, &matches)) {
            if (in_section && !written) {
                fprintf(out, "%s=%s\n", key, value);
                written = 1;
            }
            in_section = matches;
        } else if (in_section && !written && key_value(line, key) != NULL) {
            fprintf(out, "%s=%s\n", key, value);
            written = 1;
            continue;
        }
        fputs(line, out);
        if (line[strlen(line) - 1] != '\n')
            fputc('\n', out);
    }
    if (!written) {
        if (!in_section)
            fprintf(out, "[%s]\n", section);
        fprintf(out, "%s=%s\n", key, value);
    }
    if (in != NULL)
        fclose(in);
    free(line);
    fclose(out);

    FILE *target = fopen(file, "w");
    int ok = target != NULL && fwrite(text, 1, text_length, target) == text_length;
    if (target != NULL && fclose(target) != 0)
        ok = 0;
    free(text);
    return ok;
}

/* The path itself when it exists: its length, or the size needed when the buffer is too small. */
static int existing_path(const char *path, char *buffer, int size)
{
    if (size > 0)
        buffer[0] = '\0';
    if (access(path, F_OK) != 0)
        return 0;
    int length = strlen(path);
    if (length >= size)
        return length + 1;
    memcpy(buffer, path, length + 1);
    return length;
}

int GetLongPathName(const char *path, char *buffer, int size)
{
    return existing_path(path, buffer, size);
}

int GetShortPathName(const char *path, char *buffer, int size)
{
    return existing_path(path, buffer, size);
}
