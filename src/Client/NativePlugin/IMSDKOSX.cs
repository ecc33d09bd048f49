/*
 * Backend for macOS that calls the native imsdk library through P/Invoke. The constructor
 * registers receive and kicked-offline callbacks, and TimInit pushes a JSON configuration before
 * initializing. TimLogin and SendMessage hand the library callbacks that report results later, on
 * a native thread. Those callbacks must be static, so the message handler and the login completion
 * live in static fields shared by every instance. Work that touches them is queued through
 * Loom.QueueOnMainThread. Incoming messages are parsed, their custom elements are extracted, and
 * each element is passed as a string to the handler set by SetMessageCallback.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;
using AOT;
using LitJson;

namespace Client.NativePlugin
{
    public class IMSDKOSX : IMInterface
    {
        /// <summary>
        /// Static so the static OnReceiveMessage can read it. Setting it on any instance replaces
        /// it for all instances.
        /// </summary>
        private static Action<string> mMessageAction;
        private static string mUserid;
        private static string mUsersig;
        private static Action mComplete;
        private const string mLibName = "imsdk";
        /// <summary>
        /// Callback delegates are held in static fields so they stay reachable while the native
        /// library keeps their function pointers. Each is created once and reused.
        /// </summary>
        private static TIMRecvNewMsgCallback clt;
        /// <summary>
        /// Callbacks are registered at construction, before TimInit is called.
        /// </summary>
        public IMSDKOSX()
        {
            // init proxy
            if(clt == null)
                clt = new TIMRecvNewMsgCallback(OnReceiveMessage);

            TIMAddRecvNewMsgCallback(clt, IntPtr.Zero);
            if(clu == null)
                clu = new TIMKickedOfflineCallback(OnKickOff);
            TIMSetKickedOfflineCallback(clu, IntPtr.Zero);
        }
        // init interface
        [DllImport(mLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TIMInit(int appId, string sdkConfig);
        [DllImport(mLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TIMUninit();
        [DllImport(mLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TIMGetSDKVersion();

        //login
        [DllImport(mLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TIMLogin(string userId, string userSig, TIMCommCallback cb, IntPtr userData);
        [DllImport(mLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TIMLogout(TIMCommCallback cb, IntPtr userData);
        [DllImport(mLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TIMSetConfig(string jsonConfig, TIMCommCallback cb, IntPtr userData);
        [DllImport(mLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TIMMsgSendNewMsg(string convId, int convType, string jsonParam, TIMCommCallback cb, IntPtr userData);

        //recv
        [DllImport(mLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void TIMAddRecvNewMsgCallback(TIMRecvNewMsgCallback cb, IntPtr userData);
        [DllImport(mLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void TIMRemoveRecvNewMsgCallback(TIMRecvNewMsgCallback cb);
        [DllImport(mLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void TIMSetKickedOfflineCallback(TIMKickedOfflineCallback cb, IntPtr userData);
        //log
        [DllImport(mLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void TIMSetLogCallback(TIMLogCallback cb, IntPtr userData);

        /// <summary>
        /// Created lazily by TimInit, TimLogin, TimLogout and SendMessage respectively, one
        /// delegate per callback kind.
        /// </summary>
        private static TIMCommCallback clv;
        private static TIMCommCallback clw;
        private static TIMCommCallback clx;
        private static TIMCommCallback cly;
        private static TIMKickedOfflineCallback clu;
        /// <summary>
        /// The configuration must be applied before TIMInit. The first failing code is returned, so
        /// if TIMSetConfig fails, TIMInit is never called.
        /// </summary>
        public override TIMResult TimInit(int appId, string sdkConfig)
        {
            JsonData setCfg = new JsonData();
            setCfg["set_config_log_level"] = 0;// Verbose = 0     ///< Debug = 1           ///< Info = 2            ///< Warn = 3           ///< Error = 4           ///< Assert = 5
            setCfg["set_config_is_log_output_console"] = false;// 输出到控制台

            JsonData userCfg = new JsonData();
            userCfg["user_config_is_read_receipt"] = false;

            setCfg["set_config_user_config"] = userCfg;

            // Serializes to one object, e.g.
            // {"set_config_log_level":0,"set_config_is_log_output_console":false,"set_config_user_config":{"user_config_is_read_receipt":false}}.
            string jsonConfig = setCfg.ToJson();

            if(clv == null)
                clv = new TIMCommCallback(OnCommonCallback);

            TIMResult resSdk = (TIMResult)TIMSetConfig(jsonConfig, clv, IntPtr.Zero);
            if(resSdk != TIMResult.TIM_SUCC)
            {
                LogUtils.LogError(string.Format("TIMSetConfig Failed Code is {0}", resSdk.ToString()));
                return resSdk;
            }
            // sdkConfig goes to the library unchanged; the configuration above travels separately.
            resSdk = (TIMResult)TIMInit((int)appId, sdkConfig);
            if (resSdk != TIMResult.TIM_SUCC)
            {
                LogUtils.LogError(string.Format("TimInit Init Failed Code is {0}", resSdk.ToString()));
            }
            return resSdk;
        }

        public override TIMResult TimLogin(string userId, string userSig, Action action)
        {
            // Stored statically for OnLoginCallback. A second login before the first reply
            // replaces the action, so only the latest one runs.
            mComplete = action;
            LogUtils.Log("userId : " + userId);
            mUserid = userId;
            mUsersig = userSig;

            if (clw == null) 
                clw = new TIMCommCallback(OnLoginCallback);

            TIMResult resSdk = (TIMResult)TIMLogin(userId, userSig, clw, IntPtr.Zero);
            if (resSdk != TIMResult.TIM_SUCC)
            {
                LogUtils.LogError(string.Format("TimLogin Failed Code is {0}", resSdk));
            }
            // A synchronous failure is returned; otherwise the outcome comes to the completion
            // callback.
            return resSdk;
        }

        public override TIMResult TimLogout()
        {
            if(clx == null)
                clx = new TIMCommCallback(OnLogoutCallback);

            TIMResult resSdk = (TIMResult)TIMLogout(clx, IntPtr.Zero);
            if (resSdk != TIMResult.TIM_SUCC)
            {
                LogUtils.LogError(string.Format("TimLogout Failed Code is {0}", resSdk));
            }
            // Failures are logged, but TIM_SUCC is returned either way. The asynchronous result
            // goes to OnLogoutCallback.
            return TIMResult.TIM_SUCC;
        }

        public override TIMResult TimUnInit()
        {
            // The library's return code is discarded.
            TIMUninit();
            return TIMResult.TIM_SUCC;
        }

        public  override TIMResult SendMessage(string convId, TIMConvType convType, string jsonParam)
        {
            // Wraps the payload as a single custom element of type 3. For jsonParam {"a":1} the
            // element is {"elem_type":3,"custom_elem_data":"{\"a\":1}"}, which holds the payload
            // as a string rather than a nested object.
            JsonData message = new JsonData();
            message["elem_type"] = 3; // kTIMElem_Custom = 3      ///< 自定义消息
            message["custom_elem_data"] = jsonParam;
            JsonData callback = new JsonData();
            callback["message_conv_id"] = convId;
            callback["message_conv_type"] = (int)convType;
            // Calling Add on this fresh JsonData turns it into a JSON array holding the one
            // element.
            callback["message_elem_array"] = new JsonData();
            callback["message_elem_array"].Add(message);

            if(cly == null)
                cly = new TIMCommCallback(OnSendMsgCallback);
            // The conversation id and type are passed both as arguments and inside the body.
            TIMResult resSdk = (TIMResult)TIMMsgSendNewMsg(convId, (int)convType,
                callback.ToJson(), 
                cly, IntPtr.Zero);
            if (resSdk != TIMResult.TIM_SUCC)
            {
                LogUtils.LogError(string.Format("SendMessage Failed Code is {0}", resSdk));
            }
            return resSdk;
        }

        private ulong ConvertDateTimeToUTC(DateTime time)
        {
            ulong timestamp = 0;
            System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            timestamp = (ulong)(time - startTime).TotalMilliseconds;
            return timestamp;
        }

        public override void SetMessageCallback(Action<string> message)
        {
            mMessageAction = message;
        }

        public override TIMResult TIMGetVersion()
        {
            // The returned pointer is read as a null-terminated ANSI string and only logged. The
            // method reports success regardless.
            LogUtils.Log("TIMGetSDKVersion " + Marshal.PtrToStringAnsi(TIMGetSDKVersion()));
            return TIMResult.TIM_SUCC;
        }

        [MonoPInvokeCallback(typeof(TIMCommCallback))]
        public static void OnCommonCallback(int code, string desc, string jsonParams, IntPtr userData)
        {
            LogUtils.Log("OnCommonCallback + " + code + "\n" + "desc" + desc + "\n" + "json" + jsonParams);
        }

        [MonoPInvokeCallback(typeof(TIMCommCallback))]
        public static void OnSendMsgCallback(int code, string desc, string jsonParams, IntPtr userData)
        {
            // Only failures are logged; a successful send produces no notification.
            if (code != 0)
            {
                LogUtils.LogError(string.Format("SendMsg code:{0} desc:{1}", code, desc));
                return;
            }
        }

        [MonoPInvokeCallback(typeof(TIMLogCallback))]
        public static void OnLog(int level, string log, IntPtr user_data)
        {
            // The level is converted before queuing, and logging happens on the main thread.
            // Values outside the six named levels are logged as errors.
            TIMLogLevel level_v = (TIMLogLevel)level;
            Loom.QueueOnMainThread(() =>
            {
                switch (level_v)
                {
                    case TIMLogLevel.kTIMLog_Verbose:
                    case TIMLogLevel.kTIMLog_Debug:
                    case TIMLogLevel.kTIMLog_Info:
                        LogUtils.Log(StringUtils.LinkText("OnTimLog:", log));
                        break;
                    case TIMLogLevel.kTIMLog_Warn:
                        LogUtils.LogWarning(StringUtils.LinkText("OnTimLog:", log));
                        break;
                    case TIMLogLevel.kTIMLog_Error:
                    case TIMLogLevel.kTIMLog_Assert:
                        LogUtils.LogError(StringUtils.LinkText("OnTimLog:", log));
                        break;
                    default:
                        LogUtils.LogError(StringUtils.LinkText("OnTimLog:", log));
                        break;
                }
            });
        }

        [MonoPInvokeCallback(typeof(TIMKickedOfflineCallback))]
        public static void OnKickOff(IntPtr user_data)
        {
            // Only logs the event; the caller is not notified.
            LogUtils.LogError("TIM OnKickOff !!");
            
        }
        [MonoPInvokeCallback(typeof(TIMRecvNewMsgCallback))]
        public static void OnReceiveMessage(string msg, IntPtr user_data)
        {
            if (string.IsNullOrEmpty(msg))
            {
                LogUtils.LogError("OnReceiveMessage msg is null");
                return;
            }
            // With no handler set, messages are dropped without being parsed.
            if (mMessageAction != null)
            {
                // The payload is expected to be a JSON array of message objects, each with a
                // message_elem_array. Parsing happens on the native callback thread, and the
                // elements are walked on the main thread.
                JsonData data = JsonMapper.ToObject(msg);
                if (data == null) { LogUtils.LogError("TimOnReceiveMessage error msg is null"); return; }
                Loom.QueueOnMainThread(() => 
                {
                    LogUtils.Log(msg);
                    for(int i = 0;i< data.Count; i++)
                    {
                        JsonData jd = data[i]["message_elem_array"];
                        for (int j = 0; j < jd.Count; j++)
                        {
                            JsonData _jd = jd[j];
                            // Elements without custom data are skipped, as are null or empty
                            // values.
                            if (!_jd.Keys.Contains("custom_elem_data"))
                                continue;
                            if (_jd["custom_elem_data"] == null)
                                continue;
                            string _jds = (string)(_jd["custom_elem_data"]);
                            if (string.IsNullOrEmpty(_jds))
                                continue;
                            // Everything after the last closing brace is cut off. For "{}ab" the
                            // index is 1 and Remove(2, 2) leaves "{}". With no brace the index is
                            // -1, so the whole string is removed and an empty string is still
                            // passed on.
                            int index = _jds.LastIndexOf('}');
                            _jds = _jds.Remove(index + 1, _jds.Length - 1 - index);
                            mMessageAction.Invoke(_jds);
                        }
                    }
                });
                
            }
        }

        [MonoPInvokeCallback(typeof(TIMCommCallback))]
        public static void OnLoginCallback(int code, string desc, string jsonparams, IntPtr userData)
        {
            // The result is handled on the main thread, and the stored completion runs only for
            // code 0.
            Loom.QueueOnMainThread(() =>
            {
                LogUtils.Log("OnLoginCallback + " + code);
                if (code != 0)
                {
                    LogUtils.LogError(string.Format("TimLogin Failed Code is {0}", code));
                    return;
                }
                if (mComplete != null)
                    mComplete.Invoke();
            });
        }

        [MonoPInvokeCallback(typeof(TIMCommCallback))]
        public static void OnLogoutCallback(int code, string desc, string jsonparams, IntPtr userData)
        {
            // Runs on the library's thread and only logs; nothing is queued to the main thread.
            LogUtils.Log("OnLogoutCallback + " + code);
            if (code != 0)
            {
                LogUtils.LogError(string.Format("TimLogout Failed Code is {0}", code));
                return;
            }
        }

    }
}
