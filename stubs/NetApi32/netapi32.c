/*
 * Stand-in for Windows' netapi32 network browse list, built as libnetapi32.so so that Mono loads
 * it for [DllImport("netapi32.dll")]. NetServerEnum (level 101) reads the browse-list file named
 * by the TORRITIX_BROWSE_LIST environment variable: one server a line, "DOMAIN NAME TYPE COMMENT"
 * (TYPE is the SV_TYPE_* bits, decimal or 0x-hex; '#' starts a comment line). It returns the
 * servers of the asked domain (a null domain means the primary domain, USERDOMAIN) whose type has
 * any of the asked bits, laid out as SERVER_INFO_101 in one buffer that NetApiBufferFree frees.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define NERR_Success 0
#define ERROR_NO_BROWSER_SERVERS_FOUND 6118
#define PLATFORM_ID_NT 500
#define MAX_SERVERS 256

typedef uint16_t WCHAR;

typedef struct {
    uint32_t sv101_platform_id;
    WCHAR *sv101_name;
    uint32_t sv101_version_major;
    uint32_t sv101_version_minor;
    uint32_t sv101_type;
    WCHAR *sv101_comment;
} SERVER_INFO_101;

typedef struct {
    char name[256];
    char comment[512];
    uint32_t type;
} server_t;

/* UTF-16 text (as the caller passes it) to UTF-8, for the domain compare. */
static void utf16_to_utf8(const WCHAR *in, char *out, size_t size)
{
    size_t n = 0;
    for (; in && *in && n + 4 < size; in++) {
        WCHAR c = *in;
        if (c < 0x80) {
            out[n++] = (char)c;
        } else if (c < 0x800) {
            out[n++] = (char)(0xC0 | (c >> 6));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xE0 | (c >> 12));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = 0;
}

/* UTF-8 text to UTF-16, written at out; returns the units written, terminator included. */
static size_t utf8_to_utf16(const char *in, WCHAR *out)
{
    size_t n = 0;
    const unsigned char *s = (const unsigned char *)in;
    while (*s) {
        uint32_t c = *s++;
        if (c >= 0xE0 && s[0] && s[1]) {
            c = ((c & 0x0F) << 12) | ((s[0] & 0x3F) << 6) | (s[1] & 0x3F);
            s += 2;
        } else if (c >= 0xC0 && s[0]) {
            c = ((c & 0x1F) << 6) | (s[0] & 0x3F);
            s += 1;
        }
        if (out) out[n] = (WCHAR)c;
        n++;
    }
    if (out) out[n] = 0;
    return n + 1;
}

int NetServerEnum(const WCHAR *servername, uint32_t level, uint8_t **bufptr, uint32_t prefmaxlen,
                  uint32_t *entriesread, uint32_t *totalentries, uint32_t servertype,
                  const WCHAR *domain, uint32_t *resume_handle)
{
    static server_t found[MAX_SERVERS];
    char wanted[256], line[1024];
    const char *path = getenv("TORRITIX_BROWSE_LIST");
    size_t count = 0, bytes, i;
    FILE *file;
    (void)servername; (void)level; (void)prefmaxlen; (void)resume_handle;

    *bufptr = NULL;
    *entriesread = *totalentries = 0;
    if (domain) {
        utf16_to_utf8(domain, wanted, sizeof wanted);
    } else {
        snprintf(wanted, sizeof wanted, "%s", getenv("USERDOMAIN") ? getenv("USERDOMAIN") : "");
    }
    if (!path || !*wanted || !(file = fopen(path, "r"))) {
        return ERROR_NO_BROWSER_SERVERS_FOUND;
    }
    while (count < MAX_SERVERS && fgets(line, sizeof line, file)) {
        char dom[256], typetext[64];
        int used = 0;
        server_t *s = &found[count];
        line[strcspn(line, "\r\n")] = 0;
        if (line[0] == '#' || sscanf(line, "%255s %255s %63s %n", dom, s->name, typetext, &used) < 3) {
            continue;
        }
        s->type = (uint32_t)strtoul(typetext, NULL, 0);
        snprintf(s->comment, sizeof s->comment, "%s", used ? line + used : "");
        if (strcasecmp(dom, wanted) == 0 && (s->type & servertype) != 0) {
            count++;
        }
    }
    fclose(file);
    if (count == 0) {
        return ERROR_NO_BROWSER_SERVERS_FOUND;
    }

    bytes = count * sizeof(SERVER_INFO_101);
    for (i = 0; i < count; i++) {
        bytes += (utf8_to_utf16(found[i].name, NULL) + utf8_to_utf16(found[i].comment, NULL)) * sizeof(WCHAR);
    }
    SERVER_INFO_101 *info = calloc(1, bytes);
    WCHAR *text = (WCHAR *)(info + count);
    for (i = 0; i < count; i++) {
        info[i].sv101_platform_id = PLATFORM_ID_NT;
        info[i].sv101_version_major = 10;
        info[i].sv101_version_minor = 0;
        info[i].sv101_type = found[i].type;
        info[i].sv101_name = text;
        text += utf8_to_utf16(found[i].name, text);
        info[i].sv101_comment = text;
        text += utf8_to_utf16(found[i].comment, text);
    }
    *bufptr = (uint8_t *)info;
    *entriesread = *totalentries = (uint32_t)count;
    return NERR_Success;
}

int NetApiBufferFree(void *buffer)
{
    free(buffer);
    return NERR_Success;
}
