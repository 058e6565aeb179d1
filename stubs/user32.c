/* Стенд вместо user32.dll Windows, чтобы CaldaLix работал на Linux под Mono (собирается в libuser32.so).
   Только функции, которые вызывает Engine. Окно - файл /tmp/user32/<hwnd>.win (строка PID процесса,
   строка заголовка), его очередь сообщений - /tmp/user32/<hwnd>.msg, куда PostMessage дописывает
   строку «msg wParam lParam». Окна создаёт стенд игры stubs/L2.exe; окно, чей процесс завершился,
   закрыто (его файлы удаляются). */
#include <dirent.h>
#include <errno.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define WINDOWS_DIR "/tmp/user32"

typedef int (*EnumWindowsProc)(intptr_t hwnd, intptr_t lparam);

/* 1 - окно есть: его PID и заголовок (UTF-8) */
static int read_window(intptr_t hwnd, int *pid, char *title, size_t size)
{
    char path[256];
    snprintf(path, sizeof path, WINDOWS_DIR "/%ld.win", (long)hwnd);
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    int ok = fscanf(f, "%d\n", pid) == 1 && fgets(title, size, f);
    fclose(f);
    if (ok && kill(*pid, 0) != 0 && errno == ESRCH)
    {
        unlink(path);
        snprintf(path, sizeof path, WINDOWS_DIR "/%ld.msg", (long)hwnd);
        unlink(path);
        return 0;
    }
    if (ok) title[strcspn(title, "\n")] = 0;
    return ok;
}

int EnumWindows(EnumWindowsProc cb, intptr_t lparam)
{
    DIR *d = opendir(WINDOWS_DIR);
    struct dirent *e;
    char title[512], *end;
    int pid;
    while (d && (e = readdir(d)))
    {
        long hwnd = strtol(e->d_name, &end, 10);
        if (end != e->d_name && !strcmp(end, ".win") && read_window(hwnd, &pid, title, sizeof title)
            && !cb(hwnd, lparam))
            break;
    }
    if (d) closedir(d);
    return 1;
}

/* поток окна - тот же номер, что и процесс */
unsigned GetWindowThreadProcessId(intptr_t hwnd, unsigned *pid)
{
    char title[512];
    int p = 0;
    read_window(hwnd, &p, title, sizeof title);
    if (pid) *pid = p;
    return p;
}

int GetWindowTextW(intptr_t hwnd, uint16_t *buf, int max)
{
    char title[512];
    int pid, n = 0;
    if (max <= 0) return 0;
    if (read_window(hwnd, &pid, title, sizeof title))
        for (unsigned char *p = (unsigned char *)title; *p && n < max - 1; n++)
        {
            unsigned c = *p++, more = c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
            c &= more == 2 ? 0x0F : more ? 0x1F : 0x7F;
            for (; more && (*p & 0xC0) == 0x80; more--) c = c << 6 | (*p++ & 0x3F);
            buf[n] = (uint16_t)c;
        }
    buf[n] = 0;
    return n;
}

int IsWindowVisible(intptr_t hwnd)
{
    char title[512];
    int pid;
    return read_window(hwnd, &pid, title, sizeof title);
}

int PostMessageW(intptr_t hwnd, unsigned msg, uintptr_t wparam, intptr_t lparam)
{
    char path[256];
    if (!IsWindowVisible(hwnd)) return 0;
    snprintf(path, sizeof path, WINDOWS_DIR "/%ld.msg", (long)hwnd);
    FILE *f = fopen(path, "a");
    if (!f) return 0;
    fprintf(f, "%u %lu %ld\n", msg, (unsigned long)wparam, (long)lparam);
    fclose(f);
    return 1;
}

/* код клавиши по символу, как на английской раскладке US: младший байт - VK, 0x100 - с Shift; -1 - нет */
short VkKeyScanW(uint16_t c)
{
    static const char plain[] = "`-=[]\\;',./", shifted[] = "~_+{}|:\"<>?", digits[] = ")!@#$%^&*(";
    static const unsigned char oem[] = { 0xC0, 0xBD, 0xBB, 0xDB, 0xDD, 0xDC, 0xBA, 0xDE, 0xBC, 0xBE, 0xBF };
    const char *p;
    if (c >= 'a' && c <= 'z') return c - 'a' + 'A';
    if (c >= 'A' && c <= 'Z') return 0x100 | c;
    if ((c >= '0' && c <= '9') || c == ' ' || c == '\t' || c == '\r') return c;
    if (c == 0 || c > 127) return -1;
    if ((p = strchr(digits, c))) return 0x100 | ('0' + (p - digits));
    if ((p = strchr(plain, c))) return oem[p - plain];
    if ((p = strchr(shifted, c))) return 0x100 | oem[p - shifted];
    return -1;
}
