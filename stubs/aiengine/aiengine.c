/* Plain stand-in for the speech-evaluation engine library (libaiengine): the engine is not
 * rebuilt. It keeps the callback given at start, counts the audio fed to it, and at stop calls
 * the callback once with a JSON result built from the start parameters and the byte count. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef int (*aiengine_callback)(const void *usrdata, const char *id, int type, const void *message, int size);

struct aiengine {
    aiengine_callback callback;
    const void *usrdata;
    char id[64];
    char *param;
    long fed;
    int started;
};

static unsigned long record_count;

void *aiengine_new(const char *cfg)
{
    (void)cfg;
    return calloc(1, sizeof(struct aiengine));
}

int aiengine_delete(struct aiengine *engine)
{
    if (!engine) return -1;
    free(engine->param);
    free(engine);
    return 0;
}

int aiengine_start(struct aiengine *engine, const char *param, char id[64], aiengine_callback callback, const void *usrdata)
{
    if (!engine || !param || !callback) return -1;
    free(engine->param);
    engine->param = strdup(param);
    snprintf(engine->id, sizeof engine->id, "%08lx%08lx", (unsigned long)getpid(), ++record_count);
    if (id) strcpy(id, engine->id);
    engine->callback = callback;
    engine->usrdata = usrdata;
    engine->fed = 0;
    engine->started = 1;
    return 0;
}

int aiengine_feed(struct aiengine *engine, const void *data, int size)
{
    if (!engine || !engine->started || size < 0) return -1;
    engine->fed += size;
    return 0;
}

int aiengine_stop(struct aiengine *engine)
{
    if (!engine || !engine->started) return -1;
    engine->started = 0;
    size_t size = strlen(engine->param) + 128;
    char *result = malloc(size);
    int n = snprintf(result, size, "{\"recordId\":\"%s\",\"params\":%s,\"audioBytes\":%ld}", engine->id, engine->param, engine->fed);
    /* As a C string: the size counts the terminating zero. */
    engine->callback(engine->usrdata, engine->id, 1, result, n + 1);
    free(result);
    return 0;
}

int aiengine_cancel(struct aiengine *engine)
{
    if (!engine) return -1;
    engine->started = 0;
    return 0;
}

int aiengine_opt(struct aiengine *engine, int opt, char *data, int size)
{
    (void)opt; (void)data; (void)size;
    return engine ? 0 : -1;
}

int aiengine_get_device_id(char *device_id)
{
    if (!device_id) return -1;
    return gethostname(device_id, 64);
}
