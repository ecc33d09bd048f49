/*
 * Drives a native library named aiengine through P/Invoke. It creates an engine from a JSON
 * config, starts a session with JSON parameters and a result callback, feeds audio bytes, stops
 * the session and deletes the engine. ChivoxEngine is a singleton created on first use, and it
 * forwards every call to a ChivoxNative backend that is also created on first use. Native results
 * arrive in the static OnAIEngineCallBack, which queues them onto the Unity main thread through
 * Loom and routes them back through the singleton to the callback saved by ChivoxStart. Calls must
 * follow the order ChivoxNew, ChivoxStart, ChivoxFeed, ChivoxStop and ChivoxDelete; ChivoxStart
 * and ChivoxStop also start and stop the Mic singleton.
 */
using System;
using System.Text;
using Client.UniMic;
using UnityEngine;
using System.Runtime.InteropServices;

namespace Client.NativePlugin
{
    public abstract class ChivoxInterface
    {

        public Action<float> VolumeAction { set; get; }

        public abstract void ChivoxNew(string jsonConfig);
        public abstract int ChivoxStart(string jsonParam, Action<string> callback);
        public virtual void ChivoxFeed(byte[] data) { }
        public abstract int ChivoxStop();
        public abstract int ChivoxDelete();

        public abstract void OnCallBack(string message);
        public abstract bool IsRecording();
        public virtual void PutbackAudio() { }
    }

    public class ChivoxEngine
    {
        /// <summary>
        /// Created on the first read of Singleton and then reused, so every caller shares one
        /// engine and one backend.
        /// </summary>
        static ChivoxEngine mChivoxEngine;

        /// <summary>
        /// Filled on first use by the chivox property, and always with a ChivoxNative.
        /// </summary>
        ChivoxInterface native;

        public static ChivoxEngine Singleton
        {
            get
            {
                if (mChivoxEngine == null)
                {
                    mChivoxEngine = new ChivoxEngine();
                }
                return mChivoxEngine;
            }
        }

        ChivoxInterface chivox
        {
            get
            {
                if (native == null)
                {
                    native = new ChivoxNative();
                }
                return native;
            }
        }

        public void ChivoxNew(string jsonConfig)
        {
            chivox.ChivoxNew(jsonConfig);
        }

        public int ChivoxStart(string jsonParam, Action<string> callback)
        {
            return chivox.ChivoxStart(jsonParam, callback);
        }

        public void ChivoxFeed(byte[] data)
        {
            chivox.ChivoxFeed(data);
        }

        public int ChivoxStop()
        {
            return chivox.ChivoxStop();
        }

        public int ChivoxDelete()
        {
            return chivox.ChivoxDelete();
        }

        public void OnCallBack(string message)
        {
            chivox.OnCallBack(message);
        }

        public bool IsRecording()
        {
            return chivox.IsRecording();
        }

        public void PutbackAudio()
        {
            chivox.PutbackAudio();
        }

    }

    public class ChivoxNative : ChivoxInterface
    {
        private const string mLibName = "aiengine";


        private Action<string> mCallback;

        private bool bRecording = false;

        [DllImport(mLibName, CharSet = CharSet.Ansi)]
        public static extern int aiengine_opt(IntPtr engine,
                                               int opt,
                                               byte[] data,
                                               int size);

        [DllImport(mLibName, CharSet = CharSet.Ansi)]
        public static extern System.IntPtr aiengine_new([MarshalAs(UnmanagedType.LPStr)]string cfg);

        [DllImport(mLibName, CharSet = CharSet.Ansi)]
        public static extern int aiengine_start(IntPtr engine,
                    [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)]byte[] param,
                    [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)]byte[] id,
                     [MarshalAs(UnmanagedType.FunctionPtr)]aiengine_callback callback,
                    System.IntPtr usrdata);

        [DllImport(mLibName, CharSet = CharSet.Ansi)]
        public static extern int aiengine_feed(System.IntPtr engine,
                    [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)]byte[] data,
                    int size);

        [DllImport(mLibName, CharSet = CharSet.Ansi)]
        public static extern int aiengine_stop(System.IntPtr engine);

        [DllImport(mLibName, CharSet = CharSet.Ansi)]
        public static extern int aiengine_cancel(System.IntPtr engine);

        [DllImport(mLibName, CharSet = CharSet.Ansi)]
        public static extern int aiengine_delete(System.IntPtr engine);

        [DllImport(mLibName, CharSet = CharSet.Ansi)]
        public static extern int aiengine_get_device_id([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)]byte[] device_id);

        /// <summary>
        /// Native engine handle. IntPtr.Zero means no engine exists: ChivoxNew sets it and
        /// ChivoxDelete clears it. Start, stop, feed and delete all check it first.
        /// </summary>
        IntPtr mEngine = IntPtr.Zero;

        /// <summary>
        /// Cdecl callback signature; SizeParamIndex = 4 tells the marshaller to size the message
        /// array from the size argument.
        /// </summary>
        [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
        public delegate int aiengine_callback(System.IntPtr usrdata,
                    [MarshalAs(UnmanagedType.LPStr)]string id,
                    int type,
                    [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeParamIndex = 4)]byte[] message,
                    int size);

        /// <summary>
        /// Static and marked for MonoPInvokeCallback so that AOT builds can hand it to native code
        /// as a function pointer. Because it has no instance, it reaches the live session through
        /// ChivoxEngine.Singleton.
        /// </summary>
        [AOT.MonoPInvokeCallbackAttribute(typeof(aiengine_callback))]
        public static int OnAIEngineCallBack(System.IntPtr usrdata,
                  string record_id,
                  int type,
                  byte[] message,
                  int size)
        {
            // Decodes the whole message array with the platform default encoding.
            string strstr = Encoding.Default.GetString(message);
            // The work is queued so that OnCallBack, and therefore the user callback, runs on the
            // Unity main thread.
            Loom.QueueOnMainThread(delegate
            {
                // Text after the last '}' is cut off, so "{"a":1}xx" is delivered as "{"a":1}".
                // Text with no '}' is delivered unchanged.
                if (strstr.LastIndexOf("}") == -1)
                {
                    ChivoxEngine.Singleton.OnCallBack(strstr);
                }
                else
                {
                    ChivoxEngine.Singleton.OnCallBack(strstr.Substring(0, strstr.LastIndexOf("}") + 1));
                }
            });
            return 0;
        }

        /// <summary>
        /// Static field that keeps the callback delegate alive while native code holds its pointer.
        /// ChivoxStart assigns it once and reuses it for later sessions.
        /// </summary>
        static aiengine_callback cls;

        /// <summary>
        /// 初始化
        /// </summary>
        public override void ChivoxNew(string jsonConfig)
        {
            // A second call keeps the existing engine and ignores the new config. To apply a new
            // config, call ChivoxDelete first.
            if (mEngine == IntPtr.Zero)
            {
                mEngine = ChivoxNative.aiengine_new(jsonConfig);
            }
            bRecording = false;
        }

        public override int ChivoxStart(string jsonParam, Action<string> callback)
        {
            // The callback is stored before the engine check, so even a failed start replaces the
            // previous callback.
            mCallback = callback;
            if (mEngine == IntPtr.Zero)
            {
                LogUtils.LogError("chivox start error! engine is nil!");
                return -1;
            }

            // The engine reads the parameters as a C string, so they end with a zero.
            var data = Encoding.UTF8.GetBytes(jsonParam + "\0");
            // 64-byte buffer that native code can fill with the record id.
            byte[] id = new byte[64];
            byte[] message = new byte[4096];

            if (ChivoxNative.cls == null)
            {
                ChivoxNative.cls = OnAIEngineCallBack;
            }
            // A nonzero native result is returned unchanged, and in that case neither the
            // recording flag nor the microphone is touched.
            int v = ChivoxNative.aiengine_start(mEngine, data, id, ChivoxNative.cls, IntPtr.Zero);
            if (v != 0)
            {
                return v;
            }
            bRecording = true;
            // The microphone starts only after the engine has accepted the session.
            Mic.Singleton.StartRecording();
            return 0;
        }

        public override void OnCallBack(string message)
        {
            if (mCallback != null)
            {
                mCallback(message);
            }
        }

        public override int ChivoxStop()
        {
            if (mEngine == IntPtr.Zero)
            {
                LogUtils.LogError("chivox stop error! engine is nil!");
                return -1;
            }
            // The flag is cleared and the microphone stopped before aiengine_stop, so no further
            // audio is fed once the stop is in progress.
            bRecording = false;
            Mic.Singleton.StopRecording();
            return ChivoxNative.aiengine_stop(mEngine);
        }

        public override void ChivoxFeed(byte[] data)
        {
            if (mEngine == IntPtr.Zero || data == null)
            {
                LogUtils.LogError("chivox feed error! engine or data is nil!");
                return;
            }
            // Audio that arrives outside a started session is dropped silently, with no log entry.
            if (!bRecording)
            {
                return;
            }
            ChivoxNative.aiengine_feed(mEngine, data, data.Length);
        }

        public override int ChivoxDelete()
        {
            if (mEngine == IntPtr.Zero)
            {
                LogUtils.LogError("chivox delete error! engine is nil!");
                return -1;
            }
            // The handle is cleared whatever the native call returns, so the next ChivoxNew builds
            // a fresh engine.
            int ret = ChivoxNative.aiengine_delete(mEngine);
            mEngine = IntPtr.Zero;
            return ret;
        }
        public override bool IsRecording()
        {
            // Reports the microphone's state, not the bRecording flag that gates ChivoxFeed.
            return Mic.Singleton.IsRecording;
        }
    }
}
