/*
 * Stand-in for the client service's native tray wrapper (TrayWrapper.dll, libTrayWrapper.so).
 * The real wrapper and the client service behind it are not part of this project. This one keeps
 * the wrapper's state and reports back on the tray's pipe as the service would: CONNECTED when
 * the connect data holds an ncx_token and an ncx_ip, else ERROR:<why>; DISCONNECTED on
 * disconnect. It makes no network connection. Elsewhere than on Windows it leaves the report out.
 *
 * Build: gcc -shared -fPIC -o libTrayWrapper.so TrayWrapper.c
 *        x86_64-w64-mingw32-gcc -shared -o TrayWrapper.dll TrayWrapper.c   (or: cl /LD TrayWrapper.c)
 */
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#define WIN32_LEAN_AND_MEAN
#include <windows.h>
#define EXPORT __declspec(dllexport)
#else
#define EXPORT __attribute__((visibility("default")))
#endif

#define STANDIN_VERSION "TrayWrapper stand-in 1.0"
#define TRAY_PIPE "\\\\.\\pipe\\NordariaTray"

typedef struct {
    char *diagData;
    char *connectData;
} TrayWrapper;

static void keep(char **slot, const char *json)
{
    size_t length = strlen(json) + 1;
    free(*slot);
    *slot = malloc(length);
    if (*slot)
        memcpy(*slot, json, length);
}

/* True when "key" stands in the JSON with a non-empty string value. */
static int hasValue(const char *json, const char *key)
{
    const char *at = strstr(json, key);
    if (!at)
        return 0;
    at += strlen(key);
    while (*at == ' ' || *at == ':')
        at++;
    return at[0] == '"' && at[1] != '"' && at[1] != '\0';
}

static void report(const char *line)
{
#ifdef _WIN32
    DWORD written;
    HANDLE pipe = CreateFileA(TRAY_PIPE, GENERIC_WRITE, 0, NULL, OPEN_EXISTING, 0, NULL);
    if (pipe == INVALID_HANDLE_VALUE && WaitNamedPipeA(TRAY_PIPE, 2000))
        pipe = CreateFileA(TRAY_PIPE, GENERIC_WRITE, 0, NULL, OPEN_EXISTING, 0, NULL);
    if (pipe == INVALID_HANDLE_VALUE)
        return;
    WriteFile(pipe, line, (DWORD)strlen(line), &written, NULL);
    WriteFile(pipe, "\n", 1, &written, NULL);
    CloseHandle(pipe);
#else
    (void)line;
#endif
}

EXPORT void *createTrayWrapper(void)
{
    return calloc(1, sizeof(TrayWrapper));
}

EXPORT const char *version(void)
{
    return STANDIN_VERSION;
}

EXPORT void setDiagData(TrayWrapper *wrapper, const char *json)
{
    keep(&wrapper->diagData, json);
}

EXPORT void connect(TrayWrapper *wrapper, const char *json)
{
    keep(&wrapper->connectData, json);
    if (!hasValue(json, "\"ncx_token\""))
        report("ERROR:the connect data holds no ncx_token");
    else if (!hasValue(json, "\"ncx_ip\""))
        report("ERROR:the connect data holds no ncx_ip");
    else
        report("CONNECTED");
}

EXPORT void disconnect(TrayWrapper *wrapper)
{
    (void)wrapper;
    report("DISCONNECTED");
}
