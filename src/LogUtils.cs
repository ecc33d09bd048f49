/*
 * Routes the game's log output through Unity's logging and mirrors the messages Unity reports into
 * per-type text files under the persistent data folder. Init installs an adapter and subscribes
 * OutPutLog to Application.logMessageReceived, and Clear undoes both. Between those calls,
 * reported messages are appended to Error.log, Assert.log, Warning.log, Log.log or Exception.log,
 * and each file is rotated once it passes 1 MiB. The public Log helpers add a tag and the local
 * time before handing the text to Debug. LogCLRRedirection sends calls from ILRuntime-interpreted
 * code to handlers that also attach the interpreted stack trace.
 */
using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

public static class LogUtils
{
	/// <summary>
	/// Folder that holds all log files, persistentDataPath/log. GetLogLocker compares directory
	/// names against this exact string, so a path must match it character for character to get a
	/// lock.
	/// </summary>
	private static string m_sLogStorePath_;

	/// <summary>
	/// Indexed by (int)LogType, in Unity's enum order Error=0, Assert=1, Warning=2, Log=3,
	/// Exception=4; for example, m_sLogFilePath_[2] is ".../log/Warning.log". Reordering the
	/// entries breaks that mapping.
	/// </summary>
	private static string[] m_sLogFilePath_;

	private static int[] m_sLogFileCount_;

	/// <summary>
	/// One lock object per bare file name, such as "Error.log". Appends and rotation moves of the
	/// same file share it.
	/// </summary>
	private static Dictionary<string, object> m_sLogFileLocker_;

	/// <summary>
	/// Set by Init. Clear and SetAddLogInConsoleDelegate do nothing while it is null.
	/// </summary>
	private static ILogAdapter mLogAdapter;

	private static Application.LogCallback mLogCallbackAdd;

	/// <summary>
	/// Separate from mLogCallbackAdd, yet removal still works because delegates to the same static
	/// method compare equal.
	/// </summary>
	private static Application.LogCallback mLogCallbackRemove;

	/// <summary>
	/// These handler delegates are cached, so repeated LogCLRRedirection calls register the same
	/// instances.
	/// </summary>
	private static CLRRedirectionDelegate mLogRedirection;

	private static CLRRedirectionDelegate mLogWarningRedirection;

	private static CLRRedirectionDelegate mLogErrorRedirection;

	private static CLRRedirectionDelegate mLogExceptionRedirection;

	private static CLRRedirectionDelegate mDebugLogRedirection;

	private static CLRRedirectionDelegate mDebugLogWarningRedirection;

	private static CLRRedirectionDelegate mDebugLogErrorRedirection;

	private static CLRRedirectionDelegate mDebugLogExceptionRedirection;

	/// <summary>
	/// Per-thread guard set while OutPutLog reports its own IO failure. The Debug.LogException it
	/// issues re-enters OutPutLog on the same thread and must not start another report.
	/// </summary>
	[ThreadStatic]
	private static bool mLoggingOutPutFailure;

	/// <summary>
	/// Gates only the public Log and LogWarning. Errors and exceptions are always sent, and calls
	/// redirected from interpreted code never read this flag.
	/// </summary>
	public static bool showLogFlag
	{
		get;
		set;
	}
	/// <summary>
	/// Builds the paths and lockers once. The folder and files are created on the first write, not
	/// here.
	/// </summary>
	static unsafe LogUtils()
	{
		LogUtils.m_sLogStorePath_ = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "log");
		string[] array = new string[5];
		array[0] = System.IO.Path.ChangeExtension(System.IO.Path.Combine(LogUtils.m_sLogStorePath_, LogType.Error.ToString()), "log");
		array[1] = System.IO.Path.ChangeExtension(System.IO.Path.Combine(LogUtils.m_sLogStorePath_, LogType.Assert.ToString()), "log");
		array[2] = System.IO.Path.ChangeExtension(System.IO.Path.Combine(LogUtils.m_sLogStorePath_, LogType.Warning.ToString()), "log");
		array[3] = System.IO.Path.ChangeExtension(System.IO.Path.Combine(LogUtils.m_sLogStorePath_, LogType.Log.ToString()), "log");
		array[4] = System.IO.Path.ChangeExtension(System.IO.Path.Combine(LogUtils.m_sLogStorePath_, LogType.Exception.ToString()), "log");
		LogUtils.m_sLogFilePath_ = array;
		LogUtils.m_sLogFileCount_ = new int[5];
		LogUtils.m_sLogFileLocker_ = new Dictionary<string, object>
		{
			{
				System.IO.Path.ChangeExtension(LogType.Error.ToString(), "log"),
				new object()
			},
			{
				System.IO.Path.ChangeExtension(LogType.Assert.ToString(), "log"),
				new object()
			},
			{
				System.IO.Path.ChangeExtension(LogType.Warning.ToString(), "log"),
				new object()
			},
			{
				System.IO.Path.ChangeExtension(LogType.Log.ToString(), "log"),
				new object()
			},
			{
				System.IO.Path.ChangeExtension(LogType.Exception.ToString(), "log"),
				new object()
			}
		};
	}
	/// <summary>
	/// A null adapter falls back to DefaultLogAdapter. Each call subscribes OutPutLog again, and a
	/// handler subscribed twice writes every message twice, so match each Init with a Clear.
	/// </summary>
	public static void Init(ILogAdapter logAdapter)
	{
		if (logAdapter == null)
		{
			LogUtils.mLogAdapter = new DefaultLogAdapter();
		}
		else
		{
			LogUtils.mLogAdapter = logAdapter;
		}
		LogUtils.mLogAdapter.Init();
		if (LogUtils.mLogCallbackAdd == null)
		{
			LogUtils.mLogCallbackAdd = new Application.LogCallback(LogUtils.OutPutLog);
		}
		Application.logMessageReceived += LogUtils.mLogCallbackAdd;
	}
	/// <summary>
	/// Does nothing if Init never ran. Otherwise it clears the adapter and removes one subscription
	/// of OutPutLog. mLogAdapter stays set, so calling Clear again calls the adapter's Clear again.
	/// </summary>
	public static void Clear()
	{
		if (LogUtils.mLogAdapter == null)
		{
			return;
		}
		LogUtils.mLogAdapter.Clear();
		if (LogUtils.mLogCallbackRemove == null)
		{
			LogUtils.mLogCallbackRemove = new Application.LogCallback(LogUtils.OutPutLog);
		}
		Application.logMessageReceived -= LogUtils.mLogCallbackRemove;
	}
	public static void SetAddLogInConsoleDelegate(Action<ConsoleLogData> dele)
	{
		if (LogUtils.mLogAdapter == null)
		{
			return;
		}
		LogUtils.mLogAdapter.SetAddLogInConsoleDelegate(dele);
	}
	private static void DirectoryCreate(string dirName)
	{
		if (Directory.Exists(dirName))
		{
			return;
		}
		Directory.CreateDirectory(dirName);
	}
	/// <summary>
	/// Returns quietly when the source is missing and creates the destination folder if needed. It
	/// holds the source file's lock so no append to that file runs during the move. An IOException
	/// from File.Move reaches OutPutLog's catch.
	/// </summary>
	private static void FileMove(string sourceFileName, string destFileName)
	{
		if (!File.Exists(sourceFileName))
		{
			return;
		}
		string directoryName = System.IO.Path.GetDirectoryName(destFileName);
		if (!Directory.Exists(directoryName))
		{
			Directory.CreateDirectory(directoryName);
		}
		object logLocker = LogUtils.GetLogLocker(sourceFileName);
		if (logLocker != null)
		{
			object obj = logLocker;
			Monitor.Enter(obj);
			try
			{
				File.Move(sourceFileName, destFileName);
			}
			finally
			{
				Monitor.Exit(obj);
			}
		}
		else
		{
			File.Move(sourceFileName, destFileName);
		}
	}
	/// <summary>
	/// Writes under the file's lock only for the five known files inside the log folder; any other
	/// path is appended without locking.
	/// </summary>
	private static void FileAppendText(string fileName, string content)
	{
		object logLocker = LogUtils.GetLogLocker(fileName);
		if (logLocker != null)
		{
			object obj = logLocker;
			Monitor.Enter(obj);
			try
			{
				File.AppendAllText(fileName, content);
			}
			finally
			{
				Monitor.Exit(obj);
			}
		}
		else
		{
			File.AppendAllText(fileName, content);
		}
	}
	/// <summary>
	/// A lock is returned only when the directory part equals m_sLogStorePath_ by ordinal
	/// comparison and the file name is one of the five keys. For example, ".../log/Error.log" gets
	/// the Error lock, while ".../log/Error_123.log" or a file elsewhere gets null.
	/// </summary>
	private static object GetLogLocker(string fileName)
	{
		object result = null;
		if (!string.Equals(System.IO.Path.GetDirectoryName(fileName), LogUtils.m_sLogStorePath_))
		{
			return result;
		}
		string fileName2 = System.IO.Path.GetFileName(fileName);
		if (LogUtils.m_sLogFileLocker_.TryGetValue(fileName2, out result))
		{
			return result;
		}
		return null;
	}
	private static void OutPutLog(string condition, string stackTrace, LogType type)
	{
		try
		{
			DateTime now = DateTime.Now;
			string text = now.ToString();
			// Each entry is the local time, the type in brackets and the message, with the stack
			// trace on the next line, e.g. "<time> [Warning] Low memory\n<trace>\n".
			string content = string.Format("{0} [{1}] {2}\n{3}\n", new object[]
			{
				text,
				type.ToString(),
				condition,
				stackTrace
			});
			// The five cases cover every Unity LogType, so the array index below stays within
			// 0..4; any other value cast to LogType writes nothing.
			switch (type)
			{
			case LogType.Error:
			case LogType.Assert:
			case LogType.Warning:
			case LogType.Log:
			case LogType.Exception:
				// Checked on every message, so a log folder removed at runtime is recreated on the
				// next write.
				LogUtils.DirectoryCreate(LogUtils.m_sLogStorePath_);
				LogUtils.FileAppendText(LogUtils.m_sLogFilePath_[(int)type], content);
				// The size is checked after the append, so the entry that crosses 1,048,576 bytes
				// stays in the old file, and the next message starts a fresh one.
				if (new FileInfo(LogUtils.m_sLogFilePath_[(int)type]).Length > 1048576L)
				{
					// Cuts the path at its last "." and adds "_" plus
					// ConvertDateTimeToUTC(DateTime.UtcNow); ".../log/Error.log" becomes
					// ".../log/Error_<milliseconds>.log".
					string destFileName = System.IO.Path.ChangeExtension(string.Format("{0}_{1}", LogUtils.m_sLogFilePath_[(int)type].Remove(LogUtils.m_sLogFilePath_[(int)type].LastIndexOf(".")), LogUtils.ConvertDateTimeToUTC(DateTime.UtcNow)), "log");
					LogUtils.FileMove(LogUtils.m_sLogFilePath_[(int)type], destFileName);
				}
				break;
			}
		}
		catch (IOException e)
		{
			// LogException goes through Debug.LogException, which raises logMessageReceived again.
			// The failure is therefore recorded through this same handler under the Exception
			// type; if that write fails too, the second failure is dropped.
			if (!LogUtils.mLoggingOutPutFailure)
			{
				LogUtils.mLoggingOutPutFailure = true;
				try
				{
					LogUtils.LogException(e);
				}
				finally
				{
					LogUtils.mLoggingOutPutFailure = false;
				}
			}
		}
	}
	/// <summary>
	/// Returns the milliseconds between the given time and 1970-01-01 converted to local time. With
	/// a zero local offset, that equals Unix time in milliseconds.
	/// </summary>
	private static long ConvertDateTimeToUTC(DateTime time)
	{
		TimeSpan timeSpan = time - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
		return (long)timeSpan.TotalMilliseconds;
	}
	/// <summary>
	/// Maps eight CLR methods to four handlers: LogUtils.Log, LogWarning, LogError and LogException
	/// taking object, Debug.Log, LogWarning and LogError taking object, and Debug.LogException
	/// taking Exception. Other overloads called from interpreted code are not redirected.
	/// </summary>
	public static unsafe void LogCLRRedirection(AppDomain appdomain)
	{
		MethodInfo method = typeof(LogUtils).GetMethod("Log", new Type[]
		{
			typeof(object)
		});
		if (LogUtils.mLogRedirection == null)
		{
			LogUtils.mLogRedirection = new CLRRedirectionDelegate(LogUtils.Log_Redirection);
		}
		appdomain.RegisterCLRMethodRedirection(method, LogUtils.mLogRedirection);
		MethodInfo method2 = typeof(LogUtils).GetMethod("LogWarning", new Type[]
		{
			typeof(object)
		});
		if (LogUtils.mLogWarningRedirection == null)
		{
			LogUtils.mLogWarningRedirection = new CLRRedirectionDelegate(LogUtils.Log_Warning_Redirection);
		}
		appdomain.RegisterCLRMethodRedirection(method2, LogUtils.mLogWarningRedirection);
		MethodInfo method3 = typeof(LogUtils).GetMethod("LogError", new Type[]
		{
			typeof(object)
		});
		if (LogUtils.mLogErrorRedirection == null)
		{
			LogUtils.mLogErrorRedirection = new CLRRedirectionDelegate(LogUtils.Log_Error_Redirection);
		}
		appdomain.RegisterCLRMethodRedirection(method3, LogUtils.mLogErrorRedirection);
		MethodInfo method4 = typeof(LogUtils).GetMethod("LogException", new Type[]
		{
			typeof(object)
		});
		if (LogUtils.mLogExceptionRedirection == null)
		{
			LogUtils.mLogExceptionRedirection = new CLRRedirectionDelegate(LogUtils.Log_Exception_Redirection);
		}
		appdomain.RegisterCLRMethodRedirection(method4, LogUtils.mLogExceptionRedirection);
		// Debug's methods reuse the LogUtils handlers, so in interpreted code Debug.Log and
		// LogUtils.Log produce identical output.
		MethodInfo method5 = typeof(Debug).GetMethod("Log", new Type[]
		{
			typeof(object)
		});
		if (LogUtils.mDebugLogRedirection == null)
		{
			LogUtils.mDebugLogRedirection = new CLRRedirectionDelegate(LogUtils.Log_Redirection);
		}
		appdomain.RegisterCLRMethodRedirection(method5, LogUtils.mDebugLogRedirection);
		MethodInfo method6 = typeof(Debug).GetMethod("LogWarning", new Type[]
		{
			typeof(object)
		});
		if (LogUtils.mDebugLogWarningRedirection == null)
		{
			LogUtils.mDebugLogWarningRedirection = new CLRRedirectionDelegate(LogUtils.Log_Warning_Redirection);
		}
		appdomain.RegisterCLRMethodRedirection(method6, LogUtils.mDebugLogWarningRedirection);
		MethodInfo method7 = typeof(Debug).GetMethod("LogError", new Type[]
		{
			typeof(object)
		});
		if (LogUtils.mDebugLogErrorRedirection == null)
		{
			LogUtils.mDebugLogErrorRedirection = new CLRRedirectionDelegate(LogUtils.Log_Error_Redirection);
		}
		appdomain.RegisterCLRMethodRedirection(method7, LogUtils.mDebugLogErrorRedirection);
		// Looked up with an Exception parameter because that is this method's signature. The
		// handler still reads the argument as an object and logs its ToString text.
		MethodInfo method8 = typeof(Debug).GetMethod("LogException", new Type[]
		{
			typeof(Exception)
		});
		if (LogUtils.mDebugLogExceptionRedirection == null)
		{
			LogUtils.mDebugLogExceptionRedirection = new CLRRedirectionDelegate(LogUtils.Log_Exception_Redirection);
		}
		appdomain.RegisterCLRMethodRedirection(method8, LogUtils.mDebugLogExceptionRedirection);
	}
	public static void Log(object message)
	{
		if (!LogUtils.showLogFlag)
		{
			return;
		}
		// Goes through Debug.Log, so after Init this text also lands in Log.log through OutPutLog.
		Debug.Log(StringUtils.LinkText(new string[] { "D/[ClientLog]:", DateTime.Now.ToString(), ":", message?.ToString() }));
	}
	public static void LogError(object message)
	{
		Debug.LogError(StringUtils.LinkText(new string[] { "E/[ClientLog]:", DateTime.Now.ToString(), ":", message?.ToString() }));
	}
	public static void LogException(object e)
	{
		// The text is wrapped in a new Exception because Debug.LogException takes one. Unity
		// reports it as LogType.Exception, so it is written to Exception.log.
		Debug.LogException(new Exception(StringUtils.LinkText(new string[] { "FAULT/[ClientLog]:", DateTime.Now.ToString(), ":", e?.ToString() })));
	}
	public static void LogWarning(object message)
	{
		if (!LogUtils.showLogFlag)
		{
			return;
		}
		Debug.LogWarning(StringUtils.LinkText(new string[] { "W/[ClientLog]:", DateTime.Now.ToString(), ":", message?.ToString() }));
	}
	/// <summary>
	/// These wrappers fix the LogType, so one CLRRedirectionDelegate signature serves each
	/// redirected method.
	/// </summary>
	private static unsafe StackObject* Log_Redirection(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
	{
		return LogUtils._Log_Redirection(__intp, __esp, __mStack, __method, isNewObj, LogType.Log);
	}
	private static unsafe StackObject* Log_Error_Redirection(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
	{
		return LogUtils._Log_Redirection(__intp, __esp, __mStack, __method, isNewObj, LogType.Error);
	}
	private static unsafe StackObject* Log_Warning_Redirection(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
	{
		return LogUtils._Log_Redirection(__intp, __esp, __mStack, __method, isNewObj, LogType.Warning);
	}
	private static unsafe StackObject* Log_Exception_Redirection(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
	{
		return LogUtils._Log_Redirection(__intp, __esp, __mStack, __method, isNewObj, LogType.Exception);
	}
	private static unsafe StackObject* _Log_Redirection(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj, LogType logType)
	{
		// The redirected methods are static, take one argument and return void. esp-1 is the stack
		// top after that argument is popped, and returning it tells the interpreter the slot was
		// consumed.
		StackObject* result = ILIntepreter.Minus(__esp, 1);
		// Outside debug builds, Log and Warning return without printing. This takes the place of
		// the showLogFlag check, which redirected calls never reach.
		if ((logType == LogType.Log || logType == LogType.Warning) && !Debug.isDebugBuild)
		{
			return result;
		}
		StackObject* ptr = ILIntepreter.Minus(__esp, 1);
		AppDomain appDomain = __intp.AppDomain;
		// Reads the argument off the interpreter stack and converts it for CLR use. Free releases
		// the slot and must come after the read.
		object message = typeof(object).CheckCLRTypes(StackObject.ToObject(ptr, appDomain, __mStack));
		__intp.Free(ptr);
		// The interpreted call chain from DebugService is placed below the message, after a dashed
		// separator line.
		string stackTrace = appDomain.DebugService.GetStackTrace(__intp);
		string text = StringUtils.LinkText(new string[] { message?.ToString(), "\n-----------------------------------------------------------\n", stackTrace });
		switch (logType)
		{
		case LogType.Log:
			Debug.Log(StringUtils.LinkText(new string[] { "D/[ClientLog]:", DateTime.Now.ToString(), ":", text }));
			break;
		case LogType.Warning:
			Debug.LogWarning(StringUtils.LinkText(new string[] { "W/[ClientLog]:", DateTime.Now.ToString(), ":", text }));
			break;
		case LogType.Error:
			Debug.LogError(StringUtils.LinkText(new string[] { "E/[ClientLog]:", DateTime.Now.ToString(), ":", text }));
			break;
		case LogType.Exception:
			// Like LogUtils.LogException, the text is wrapped in a new Exception so Unity reports
			// it under LogType.Exception.
			Debug.LogException(new Exception(StringUtils.LinkText(new string[] { "FAULT/[ClientLog]:", DateTime.Now.ToString(), ":", text })));
			break;
		}
		return result;
	}
}
