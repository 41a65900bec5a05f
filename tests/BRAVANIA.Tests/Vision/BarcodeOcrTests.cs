/*
 * Renders a QR code with ZXing into an 8-bit gray buffer and checks that the barcode engine
 * decodes it. It then draws text with System.Drawing, passes it through the PNG codec and gray
 * conversion, and checks that the OCR engine reads it.
 */
using System.Drawing;
using BRAVANIA.Vision.Algorithms.ImageProcessing;
using BRAVANIA.Vision.Algorithms.OCR;
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Tests.Vision;

public class BarcodeOcrTests
{
    [Fact]
    public async Task GeneratedQrCodeDecodesToItsText()
    {
        var matrix = new ZXing.QrCode.QRCodeWriter().encode("LOT-42", ZXing.BarcodeFormat.QR_CODE, 120, 120);
        var gray = new byte[matrix.Width * matrix.Height];
        for (var y = 0; y < matrix.Height; y++)
            for (var x = 0; x < matrix.Width; x++)
                gray[y * matrix.Width + x] = matrix[x, y] ? (byte)0 : (byte)255;

        var engine = new ZXingBarcodeEngine();
        var result = await engine.DecodeAsync(gray, matrix.Width, matrix.Height);
        Assert.Equal(("LOT-42", BarcodeTypes.QR_CODE), (result.Text, result.Format));
        Assert.True(result.CornerPoints.Count >= 3);
        Assert.Equal("LOT-42", Assert.Single((await engine.DecodeMultipleAsync(gray, matrix.Width, matrix.Height)).Barcodes).Text);

        // Restricting the formats to Code 128 yields empty text rather than an exception.
        Assert.Equal("", (await engine.DecodeAsync(gray, matrix.Width, matrix.Height, [BarcodeTypes.CODE_128])).Text);
    }

    [Fact]
    public async Task PrintedTextIsRead()
    {
        using var bitmap = new Bitmap(600, 120);
        using (var graphics = Graphics.FromImage(bitmap))
        using (var font = new Font(FontFamily.GenericSansSerif, 48))
        {
            graphics.Clear(Color.White);
            graphics.DrawString("HELLO 42", font, Brushes.Black, 20, 20);
        }
        using var stream = new MemoryStream();
        bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
        // The text image is decoded from PNG bytes and converted to Gray8, the layout given to the
        // OCR engine.
        var image = new ManagedImageCodec().Decode(stream.ToArray());
        var gray = new ManagedImagePreprocessor().ConvertPixelFormat(image, VisionImagePixelFormat.Gray8);

        var result = await new TesseractOcrEngine("").RecognizeAsync(gray.Data, gray.Width, gray.Height);
        Assert.Equal("HELLO 42", result.Text);
        Assert.InRange(result.Confidence, 0.5, 1);

        // An engine given a folder that does not exist fails at recognition with
        // InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => new TesseractOcrEngine("/nonexistent").RecognizeAsync(gray.Data, gray.Width, gray.Height));
    }
}
