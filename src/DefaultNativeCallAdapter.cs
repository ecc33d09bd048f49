/*
 * Turns a target name, a method name and key/value arguments into one string, logs it, and returns
 * an empty string; any exception is logged and an empty string is still returned.
 */
using System;
using Client;

public class DefaultNativeCallAdapter : INative
{
    public DefaultNativeCallAdapter()
    {
    }
    public string CallClientFunc(string funNmae,string methodName, params object[] args)
    {
        try
        {
            string url = StringUtils.LinkText("unity://method/", funNmae, "?",
                "methodName==", methodName);
            // Arguments are read as alternating keys and values, so an empty array or an odd count
            // adds nothing. Example: ("a",1,"b",2) appends "&&a==1&&b==2".
            if (args != null && args.Length > 0 && args.Length % 2 == 0)
            {
                url = StringUtils.LinkText(url, "&&");
                for (int i = 0; i < args.Length; i+=2)
                {
                    // Only the final pair skips the trailing separator.
                    if (i + 1 == args.Length - 1)
                    {
                        url = StringUtils.LinkText(url, args[i].ToString(), "==", args[i+1].ToString());
                    }
                    else 
                    {
                        url = StringUtils.LinkText(url, args[i].ToString(), "==", args[i+1].ToString(), "&&");      
                    }
                }
            }
            LogUtils.Log("callClientFunc:"+ url);
        } 
        catch (Exception e)
        {
            LogUtils.LogException(e);
        }
        return string.Empty;
    }
}
