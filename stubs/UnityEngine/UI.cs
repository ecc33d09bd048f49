// Stand-in for Unity's UI and events (UnityEngine.UI, UnityEngine.Events) and for
// UnityWebRequest, which here does the request for real over System.Net.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> m_Listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            m_Listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            m_Listeners.Clear();
        }

        public void Invoke()
        {
            foreach (UnityAction call in m_Listeners.ToArray())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        private readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        private readonly List<int> m_Indices = new List<int>();

        public int currentVertCount
        {
            get { return m_Vertices.Count; }
        }

        public void Clear()
        {
            m_Vertices.Clear();
            m_Indices.Clear();
        }

        public void AddVert(UIVertex v)
        {
            m_Vertices.Add(v);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.AddRange(new[] { idx0, idx1, idx2 });
        }

        public void FillMesh(Mesh mesh)
        {
            mesh.vertices = m_Vertices.ConvertAll(v => v.position).ToArray();
            mesh.uv = m_Vertices.ConvertAll(v => v.uv0).ToArray();
            mesh.colors32 = m_Vertices.ConvertAll(v => v.color).ToArray();
            mesh.triangles = m_Indices.ToArray();
        }
    }

    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        /// <summary>
        /// This stub only clears the helper, unlike Unity's Graphic, which fills it with a quad
        /// covering the rect in the graphic's color.
        /// </summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = string.Empty;
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest
    {
        public string url { get; private set; }

        // Seconds; 0 waits without limit.
        public int timeout { get; set; }

        public long responseCode { get; private set; }
        public bool isNetworkError { get; private set; }

        public bool isHttpError
        {
            get { return responseCode >= 400; }
        }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { url = uri };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Send();
                operation.isDone = true;
            });
            return operation;
        }

        private void Send()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Proxy = null;
                request.Timeout = timeout > 0 ? timeout * 1000 : Timeout.Infinite;
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    Read(response);
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                Read(response);
                response.Dispose();
            }
            catch (Exception)
            {
                isNetworkError = true;
            }
        }

        private void Read(HttpWebResponse response)
        {
            responseCode = (long)response.StatusCode;
            var body = new MemoryStream();
            response.GetResponseStream().CopyTo(body);
            downloadHandler.data = body.ToArray();
        }
    }
}
