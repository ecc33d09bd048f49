// Working replacement for the BestHTTP library, written over System.Net: form fields, multipart
// binary data, the shared proxy, streamed fragments with progress, the Range header, abort and
// the request states. As in BestHTTP, callbacks come on the main thread, from a frame of the
// player loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
        Head,
        Post,
        Put,
        Delete,
        Patch
    }

    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, long downloaded, long downloadLength);

    public class HTTPProxy
    {
        public HTTPProxy(Uri address)
        {
            Address = address;
        }

        public Uri Address { get; private set; }
    }

    public static class HTTPManager
    {
        private static readonly ConcurrentQueue<Action> s_MainThread = new ConcurrentQueue<Action>();
        private static UpdateDelegator s_Delegator;

        // Used by every request sent while it is set.
        public static HTTPProxy Proxy { get; set; }

        internal static void Setup()
        {
            if (s_Delegator == null)
            {
                var go = new GameObject("HTTP Update Delegator");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_Delegator = go.AddComponent<UpdateDelegator>();
            }
        }

        internal static void OnMainThread(Action action)
        {
            s_MainThread.Enqueue(action);
        }

        private class UpdateDelegator : MonoBehaviour
        {
            private void Update()
            {
                while (s_MainThread.TryDequeue(out Action action))
                {
                    action();
                }
            }
        }
    }

    public class HTTPResponse
    {
        private readonly List<byte[]> mFragments = new List<byte[]>();

        internal HTTPResponse(HttpWebResponse response)
        {
            StatusCode = (int)response.StatusCode;
            Headers = response.Headers;
        }

        internal WebHeaderCollection Headers { get; private set; }

        public int StatusCode { get; private set; }

        public bool IsSuccess
        {
            get { return StatusCode >= 200 && StatusCode < 300 || StatusCode == 304; }
        }

        internal byte[] Data { get; set; }

        public string DataAsText
        {
            get { return Data == null ? string.Empty : Encoding.UTF8.GetString(Data); }
        }

        public bool IsStreamingFinished { get; internal set; }

        /// <summary>
        /// WebHeaderCollection joins the values of a repeated header with commas, so this gives all
        /// of them at once, unlike BestHTTP, which returns only the first value.
        /// </summary>
        public string GetFirstHeaderValue(string name)
        {
            return Headers[name];
        }

        internal void AddFragment(byte[] fragment)
        {
            lock (mFragments)
            {
                mFragments.Add(fragment);
            }
        }

        // The fragments received since the last call, or null when there are none.
        public List<byte[]> GetStreamedFragments()
        {
            lock (mFragments)
            {
                if (mFragments.Count == 0)
                {
                    return null;
                }
                var fragments = new List<byte[]>(mFragments);
                mFragments.Clear();
                return fragments;
            }
        }
    }

    public class HTTPRequest
    {
        private readonly List<KeyValuePair<string, string>> mFields = new List<KeyValuePair<string, string>>();
        private readonly List<Tuple<string, byte[], string>> mBinaryData = new List<Tuple<string, byte[], string>>();
        private readonly OnRequestFinishedDelegate mCallback;
        private readonly HTTPMethods mMethodType;
        private readonly bool mIsKeepAlive;
        private HttpWebRequest mWebRequest;
        private long mRangeStart = -1;
        private readonly object mLock = new object();
        private bool mFinished;

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, true, false, callback)
        {
        }

        /// <summary>
        /// The disableCache argument is ignored here; in BestHTTP it sets DisableCache, which keeps
        /// the request from reading or writing its local HTTP cache.
        /// </summary>
        public HTTPRequest(Uri uri, HTTPMethods methodType, bool isKeepAlive, bool disableCache, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            mMethodType = methodType;
            mIsKeepAlive = isKeepAlive;
            mCallback = callback;
        }

        public Uri Uri { get; private set; }
        public HTTPRequestStates State { get; private set; }
        public Exception Exception { get; private set; }
        public bool UseStreaming { get; set; }
        public int StreamFragmentSize { get; set; } = 4096;
        public OnDownloadProgressDelegate OnProgress { get; set; }

        public void AddField(string fieldName, string value)
        {
            mFields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddBinaryData(string fieldName, byte[] content, string fileName)
        {
            mBinaryData.Add(Tuple.Create(fieldName, content, fileName));
        }

        public void SetRangeHeader(int firstBytePos)
        {
            mRangeStart = firstBytePos;
        }

        public HTTPRequest Send()
        {
            HTTPManager.Setup();
            State = HTTPRequestStates.Queued;
            new Thread(Run) { IsBackground = true }.Start();
            return this;
        }

        public void Abort()
        {
            lock (mLock)
            {
                if (mFinished)
                {
                    return;
                }
                mFinished = true;
                State = HTTPRequestStates.Aborted;
                mWebRequest?.Abort();
            }
            HTTPManager.OnMainThread(() => mCallback?.Invoke(this, null));
        }

        private void Run()
        {
            HTTPResponse response = null;
            HTTPRequestStates state;
            try
            {
                lock (mLock)
                {
                    if (mFinished)
                    {
                        return;
                    }
                    State = HTTPRequestStates.Processing;
                    mWebRequest = (HttpWebRequest)WebRequest.Create(Uri);
                }
                mWebRequest.Method = mMethodType.ToString().ToUpperInvariant();
                mWebRequest.KeepAlive = mIsKeepAlive;
                // The timeout is fixed at 60 seconds with no separate connect timeout, so
                // ConnectionTimedOut is never set here; in BestHTTP, Timeout and ConnectTimeout
                // are settable, and a connection not made within ConnectTimeout ends in
                // ConnectionTimedOut.
                mWebRequest.Timeout = 60000;
                mWebRequest.Proxy = HTTPManager.Proxy == null ? null : new WebProxy(HTTPManager.Proxy.Address);
                if (mRangeStart >= 0)
                {
                    mWebRequest.AddRange(mRangeStart);
                }
                WriteBody();
                HttpWebResponse webResponse;
                try
                {
                    webResponse = (HttpWebResponse)mWebRequest.GetResponse();
                }
                catch (WebException e) when (e.Response is HttpWebResponse)
                {
                    webResponse = (HttpWebResponse)e.Response;
                }
                using (webResponse)
                {
                    response = new HTTPResponse(webResponse);
                    Read(webResponse, response);
                }
                state = HTTPRequestStates.Finished;
            }
            catch (Exception e)
            {
                Exception = e;
                response = null;
                state = e is WebException we && we.Status == WebExceptionStatus.Timeout ? HTTPRequestStates.TimedOut : HTTPRequestStates.Error;
            }
            lock (mLock)
            {
                if (mFinished)
                {
                    return;
                }
                mFinished = true;
            }
            HTTPManager.OnMainThread(() =>
            {
                State = state;
                if (response != null)
                {
                    response.IsStreamingFinished = true;
                }
                mCallback?.Invoke(this, response);
            });
        }

        private void WriteBody()
        {
            if (mFields.Count == 0 && mBinaryData.Count == 0)
            {
                if (mMethodType != HTTPMethods.Get && mMethodType != HTTPMethods.Head)
                {
                    mWebRequest.ContentLength = 0;
                }
                return;
            }
            var body = new MemoryStream();
            if (mBinaryData.Count == 0)
            {
                mWebRequest.ContentType = "application/x-www-form-urlencoded";
                string form = string.Join("&", mFields.ConvertAll(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? string.Empty)));
                body.Write(Encoding.UTF8.GetBytes(form), 0, Encoding.UTF8.GetByteCount(form));
            }
            else
            {
                string boundary = "BestHTTP_" + Guid.NewGuid().ToString("N");
                mWebRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                foreach (var field in mFields)
                {
                    WritePart(body, boundary, "name=\"" + field.Key + "\"", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(field.Value ?? string.Empty));
                }
                foreach (var data in mBinaryData)
                {
                    WritePart(body, boundary, "name=\"" + data.Item1 + "\"; filename=\"" + data.Item3 + "\"", "application/octet-stream", data.Item2);
                }
                WriteText(body, "--" + boundary + "--\r\n");
            }
            mWebRequest.ContentLength = body.Length;
            using (Stream stream = mWebRequest.GetRequestStream())
            {
                body.WriteTo(stream);
            }
        }

        private static void WritePart(Stream body, string boundary, string disposition, string contentType, byte[] content)
        {
            WriteText(body, "--" + boundary + "\r\nContent-Disposition: form-data; " + disposition + "\r\nContent-Type: " + contentType + "\r\n\r\n");
            body.Write(content, 0, content.Length);
            WriteText(body, "\r\n");
        }

        private static void WriteText(Stream body, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            body.Write(bytes, 0, bytes.Length);
        }

        // Without streaming the whole body becomes Data. With streaming each full fragment is
        // handed to the callback on the main thread, and the last call has IsStreamingFinished;
        // the fragments handed on before an error still reach the callback, an abort drops them.
        private void Read(HttpWebResponse webResponse, HTTPResponse response)
        {
            Stream stream = webResponse.GetResponseStream();
            long length = webResponse.ContentLength;
            var whole = new MemoryStream();
            var fragment = new MemoryStream();
            var buffer = new byte[Math.Max(1, UseStreaming ? StreamFragmentSize : 8192)];
            long downloaded = 0;
            int count;
            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                downloaded += count;
                (UseStreaming ? fragment : whole).Write(buffer, 0, count);
                if (UseStreaming && fragment.Length >= StreamFragmentSize)
                {
                    response.AddFragment(fragment.ToArray());
                    fragment.SetLength(0);
                    HTTPManager.OnMainThread(() =>
                    {
                        if (State != HTTPRequestStates.Aborted && !response.IsStreamingFinished)
                        {
                            mCallback?.Invoke(this, response);
                        }
                    });
                }
                long done = downloaded;
                HTTPManager.OnMainThread(() => OnProgress?.Invoke(this, done, length));
            }
            // A body cut short of its Content-Length is an error, as in BestHTTP.
            if (length >= 0 && downloaded < length)
            {
                throw new IOException("The connection closed after " + downloaded + " of " + length + " bytes.");
            }
            if (fragment.Length > 0)
            {
                response.AddFragment(fragment.ToArray());
            }
            response.Data = UseStreaming ? null : whole.ToArray();
        }
    }
}
