/*
 * Base native-dialog component that holds the callbacks for the one pending dialog and routes
 * string codes sent back to it onto those callbacks. Each Show method stores its MessageParams in
 * mMsgParam, replacing any earlier set, and here only logs its texts. OnSystemCallback later
 * parses the code into a CallBackType, runs the matching slot and drops the stored set.
 */
using System;
using UnityEngine;

namespace Client.NativePlugin
{
	public class SystemDialog : MonoBehaviour
	{
		/// <summary>
		/// Values run from 0 to 5 in order, so the code "3" parses to Dialog_Yes. Param0 answers
		/// Rate, Yes and Ok, Param1 answers Remind and No, and Param2 answers Declined.
		/// </summary>
		public enum CallBackType
		{
			RateUs_Rate = 0,
			RateUs_Remind,
			RateUs_Declined,
			
			Dialog_Yes,
			Dialog_No,
			
			Message_Ok,
		}
		
		public class MessageParams
		{
			public MessageParams() { }
			public MessageParams(Action action)
			{
				Param0 = action;
				Param1 = null;
				Param2 = null;
			}
			
			public MessageParams(Action action0, Action action1)
			{
				Param0 = action0;
				Param1 = action1;
				Param2 = null;
			}
			
			public MessageParams(Action action0, Action action1, Action action2)
			{
				Param0 = action0;
				Param1 = action1;
				Param2 = action2;
			}
			
			/// <summary>
			/// Returns a new empty instance on each read, a starting point for AddParam chains.
			/// </summary>
			public static MessageParams Params
			{
				get { return new MessageParams(); }
			}
			
			public void Clear()
			{
				Param0 = null;
				Param1 = null;
				Param2 = null;
			}
			
			/// <summary>
			/// Fills the first empty slot and returns the same instance for chaining; once all
			/// three slots are set, further actions are ignored.
			/// </summary>
			public MessageParams AddParam(Action action)
			{
				if (Param0 == null)
				{
					Param0 = action;
				}
				else if (Param1 == null)
				{
					Param1 = action;
				}
				else if (Param2 == null)
				{
					Param2 = action;
				}
				return this;
			}
			
			public Action Param0 { get; private set; }
			public Action Param1 { get; private set; }
			public Action Param2 { get; private set; }
		}
		
		/// <summary>
		/// Only one set is held, so showing a second dialog before the first is answered leaves the
		/// first dialog's callbacks unreachable.
		/// </summary>
		protected MessageParams mMsgParam;

		public virtual void ShowRateUsPopUP(string title, string message, string rate, string remind, string declined, MessageParams callback)
		{
			mMsgParam = callback;
			LogUtils.Log(StringUtils.LinkText("ShowRateUsPopUP", "title=", title, "message=", message, "rate=", rate, "remind=", remind, "declined", declined));
		}
		
		public virtual void ShowDialog(string title, string message, string yes, string no, MessageParams callback)
		{
			mMsgParam = callback;
			LogUtils.Log(StringUtils.LinkText("ShowDialog", "title=", title, "message=", message, "yes=", yes, "no=", no));
		}
		
		public virtual void ShowMessage(string title, string message, string ok, MessageParams callback)
		{
			mMsgParam = callback;
			LogUtils.Log(StringUtils.LinkText("ShowMessage", "title=", title, "message=", message, "ok=", ok));
		}
		
		public void OnSystemCallback(string code)
		{
			if (mMsgParam == null)
			{
				return;
			}
			
			MessageParams msgParam = mMsgParam;
			// A code outside 0 to 5 matches no case, yet the stored set is still cleared below.
			CallBackType cbType = (CallBackType)StringUtils.StringToInt(code);
			switch (cbType)
			{
				case CallBackType.RateUs_Rate:
				{
					if( mMsgParam.Param0 != null ) mMsgParam.Param0();
					break;
				}
				case CallBackType.RateUs_Remind:
				{
					if( mMsgParam.Param1 != null ) mMsgParam.Param1();
					break;
				}
				case CallBackType.RateUs_Declined:
				{
					if( mMsgParam.Param2 != null ) mMsgParam.Param2();
					break;
				}
				case CallBackType.Dialog_Yes:
				{
					if( mMsgParam.Param0 != null ) mMsgParam.Param0();
					break;
				}
				case CallBackType.Dialog_No:
				{
					if( mMsgParam.Param1 != null ) mMsgParam.Param1();
					break;
				}
				case CallBackType.Message_Ok:
				{
					if( mMsgParam.Param0 != null ) mMsgParam.Param0();
					break;
				}
			}
			// Cleared so that a repeated callback code fires nothing, unless a callback has shown
			// another dialog.
			if (mMsgParam == msgParam)
			{
				mMsgParam = null;
			}
		}
	}
}
