/* Stand-in for FocasWrapper.dll, the native library through which fanuc_dri_cmd drives a FANUC
 * control (a device that can't be had here). It serves the folder named by the environment
 * variable FOCAS_MEMORY as the control's program memory: a path such as //CNC_MEM/USER/ is the
 * folder CNC_MEM/USER under it. Only the entry points fanuc_dri_cmd calls.
 * Build: gcc -shared -fPIC -o libFocasWrapper.so FocasWrapper.c */
#include <dirent.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

typedef struct {
    char name[256];
    long long size;
    time_t mtime;
    int is_dir;
} Entry;

static Entry *entries = NULL;
static int entry_count = 0;

/* Maps a control path to a local one: separators and drive colons become '/', empty, "." and
 * ".." parts are dropped. */
static void local_path(const char *path, char *out, size_t len)
{
    const char *memory = getenv("FOCAS_MEMORY");
    char part[PATH_MAX];
    size_t n = 0;
    snprintf(out, len, "%s", memory ? memory : "");
    for (const char *p = path;; p++) {
        if (*p == '/' || *p == '\\' || *p == ':' || *p == '\0') {
            part[n] = '\0';
            if (n > 0 && strcmp(part, ".") != 0 && strcmp(part, "..") != 0) {
                strncat(out, "/", len - strlen(out) - 1);
                strncat(out, part, len - strlen(out) - 1);
            }
            n = 0;
            if (*p == '\0')
                break;
        } else if (n < sizeof(part) - 1) {
            part[n++] = *p;
        }
    }
}

static int copy_file(const char *from, const char *to)
{
    char buf[8192];
    size_t got;
    FILE *in = fopen(from, "rb"), *out;
    if (!in)
        return -1;
    out = fopen(to, "wb");
    if (!out) {
        fclose(in);
        return -1;
    }
    while ((got = fread(buf, 1, sizeof(buf), in)) > 0)
        fwrite(buf, 1, got, out);
    fclose(in);
    return fclose(out) == 0 ? 0 : -1;
}

static void copy_text(const char *text, char *buffer, int len)
{
    if (len > 0)
        snprintf(buffer, (size_t)len, "%s", text);
}

static int by_name(const void *a, const void *b)
{
    return strcmp(((const Entry *)a)->name, ((const Entry *)b)->name);
}

void Init(const char *address, unsigned int port)
{
    (void)address;
    (void)port;
}

/* Non-zero when connected: the memory folder exists. */
int Connect(void)
{
    struct stat st;
    const char *memory = getenv("FOCAS_MEMORY");
    return memory && stat(memory, &st) == 0 && S_ISDIR(st.st_mode) ? 1 : 0;
}

int ListNCProgram(const char *path)
{
    char dir[PATH_MAX], full[PATH_MAX * 2];
    struct dirent *de;
    struct stat st;
    DIR *d;
    free(entries);
    entries = NULL;
    entry_count = 0;
    local_path(path, dir, sizeof(dir));
    d = opendir(dir);
    if (!d)
        return 0;
    while ((de = readdir(d)) != NULL) {
        if (strcmp(de->d_name, ".") == 0 || strcmp(de->d_name, "..") == 0)
            continue;
        snprintf(full, sizeof(full), "%s/%s", dir, de->d_name);
        if (stat(full, &st) != 0)
            continue;
        entries = realloc(entries, sizeof(Entry) * (size_t)(entry_count + 1));
        snprintf(entries[entry_count].name, sizeof(entries[entry_count].name), "%s", de->d_name);
        entries[entry_count].size = S_ISDIR(st.st_mode) ? 0 : (long long)st.st_size;
        entries[entry_count].mtime = st.st_mtime;
        entries[entry_count].is_dir = S_ISDIR(st.st_mode);
        entry_count++;
    }
    closedir(d);
    qsort(entries, (size_t)entry_count, sizeof(Entry), by_name);
    return entry_count;
}

void MNCName(int index, char *buffer, int len)
{
    copy_text(index >= 0 && index < entry_count ? entries[index].name : "", buffer, len);
}

void MNCTime(int index, char *buffer, int len)
{
    char text[32] = "";
    if (index >= 0 && index < entry_count)
        strftime(text, sizeof(text), "%Y-%m-%d %H:%M:%S", localtime(&entries[index].mtime));
    copy_text(text, buffer, len);
}

/* The stand-in keeps no comments for its programs. */
void MNCRmk(int index, char *buffer, int len)
{
    (void)index;
    copy_text("", buffer, len);
}

void MNCSize(int index, char *buffer, int len)
{
    char text[32] = "";
    if (index >= 0 && index < entry_count)
        snprintf(text, sizeof(text), "%lld", entries[index].size);
    copy_text(text, buffer, len);
}

int MNCIsDir(int index)
{
    return index >= 0 && index < entry_count && entries[index].is_dir ? 1 : 0;
}

int DownloadNC(const char *prgname, const char *savepath)
{
    char from[PATH_MAX];
    local_path(prgname, from, sizeof(from));
    return copy_file(from, savepath);
}

int UploadNC(const char *fileFullPath, const char *destDir)
{
    char dir[PATH_MAX], to[PATH_MAX * 2];
    const char *name = strrchr(fileFullPath, '/');
    local_path(destDir, dir, sizeof(dir));
    snprintf(to, sizeof(to), "%s/%s", dir, name ? name + 1 : fileFullPath);
    return copy_file(fileFullPath, to);
}

int MNCDel(const char *filename)
{
    char path[PATH_MAX];
    local_path(filename, path, sizeof(path));
    return remove(path);
}

void Free(void)
{
    free(entries);
    entries = NULL;
    entry_count = 0;
}
