/*
 * Stand-in for the five kernel32 INI profile functions that Met2023.Tool.IniHelper imports,
 * for runs on Linux, where there is no kernel32. It works on a plain INI text file:
 * "[section]" lines and "key=value" lines; names match without regard to case, as on Windows.
 * Built by the test project to libkernel32.so beside the test assembly; Windows uses its own.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { char **lines; int count; } Ini;

static Ini ini_read(const char *path)
{
    Ini ini = { NULL, 0 };
    FILE *f = fopen(path, "r");
    char buf[65536];
    if (!f)
        return ini;
    while (fgets(buf, sizeof buf, f)) {
        buf[strcspn(buf, "\r\n")] = 0;
        ini.lines = realloc(ini.lines, sizeof(char *) * (ini.count + 1));
        ini.lines[ini.count++] = strdup(buf);
    }
    fclose(f);
    return ini;
}

static void ini_free(Ini *ini)
{
    for (int i = 0; i < ini->count; i++)
        free(ini->lines[i]);
    free(ini->lines);
}

static char *trim(char *s)
{
    while (isspace((unsigned char)*s))
        s++;
    char *e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1]))
        *--e = 0;
    return s;
}

/* Section name of a "[name]" line copied to out, or 0 when the line is no section line. */
static int section_name(const char *line, char *out, size_t size)
{
    char tmp[65536];
    snprintf(tmp, sizeof tmp, "%s", line);
    char *s = trim(tmp);
    char *end = strchr(s, ']');
    if (*s != '[' || !end)
        return 0;
    *end = 0;
    snprintf(out, size, "%s", trim(s + 1));
    return 1;
}

/* Index of the section's line, or -1. */
static int find_section(const Ini *ini, const char *section)
{
    char name[65536];
    for (int i = 0; i < ini->count; i++)
        if (section_name(ini->lines[i], name, sizeof name) && strcasecmp(name, section) == 0)
            return i;
    return -1;
}

/* Index of the key's line inside the section that starts at line sec, or -1; *value points into it. */
static int find_key(const Ini *ini, int sec, const char *key, char **value)
{
    char name[65536];
    for (int i = sec + 1; i < ini->count && !section_name(ini->lines[i], name, sizeof name); i++) {
        char *eq = strchr(ini->lines[i], '=');
        if (!eq)
            continue;
        snprintf(name, sizeof name, "%.*s", (int)(eq - ini->lines[i]), ini->lines[i]);
        if (strcasecmp(trim(name), key) == 0) {
            *value = eq + 1;
            return i;
        }
    }
    return -1;
}

/* Copies src to dst of size bytes, cut to fit; returns the length copied. */
static int copy_out(char *dst, int size, const char *src)
{
    int n = (int)strlen(src);
    if (size <= 0)
        return 0;
    if (n > size - 1)
        n = size - 1;
    memcpy(dst, src, n);
    dst[n] = 0;
    return n;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *path)
{
    Ini ini = ini_read(path);
    char *value = NULL, tmp[65536];
    int sec = find_section(&ini, section);
    if (sec >= 0)
        find_key(&ini, sec, key, &value);
    snprintf(tmp, sizeof tmp, "%s", value ? value : (def ? def : ""));
    int n = copy_out(ret, size, trim(tmp));
    ini_free(&ini);
    return n;
}

int GetPrivateProfileInt(const char *section, const char *key, int def, const char *path)
{
    char buf[64];
    char defText[2] = "";
    if (GetPrivateProfileString(section, key, defText, buf, sizeof buf, path) == 0)
        return def;
    return (int)strtol(buf, NULL, 10);
}

/* Writes strings one after another, each ended by NUL, the whole list by another NUL. */
static int put_list(char *ret, int size, int used, const char *item)
{
    int n = (int)strlen(item);
    if (used + n + 2 > size)
        return used;
    memcpy(ret + used, item, n + 1);
    used += n + 1;
    ret[used] = 0;
    return used;
}

int GetPrivateProfileSection(const char *section, char *ret, int size, const char *path)
{
    Ini ini = ini_read(path);
    char name[65536];
    int used = 0;
    if (size > 0)
        ret[0] = 0;
    int sec = find_section(&ini, section);
    for (int i = sec + 1; sec >= 0 && i < ini.count && !section_name(ini.lines[i], name, sizeof name); i++) {
        char *line = trim(ini.lines[i]);
        if (*line && *line != ';')
            used = put_list(ret, size, used, line);
    }
    ini_free(&ini);
    return used;
}

int GetPrivateProfileSectionNames(char *ret, int size, const char *path)
{
    Ini ini = ini_read(path);
    char name[65536];
    int used = 0;
    if (size > 0)
        ret[0] = 0;
    for (int i = 0; i < ini.count; i++)
        if (section_name(ini.lines[i], name, sizeof name))
            used = put_list(ret, size, used, name);
    ini_free(&ini);
    return used;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    Ini ini = ini_read(path);
    char *old;
    int sec = find_section(&ini, section);
    int at = sec >= 0 ? find_key(&ini, sec, key, &old) : -1;
    FILE *f = fopen(path, "w");
    if (!f) {
        ini_free(&ini);
        return 0;
    }
    /* A new key goes after the section's last key line; a new section at the end of the file. */
    int insert = -1;
    if (sec >= 0 && at < 0) {
        char name[65536];
        insert = sec;
        for (int i = sec + 1; i < ini.count && !section_name(ini.lines[i], name, sizeof name); i++)
            if (*trim(ini.lines[i]))
                insert = i;
    }
    for (int i = 0; i < ini.count; i++) {
        if (i == at)
            fprintf(f, "%s=%s\n", key, value);
        else
            fprintf(f, "%s\n", ini.lines[i]);
        if (i == insert)
            fprintf(f, "%s=%s\n", key, value);
    }
    if (sec < 0)
        fprintf(f, "[%s]\n%s=%s\n", section, key, value);
    fclose(f);
    ini_free(&ini);
    return 1;
}
