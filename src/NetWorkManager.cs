/*
 * Sends HTTP requests through BestHTTP and manages its proxy setting. CreateMessage builds an
 * unsent request whose finish callback splits success from failure. The SendMessage overloads add
 * form and binary fields to it and send it. The proxy lives in the library-wide HTTPManager.Proxy,
 * so it is shared state rather than state of this instance. Init and Clear both reset it to none,
 * and SetSystemProxy takes it from the device.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using ILRuntime.Runtime.Enviorment;
using UnityEngine;
using UnityEngine.Networking;

public class NetWorkManager
{
    public NetWorkManager()
    {
    }

    /// <summary>
    /// A null appDomain only logs an error and leaves the proxy as it was; otherwise the proxy is
    /// cleared.
    /// </summary>
    public void Init(ILRuntime.Runtime.Enviorment.AppDomain appDomain, string methodName)
    {
        if (appDomain == null)
        {
            LogUtils.LogError("Init MessageFactory Error! appDomain is null!");
            return;
        }

        SetProxy(string.Empty);
    }

    public void Clear()
    {
        SetProxy(string.Empty);
    }

    /// <summary>
    /// Null or empty clears the proxy. Any other value must parse as an absolute URI, or the Uri
    /// constructor throws and the previous proxy stays in place.
    /// </summary>
    public void SetProxy(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            HTTPManager.Proxy = null;
        } 
        else
        {
            var uri = new Uri(url);
            HTTPManager.Proxy = new HTTPProxy(uri);
        }
    }

    public void SetSystemProxy()
    {
        // The device string is passed straight through, so an empty result means a direct
        // connection.
        SetProxy(Client.NativePlugins.device.GetURLConnection());
    }

    /// <summary>
    /// Fields are added only when param is non-null. The outcome arrives later through the
    /// callbacks bound in CreateMessage.
    /// </summary>
    public void SendMessage(HTTPMethods methods, string url, Dictionary<string, string> param, Action<string> callback,
        Action failedaction)
    {
        HTTPRequest request = CreateMessage(methods, url, callback, failedaction);
        if (param != null)
        {
            foreach (var pair in param)
            {
                request.AddField(pair.Key, pair.Value);
            }
        }

        request.Send();
    }

    /// <summary>
    /// Each binary entry pairs the bytes with a file name, and the dictionary key becomes the field
    /// name.
    /// </summary>
    public void SendMessage(HTTPMethods methods, string url, Dictionary<string, string> param,
        Dictionary<string, KeyValuePair<byte[], string>> binaryParam, Action<string> callback, Action failedaction)
    {
        HTTPRequest request = CreateMessage(methods, url, callback, failedaction);
        if (param != null)
        {
            foreach (var pair in param)
            {
                request.AddField(pair.Key, pair.Value);
            }
        }

        if (binaryParam != null)
        {
            foreach (var pair in binaryParam)
            {
                request.AddBinaryData(pair.Key, pair.Value.Key, pair.Value.Value);
            }
        }

        request.Send();
    }

    public static HTTPRequest CreateMessage(HTTPMethods methods, string url, Action<string> callback,
        Action failedaction)
    {
        // The false and true arguments are BestHTTP's keep-alive and disable-cache flags.
        var request = new HTTPRequest(new Uri(url), methods, false, true, (req, res) =>
        {
            // Success needs Finished state, a response and exactly status 200, so any other 2xx
            // such as 204 takes the failure path.
            if (req.State == HTTPRequestStates.Finished && res != null && res.StatusCode == 200)
            {
                if (callback != null)
                    callback.Invoke(res.DataAsText);
            }

            else
            {
                var error = StringUtils.LinkText("Req Error, StatusCode : ",res != null ? res.StatusCode.ToString() : "res is nil",
                    " req is ", req.Uri.AbsoluteUri);
                LogUtils.LogError(error);
                // failedaction runs before the state-specific logging. A Finished request with a
                // non-200 status matches no case below, so only the generic error above is logged.
                if (failedaction != null)
                    failedaction.Invoke();

                switch (req.State)
                {
                    case HTTPRequestStates.Error:
                        string strError  = StringUtils.LinkText("Request Finished with Error! ",
                            req.Exception == null ? "No Exception" : req.Exception.Message + "\n" + req.Exception.StackTrace,
                            " req is ", req.Uri.AbsoluteUri);
                        LogUtils.LogError(strError);
                        break;
                    case HTTPRequestStates.Aborted:
                        string sAborted = StringUtils.LinkText("Request Aborted! req is ", req.Uri.AbsoluteUri);
                        LogUtils.LogWarning(sAborted);
                        break;
                    case HTTPRequestStates.ConnectionTimedOut:
                        string sConnectionTimedOut = StringUtils.LinkText("Connection Timed Out! req is ", req.Uri.AbsoluteUri);
                        LogUtils.LogError(sConnectionTimedOut); 
                        break;
                    case HTTPRequestStates.TimedOut:
                        string sTimedOut = StringUtils.LinkText("Processing the request Timed Out! req is ", req.Uri.AbsoluteUri);
                        LogUtils.LogError(sTimedOut); 
                        break;
                }
            }
        });
        return request;
    }
}
