/* Plain stand-in for the IM SDK library (libimsdk): the IM service is not rebuilt. Config,
 * login and logout answer their callbacks; sending before init or login fails with the SDK's
 * codes; a sent message answers its callback and comes back, as a JSON array of one, to every
 * receive callback (the conversation's echo from the server). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { TIM_SUCC = 0, TIM_ERR_INVALID_PARAMETERS = 6001, TIM_ERR_NOT_LOGINED = 6002, TIM_ERR_SDK_NOT_INITIALIZED = 6004 };

typedef void (*TIMCommCallback)(int code, const char *desc, const char *json_params, const void *user_data);
typedef void (*TIMRecvNewMsgCallback)(const char *json_msg_array, const void *user_data);
typedef void (*TIMKickedOfflineCallback)(const void *user_data);
typedef void (*TIMLogCallback)(int level, const char *log, const void *user_data);

#define MAX_RECV 8
static struct { TIMRecvNewMsgCallback cb; const void *user_data; } recv_callbacks[MAX_RECV];
static TIMKickedOfflineCallback kicked_callback;
static TIMLogCallback log_callback;
static int initialized, logged_in;

int TIMSetConfig(const char *json_config, TIMCommCallback cb, const void *user_data)
{
    if (!json_config) return TIM_ERR_INVALID_PARAMETERS;
    if (cb) cb(TIM_SUCC, "", json_config, user_data);
    return TIM_SUCC;
}

int TIMInit(int app_id, const char *json_sdk_config)
{
    (void)json_sdk_config;
    if (app_id <= 0) return TIM_ERR_INVALID_PARAMETERS;
    initialized = 1;
    return TIM_SUCC;
}

int TIMUninit(void)
{
    if (!initialized) return TIM_ERR_SDK_NOT_INITIALIZED;
    initialized = logged_in = 0;
    return TIM_SUCC;
}

const char *TIMGetSDKVersion(void)
{
    return "imsdk-stand-in-1.0";
}

int TIMLogin(const char *user_id, const char *user_sig, TIMCommCallback cb, const void *user_data)
{
    if (!initialized) return TIM_ERR_SDK_NOT_INITIALIZED;
    if (!user_id || !*user_id || !user_sig) return TIM_ERR_INVALID_PARAMETERS;
    logged_in = 1;
    if (cb) cb(TIM_SUCC, "", "", user_data);
    return TIM_SUCC;
}

int TIMLogout(TIMCommCallback cb, const void *user_data)
{
    if (!initialized) return TIM_ERR_SDK_NOT_INITIALIZED;
    int code = logged_in ? TIM_SUCC : TIM_ERR_NOT_LOGINED;
    logged_in = 0;
    if (cb) cb(code, "", "", user_data);
    return TIM_SUCC;
}

int TIMMsgSendNewMsg(const char *conv_id, int conv_type, const char *json_msg_param, TIMCommCallback cb, const void *user_data)
{
    (void)conv_type;
    if (!initialized) return TIM_ERR_SDK_NOT_INITIALIZED;
    if (!logged_in) return TIM_ERR_NOT_LOGINED;
    if (!conv_id || !json_msg_param) return TIM_ERR_INVALID_PARAMETERS;
    if (cb) cb(TIM_SUCC, "", json_msg_param, user_data);
    size_t size = strlen(json_msg_param) + 3;
    char *array = malloc(size);
    snprintf(array, size, "[%s]", json_msg_param);
    for (int i = 0; i < MAX_RECV; i++)
        if (recv_callbacks[i].cb) recv_callbacks[i].cb(array, recv_callbacks[i].user_data);
    free(array);
    return TIM_SUCC;
}

void TIMAddRecvNewMsgCallback(TIMRecvNewMsgCallback cb, const void *user_data)
{
    int free_slot = -1;
    for (int i = 0; i < MAX_RECV; i++) {
        if (recv_callbacks[i].cb == cb) return;
        if (!recv_callbacks[i].cb && free_slot < 0) free_slot = i;
    }
    if (free_slot >= 0) {
        recv_callbacks[free_slot].cb = cb;
        recv_callbacks[free_slot].user_data = user_data;
    }
}

void TIMRemoveRecvNewMsgCallback(TIMRecvNewMsgCallback cb)
{
    for (int i = 0; i < MAX_RECV; i++)
        if (recv_callbacks[i].cb == cb) recv_callbacks[i].cb = NULL;
}

void TIMSetKickedOfflineCallback(TIMKickedOfflineCallback cb, const void *user_data)
{
    (void)user_data;
    kicked_callback = cb;
}

void TIMSetLogCallback(TIMLogCallback cb, const void *user_data)
{
    (void)user_data;
    log_callback = cb;
}
