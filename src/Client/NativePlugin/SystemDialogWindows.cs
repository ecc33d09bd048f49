/*
 * Windows dialogs shown through the blocking User32 MessageBox call. It returns the ID of the
 * pressed button, so each override runs the matching MessageParams slot right away instead of
 * waiting for OnSystemCallback, and mMsgParam is left untouched.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;

namespace Client.NativePlugin
{
	public class SystemDialogWindows : SystemDialog
	{
		private const int MB_OK = 0;
		private const int MB_OKCANCEL = 1;
		private const int MB_YESNOCANCEL = 3;
		
		private const int IDOK = 1;
		private const int IDCANCEL = 2;
		private const int IDYES = 6;
		private const int IDNO = 7;
		
		[DllImport("User32.dll", CharSet = CharSet.Auto, ThrowOnUnmappableChar = true, SetLastError = true)]
		public static extern int MessageBox(IntPtr handle, String message, String title, int type);
		
		public override void ShowRateUsPopUP(string title, string message, string rate, string remind, string declined, MessageParams callback)
		{
			// The rate, remind and declined labels are not passed. Yes maps to Param0, No to
			// Param1, and Cancel or any other return value to Param2.
			int tmpRet = MessageBox(IntPtr.Zero, message, title, MB_YESNOCANCEL);
			if (callback == null)
			{
				return;
			}
			if (tmpRet == IDYES)
			{
				if( callback.Param0 != null ) callback.Param0();
			}
			else if (tmpRet == IDNO)
			{
				if( callback.Param1 != null ) callback.Param1();
			}
			else
			{
				if( callback.Param2 != null ) callback.Param2();
			}
		}
		
		public override void ShowDialog(string title, string message, string yes, string no, MessageParams callback)
		{
			// The yes and no labels are not passed. OK runs Param0, Cancel runs Param1, and any
			// other return value runs nothing.
			int tmpRet = MessageBox(IntPtr.Zero, message, title, MB_OKCANCEL);
			if (callback == null)
			{
				return;
			}
			if (tmpRet == IDOK)
			{
				if( callback.Param0 != null ) callback.Param0();
			}
			else if (tmpRet == IDCANCEL)
			{
				if( callback.Param1 != null ) callback.Param1();
			}
		}
		
		public override void ShowMessage(string title, string message, string ok, MessageParams callback)
		{
			int tmpRet = MessageBox(IntPtr.Zero, message, title, MB_OK);
			if (callback == null)
			{
				return;
			}
			if (tmpRet == IDOK)
			{
				if( callback.Param0 != null ) callback.Param0();
			}
		}
	}
}
