/*
 * Backend for 64-bit Windows that runs the ImsdkClientForm helper executable and talks to it with
 * window messages. Commands are JSON objects naming a function under funcName, sent by
 * IMWin64Sender. Replies arrive in OnReceiveMessage through the IMWin64Recv hook, so every command
 * method returns TIM_SUCC as soon as the command is sent. The constructor starts the helper, and
 * TimInit installs the hook and tells the helper to initialize. TimUnInit removes the hook and
 * kills the helper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using LitJson;

namespace Client.NativePlugin
{
    public class IMSDKWindows : IMInterface
    {
        private IMWin64Sender mSender;
        private IMWin64Recv mRecv;
        private Action<string> msgAction;
        public IMSDKWindows()
        {
            // The helper starts at construction, so the first use of IMSDK.imsdk on this platform
            // launches it.
            RunProcess();
            mSender = new IMWin64Sender();
            mRecv = new IMWin64Recv();
            mRecv.SetMsgRecvAction(OnReceiveMessage);
        }

        /// <summary>
        /// Kills every running process with the given name. Each Process object is disposed in the
        /// finally block, whether it matched or not.
        /// </summary>
        private void KillProcess(string processName)
        {
            Process[] localAll = Process.GetProcesses();
            foreach(Process p in localAll)
            {
                try
                {
                    // The name is checked first: reading the exit state of a protected system
                    // process is refused.
                    if (p.ProcessName == processName)
                    {
                        if (!p.HasExited)
                        {
                            p.Kill();
                        }
                    }
                }
                catch(InvalidOperationException e)
                {
                    LogUtils.LogException(e);
                }
                finally
                {
                    p.Dispose();
                }

            }
        }

        public void RunProcess()
        {
            Process p = new Process();
            // The executable is looked up under StreamingAssetsWWWPath, then the folder given by
            // MethodManager.Singleton.GetMethodName(), then IMSDK.
            p.StartInfo.FileName = PathUtils.CombinePath(PathUtils.StreamingAssetsWWWPath, MethodManager.Singleton.GetMethodName(), "IMSDK","ImsdkClientForm.exe");
            p.StartInfo.ErrorDialog = false;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.Start();
        }

        public override TIMResult TimInit(int appId,string sdkConfig)
        {
            // The hook is installed before the first command so the helper's replies can be
            // received.
            mRecv.Init();
            // No window means the helper is not running or has not made its window yet; it is
            // started only if not running, and the command is delayed 1.5 seconds so its window
            // can appear first.
            if(IMWin64Sender.FindWindow(null, "ImsdkClientForm").ToInt32() <= 0)
            {
                if (Process.GetProcessesByName("ImsdkClientForm").Length == 0)
                    RunProcess();
                LeanTween.delayedCall(1.5f, () =>
                {
                    JsonData json = new JsonData();
                    json["funcName"] = "TimInit";
                    json["appId"] = appId;
                    json["sdkConfig"] = sdkConfig;
                    mSender.SendMesage(json.ToJson());
                });

            }
            else
            {
                JsonData json = new JsonData();
                json["funcName"] = "TimInit";
                json["appId"] = appId;
                json["sdkConfig"] = sdkConfig;
                mSender.SendMesage(json.ToJson());
            }

            // Success is reported even when the command is still waiting on the delayed call.
            return TIMResult.TIM_SUCC;
        }

        public override TIMResult TimUnInit()
        {
            mRecv.UnInit();
            KillProcess("ImsdkClientForm");
            return TIMResult.TIM_SUCC;
        }

        public override TIMResult TimLogin(string userId, string userSig,Action action)
        {
            // Kept until the helper sends the plain OnLoginSuccess string. A later login replaces
            // it.
            loginComplete = action;
            JsonData json = new JsonData();
            json["funcName"] = "TimLogin";
            json["userId"] = userId;
            json["userSig"] = userSig;
            mSender.SendMesage(json.ToJson());
            return TIMResult.TIM_SUCC;
        }

        public override TIMResult TimLogout()
        {
            JsonData json = new JsonData();
            json["funcName"] = "TimLogout";
            mSender.SendMesage(json.ToJson());
            return TIMResult.TIM_SUCC;
        }

        private Action loginComplete;

        private void OnReceiveMessage(string msg)
        {
            // The login notice is plain text, so it is checked before the JSON parse.
            if(msg == "OnLoginSuccess")
            {
                Loom.QueueOnMainThread(() =>
                {
                    loginComplete();
                });
                return;
            }
            JsonData json = JsonMapper.ToObject(msg);
            // Replies name the function under funName, not the funcName key used by outgoing
            // commands.
            var funName = json["funName"].ToString();
            if (funName != null)
            {
                // Value 0 means the reply's result is only logged, and 1 means it carries received
                // messages. Names not listed are ignored.
                var funcDictionary = new Dictionary<string, int>(7)
                {
                    { "TIMInit", 0 },
                    { "TIMUninit", 0 },
                    { "TIMLogin", 0 },
                    { "TIMLogout", 0 },
                    { "TIMMsgSendNewMsg", 0 },
                    { "TIMGetSDKVersion", 0 },
                    { "OnRecvTimMsg", 1 }
                };
                if (funcDictionary.TryGetValue(funName, out int value))
                {
                    switch (value)
                    {
                        case 0:
                            LogUtils.Log(json["result"].ToString());
                            break;
                        case 1:
                            if (msgAction != null)
                            {
                                // result is an array, and each entry's data is serialized back to
                                // a JSON string. A result with two entries therefore calls the
                                // handler twice, in order, on the main thread.
                                var jostList = json["result"];
                                Loom.QueueOnMainThread(() =>
                                {
                                    for (int i = 0; i < jostList.Count; i++)
                                    {
                                        msgAction(jostList[i]["data"].ToJson());
                                    }
                                });
                            }
                            break;
                    }
                        
                }

            }
        }

        public  override TIMResult SendMessage(string convId, TIMConvType convType, string jsonParam)
        {
            JsonData json = new JsonData();
            json["funcName"] = "SendMessage";
            json["convId"] = convId;
            json["convType"] = (int)convType;
            // The caller's JSON is carried as a string field, not a nested object.
            json["jsonParam"] = jsonParam;
            mSender.SendMesage(json.ToJson());
            return TIMResult.TIM_SUCC;
        }

        public override void SetMessageCallback(Action<string> message)
        {
            msgAction = message;
        }

        public override TIMResult TIMGetVersion()
        {
            JsonData json = new JsonData();
            json["funcName"] = "TIMGetVersion";
            // Only sends the request; any reply is handled by OnReceiveMessage.
            mSender.SendMesage(json.ToJson());
            return TIMResult.TIM_SUCC;
        }
    }
}
