/*
 * Receives messages from the helper process by installing a WH_CALLWNDPROC hook on the calling
 * thread. Every message sent to that thread's windows passes through Hook. For WM_COPYDATA, the
 * payload string goes to the action set by SetMsgRecvAction. Init and UnInit check isHook, so
 * repeated calls do nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace Client.NativePlugin
{
    public class IMWin64Recv
    {
        private int idHook;
        private bool isHook = false;

        public delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Pins the hook delegate so it is not collected while the native hook can still call it;
        /// it is freed in HookClosing.
        /// </summary>
        private GCHandle gc;
        private const int WH_CALLWNDPROC = 4;
        private Action<string> mRecvAction;

        [DllImport("user32.dll")]
        public extern static int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, uint dwThreadId);
        [DllImport("user32.dll")]
        public extern static bool UnhookWindowsHookEx(int idHook);
        [DllImport("user32.dll")]
        public extern static int CallNextHookEx(int idHook, int nCode, IntPtr wParam, IntPtr lParam);
        [DllImport("user32")]
        public static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);

        public void SetMsgRecvAction(Action<string> msg)
        {
            mRecvAction = msg;
        }
        /// <summary>
        /// Field order mirrors the Win32 CWPSTRUCT layout: lParam, wParam, message, hwnd.
        /// </summary>
        public struct CWPSTRUCT
        {
            public IntPtr lparam;
            public IntPtr wparam;
            public uint message;
            public IntPtr hwnd;
        };

        public IMWin64Recv()
        {
        }

        public void Init()
        {
                if (!isHook)
                {
                    HookLoad();
                }
        }

        public void UnInit()
        {
            if (isHook)
            {
                HookClosing();
            }
        }

        private void HookLoad()
        {
            HookProc myCallbackDelegateData = new HookProc(Hook);
            // A zero module handle with the current thread's id limits the hook to that thread.
            // Init must therefore run on the thread whose windows receive the helper's messages.
            idHook = SetWindowsHookEx(WH_CALLWNDPROC, myCallbackDelegateData, IntPtr.Zero, (uint)AppDomain.GetCurrentThreadId());
            if (idHook > 0)
            {
                isHook = true;
                gc = GCHandle.Alloc(myCallbackDelegateData);
            }
            else
            {
                isHook = false;
                UnhookWindowsHookEx(idHook);
                HookLoad();
            }

        }
        private void HookClosing()
        {
            if (isHook)
            {
                UnhookWindowsHookEx(idHook);
                gc.Free();
            }

            isHook = false;
        }
        private int Hook(int nCode, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                IntPtr ptr = lParam;
                CWPSTRUCT _msg = (CWPSTRUCT)Marshal.PtrToStructure(ptr, typeof(CWPSTRUCT));
                int msg_Handle = (int)_msg.message;
                // 74 is WM_COPYDATA, the same value IMWin64Sender sends.
                if (msg_Handle == 74)
                {
                    COPYDATASTRUCT recvdata = (COPYDATASTRUCT)Marshal.PtrToStructure(_msg.lparam, typeof(COPYDATASTRUCT));
                        if (mRecvAction != null)
                        {
                            mRecvAction(recvdata.lpData);
                        }
                }

                // Every message, handled or not, is passed on to the next hook.
                return CallNextHookEx(idHook, nCode, wParam, lParam);
            }
            catch (Exception)
            {
                // An exception drops the message and returns 0 without calling the next hook.
                return 0;
            }

        }
    }
}
