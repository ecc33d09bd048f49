/*
 * Tests the TCP client against a loopback listener that acts as the server. Every frame is three
 * big-endian ints, namely magic, message id and body length, followed by a protobuf body.
 * WriteFrame and ReadFrame build and parse that layout on the server side. Each test connects
 * through SocketClient.Singleton, and the listener and client are torn down in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ProtoBuf;
using UnityEngine;
using Xunit;

public class SocketTests : EngineTest
{
    private const int Magic = 612517207;
    /// <summary>
    /// Port 0 lets the system pick a free port, which Port reads back after Start.
    /// </summary>
    private readonly TcpListener mServer = new TcpListener(IPAddress.Loopback, 0);
    private readonly int mMainThread = Thread.CurrentThread.ManagedThreadId;

    public SocketTests()
    {
        // Init runs before the listener starts, and each test object gets its own listener.
        SingleManager.Singleton.Init("AIStudent");
        mServer.Start();
    }

    public override void Dispose()
    {
        // The client is destroyed before the listener stops, so the socket singleton holds no
        // connection into the next test.
        SocketClient.Singleton.Destroy();
        mServer.Stop();
        base.Dispose();
    }

    private int Port
    {
        get { return ((IPEndPoint)mServer.LocalEndpoint).Port; }
    }

    private static void WriteInt(Stream stream, int value)
    {
        // HostToNetworkOrder makes the bytes big-endian. For example, 1 is written as 00 00 00 01.
        stream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value)), 0, 4);
    }

    private static void WriteFrame(Stream stream, int magic, TcpMessage.MessageId id, IExtensible message)
    {
        var body = new MemoryStream();
        Serializer.NonGeneric.Serialize(body, message);
        WriteInt(stream, magic);
        WriteInt(stream, (int)id);
        WriteInt(stream, (int)body.Length);
        body.WriteTo(stream);
    }

    private static int ReadInt(BinaryReader reader)
    {
        return IPAddress.NetworkToHostOrder(reader.ReadInt32());
    }

    // Reads the next frame other than a heartbeat, or the next heartbeat when asked for one.
    private static Tuple<int, TcpMessage.MessageId, byte[]> ReadFrame(NetworkStream stream, bool heartbeat = false)
    {
        // The timeout makes a missing frame fail the test instead of blocking forever.
        stream.ReadTimeout = 10000;
        var reader = new BinaryReader(stream);
        while (true)
        {
            int magic = ReadInt(reader);
            var id = (TcpMessage.MessageId)ReadInt(reader);
            byte[] body = reader.ReadBytes(ReadInt(reader));
            // When heartbeat is false, heartbeats are skipped; when it is true, everything else is
            // skipped. The body length is still read so the stream stays aligned.
            if (heartbeat == (id == TcpMessage.MessageId.HEART_BEAT))
            {
                return Tuple.Create(magic, id, body);
            }
        }
    }

    private NetworkStream ConnectClient(Action success, Action<TcpMessage> dispatcher)
    {
        // Connect returns true before the connection completes. AcceptTcpClient then blocks until
        // the client arrives and returns the server's end.
        Assert.True(SocketClient.Singleton.Connect("127.0.0.1", Port, success, () => Assert.Fail("refused"), dispatcher));
        return mServer.AcceptTcpClient().GetStream();
    }

    [Fact]
    public void ConnectSucceedsOnTheMainThread_HeartbeatsEveryMinute_SentMessagesArriveFramed()
    {
        int successThread = 0;
        NetworkStream server = ConnectClient(() => successThread = Thread.CurrentThread.ManagedThreadId, m => { });
        Assert.True(Frames(() => successThread != 0));
        Assert.Equal(mMainThread, successThread);

        // A heartbeat with an empty body is sent right after connecting.
        Assert.Equal(Tuple.Create(Magic, TcpMessage.MessageId.HEART_BEAT, new byte[0]), ReadFrame(server, true));
        // A 61-second frame passes the one-minute interval, so another heartbeat must follow.
        EngineHost.Frame(61f);
        Assert.Equal(TcpMessage.MessageId.HEART_BEAT, ReadFrame(server, true).Item2);

        SocketClient.Singleton.SendMessage(new TcpMessage(TcpMessage.MessageId.SCCOMMONMESSAGE, new SCCommonMessage { code = 7, msg = "hi", data = "d" }));
        var frame = ReadFrame(server);
        Assert.Equal(Magic, frame.Item1);
        Assert.Equal(TcpMessage.MessageId.SCCOMMONMESSAGE, frame.Item2);
        Assert.Equal("code:7\nmsg:hi\ndata:d", Serializer.Deserialize<SCCommonMessage>(new MemoryStream(frame.Item3)).ToString());

        // After Destroy, reads continue until Read returns 0, which shows the client closed its
        // end.
        SocketClient.Singleton.Destroy();
        server.ReadTimeout = 10000;
        while (server.Read(new byte[64], 0, 64) > 0)
        {
        }
    }

    [Fact]
    public void EveryPushedFrameReachesTheDispatcherInOrderOnTheMainThread()
    {
        var received = new List<string>();
        NetworkStream server = ConnectClient(() => { }, m =>
        {
            Assert.Equal(mMainThread, Thread.CurrentThread.ManagedThreadId);
            received.Add(m.ToString());
        });

        var frames = new MemoryStream();
        WriteFrame(frames, Magic, TcpMessage.MessageId.PUSH, new SCPushMessage { type = 1, data = "a" });
        WriteFrame(frames, Magic, TcpMessage.MessageId.SCCOMMONMESSAGE, new SCCommonMessage { code = 2, msg = "b" });
        // A heartbeat id is not dispatched even when it has a body, so only three messages are
        // expected.
        WriteFrame(frames, Magic, TcpMessage.MessageId.HEART_BEAT, new SCPushMessage { type = 9, data = "skipped" });
        WriteFrame(frames, Magic, TcpMessage.MessageId.PUSH, new SCPushMessage { type = 3, data = "c" });
        frames.WriteTo(server);

        Assert.True(Frames(() => received.Count == 3));
        Assert.Equal(new[]
        {
            "messageId:PUSH\nmessage:\ntype:1\ndata:a",
            "messageId:SCCOMMONMESSAGE\nmessage:\ncode:2\nmsg:b\ndata:",
            "messageId:PUSH\nmessage:\ntype:3\ndata:c"
        }, received);
    }

    [Fact]
    public void RefusedConnectFails_WrongMagicReconnects_ThreeFailedReconnectsReportNetError()
    {
        bool refused = false;
        // A port from FreePort has no listener, so Connect returns false and the failure callback
        // runs within the pumped frames.
        Assert.False(SocketClient.Singleton.Connect("127.0.0.1", LoopbackHttp.FreePort(), () => Assert.Fail("connected"), () => refused = true, m => { }));
        Assert.True(Frames(() => refused));
        SocketClient.Singleton.Close();

        int connects = 0;
        Assert.True(SocketClient.Singleton.Connect("127.0.0.1", Port, () => connects++, () => { }, m => { }));
        Assert.True(Frames(() => connects == 1));
        // Magic 1 does not match, and the client reacts by reconnecting, which success counts as
        // the second connect.
        WriteFrame(mServer.AcceptTcpClient().GetStream(), 1, TcpMessage.MessageId.PUSH, new SCPushMessage());
        Assert.True(Frames(() => connects == 2));
        TcpClient second = mServer.AcceptTcpClient();

        var clientMessages = new List<string>();
        ClientMessageDisPatcher.Singleton.ClientCallBackAction.Add(clientMessages.Add);
        // Stopping the listener and closing the second connection makes every later reconnect
        // fail.
        mServer.Stop();
        second.Close();
        // Up to 60 one-second frames give the reconnect attempts time to run out before NetError
        // is reported to the client dispatcher.
        Assert.True(Frames(() => clientMessages.Count > 0, 60, 1f));
        Assert.Equal(new[] { "{\"funName\":\"NetError\",\"methodName\":\"\"}" }, clientMessages);
    }
}
