/*
 * Unity component that fronts the instant-messaging SDK. The first use of the private imsdk
 * property picks a backend by platform: the library on macOS, the wrapper library on 32-bit
 * Windows, or the helper process on other Windows builds. Every public method then forwards to
 * that backend. bInit records whether TimInit succeeded. It stops repeat initialization and
 * decides whether TimUnInit, OnDestroy and OnApplicationQuit shut the backend down. Message and
 * login results reach callers only through the actions passed to SetMessageCallback and TimLogin.
 */
using System;
using UnityEngine;

namespace Client.NativePlugin
{
    public class IMSDK : MonoBehaviour
    {
        private bool bInit = false;
        /// <summary>
        /// Created lazily by imsdk and kept for the life of the component. Constructing a backend
        /// already registers callbacks or, on 64-bit Windows, starts the helper process.
        /// </summary>
        private IMInterface native;
        private IMInterface imsdk
        {
            get
            {
                if (native == null)
                {
                    // macOS calls the IM library directly. On Windows a 4-byte pointer means a
                    // 32-bit process, which gets the direct library wrapper; any other size
                    // starts the helper-process backend.
                    if (Tools.GetPlatformDefines() == "OSX")
                    {
                        native = new IMSDKOSX();
                    }
                    else if (IntPtr.Size == 4)
                    {
                        native = new IMSDKWin32();
                    }
                    else
                    {
                        native = new IMSDKWindows();
                    }
                }
                return native;
            }
        }

        public void SetMessageCallback(Action<string> action)
        {
            imsdk.SetMessageCallback(action);
        }

        /// <summary>
        /// Defaults to a group conversation. The backend takes the conversation type before the
        /// payload, so the arguments are reordered here.
        /// </summary>
        public void SendMessage(string convId, string jsonParam,TIMConvType convType = TIMConvType.TIM_GROUP)
        {
            imsdk.SendMessage(convId, convType, jsonParam);
        }

        public void TimInit(int appId, string sdkConfig)
        {
            if (bInit)
                return;
            // Set only when the backend reports success, so a failed TimInit can be retried.
            bInit = imsdk.TimInit(appId, sdkConfig) == TIMResult.TIM_SUCC;
        }

        public void TimUnInit()
        {
            if (bInit)
            {
                imsdk.TimUnInit();
            }
            bInit = false;
        }

        public void TimLogin(string userId, string userSig,Action action)
        {
            imsdk.TimLogin(userId, userSig,action);   
        }

        public void TimLogOut()
        {
            imsdk.TimLogout();
        }

        public void TIMGetSDKVersion()
        {
            imsdk.TIMGetVersion();
        }
        public void TIMRemoveMsgCallback()
        {
            imsdk.TIMRemoveMsgCallback();
        }

        public void OnTimCustomMsg(string message)
        {
            imsdk.OnMessage(message);
        }

        private void OnDestroy()
        {
            if (bInit)
            {
                imsdk.TimUnInit();
            }
            bInit = false;
        }

        private void OnApplicationQuit()
        {
            // Reads the field rather than the property, so quitting never constructs a backend
            // just to shut it down.
            if (bInit && this.native != null)
            {
                imsdk.TimUnInit();
            }
        }
    }
}
