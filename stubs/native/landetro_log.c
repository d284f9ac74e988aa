/* Stand-in for landetro_log.dll, the product's CSV event log library: the calls LANDETROLog.cs
 * makes. Each entry is one CSV line: time, type or level, source, text (UTF-16 in, UTF-8 out).
 * The file is written in the folder LANDETRO_LOG_DIR names, else in the working folder; a file
 * that has reached the size limit it was opened with is started over. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MAX_LOGS 64

typedef struct { FILE *file; char source[256]; } log_slot;

static log_slot slots[MAX_LOGS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* UTF-16 (as the managed side passes it) to UTF-8, cut to size. */
static void to_utf8(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0;
    for (; in && *in && n + 4 < size; in++) {
        uint32_t c = *in;
        if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++in - 0xDC00);
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = 0xC0 | (c >> 6); out[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[n++] = 0xE0 | (c >> 12); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
        else { out[n++] = 0xF0 | (c >> 18); out[n++] = 0x80 | ((c >> 12) & 0x3F); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
    }
    out[n] = 0;
}

static void write_field(FILE *f, const char *text, int last)
{
    fputc('"', f);
    for (; *text; text++) {
        if (*text == '"') fputc('"', f);
        fputc(*text, f);
    }
    fputs(last ? "\"\n" : "\",", f);
}

static int write_line(uint32_t handle, const char *kind, const uint16_t *source, const uint16_t *text)
{
    char when[32], from[256], utf8[8192];
    time_t now = time(NULL);
    strftime(when, sizeof when, "%Y-%m-%d %H:%M:%S", localtime(&now));
    to_utf8(source, from, sizeof from);
    to_utf8(text, utf8, sizeof utf8);
    pthread_mutex_lock(&lock);
    log_slot *slot = handle >= 1 && handle <= MAX_LOGS ? &slots[handle - 1] : NULL;
    if (slot && slot->file) {
        write_field(slot->file, when, 0);
        write_field(slot->file, kind, 0);
        write_field(slot->file, source ? from : slot->source, 0);
        write_field(slot->file, utf8, 1);
        fflush(slot->file);
    }
    pthread_mutex_unlock(&lock);
    return slot != NULL;
}

int gfilog_start_ex_w(uintptr_t *handle, const uint16_t *request, const uint16_t *source, int32_t locking,
                      const uint16_t *log_file, const uint16_t *registry_key, int32_t output_type, int32_t size_limit)
{
    char name[1024], path[2048];
    const char *dir = getenv("LANDETRO_LOG_DIR");
    to_utf8(log_file, name, sizeof name);
    snprintf(path, sizeof path, "%s/%s", dir && *dir ? dir : ".", name);

    FILE *file = fopen(path, "a");
    if (!file) return 0;
    fseek(file, 0, SEEK_END);
    if (size_limit > 0 && ftell(file) >= size_limit) {
        fclose(file);
        if (!(file = fopen(path, "w"))) return 0;
    }
    pthread_mutex_lock(&lock);
    int i = 0;
    while (i < MAX_LOGS && slots[i].file) i++;
    if (i < MAX_LOGS) {
        slots[i].file = file;
        to_utf8(source, slots[i].source, sizeof slots[i].source);
        *handle = i + 1;
    }
    pthread_mutex_unlock(&lock);
    if (i == MAX_LOGS) fclose(file);
    return i < MAX_LOGS;
}

int gfilog_AddLogEntry(uint32_t handle, uint32_t entry_type, const uint16_t *source, const uint16_t *message)
{
    static const char *types[] = { "ERROR", "WARNING", "INFORMATION" };
    return write_line(handle, entry_type < 3 ? types[entry_type] : "UNKNOWN", source, message);
}

int gfilog_log_w(uint32_t handle, int32_t level, uint32_t mask, void *reserved, uint32_t reserved_size,
                 const uint16_t *message, const uint16_t *detail)
{
    char kind[16];
    snprintf(kind, sizeof kind, "LEVEL %d", level);
    return write_line(handle, kind, NULL, message);
}

void gfilog_stop(uint32_t handle)
{
    pthread_mutex_lock(&lock);
    if (handle >= 1 && handle <= MAX_LOGS && slots[handle - 1].file) {
        fclose(slots[handle - 1].file);
        slots[handle - 1].file = NULL;
    }
    pthread_mutex_unlock(&lock);
}
