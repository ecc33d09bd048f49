/*
 * Frames protobuf messages over TCP and moves them between the caller's thread and two background
 * threads. Each frame is a 12-byte header (a fixed marker, the message id and the body length)
 * followed by the body. Connect blocks until the connection attempt resolves. On success it starts
 * a send thread, a receive thread and a heartbeat timer. SendMessage stages packets in
 * mTempSendList, which the send thread moves into mSendList before writing them. The receive
 * thread decodes frames into mAllPackages, which Update drains into the dispatcher; a broken
 * stream schedules Reconnect on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LitJson;
using UnityEngine;

public class SocketClient
{
    /// <summary>
    /// Chunk size used by GetBytesReceive; it also decides whether a short read gets padded.
    /// </summary>
    private const int cPackageMaxLength = 1024;
    private Socket mSocket = null;
    private Thread mSendThread;
    private Thread mReciveThread;
    private string mUrl = string.Empty;
    private int mPort = -1;
    /// <summary>
    /// UInt64.MaxValue means no heartbeat timer is registered; Close checks for it and resets to
    /// it.
    /// </summary>
    private ulong mHeartTimerID = UInt64.MaxValue;
    /// <summary>
    /// Counts consecutive failed reconnects; Reconnect gives up after the third and resets this to
    /// 0 on success.
    /// </summary>
    private int mReconnectTime = 0;
    /// <summary>
    /// Three states: -1 is pending or closed, 1 is connected and 0 is failed. ConnectCallBack sets
    /// it on the I/O thread, and SocketConnection polls it.
    /// </summary>
    private int mConnected = -1;

    private Action ConnectSuccessAction = null;
    private Action ConnectFailedAction = null;
    private Action<TcpMessage> disPatcherAction = null;

    /// <summary>
    /// Decoded inbound messages, filled by the receive thread and drained by Update, both under a
    /// lock on this queue.
    /// </summary>
    private Queue<TcpMessage> mAllPackages = new Queue<TcpMessage>();
    /// <summary>
    /// Used by the send thread, which writes the head element and then removes it in Send.
    /// </summary>
    private List<byte[]> mSendList = new List<byte[]>();
    /// <summary>
    /// Staging list for callers; the send thread moves its whole contents into mSendList under a
    /// lock.
    /// </summary>
    private List<byte[]> mTempSendList = new List<byte[]>();
    public SocketClient()
    {
    }

    public static SocketClient Singleton
    {
        get
        {
            return SingleManager.Singleton.GetSocketClient();
        }
    }

    /// <summary>
    /// Stores the target and callbacks so that Reconnect can repeat the call with the same values.
    /// It then discards queued traffic in both directions and creates a fresh IPv4 TCP socket.
    /// </summary>
    public bool Connect(string url, int port, Action successAction, Action failedAction, Action<TcpMessage> disPatcherAction)
    {
        mUrl = url;
        mPort = port;
        ConnectSuccessAction = successAction;
        ConnectFailedAction = failedAction;
        this.disPatcherAction = disPatcherAction;

        mAllPackages.Clear();
        mSendList.Clear();
        mTempSendList.Clear();

        mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        return SocketConnection(url, port);
    }

    /// <summary>
    /// Serialization happens here on the caller's thread; the bytes go out later, once the send
    /// thread reaches them.
    /// </summary>
    public void SendMessage(TcpMessage c2s)
    {
        byte[] bytes = BuildPackage(c2s);
        if (!mTempSendList.Contains(bytes))
        {
            lock (mTempSendList)
            {
                mTempSendList.Add(bytes);
            }
        }
    }

    /// <summary>
    /// Poll this regularly, because dispatch runs on the calling thread. While mConnected is not 1,
    /// messages stay queued. Dispatch runs inside the queue lock, so the receive thread waits to
    /// enqueue until the queue is drained.
    /// </summary>
    public void Update()
    {
        if (mConnected != 1)
            return;

        TcpMessage tcpMsg = null;

        lock (mAllPackages)
        {
            while (mAllPackages.Count > 0)
            {
                tcpMsg = mAllPackages.Dequeue();

                if (disPatcherAction != null)
                    disPatcherAction(tcpMsg);
                else
                    LogUtils.LogError("Dispatcher tcp msg error!");
            }
        }
    }
    
    private IPAddress GetHost(string url)
    {
        if (!url.StartsWith("http://") && !url.StartsWith("https://"))
        {
            IPAddress ip;
            if (IPAddress.TryParse(url, out ip))
            {
                return ip;
            }
            return null;
        }

        try
        {
            url = url.Replace("http://", string.Empty).Replace("https://", string.Empty);
            var hostIpAddress = Dns.GetHostEntry(url);

            if (hostIpAddress == null)
                return null;

            return Array.Find(hostIpAddress.AddressList, address => address.AddressFamily == AddressFamily.InterNetwork);
        }
        catch (Exception e)
        {
            LogUtils.LogException(e);
        }

        return null;
    }

    /// <summary>
    /// Blocks the caller for up to 5000 ms on the connect handle, then sleeps in 100 ms steps until
    /// the callback has stored a result.
    /// </summary>
    private bool SocketConnection(string url, int port)
    {
        try
        {
            IPAddress ip = GetHost(url);
            if (ip == null)
                return false;

            IPEndPoint mIpEndPoint = new IPEndPoint(ip, port);

            IAsyncResult asyncResult = mSocket.BeginConnect(mIpEndPoint, new AsyncCallback(ConnectCallBack), mSocket);
            if (asyncResult.AsyncWaitHandle.WaitOne(5000, false))
            {
                // The wait handle can signal before ConnectCallBack has set the flag, so this
                // waits for the flag to leave -1.
                while (mConnected == -1)
                {
                    Thread.Sleep(100);
                }

                if (mConnected == 1)
                {
                    mSendThread = new Thread(new ThreadStart(SendThread));
                    mSendThread.Start();

                    mReciveThread = new Thread(new ThreadStart(ReceiveThread));
                    mReciveThread.Start();

                    // Queues a heartbeat through the normal send path every 60 TimerManager units.
                    // The id is kept so that Close can unregister it.
                    mHeartTimerID = TimerManager.RegisterPermanent(60, delegate
                       {
                           SendMessage(new TcpMessage(TcpMessage.MessageId.HEART_BEAT));
                       }
                    );

                    // Callbacks are queued through Loom so that they run on the main thread rather
                    // than on the connecting thread.
                    Loom.QueueOnMainThread(delegate
                    {
                        if (ConnectSuccessAction != null)
                            ConnectSuccessAction();
                    });

                    return true;
                }
                else
                {
                    Loom.QueueOnMainThread(delegate
                    {
                        if (ConnectFailedAction != null)
                            ConnectFailedAction();
                    });
                    return false;
                }
            }
            else
            {
                // On timeout the socket is closed, which resets mConnected to -1, before failure
                // is reported.
                Close();
                Loom.QueueOnMainThread(delegate
                {
                    if (ConnectFailedAction != null)
                        ConnectFailedAction();
                });
                return false;
            }
        }
        catch (Exception e)
        {
            LogUtils.LogException(e);
            Close();
            return false;
        }
    }

    /// <summary>
    /// Runs on the I/O completion thread. EndConnect throws when the attempt failed, so the catch
    /// sets 0; otherwise the flag becomes 1.
    /// </summary>
    private void ConnectCallBack(IAsyncResult asyncresult)
    {
        try
        {
            mConnected = -1;

            Socket socket;
            if ((socket = (asyncresult.AsyncState as Socket)) != null)
            {
                socket.EndConnect(asyncresult);
                
                mConnected = 1;
            }
        }
        catch (Exception e)
        {
            mConnected = 0;
            LogUtils.LogException(e);
        }
    }

    /// <summary>
    /// Sends one packet at a time from the head of mSendList. When that list is empty, it pulls all
    /// staged packets in one batch, and it sleeps 50 ms when both lists are empty. The loop leaves
    /// only after scheduling Reconnect, or when Close aborts the thread.
    /// </summary>
    private void SendThread()
    {
        while (true)
        {
            if (mSendList.Count > 0)
            {
                // The connection is checked only when there is something to send.
                if (mSocket != null && !mSocket.Connected && !IsConnected())
                {
                    Loom.QueueOnMainThread(() => Reconnect());
                    break;
                }
                Send(mSendList[0]);
            }
            else
            {
                if (mTempSendList.Count > 0)
                {
                    lock (mTempSendList)
                    {
                        mSendList.AddRange(mTempSendList);
                        mTempSendList.Clear();
                    }
                }
                else
                    Thread.Sleep(50);
            }
        }
    }

    /// <summary>
    /// Native error 10035 retries the same bytes. Any other socket error reports NetError to the
    /// client on the main thread. The finally block removes the head packet in every case.
    /// </summary>
    private void Send(byte[] bytes)
    {
        try
        {
            mSocket.Send(bytes, SocketFlags.None);
        }
        catch (SocketException se)
        {
            if (se.NativeErrorCode.Equals(10035))
            {
                Send(bytes);
            }
            else
            {
                Loom.QueueOnMainThread(CallClientNetError);
            }
        }
        finally
        {
            mSendList.RemoveAt(0);
        }
    }

    /// <summary>
    /// Reads a frame as three 4-byte integers in network byte order, then the body. Receive blocks,
    /// so the loop waits on incoming data.
    /// </summary>
    private void ReceiveThread()
    {
        while (true)
        {
            if (mSocket != null && !mSocket.Connected && !IsConnected())
            {
                Loom.QueueOnMainThread(() => Reconnect());
                break;
            }

            byte[] headBytes = GetBytesReceive(4);
            int head = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(headBytes, 0));
            // A wrong marker means the stream is out of step. Instead of trying to realign, the
            // thread schedules a reconnect and exits.
            if (head != 612517207)
            {
                Loom.QueueOnMainThread(() => Reconnect());
                break;
            }

            byte[] messageIdBytes = GetBytesReceive(4);
            int messageId = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(messageIdBytes, 0));

            byte[] lengthBytes = GetBytesReceive(4);
            int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(lengthBytes, 0));
            if (length < 0)
            {
                Loom.QueueOnMainThread(() => Reconnect());
                break;
            }

            TcpMessage s2c = null;
            // Only PUSH and SCCOMMONMESSAGE bodies are decoded. Bodies with other ids are still
            // read and discarded so that the next header starts at the right offset.
            switch ((TcpMessage.MessageId)messageId)
            {
                case TcpMessage.MessageId.PUSH:
                    s2c = new TcpMessage((TcpMessage.MessageId)messageId, ProtoBufSocket.ProtobufSerilizer.DeSerialize<SCPushMessage>(GetBytesReceive(length)));
                    break;
                case TcpMessage.MessageId.SCCOMMONMESSAGE:
                    s2c = new TcpMessage((TcpMessage.MessageId)messageId, ProtoBufSocket.ProtobufSerilizer.DeSerialize<SCCommonMessage>(GetBytesReceive(length)));
                    break;
                default:
                    GetBytesReceive(length);
                    LogUtils.LogError("Process Tcp Msg Error! Msg id is " + messageId);
                    break;
            }

            if (s2c != null)
            {
                lock (mAllPackages)
                {
                    mAllPackages.Enqueue(s2c);
                }
            }
        }
    }

    /// <summary>
    /// Reads length bytes in chunks of at most 1024 and stops early if Receive returns 0 or less.
    /// For example, length 2500 takes reads of up to 1024, 1024 and 452. After an early stop, the
    /// result is zero-padded to length only when length is 1024 or less. Zero or a negative length
    /// gives an empty array.
    /// </summary>
    private byte[] GetBytesReceive(int length)
    {
        if (length <= 0)
            return new byte[0];

        int chunkLength = length >= cPackageMaxLength ? cPackageMaxLength : length;
        byte[] tempBytes = new byte[chunkLength];
        using (MemoryStream stream = new MemoryStream(chunkLength))
        {
            int remaining = length;
            while (remaining > 0)
            {
                int count = mSocket.Receive(tempBytes, remaining >= tempBytes.Length ? tempBytes.Length : remaining, SocketFlags.None);
                if (count <= 0)
                    break;
                stream.Write(tempBytes, 0, count);
                remaining -= count;
            }
            if (stream.Length < length && length <= cPackageMaxLength)
                stream.SetLength(length);
            return stream.ToArray();
        }
    }

    /// <summary>
    /// Header plus body, in the layout ReceiveThread reads. For example, a 10-byte body gives a
    /// 22-byte buffer.
    /// </summary>
    private byte[] BuildPackage(TcpMessage c2s)
    {
        byte[] protobufBytes = ProtoBufSocket.ProtobufSerilizer.Serialize(c2s.message);
        ProtoBufSocket.ByteBuffer buffer = ProtoBufSocket.ByteBuffer.Allocate(protobufBytes.Length + 4 + 4 + 4);
        buffer.WriteInt(612517207);
        buffer.WriteInt((int)c2s.messageId);
        buffer.WriteInt(protobufBytes.Length);
        buffer.WriteBytes(protobufBytes);

        return buffer.GetBytes();
    }

    /// <summary>
    /// Probes the connection with a zero-size non-blocking Send, so none of the header bytes leave.
    /// A count of 0 or native error 10035 counts as connected, and other socket errors count as
    /// disconnected. The blocking mode is restored in the finally block.
    /// </summary>
    public bool IsConnected()
    {
        bool connect = true;
        bool saveOldState = mSocket.Blocking;
        try
        {
            ProtoBufSocket.ByteBuffer buffer = ProtoBufSocket.ByteBuffer.Allocate(12);
            buffer.WriteInt(612517207);
            buffer.WriteInt((int)TcpMessage.MessageId.HEART_BEAT);
            buffer.WriteInt(4);

            mSocket.Blocking = false;
            int count = mSocket.Send(buffer.GetBytes(), 0, SocketFlags.None);
            connect = (count == 0);
        }
        catch (SocketException se)
        {
            connect = se.NativeErrorCode.Equals(10035);
        }
        finally
        {
            mSocket.Blocking = saveOldState;
        }
        return connect;
    }

    /// <summary>
    /// Runs on the main thread through Loom or LeanTween. It tears down the old connection and
    /// retries with the stored parameters. A failure retries after a 5-second delay, and after the
    /// third consecutive failure it closes and reports NetError.
    /// </summary>
    private void Reconnect()
    {
        Close();
        mReconnectTime++;
        bool isConnect = false;
        
        isConnect = Connect(mUrl, mPort, ConnectSuccessAction, ConnectFailedAction, disPatcherAction);
        if (isConnect == false)
        {
            if (mReconnectTime < 3)
            {
                LeanTween.delayedCall(5f, () => Reconnect());
            }
            else
            {
                Close();
                Loom.QueueOnMainThread(CallClientNetError);
            }
        }
        else
        {
            mReconnectTime = 0;
        }
    }

    /// <summary>
    /// Unlike Close, this also discards outgoing packets and received messages.
    /// </summary>
    public void Destroy()
    {
        Close();
        mSendList.Clear();
        mTempSendList.Clear();
        mAllPackages.Clear();
    }

    /// <summary>
    /// Stops the heartbeat first, then aborts each thread and waits up to 1 s for it, then releases
    /// the socket. Each step checks its field, so repeated calls skip what is already released.
    /// </summary>
    public void Close()
    {
        if (mHeartTimerID != UInt64.MaxValue)
        {
            TimerManager.UnRegister(mHeartTimerID);
            mHeartTimerID = UInt64.MaxValue;
        }

        if (mSendThread != null)
        {
            mSendThread.Abort();
            mSendThread.Join(1000);
            mSendThread = null;
        }

        if (mReciveThread != null)
        {
            mReciveThread.Abort();
            mReciveThread.Join(1000);
            mReciveThread = null;
        }

        if (mSocket != null)
        {
            if (mSocket.Connected)
                mSocket.Shutdown(SocketShutdown.Both);
            mSocket.Close();
            mSocket = null;
            mConnected = -1;
        }
    }

    /// <summary>
    /// Sends the client a JSON string naming "NetError" together with the current method name from
    /// MethodManager.
    /// </summary>
    private void CallClientNetError()
    {
        JsonData jd = new JsonData();
        jd["funName"] = "NetError";
        jd["methodName"] = MethodManager.Singleton.GetMethodName();
        ClientMessageDisPatcher.Singleton.ClientCallBack(jd.ToJson());
    }
}
