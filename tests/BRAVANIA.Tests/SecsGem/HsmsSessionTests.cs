/*
 * Drives HsmsSession over real loopback TCP, with TestHost playing the host side. The passive test
 * walks a full exchange: select, S1F13, status reads, linktest, an unknown function, a variable
 * write that lands in the settings file, a handler exception answered with S9F7, and separate. The
 * active test makes the session dial a listener, then checks reply pairing by system bytes, a null
 * result when T3 expires, and reconnection after the link drops. TestHost frames bytes with
 * HsmsFrameCodec, reads length-prefixed frames, and bounds each wait by a five-second timeout.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Gem.Models;
using BRAVANIA.SecsGem.Gem.Services;
using BRAVANIA.SecsGem.Hsms;
using BRAVANIA.SecsGem.Secs2;

namespace BRAVANIA.Tests.SecsGem;

public class HsmsSessionTests
{
    [Fact]
    public async Task PassiveSessionAnswersTheHost()
    {
        using var dir = new TempDir();
        var settings = TestHost.Settings(dir.Path);
        var state = new SecsGemSessionState();
        // The handler gets the same state object as the session, which is how the test sees the
        // communication state change after S1F13.
        var handler = new SecsGemMessageHandler(settings, new SecsGemVariableRegistry(new SecsGemModelRepository(settings), settings), new SecsGemErrorReplyFactory(), sessionState: state);
        var diagnostics = new List<SecsGemDiagnosticEvent>();
        // Port 0 lets the system pick a free port, which TestHost.ConnectAsync reads back from
        // LocalEndpoint.
        await using var session = new HsmsSession(new SecsGemConnectionOptions { IsActive = false, Port = 0 }, state, handler);
        session.DiagnosticReceived += diagnostic => { lock (diagnostics) diagnostics.Add(diagnostic); };
        await session.ConnectAsync();
        using var host = await TestHost.ConnectAsync(session);

        var select = await host.ControlAsync(HsmsMessageType.SelectReq);
        // A select response carries status 0 in its function byte.
        Assert.Equal((HsmsMessageType.SelectRsp, 0), (select.Header.SType, (int)select.Header.Function));
        // The state may switch to Selected a little after the response goes out, so this polls
        // instead of asserting at once.
        await TestHost.WaitUntil(() => session.State == HsmsConnectionState.Selected);
        var identity = SecsItem.List(SecsItem.Ascii("EQMODEL"), SecsItem.Ascii("V1.0.0"));
        // S1F13 is answered with ack 0 and the model and version from the settings, after which
        // the shared state reports Communicating.
        Assert.Equal(SecsItem.List(SecsItem.Binary(0), identity), (await host.RequestAsync(1, 13, SecsItem.List())).Body);
        Assert.Equal(GemCommunicationState.Communicating, state.CommunicationState);
        Assert.Equal(identity, (await host.RequestAsync(1, 1)).Body);
        var svids = SecsItem.List(SecsItem.U4(1001), SecsItem.U4(1002));
        // Values come from TestHost.Settings, 1001 as F4 23.5 and 1002 as ASCII AUTO, and are
        // returned in request order.
        Assert.Equal(SecsItem.List(SecsItem.F4(23.5f), SecsItem.Ascii("AUTO")), (await host.RequestAsync(1, 3, svids)).Body);
        Assert.Equal(HsmsMessageType.LinktestRsp, (await host.ControlAsync(HsmsMessageType.LinktestReq)).Header.SType);
        // An unknown function in stream 1 is answered with S9F5.
        Assert.Equal((9, 5), TestHost.Code(await host.RequestAsync(1, 99)));

        // S1F5 writes through the settings file.
        var write = SecsItem.List(SecsItem.List(SecsItem.U4(1001), SecsItem.F4(30)));
        Assert.Equal(SecsItem.Binary(0), (await host.RequestAsync(1, 5, write)).Body);
        // Reads the file back through a new settings object, so the check covers what was
        // persisted.
        Assert.Equal("30", new JsonSecsGemSettings(Path.Combine(dir.Path, "secsgem.json")).LoadVariableDefinitions()[0].Value);

        // The built-in DEMO_RECIPE body is no JSON: the handler throws, the host gets S9F7.
        Assert.Equal((9, 7), TestHost.Code(await host.RequestAsync(7, 25, SecsItem.Ascii("DEMO_RECIPE"))));
        Assert.Contains(diagnostics, d => d.Level == SecsGemDiagnosticLevel.Warning && d.Message.Contains("S7F25"));
        // The session still answers after the failure, so a handler exception does not drop the
        // link.
        Assert.Equal((1, 2), TestHost.Code(await host.RequestAsync(1, 1)));

        await host.SendAsync(HsmsFrame.Control(0xFFFF, HsmsMessageType.SeparateReq, 1));
        // After a separate request the equipment closes the link, which ReadAsync reports as null.
        Assert.Null(await host.ReadAsync());
    }

    [Fact]
    public async Task ActiveSessionSelectsPairsRepliesAndReconnects()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // T3 of 300 ms bounds the second request below, which the host never answers; T5 of 100 ms
        // keeps the reconnect wait short.
        var options = new SecsGemConnectionOptions { Port = ((IPEndPoint)listener.LocalEndpoint).Port, T3 = TimeSpan.FromMilliseconds(300), T5 = TimeSpan.FromMilliseconds(100) };
        await using var session = new HsmsSession(options, new SecsGemSessionState());
        await session.ConnectAsync();

        using (var host = await TestHost.AcceptAsync(listener))
        {
            var select = await host.ReadAsync();
            Assert.Equal(HsmsMessageType.SelectReq, select!.Header.SType);
            // Reusing the select header with only SType changed keeps its system bytes, so the
            // session can match the response.
            await host.SendAsync(new HsmsFrame(select.Header with { SType = HsmsMessageType.SelectRsp }, null));
            await TestHost.WaitUntil(() => session.State == HsmsConnectionState.Selected);

            // Started before the host reads, so the request is in flight while the test answers it
            // by hand with the same system bytes.
            var pending = session.SendAndWaitReplyAsync(SecsMessage.Create(0, 1, 1, true, session.NextSystemBytes()), session.ReplyTimeout);
            var request = await host.ReadAsync();
            await host.SendAsync(new HsmsFrame(SecsHeader.Data(0, 1, 2, false, request!.Header.SystemBytes), SecsItem.List()));
            Assert.Equal(2, (await pending)!.Function);
            // No reply is sent, so after T3 the result is null instead of an exception.
            Assert.Null(await session.SendAndWaitReplyAsync(SecsMessage.Create(0, 1, 1, true, session.NextSystemBytes()), session.ReplyTimeout));
        }

        // The host dropped the link: the session connects again after T5.
        using var again = await TestHost.AcceptAsync(listener);
        // The new connection begins with a fresh select request.
        Assert.Equal(HsmsMessageType.SelectReq, (await again.ReadAsync())!.Header.SType);
        listener.Stop();
    }

    [Fact]
    public async Task UnselectedLinkRejectsDataAndClosesAfterT7()
    {
        // T7 of 500 ms is how long the link may stay unselected before the session closes it.
        await using var session = new HsmsSession(new SecsGemConnectionOptions { IsActive = false, Port = 0, T7 = TimeSpan.FromMilliseconds(500) }, new SecsGemSessionState());
        await session.ConnectAsync();
        using var host = await TestHost.ConnectAsync(session);

        var reject = await host.RequestAsync(1, 1);
        // Data sent before select is refused with a reject whose function byte carries reason code
        // 4.
        Assert.Equal((HsmsMessageType.RejectReq, 4), (reject.Header.SType, (int)reject.Header.Function));
        // Without a select, the session closes the link once T7 has passed.
        Assert.Null(await host.ReadAsync());
    }

    [Fact]
    public async Task ProcessProgramStoreWorksOnDefaultSettings()
    {
        using var dir = new TempDir();
        // The settings file does not exist, yet the store still lists DEMO_RECIPE from the default
        // settings.
        var store = new LocalProcessProgramStore(new JsonSecsGemSettings(Path.Combine(dir.Path, "missing.json")));
        Assert.Equal(["DEMO_RECIPE"], (await store.ListAsync()).Select(program => program.PpId));
    }
}

/// <summary>A loopback HSMS host for the tests, speaking through HsmsFrameCodec.</summary>
internal sealed class TestHost : IDisposable
{
    /// <summary>
    /// Bounds each connect, accept, read and WaitUntil, so a stalled session fails a test instead
    /// of hanging it.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
    private readonly TcpClient _client;
    private readonly NetworkStream _stream;
    /// <summary>
    /// Last system bytes value used. Each control or request increments it first, so the first one
    /// sent is 1001.
    /// </summary>
    private uint _systemBytes = 1000;

    private TestHost(TcpClient client)
    {
        _client = client;
        _stream = client.GetStream();
    }

    /// <summary>Frames read while waiting for a reply (e.g. the equipment's S6F11).</summary>
    public List<HsmsFrame> Others { get; } = [];

    /// <summary>Settings file with SVs 1001 Temp F4 "23.5" (writable) and 1002 Mode A "AUTO", and the given connections.</summary>
    public static JsonSecsGemSettings Settings(string dir, SecsGemOptions? options = null, params SecsGemConnectionOptions[] connections)
    {
        // Writes both the options and the connection list to secsgem.json in the given directory.
        // Variables is overwritten even when the caller passes its own options.
        var settings = new JsonSecsGemSettings(Path.Combine(dir, "secsgem.json"));
        options ??= new SecsGemOptions();
        options.Variables =
        [
            new() { Svid = 1001, Name = "Temp", Type = "F4", Value = "23.5", Units = "C", Writable = true },
            new() { Svid = 1002, Name = "Mode", Type = "A", Value = "AUTO" },
        ];
        settings.Save(options);
        settings.SaveConnectionOptions(connections);
        return settings;
    }

    /// <summary>Connects to a passive session listening on port 0 (a free port chosen by the system).</summary>
    public static async Task<TestHost> ConnectAsync(ISecsGemSession session)
    {
        var client = new TcpClient();
        // LocalEndpoint is parsed as endpoint text to get the port the passive session bound.
        await client.ConnectAsync(IPAddress.Loopback, IPEndPoint.Parse(session.LocalEndpoint).Port).WaitAsync(Timeout);
        return new TestHost(client);
    }

    public static async Task<TestHost> AcceptAsync(TcpListener listener)
        => new(await listener.AcceptTcpClientAsync().WaitAsync(Timeout));

    /// <summary>
    /// Stream and function as a pair, for compact asserts.
    /// </summary>
    public static (int Stream, int Function) Code(HsmsFrame frame) => (frame.Header.Stream, frame.Header.Function);

    public static async Task WaitUntil(Func<bool> condition)
    {
        // Polls every 20 ms and fails the assert once the five-second deadline has passed.
        var deadline = DateTime.UtcNow + Timeout;
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "condition not met in time");
            await Task.Delay(20);
        }
    }

    public Task SendAsync(HsmsFrame frame) => _stream.WriteAsync(HsmsFrameCodec.Encode(frame)).AsTask();

    public async Task<HsmsFrame> ControlAsync(HsmsMessageType messageType)
    {
        // Pre-incremented so each outgoing frame gets a new system bytes value, which is then used
        // to pick out its reply.
        uint systemBytes = ++_systemBytes;
        await SendAsync(HsmsFrame.Control(0xFFFF, messageType, systemBytes));
        return await ReadReplyAsync(systemBytes);
    }

    /// <summary>Sends a primary with W set and returns the frame answering it.</summary>
    public async Task<HsmsFrame> RequestAsync(byte stream, byte function, SecsItem? body = null, ushort deviceId = 0)
    {
        uint systemBytes = ++_systemBytes;
        await SendAsync(new HsmsFrame(SecsHeader.Data(deviceId, stream, function, true, systemBytes), body));
        return await ReadReplyAsync(systemBytes);
    }

    /// <summary>The next frame, or null when the equipment closed the link.</summary>
    public async Task<HsmsFrame?> ReadAsync()
    {
        var prefix = new byte[4];
        // Four-byte big-endian length prefix; an end of stream or IO error before it yields null.
        if (!await ReadExactlyAsync(prefix))
        {
            return null;
        }

        // The buffer holds the prefix plus the declared length, so Decode sees the whole frame as
        // it was sent.
        var frame = new byte[4 + BinaryPrimitives.ReadInt32BigEndian(prefix)];
        prefix.CopyTo(frame, 0);
        await ReadExactlyAsync(frame.AsMemory(4));
        return HsmsFrameCodec.Decode(frame);
    }

    public void Dispose() => _client.Dispose();

    private async Task<HsmsFrame> ReadReplyAsync(uint systemBytes)
    {
        while (true)
        {
            // Frames with other system bytes, such as unsolicited event reports, are kept in
            // Others rather than dropped, and a closed link ends the wait with
            // EndOfStreamException.
            var frame = await ReadAsync() ?? throw new EndOfStreamException("link closed");
            if (frame.Header.SystemBytes == systemBytes)
            {
                return frame;
            }

            Others.Add(frame);
        }
    }

    private async Task<bool> ReadExactlyAsync(Memory<byte> buffer)
    {
        // The timeout cancels the read. Only end of stream and IO errors map to false, so a
        // timeout surfaces as a cancellation exception.
        using var cts = new CancellationTokenSource(Timeout);
        try
        {
            await _stream.ReadExactlyAsync(buffer, cts.Token);
            return true;
        }
        catch (Exception exception) when (exception is EndOfStreamException or IOException)
        {
            return false;
        }
    }
}
