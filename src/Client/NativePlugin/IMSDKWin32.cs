/*
 * Backend for 32-bit Windows that calls the timwarpper library. Its functions take no result
 * callbacks, so init, login, send and logout finish inside the call. The constructor registers a
 * static receive callback. Each incoming message string is forwarded unparsed, on the main thread,
 * to the handler set by SetMessageCallback. Unlike the macOS backend, SendMessage passes the
 * caller's JSON straight through.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;
using AOT;
using LitJson;

namespace Client.NativePlugin
{
    public class IMSDKWin32 : IMInterface
    {
        /// <summary>
        /// Static because the static OnReceiveMessage reads it. Any instance's SetMessageCallback
        /// replaces it for all instances.
        /// </summary>
        private static Action<string> mMessageAction;
        private const string mLibName = "timwarpper";
        /// <summary>
        /// Held statically so the delegate stays reachable while the library keeps its function
        /// pointer. It is created once and registered by each constructor call.
        /// </summary>
        private static TIMRecvNewMsgCallback clz;
        //init
        [DllImport(mLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _TIMInit(int appId, string accountType, IntPtr userData);
        [DllImport(mLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _TIMUninit();
        [DllImport(mLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr _TIMGetSDKVersion();
        //login
        [DllImport(mLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _TIMLogin(string userId, string userSig, IntPtr userData);
        [DllImport(mLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void _TIMLogout(IntPtr userData);
        //message
        [DllImport(mLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int _TIMMsgSendNewMsg(string convId, int convType, string jsonParam, IntPtr userData);
        //callback
        [DllImport(mLibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void _TIMAddRecvNewMsgCallback(TIMRecvNewMsgCallback cb, IntPtr userData);

        public IMSDKWin32()
        {
            // init proxy
            if (clz == null) 
                clz = new TIMRecvNewMsgCallback(OnReceiveMessage);
            _TIMAddRecvNewMsgCallback(clz, IntPtr.Zero);
        }

        /// <summary>
        /// The second argument is whatever IMSDK passes as sdkConfig; here it is forwarded under
        /// the name accountType.
        /// </summary>
        public override TIMResult TimInit(int appId, string accountType)
        {
            TIMResult resSdk = (TIMResult) _TIMInit((int)appId, accountType, IntPtr.Zero);
            if (resSdk != TIMResult.TIM_SUCC)
            {
                LogUtils.LogError(string.Format("TimInit Init Failed Code is {0}", resSdk.ToString()));
            }
            return resSdk;
        }

        /// <summary>
        /// The wrapper logs in synchronously; on success the completion action runs on the main
        /// thread.
        /// </summary>
        public override TIMResult TimLogin(string userId, string userSig, Action action)
        {
            TIMResult resSdk = (TIMResult)_TIMLogin(userId, userSig, IntPtr.Zero);
            if (resSdk != TIMResult.TIM_SUCC)
            {
                LogUtils.LogError(string.Format("TimLogin Failed Code is {0}", resSdk));
            }
            else if (action != null)
            {
                Loom.QueueOnMainThread(action);
            }
            return resSdk;
        }

        public override TIMResult TimLogout()
        {
            // The wrapper returns nothing here, so success is always reported.
            _TIMLogout(IntPtr.Zero);
            return TIMResult.TIM_SUCC;
        }

        public override TIMResult TimUnInit()
        {
            _TIMUninit();
            return TIMResult.TIM_SUCC;
        }

        public  override TIMResult SendMessage(string convId, TIMConvType convType, string jsonParam)
        {
            // jsonParam goes to the library as the message body, without wrapping.
            TIMResult resSdk = (TIMResult)_TIMMsgSendNewMsg(convId, (int)convType,
                jsonParam, 
                IntPtr.Zero);
            if (resSdk != TIMResult.TIM_SUCC)
            {
                LogUtils.LogError(string.Format("SendMessage Failed Code is {0}", resSdk));
            }
            return resSdk;
        }

        public override void SetMessageCallback(Action<string> message)
        {
            mMessageAction = message;
        }

        public override TIMResult TIMGetVersion()
        {
            // Only logs the version string read from the returned pointer.
            LogUtils.Log("TIMGetSDKVersion " + Marshal.PtrToStringAnsi(_TIMGetSDKVersion()));
            return TIMResult.TIM_SUCC;
        }
        
        [MonoPInvokeCallback(typeof(TIMRecvNewMsgCallback))]
        public static void OnReceiveMessage(string msg, IntPtr user_data)
        {
            if (string.IsNullOrEmpty(msg))
            {
                LogUtils.LogError("OnReceiveMessage msg is null");
                return;
            }
            // Without a handler the message is dropped; otherwise the whole raw string is passed
            // on.
            if (mMessageAction != null)
            {
                Loom.QueueOnMainThread(() =>
                {
                    mMessageAction.Invoke(msg);
                });
                
            }
        }
        
    }
}
