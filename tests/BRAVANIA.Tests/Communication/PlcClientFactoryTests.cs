/*
 * Runs every driver key through PlcClientFactory and checks the channel it makes. Each channel
 * must be unhealthy before Connect and healthy after it, must write a 32-bit integer and a float
 * and read them back, and must be unhealthy again after Disconnect. One more channel is then used
 * for string and bit addresses, and the test checks that a key in different case is unsupported
 * and an empty key is refused with an argument error.
 */
using BRAVANIA.Communication.Plc;

namespace BRAVANIA.Tests.Communication;

public class PlcClientFactoryTests
{
    private static readonly string[] Keys =
    [
        "siemens-s7-200", "siemens-s7-200-smart", "siemens-s7-300", "siemens-s7-400", "siemens-s7-1200",
        "siemens-s7-1500", "mitsubishi-mc-net", "mitsubishi-mc-qna-3e-binary", "mitsubishi-mc-qna-3e-ascii",
        "mitsubishi-a1e-binary", "mitsubishi-a1e-ascii", "mitsubishi-a3c-over-tcp", "omron-fins-tcp", "omron-cip",
        "keyence-mc-net", "panasonic-mc-net", "delta-tcp-net", "xinje-xc-tcp", "xinje-xd-xl-tcp", "inovance-am-tcp",
        "inovance-h3u-tcp", "ls-fast-enet", "yokogawa-link-tcp", "fuji-sph-net", "fuji-spb-over-tcp"
    ];

    [Fact]
    public void EveryDriverKeyMakesAWorkingChannelAndUnknownKeysAreRefused()
    {
        var factory = new PlcClientFactory();
        // Only the port is set, and every channel must still connect.
        var options = new PlcConnectionOptions { Port = 102 };
        foreach (var key in Keys)
        {
            using var channel = factory.CreateChannel(key, options);
            Assert.False(channel.IsHealthy);
            Assert.True(channel.Connect().IsSuccess, key);
            Assert.True(channel.IsHealthy, key);
            Assert.True(channel.Write("30", 123456).IsSuccess);
            Assert.True(channel.Write("34", 3.5f).IsSuccess);
            Assert.Equal(123456, channel.ReadInt32("30").Content);
            Assert.Equal(3.5f, channel.ReadFloat("34").Content);
            channel.Disconnect();
            Assert.False(channel.IsHealthy, key);
        }

        // No Connect call comes before these writes and reads.
        using var plc = factory.CreateChannel("delta-tcp-net", options);
        Assert.True(plc.Write("D10", "ABC").IsSuccess && plc.Write("M1", true).IsSuccess);
        Assert.Equal("ABC", plc.ReadString("D10", 3).Content);
        Assert.True(plc.ReadBool("M1").Content);

        Assert.Throws<NotSupportedException>(() => factory.CreateChannel("Siemens-S7-1200", options));
        Assert.Throws<ArgumentException>(() => factory.CreateChannel("", options));
    }
}
