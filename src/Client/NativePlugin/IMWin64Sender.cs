/*
 * Delivers a command string as a WM_COPYDATA message to the helper window titled ImsdkClientForm.
 * The window is looked up again on every send, and SendMessage blocks until that window's
 * procedure returns.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
namespace Client.NativePlugin
{
    public class IMWin64Sender
    {
        private const ushort IPC_VER = (ushort)1;
        private const int IDT_ASYNCHRONISM = 513;
        private const uint WM_COPYDATA = 74u;
        private const ushort IPC_CMD_GF_SOCKET = (ushort)1;
        private const ushort IPC_SUB_GF_SOCKET_SEND = (ushort)1;
        private const int IPC_SUB_GF_CLIENT_READY = 1;
        private const int IPC_CMD_GF_CONTROL = 2;
        private IntPtr hWndPalaz;

        [DllImport("User32.dll", EntryPoint = "SendMessage")]

        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, Int32 wParam, ref COPYDATASTRUCT lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(String strClassName, String strWindowName);

        public IMWin64Sender()
        {
        }

        public void SendMesage(string message)
        {
            hWndPalaz = FindWindow(null, "ImsdkClientForm");
            IntPtr hWndClient = Process.GetCurrentProcess().Handle;
            COPYDATASTRUCT myCds;
            myCds = default(COPYDATASTRUCT);
            // The byte count is the text's length in the system default encoding plus one, so
            // "abc" gives 4.
            myCds.cbData = Encoding.Default.GetBytes(message).Length + 1;
            myCds.lpData = message;
            // wParam carries this process's handle, narrowed to an int.
            SendMessage(hWndPalaz, WM_COPYDATA, (int)hWndClient, ref myCds);
        }
    }
}
