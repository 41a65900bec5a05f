/*
 * Checks the SECS-II item codec and the HSMS frame codec against exact encodings and round trips,
 * checks that bad input throws InvalidDataException, and checks the text layout
 * SecsMessageFormatter gives a nested item tree.
 */
using BRAVANIA.SecsGem.Secs2;

namespace BRAVANIA.Tests.SecsGem;

public class CodecTests
{
    [Fact]
    public void ItemsAndFramesRoundTrip()
    {
        Assert.Equal(new byte[] { 0x41, 0x02, 0x41, 0x42 }, SecsItemCodec.Encode(SecsItem.Ascii("AB")));
        // The list mixes several item types and an empty list, so one round trip covers both
        // nested and zero-length items.
        var item = SecsItem.List(SecsItem.U4(1001, 1002), SecsItem.F4(23.5f), SecsItem.Binary(0x80), SecsItem.List());
        Assert.Equal(item, SecsItemCodec.Decode(SecsItemCodec.Encode(item)));

        var data = new HsmsFrame(SecsHeader.Data(0, 1, 1, true, 7), null);
        // Fixed byte images, one for a data frame with no body and one for a select request
        // control frame; any change to the header layout breaks these.
        Assert.Equal(Convert.FromHexString("0000000A0000810100000000" + "0007"), HsmsFrameCodec.Encode(data));
        Assert.Equal(Convert.FromHexString("0000000AFFFF000000010000" + "0001"), HsmsFrameCodec.Encode(HsmsFrame.Control(0xFFFF, HsmsMessageType.SelectReq, 1)));
        var message = HsmsFrame.FromMessage(SecsMessage.Create(1, 1, 3, true, 4, item));
        Assert.Equal(message, HsmsFrameCodec.Decode(HsmsFrameCodec.Encode(message)));
    }

    [Fact]
    public void MalformedFramesThrow()
    {
        // Both decoders must throw InvalidDataException on these inputs rather than return a
        // partial result.
        Assert.Throws<InvalidDataException>(() => HsmsFrameCodec.Decode(Convert.FromHexString("00000005000081")));
        Assert.Throws<InvalidDataException>(() => SecsItemCodec.Decode(Convert.FromHexString("4105AB")));
    }

    [Fact]
    public void MessageTextShowsTheItemTree()
    {
        var text = SecsMessageFormatter.FormatMessage("SEND", SecsMessage.Create(0, 1, 3, true, 4, SecsItem.List(SecsItem.List(SecsItem.U4(1)), SecsItem.List(), SecsItem.Ascii("X"))));
        // Each nesting level indents four spaces and an empty list closes on its own line. Line
        // endings are normalised so the comparison holds on any platform.
        Assert.Equal("SEND S1F3 W SystemBytes=4:\n    <L,3\n        <L,1\n            <U4,1 1>\n        >\n        <L,0>\n        <A,1 'X'>\n    >", text.ReplaceLineEndings("\n"));
    }
}
