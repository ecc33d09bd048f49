/*
 * Provides per-device queries and actions as virtual methods on a MonoBehaviour. The defaults give
 * desktop values: the device name, identifier and memory size come from Unity SystemInfo. Calls
 * that only make sense on a phone log a message and return an empty string, false or 0.
 * DeviceWindows overrides only GetChannel, so that it returns "PC" instead of the base "Android".
 */
using System;
using UnityEngine;

namespace Client.NativePlugin
{
    //动态接口
    public class Device : MonoBehaviour
    {
        //获取网络连接类型
        public virtual string GetURLConnection()
        {
            LogUtils.Log("mobile only");
            return string.Empty;
        }

        //获取渠道信息
        public virtual string GetChannel()
        {
            // Even the base class reports "Android"; subclasses are expected to override this
            // value.
            return "Android";
        }

        //获取设备名
        public virtual string GetDeviceName()
        {

            return SystemInfo.deviceName;

        }

        //获取设备号
        public virtual string GetIdentifier()
        {
            return SystemInfo.deviceUniqueIdentifier;
        }

        //获取内存配置
        public virtual string GetTotalMemory()
        {

            // The memory size in megabytes from SystemInfo is joined to the "MB" suffix by
            // StringUtils.LinkText.
            return StringUtils.LinkText(SystemInfo.systemMemorySize.ToString(), "MB");

        }

        //打开appstore
        public virtual void OpenAppStore(string url)
        {
            LogUtils.Log("ios only!");
        }

        public virtual void GetMute(Action<string> action)
        {
            LogUtils.Log("Mobile Only");
        }

        /// <summary>
        /// These defaults return 0 without querying the platform.
        /// </summary>
        public virtual int GetCamAuth()
        {
            return 0;
        }
        public virtual int GetMicAuth()
        {
            return 0;
        }

        public virtual bool HasInstallWechat()
        {
            LogUtils.Log("mobole onley");
            return false;
        }

        public virtual void TelPhone(string phoneNumber)
        {
            LogUtils.Log("mobole onley");
        }


        public virtual void SystemMute(string code)
        {
            LogUtils.Log("iOS Only");
        }

        public virtual void OpenSystemSetting()
        {
            LogUtils.Log("iOS Only");
        }

        public virtual string GetFriendApp()
        {
            LogUtils.Log("mobile only");
            return string.Empty;
        }
    }

    public class DeviceWindows : Device
    {
        bool bQuit = false;
        public override string GetChannel()
        {
            return "PC";
        }
    }
}
