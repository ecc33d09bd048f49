/*
 * Interop types for a native messaging library: the WM_COPYDATA payload, the log levels, and the
 * Cdecl callback signatures that native code calls back into.
 */
using System;
using System.Runtime.InteropServices;

namespace Client.NativePlugin
{
    /// <summary>
    /// The data a WM_COPYDATA message carries.
    /// </summary>
    public struct COPYDATASTRUCT
    {
        /// <summary>
        /// cbData is the size in bytes of the data that lpData points to.
        /// </summary>
        public IntPtr dwData;
        public int cbData;
        /// <summary>
        /// lpData is marshalled as a pointer to an ANSI, null-terminated string.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpData;
    }

    public enum TIMLogLevel
    {
        /// <summary>
        /// These are fixed integers, so a level arriving as an int in TIMLogCallback can be cast to
        /// this enum.
        /// </summary>
        kTIMLog_Verbose = 0,
        kTIMLog_Debug = 1,
        kTIMLog_Info = 2,
        kTIMLog_Warn = 3,
        kTIMLog_Error = 4,
        kTIMLog_Assert = 5,
    }

    /// <summary>
    /// A delegate passed to native code as a function pointer must stay referenced for as long as
    /// native code may call it, or the garbage collector can reclaim it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void TIMRecvNewMsgCallback(string json_msg_array, IntPtr user_data);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void TIMCommCallback(int code, string desc, string json_params, IntPtr user_data);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void TIMKickedOfflineCallback(IntPtr user_data);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void TIMLogCallback(int level, string log, IntPtr user_data);
}
