/*
 * Stand-in for Windows' kernel32 INI calls, for Mono on Linux.
 * IniFileManager imports "kernel32" and "kernel32.dll"; Mono's own config maps "kernel32.dll" into
 * the process itself, so the library is loaded with LD_PRELOAD=.../libkernel32.so (built by the Makefile),
 * and its soname answers "kernel32" too. Only the three calls IniFileManager makes are here, doing the
 * real work on the file: GetPrivateProfileString, WritePrivateProfileString, GetPrivateProfileSection.
 * Mono passes the strings as 8-bit (UTF-8) char *.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct
{
    const char *start; /* first character of the line */
    const char *end;   /* end of its text, before CR LF or LF */
    const char *next;  /* first character of the next line */
} line_t;

static char *read_file(const char *path, long *len)
{
    FILE *f = fopen(path, "rb");
    char *data;
    *len = 0;
    if (f == NULL)
    {
        return NULL;
    }
    fseek(f, 0, SEEK_END);
    *len = ftell(f);
    fseek(f, 0, SEEK_SET);
    data = malloc(*len + 1);
    *len = (long)fread(data, 1, *len, f);
    data[*len] = '\0';
    fclose(f);
    return data;
}

static int next_line(const char *p, const char *limit, line_t *l)
{
    const char *nl;
    if (p >= limit)
    {
        return 0;
    }
    nl = memchr(p, '\n', limit - p);
    l->start = p;
    l->end = nl ? nl : limit;
    l->next = nl ? nl + 1 : limit;
    if (l->end > p && l->end[-1] == '\r')
    {
        l->end--;
    }
    return 1;
}

static void trim(const char **b, const char **e)
{
    while (*b < *e && isspace((unsigned char)**b))
    {
        (*b)++;
    }
    while (*e > *b && isspace((unsigned char)(*e)[-1]))
    {
        (*e)--;
    }
}

/* case-insensitive comparison of [b, e) with name */
static int same_name(const char *b, const char *e, const char *name)
{
    size_t n = strlen(name);
    return (size_t)(e - b) == n && strncasecmp(b, name, n) == 0;
}

/* a "[name]" line: its name, trimmed */
static int is_header(const line_t *l, const char **nb, const char **ne)
{
    const char *b = l->start, *e = l->end, *close;
    trim(&b, &e);
    if (b == e || *b != '[' || (close = memchr(b, ']', e - b)) == NULL)
    {
        return 0;
    }
    *nb = b + 1;
    *ne = close;
    trim(nb, ne);
    return 1;
}

/* [*body, *body_end): the lines of the section, after its header and before the next one */
static int find_section(const char *buf, const char *limit, const char *section, const char **body, const char **body_end)
{
    line_t l;
    const char *p = buf, *nb, *ne;
    *body = NULL;
    while (next_line(p, limit, &l))
    {
        if (is_header(&l, &nb, &ne))
        {
            if (*body != NULL)
            {
                *body_end = l.start;
                return 1;
            }
            if (same_name(nb, ne, section))
            {
                *body = l.next;
            }
        }
        p = l.next;
    }
    *body_end = limit;
    return *body != NULL;
}

/* splits an entry line into its key and value, trimmed; 0 for blank lines and comments */
static int split_entry(const line_t *l, const char **kb, const char **ke, const char **vb, const char **ve)
{
    const char *eq;
    *kb = l->start;
    *ve = l->end;
    trim(kb, ve);
    if (*kb == *ve || **kb == ';')
    {
        return 0;
    }
    eq = memchr(*kb, '=', *ve - *kb);
    *ke = eq ? eq : *ve;
    *vb = eq ? eq + 1 : *ve;
    trim(kb, ke);
    trim(vb, ve);
    return 1;
}

static int find_key(const char *body, const char *body_end, const char *key, line_t *l, const char **vb, const char **ve)
{
    const char *p = body, *kb, *ke;
    while (next_line(p, body_end, l))
    {
        if (split_entry(l, &kb, &ke, vb, ve) && same_name(kb, ke, key))
        {
            return 1;
        }
        p = l->next;
    }
    return 0;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *out, int size, const char *file)
{
    long len;
    char *data = read_file(file, &len);
    const char *body, *body_end, *vb, *ve;
    line_t l;
    int n;
    if (data == NULL || !find_section(data, data + len, section, &body, &body_end) || !find_key(body, body_end, key, &l, &vb, &ve))
    {
        vb = def ? def : "";
        ve = vb + strlen(vb);
    }
    n = 0;
    if (size > 0)
    {
        n = (int)(ve - vb) < size - 1 ? (int)(ve - vb) : size - 1;
        memcpy(out, vb, n);
        out[n] = '\0';
    }
    free(data);
    return n;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    long len;
    char *data = read_file(file, &len);
    const char *buf = data ? data : "", *limit = buf + len;
    const char *eol = (data == NULL || strstr(data, "\r\n") != NULL) ? "\r\n" : "\n";
    const char *body, *body_end, *vb, *ve, *cut, *rest, *p;
    char *entry;
    line_t l;
    FILE *f;
    int add_header = 0;

    if (find_section(buf, limit, section, &body, &body_end))
    {
        if (find_key(body, body_end, key, &l, &vb, &ve))
        {
            cut = l.start;
            rest = l.next;
        }
        else
        {
            /* after the section's last line that is not blank */
            cut = body;
            for (p = body; next_line(p, body_end, &l); p = l.next)
            {
                vb = l.start;
                ve = l.end;
                trim(&vb, &ve);
                if (vb != ve)
                {
                    cut = l.next;
                }
            }
            rest = cut;
        }
    }
    else
    {
        add_header = 1;
        cut = rest = limit;
    }
    if (value == NULL && rest == cut)
    {
        free(data);
        return 1;
    }

    entry = malloc(strlen(section) + strlen(key) + (value ? strlen(value) : 0) + 16);
    entry[0] = '\0';
    if (cut > buf && cut[-1] != '\n')
    {
        strcat(entry, eol);
    }
    if (add_header)
    {
        sprintf(entry + strlen(entry), "[%s]%s", section, eol);
    }
    if (value != NULL)
    {
        sprintf(entry + strlen(entry), "%s=%s%s", key, value, eol);
    }

    f = fopen(file, "wb");
    if (f != NULL)
    {
        fwrite(buf, 1, cut - buf, f);
        fputs(entry, f);
        fwrite(rest, 1, limit - rest, f);
        fclose(f);
    }
    free(entry);
    free(data);
    return f != NULL;
}

unsigned int GetPrivateProfileSection(const char *section, char *out, unsigned int size, const char *file)
{
    long len;
    char *data = read_file(file, &len);
    const char *body, *body_end, *p, *kb, *ke, *vb, *ve;
    unsigned int n = 0, need;
    line_t l;

    if (size < 2)
    {
        free(data);
        return 0;
    }
    if (data != NULL && find_section(data, data + len, section, &body, &body_end))
    {
        for (p = body; next_line(p, body_end, &l); p = l.next)
        {
            if (!split_entry(&l, &kb, &ke, &vb, &ve))
            {
                continue;
            }
            need = (unsigned int)(ke - kb) + (vb != ke ? 1 + (unsigned int)(ve - vb) : 0);
            if (n + need + 2 > size)
            {
                out[size - 2] = '\0';
                out[size - 1] = '\0';
                free(data);
                return size - 2;
            }
            n += sprintf(out + n, "%.*s", (int)(ke - kb), kb);
            if (vb != ke)
            {
                n += sprintf(out + n, "=%.*s", (int)(ve - vb), vb);
            }
            out[n++] = '\0';
        }
    }
    out[n] = '\0';
    free(data);
    return n;
}
