/*
 * Runs the SECS/GEM plugin inside a full BRAVANIAHost built from a generated settings file and
 * tests it stream by stream through a TestHost link. StartProgramAsync writes secsgem.json with
 * one equipment constant and two alarms, embeds it in bravania.json, and starts the host.
 * StartAsync then connects, selects and sends S1F13 unless told not to. Unsolicited frames such as
 * S6F11 reports are read from the link's Others list.
 */
using System.Net;
using System.Net.Sockets;
using BRAVANIA.Core.Hosting;
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Gem.Models;
using BRAVANIA.SecsGem.Gem.Services;
using BRAVANIA.SecsGem.Hsms;
using BRAVANIA.SecsGem.Secs2;
using static BRAVANIA.SecsGem.Secs2.SecsItem;

namespace BRAVANIA.Tests.SecsGem;

/// <summary>The SECS/GEM plugin entry run by the program's host, with a loopback HSMS host.</summary>
public sealed class SecsGemPluginTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance per test, so each test has its own directory and program, which
    /// Dispose tears down.
    /// </summary>
    private readonly TempDir _dir = new();
    private BRAVANIAHost? _program;
    private TestHost? _link;

    /// <summary>
    /// The catalog must hold exactly one plugin, since Single throws otherwise.
    /// </summary>
    private SecsGemPluginEntry Entry => (SecsGemPluginEntry)_program!.Catalog.Items.Single().Plugin;

    [Fact]
    public async Task Stream1StatusAndUnknownFunction()
    {
        var link = await StartAsync();
        Assert.Equal(List(Ascii("EQMODEL"), Ascii("V1.0.0")), (await link.RequestAsync(1, 1)).Body);
        Assert.Equal(List(F4(23.5f), Ascii("AUTO")), (await link.RequestAsync(1, 3, List(U4(1001), U4(1002)))).Body);
        // An unknown SVID yields an empty list in its slot, which keeps the positions aligned with
        // the request.
        Assert.Equal(List(F4(23.5f), List()), (await link.RequestAsync(1, 3, List(U4(1001), U4(9999)))).Body);
        Assert.Equal(List(List(U4(1001), Ascii("Temp"), Ascii("C"))), (await link.RequestAsync(1, 11, List(U4(1001)))).Body);
        // An unknown SVID in S1F11 comes back with an empty name and empty units.
        Assert.Equal(List(List(U4(9999), Ascii(""), Ascii(""))), (await link.RequestAsync(1, 11, List(U4(9999)))).Body);
        Assert.Equal((9, 5), TestHost.Code(await link.RequestAsync(1, 99)));
    }

    [Fact]
    public async Task HostOfflineDeniesChangesUntilOnlineAgain()
    {
        var link = await StartAsync();
        // S1F15 is accepted with 0 and moves control to Offline. While offline, S2F15 is denied
        // with 1, S2F41 with 2 and S7F3 with 1, until S1F17 brings control back online and the
        // same constant write succeeds.
        Assert.Equal(Binary(0), (await link.RequestAsync(1, 15)).Body);
        Assert.Equal(GemControlMode.Offline, Entry.SessionManager!.GetPrimarySession().SessionState.ControlMode);
        Assert.Equal(Binary(1), (await link.RequestAsync(2, 15, List(List(U4(3001), U4(50))))).Body);
        Assert.Equal(List(Binary(2), List()), (await link.RequestAsync(2, 41, List(Ascii("START"), List()))).Body);
        Assert.Equal(Binary(1), (await link.RequestAsync(7, 3, List(Ascii("R1"), Ascii("{}")))).Body);
        Assert.Equal(Binary(0), (await link.RequestAsync(1, 17)).Body);
        Assert.Equal(Binary(0), (await link.RequestAsync(2, 15, List(List(U4(3001), U4(50))))).Body);
    }

    [Fact]
    public async Task Stream2ConstantsTimeAndSpooling()
    {
        var link = await StartAsync();
        // Setpoint starts at 10. A value of 200 lies outside its 0 to 100 range and is refused
        // with 3, while 50 is accepted; an empty S2F13 list then returns every constant, here just
        // 3001.
        Assert.Equal(List(U4(10)), (await link.RequestAsync(2, 13, List(U4(3001)))).Body);
        Assert.Equal(Binary(3), (await link.RequestAsync(2, 15, List(List(U4(3001), U4(200))))).Body);
        Assert.Equal(Binary(0), (await link.RequestAsync(2, 15, List(List(U4(3001), U4(50))))).Body);
        Assert.Equal(List(U4(50)), (await link.RequestAsync(2, 13, List())).Body);
        Assert.Equal(List(List(U4(3001), Ascii("Setpoint"), U4(0), U4(100), U4(10), Ascii("C"))), (await link.RequestAsync(2, 29, List())).Body);
        // The time reply is checked only by its length of 16 characters.
        Assert.Equal(16, (await link.RequestAsync(2, 17)).Body!.Data.Length);
        Assert.Equal(Binary(0), (await link.RequestAsync(2, 31, Ascii("2024030514070912"))).Body);
        // A time string that cannot be parsed is refused with 1.
        Assert.Equal(Binary(1), (await link.RequestAsync(2, 31, Ascii("yesterday"))).Body);
        // Spooling for stream 6 function 11 is accepted, while stream 1 function 3 is refused with
        // 2.
        Assert.Equal(List(Binary(0), List()), (await link.RequestAsync(2, 43, List(List(U1(6), List(U1(11)))))).Body);
        Assert.Equal(List(Binary(2), List()), (await link.RequestAsync(2, 43, List(List(U1(1), List(U1(3)))))).Body);
    }

    [Fact]
    public async Task Stream2ReportsAndHostCommandsRaiseEvents()
    {
        var link = await StartAsync();
        // Report 7000 links SVID 1001, while a report naming unknown SVID 9999 is refused with 4.
        // Event 5100 is then linked to report 7000 and enabled, so the PP-SELECT command below
        // raises an S6F11 carrying 23.5.
        Assert.Equal(Binary(0), (await link.RequestAsync(2, 33, List(U4(1), List(List(U4(7000), List(U4(1001))))))).Body);
        Assert.Equal(Binary(4), (await link.RequestAsync(2, 33, List(U4(1), List(List(U4(7001), List(U4(9999))))))).Body);
        Assert.Equal(Binary(0), (await link.RequestAsync(2, 35, List(U4(1), List(List(U4(5100), List(U4(7000))))))).Body);
        Assert.Equal(Binary(0), (await link.RequestAsync(2, 37, List(SecsItem.Boolean(true), List(U4(5100))))).Body);

        var select = List(Ascii("PP-SELECT"), List(List(Ascii("PPID"), Ascii("DEMO_RECIPE"))));
        Assert.Equal(List(Binary(0), List()), (await link.RequestAsync(2, 41, select)).Body);
        var report = Assert.Single(link.Others);
        Assert.Equal((6, 11), TestHost.Code(report));
        Assert.Equal(List(U4(1), U4(5100), List(List(U4(7000), List(F4(23.5f))))), report.Body);

        // An unknown command gets 1. A second START straight after the first gets 5, and the
        // latest unsolicited frame carries event 5123 in its second item.
        Assert.Equal(List(Binary(1), List()), (await link.RequestAsync(2, 41, List(Ascii("BOGUS"), List()))).Body);
        Assert.Equal(List(Binary(0), List()), (await link.RequestAsync(2, 41, List(Ascii("START"), List()))).Body);
        Assert.Equal(List(Binary(5), List()), (await link.RequestAsync(2, 41, List(Ascii("START"), List()))).Body);
        Assert.Equal(5123u, ReadU4(link.Others[^1].Body!.Items[1]));
    }

    [Fact]
    public async Task Stream5Alarms()
    {
        var link = await StartAsync();
        // S5F5 lists both alarms. Disabling alarm 1 through S5F3 with a zero flag drops it from
        // the S5F7 enabled list, and a flag with the top bit set enables it again.
        var both = List(List(U4(1), Ascii("Door open")), List(U4(2), Ascii("Low air")));
        Assert.Equal(both, (await link.RequestAsync(5, 5, List())).Body);
        Assert.Equal(Binary(0), (await link.RequestAsync(5, 3, List(U1(0), U4(1)))).Body);
        Assert.Equal(List(List(U4(2), Ascii("Low air"))), (await link.RequestAsync(5, 7, List())).Body);
        Assert.Equal(Binary(0), (await link.RequestAsync(5, 3, List(Binary(0x80), U4(1)))).Body);
        Assert.Equal(both, (await link.RequestAsync(5, 7, List())).Body);
    }

    [Fact]
    public async Task Stream6ReturnsWhatWasSpooledWhileNotSelected()
    {
        // With no link, SendEventReportAsync returns null and the report must be spooled.
        await StartAsync(connect: false);
        Assert.Null(await Entry.Sender!.SendEventReportAsync(0, 5100, 0, string.Empty));

        var link = await ConnectAsync();
        // S6F23 returns ack 0 and a list that starts with stream 6 and function 11; a second
        // request finds the spool empty.
        var spooled = (await link.RequestAsync(6, 23)).Body!;
        Assert.Equal(Binary(0), spooled.Items[0]);
        Assert.Equal(new[] { U1(6), U1(11) }, spooled.Items[1].Items.Take(2));
        Assert.Equal(List(Binary(0), List()), (await link.RequestAsync(6, 23)).Body);
    }

    [Fact]
    public async Task Stream7ProcessPrograms()
    {
        var link = await StartAsync();
        // The S7F3 body comes back unchanged through S7F5, and S7F19 lists it beside DEMO_RECIPE.
        // S7F25 returns it formatted, with 5 as U4.
        Assert.Equal(Binary(0), (await link.RequestAsync(7, 3, List(Ascii("R1"), Ascii("""{"speed":5}""")))).Body);
        Assert.Equal(List(Ascii("R1"), Ascii("""{"speed":5}""")), (await link.RequestAsync(7, 5, Ascii("R1"))).Body);
        Assert.Equal(List(Ascii("DEMO_RECIPE"), Ascii("R1")), (await link.RequestAsync(7, 19)).Body);
        Assert.Equal(List(Ascii("R1"), List(List(Ascii("speed"), U4(5)))), (await link.RequestAsync(7, 25, Ascii("R1"))).Body);

        // A formatted program sent with S7F23 reads back the same, while a parameter given as an
        // empty F4 is refused with 5.
        var formatted = List(Ascii("R2"), List(List(Ascii("offset"), I4(-5))));
        Assert.Equal(Binary(0), (await link.RequestAsync(7, 23, formatted)).Body);
        Assert.Equal(formatted, (await link.RequestAsync(7, 25, Ascii("R2"))).Body);
        Assert.Equal(Binary(5), (await link.RequestAsync(7, 23, List(Ascii("R3"), List(List(Ascii("gain"), F4()))))).Body);
    }

    [Fact]
    public async Task ManualBodyOfTheListMarkerAloneIsAnEmptyList()
    {
        await StartAsync(connect: false);
        // A manual body made of the list marker L alone becomes an empty list.
        Assert.Equal(List(), Entry.Sender!.CreateManualMessage(1, 3, true, "L").Body);
    }

    [Fact]
    public async Task CancelledOperatorOnlineRequestFallsBackToEquipmentOffline()
    {
        await StartAsync();
        // A second control state machine on the same session but with its own state. The test link
        // does not answer its online request, so the 200 ms cancellation ends it with false and
        // EquipmentOffline.
        var control = new SecsGemControlStateMachine(Entry.SessionManager!.GetPrimarySession().Session, new SecsGemSessionState());
        using var cancel = new CancellationTokenSource(TimeSpan.FromMilliseconds(200));
        Assert.False(await control.RequestOnlineByOperatorAsync(GemControlMode.OnlineRemote, cancel.Token));
        Assert.Equal(GemControlStateDetail.EquipmentOffline, control.ControlStateDetail);
    }

    [Fact]
    public async Task Stream10TerminalText()
    {
        var link = await StartAsync();
        // Terminal text from the host is acknowledged with 0.
        Assert.Equal(Binary(0), (await link.RequestAsync(10, 3, List(U1(1), Ascii("Check the door")))).Body);
    }

    [Fact]
    public async Task Stream14CarrierObjects()
    {
        var link = await StartAsync();
        // Once the request naming LP1 and CAR1 is accepted, S14F1 on CARRIER:1 returns CARRIERID
        // as CAR1.
        Assert.Equal(Binary(0), (await link.RequestAsync(14, 5, List(Ascii("LP1"), Ascii("CAR1")))).Body);
        var attributes = List(Ascii("CARRIER:1"), List(Ascii("CARRIERID")));
        Assert.Equal(List(Binary(0), List(List(Ascii("CARRIERID"), Ascii("CAR1")))), (await link.RequestAsync(14, 1, attributes)).Body);
    }

    [Fact]
    public async Task Stream18ReadRaisesItsEvent()
    {
        var link = await StartAsync();
        // The reply starts with the port, a NO status and an id, and the read raises exactly one
        // S6F11 for event 5120.
        var reply = await link.RequestAsync(18, 9, Ascii("LP1"));
        Assert.Equal(new[] { Ascii("LP1"), Ascii("NO"), Ascii("0123456789ABCDEF") }, reply.Body!.Items.Take(3));
        var report = Assert.Single(link.Others);
        Assert.Equal(((6, 11), 5120u), (TestHost.Code(report), ReadU4(report.Body!.Items[1])));
    }

    [Fact]
    public async Task ActiveConnectionEstablishesCommunicationsItselfWithTheOptionsDeviceId()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // In active mode with AutoEnable the program dials the listener itself, and device id 5 is
        // set through the options, not the connection.
        await StartProgramAsync(new SecsGemConnectionOptions { Port = ((IPEndPoint)listener.LocalEndpoint).Port, AutoEnable = true }, deviceId: 5);
        using var link = await TestHost.AcceptAsync(listener);
        listener.Stop();

        var select = await link.ReadAsync();
        // After the select response, the equipment sends S1F13 on its own with device id 5.
        await link.SendAsync(new HsmsFrame(select!.Header with { SType = HsmsMessageType.SelectRsp }, null));
        var request = await link.ReadAsync();
        Assert.Equal(((1, 13), 5, List(Ascii("EQMODEL"), Ascii("V1.0.0"))), (TestHost.Code(request!), request!.Header.DeviceId, request!.Body));
        // Answering S1F13 with ack 0 completes the establishment, after which the state becomes
        // Communicating.
        await link.SendAsync(new HsmsFrame(SecsHeader.Data(5, 1, 14, false, request.Header.SystemBytes), List(Binary(0), List())));
        await TestHost.WaitUntil(() => Entry.SessionManager!.GetPrimarySession().SessionState.CommunicationState == GemCommunicationState.Communicating);

        Assert.Equal((18, 10), TestHost.Code(await link.RequestAsync(18, 9, Ascii("LP1"), deviceId: 5)));
        var report = Assert.Single(link.Others);
        Assert.Equal(((6, 11), 5), (TestHost.Code(report), report.Header.DeviceId));
        // A request sent with the default device id 0 is answered with S9F1.
        Assert.Equal((9, 1), TestHost.Code(await link.RequestAsync(1, 1)));
    }

    public void Dispose()
    {
        // The link and the program are closed before the directory is removed.
        _link?.Dispose();
        _program?.Dispose();
        _dir.Dispose();
    }

    /// <summary>
    /// U4 data is big-endian, and this reads its first four bytes.
    /// </summary>
    private static uint ReadU4(SecsItem item) => System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(item.Data.Span);

    /// <summary>Starts the program with one passive connection (port 0: a free port), then connects, selects and sends S1F13.</summary>
    private async Task<TestHost> StartAsync(bool connect = true)
    {
        // AutoEnable is off, so the test link rather than the equipment sends S1F13, and control
        // starts in OnlineRemote.
        await StartProgramAsync(new SecsGemConnectionOptions { IsActive = false, Port = 0, AutoEnable = false, InitialControlMode = GemControlMode.OnlineRemote });
        // With connect set to false this returns null, so such tests call ConnectAsync themselves
        // or use no link.
        return connect ? await ConnectAsync() : null!;
    }

    private async Task<TestHost> ConnectAsync()
    {
        // Kept in _link so Dispose closes it.
        _link = await TestHost.ConnectAsync(Entry.SessionManager!.GetPrimarySession().Session);
        await _link.ControlAsync(HsmsMessageType.SelectReq);
        // Only the ack of S1F14 is checked here.
        Assert.Equal(Binary(0), (await _link.RequestAsync(1, 13, List())).Body!.Items[0]);
        return _link;
    }

    private async Task StartProgramAsync(SecsGemConnectionOptions connection, ushort deviceId = 0)
    {
        var options = new SecsGemOptions
        {
            DeviceId = deviceId,
            SpoolingEnabled = true,
            ProcessProgramFolderPath = Path.Combine(_dir.Path, "programs"),
            EquipmentConstants = [new() { EcId = 3001, Name = "Setpoint", Units = "C", DefaultValue = "10", CurrentValue = "10", MinimumValue = "0", MaximumValue = "100" }],
            Alarms = [new() { AlId = 1, AlarmText = "Door open" }, new() { AlId = 2, AlarmText = "Low air" }],
        };
        // Writes secsgem.json with the test SVIDs and this connection. Its text is then embedded
        // under the SecsGem key of the host settings, with logging cut to errors.
        TestHost.Settings(_dir.Path, options, connection);
        string settingsPath = Path.Combine(_dir.Path, "bravania.json");
        string secsGem = File.ReadAllText(Path.Combine(_dir.Path, "secsgem.json"));
        File.WriteAllText(settingsPath, $$"""{ "Host": { "LogLevel": "Error" }, "SecsGem": {{secsGem}} }""");
        // The host is given the plugin's assembly, and Entry finds the plugin in the host's
        // catalog.
        _program = new BRAVANIAHost(settingsPath, typeof(SecsGemPluginEntry).Assembly);
        await _program.StartAsync();
    }
}
