/*
 * Integration tests for the serial channel, the TCP server channel and the line-based transport,
 * each run against a real peer: a socat pseudo-terminal pair for the serial port and a loopback
 * TcpClient for the server. Event handlers feed a TaskCompletionSource or a semaphore, so each
 * test awaits what the channel raised, bounded by the five-second Wait. Server tests take a port
 * from FreePort and find it again through PortOf, which reads it back from the channel's Name.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using BRAVANIA.Communication.Protocol;
using BRAVANIA.Communication.Serial;
using BRAVANIA.Communication.Tcp;

namespace BRAVANIA.Tests.Communication;

public class ChannelTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    [Fact]
    public async Task SerialChannelReturnsEachAnswerAndRaisesOnlyUnsolicitedBytes()
    {
        using var pty = new PtyPair();
        using var device = pty.OpenDevice();
        using var channel = new SerialPortChannel(new SerialPortConfig { PortName = pty.ProgramPath });
        var received = new StringBuilder();
        var arrived = new SemaphoreSlim(0);
        channel.DataReceived += (_, e) =>
        {
            lock (received) received.Append(Encoding.ASCII.GetString(e.Data));
            arrived.Release();
        };
        // The peer answers each 6-byte request with the same bytes reversed and stops after
        // exactly 20 requests, the number the first cycle sends.
        var peer = Task.Factory.StartNew(() =>
        {
            var buffer = new byte[6];
            for (int i = 0; i < 20; i++)
            {
                // A serial read may return fewer bytes than asked for, so this loops until all six
                // have arrived.
                for (int n = 0; n < 6;) n += device.Read(buffer, n, 6 - n);
                Array.Reverse(buffer);
                device.Write(buffer, 0, 6);
            }
        }, TaskCreationOptions.LongRunning);

        // Unsolicited bytes raise DataReceived after every connect; answers go to the exchange only.
        for (int cycle = 0; cycle < 20; cycle++)
        {
            Assert.True(await channel.ConnectAsync());
            // HELLO may come in over several DataReceived events, each releasing the semaphore
            // once, so the wait below repeats until five characters are gathered.
            device.Write("HELLO");
            while (received.Length < 5) Assert.True(await arrived.WaitAsync(Wait));
            lock (received) { Assert.Equal("HELLO", received.ToString()); received.Clear(); }
            // Replies are exchanged only in the first cycle; later cycles test just reconnecting
            // and the unsolicited path. For i = 12 the request ABC012 must come back as 210CBA.
            for (int i = 0; cycle == 0 && i < 20; i++)
            {
                var reply = await channel.SendAndReceiveAsync(Encoding.ASCII.GetBytes($"ABC{i:D3}"), 2000);
                Assert.Equal($"{i % 10}{i / 10 % 10}0CBA", Encoding.ASCII.GetString(reply!));
            }
            await channel.DisconnectAsync();
            Assert.False(channel.IsConnected);
            // An empty buffer after disconnecting shows that none of the replies were also raised
            // through DataReceived.
            Assert.Equal("", received.ToString());
        }
        // Finishes once the peer has served its 20 requests, and fails if that takes longer than
        // Wait.
        await peer.WaitAsync(Wait);
    }

    [Fact]
    public async Task TcpServerAcceptsReceivesBroadcastsAndStops()
    {
        using var server = new TcpServerChannel(new TcpServerConfig { LocalPort = FreePort() });
        var connected = new TaskCompletionSource<string>();
        var data = new TaskCompletionSource<string>();
        var left = new TaskCompletionSource<string>();
        server.ClientConnected += (_, e) => connected.TrySetResult(e.ClientId);
        server.ClientDisconnected += (_, e) => left.TrySetResult(e.ClientId);
        server.DataReceived += (_, e) => data.TrySetResult(e.Source + " " + Encoding.ASCII.GetString(e.Data));
        Assert.True(await server.ConnectAsync());

        using var client = new TcpClient(AddressFamily.InterNetwork);
        await client.ConnectAsync(IPAddress.Loopback, PortOf(server));
        var stream = client.GetStream();
        var id = await connected.Task.WaitAsync(Wait);
        // The server names a client by the client's endpoint, so the id must equal the text of the
        // client socket's local endpoint.
        Assert.Equal(client.Client.LocalEndPoint!.ToString(), id);

        await stream.WriteAsync("PING"u8.ToArray());
        // DataReceived carries that id as Source ahead of the payload.
        Assert.Equal(id + " PING", await data.Task.WaitAsync(Wait));

        // SendAsync is given no client id here; the test name calls this a broadcast, and the
        // single client must read PONG.
        Assert.True(await server.SendAsync("PONG"u8.ToArray()));
        var buffer = new byte[4];
        await stream.ReadExactlyAsync(buffer).AsTask().WaitAsync(Wait);
        Assert.Equal("PONG", Encoding.ASCII.GetString(buffer));

        await server.DisconnectAsync();
        Assert.False(server.IsConnected);
        Assert.Equal(id, await left.Task.WaitAsync(Wait));
        // A read that returns 0 means end of stream: stopping the server closed this client's
        // connection as well as raising ClientDisconnected.
        Assert.Equal(0, await stream.ReadAsync(buffer).AsTask().WaitAsync(Wait));
    }

    [Fact]
    public async Task TcpServerDropsAClientThatClosesItsSide()
    {
        using var server = new TcpServerChannel(new TcpServerConfig { LocalPort = FreePort() });
        var connected = new TaskCompletionSource<string>();
        var left = new TaskCompletionSource<string>();
        server.ClientConnected += (_, e) => connected.TrySetResult(e.ClientId);
        server.ClientDisconnected += (_, e) => left.TrySetResult(e.ClientId);
        Assert.True(await server.ConnectAsync());

        using (var client = new TcpClient(AddressFamily.InterNetwork))
        {
            await client.ConnectAsync(IPAddress.Loopback, PortOf(server));
            await connected.Task.WaitAsync(Wait);
        }

        // Leaving the using block closes the client, and the server must then raise
        // ClientDisconnected with the id it reported on connect and drop the client from
        // ClientCount.
        Assert.Equal(await connected.Task, await left.Task.WaitAsync(Wait));
        Assert.Equal(0, server.ClientCount);
    }

    [Fact]
    public async Task AsciiLineRequestReturnsTheAnswerLine()
    {
        using var server = new TcpServerChannel(new TcpServerConfig { LocalPort = FreePort() });
        using var transport = new AsciiLineTransport(server);
        var connected = new TaskCompletionSource();
        server.ClientConnected += (_, _) => connected.TrySetResult();
        Assert.True(await transport.ConnectAsync());

        using var client = new TcpClient(AddressFamily.InterNetwork);
        await client.ConnectAsync(IPAddress.Loopback, PortOf(server));
        await connected.Task.WaitAsync(Wait);
        var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
        var device = Task.Run(async () =>
        {
            // ReadLineAsync drops the line ending, so the echo appends its own CRLF, and the
            // expected answer is OK *IDN? followed by CRLF.
            var line = await reader.ReadLineAsync();
            await client.GetStream().WriteAsync(Encoding.ASCII.GetBytes($"OK {line}\r\n"));
        });

        // The predicate decides when the collected text is a whole answer, here once it ends in
        // CRLF.
        var answer = await transport.RequestAsync("*IDN?\r\n", s => s.EndsWith("\r\n"), TimeSpan.FromSeconds(2));
        await device.WaitAsync(Wait);
        Assert.Equal("OK *IDN?\r\n", answer);

        // No text ever matches this predicate, so the request runs out its 200 ms and returns
        // null.
        Assert.Null(await transport.RequestAsync("NOP\r\n", s => s.StartsWith("never"), TimeSpan.FromMilliseconds(200)));
    }

    private static int FreePort()
    {
        // Binding port 0 makes the system pick a free port, which is read back and released so the
        // server can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Expects Name in host:port form and takes the part after the colon.
    /// </summary>
    private static int PortOf(TcpServerChannel server) => int.Parse(server.Name.Split(':')[1]);
}
