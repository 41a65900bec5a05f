/*
 * Pastes a random template twice into a random image with a fixed seed, so every run builds the
 * same scene. It checks that the NCC and SAD matchers and the ManagedTemplateMatcher wrapper find
 * both copies. It also covers a template larger than the image, matching without a template, and
 * sub-pixel refinement.
 */
using BRAVANIA.Vision.Algorithms.TemplateMatching;
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Tests.Vision;

public class TemplateMatchingTests
{
    private const int W = 40, H = 30;

    private static (byte[] Image, byte[] Template) Scene()
    {
        var random = new Random(1);
        var image = new byte[W * H];
        var template = new byte[6 * 5];
        random.NextBytes(image);
        random.NextBytes(template);
        foreach (var (ox, oy) in new[] { (10, 7), (25, 20) })
            for (var y = 0; y < 5; y++)
                Array.Copy(template, y * 6, image, (oy + y) * W + ox, 6);
        return (image, template);
    }

    [Fact]
    public async Task PastedTemplateIsFoundWhereItWasPasted()
    {
        var (image, template) = Scene();
        var ncc = new NccTemplateMatching();
        ncc.CreateTemplate(template, 6, 5);
        var best = ncc.Match(image, W, H, 0.8)!;
        // Positions are template centres: the copy pasted at (10, 7) with a 6×5 template reports
        // (10 + 3, 7 + 2.5) = (13, 9.5). An exact copy scores 1.
        Assert.Equal((13, 9.5), (best.X, best.Y));
        Assert.Equal(1, best.Score, 6);
        // The trailing 5 and 0.5 are the same values later passed as MaxCount and MaxOverlap.
        Assert.Equal([(13, 9.5), (28, 22.5)], ncc.MatchMultiple(image, W, H, 0.8, 5, 0.5).Matches.Select(m => (m.X, m.Y)));

        var sad = new SadTemplateMatching();
        sad.CreateTemplate(template, 6, 5);
        Assert.Equal([(13, 9.5), (28, 22.5)], sad.MatchMultiple(image, W, H, 0.8, 5, 0.9).Matches.Select(m => (m.X, m.Y)));

        var matcher = new ManagedTemplateMatcher();
        var gray = new CapturedImage { Data = image, Width = W, Height = H, Channels = 1, BitsPerPixel = 8, PixelFormat = VisionImagePixelFormat.Gray8 };
        var handle = await matcher.CreateTemplateAsync(
            new CapturedImage { Data = template, Width = 6, Height = 5, Channels = 1, BitsPerPixel = 8, PixelFormat = VisionImagePixelFormat.Gray8 },
            new TemplateCreateOptions());
        var found = await matcher.MatchAsync(gray, handle, new TemplateMatchOptions { MinScore = 0.8, MaxCount = 5, MaxOverlap = 0.5 });
        Assert.Equal([(13, 9.5), (28, 22.5)], found.Matches.Select(m => (m.X, m.Y)));

        gray.PixelFormat = VisionImagePixelFormat.Bgr24;
        // A Bgr24 image is refused, and so is a handle used on a matcher instance other than the
        // one that created it.
        await Assert.ThrowsAsync<NotSupportedException>(() => matcher.MatchAsync(gray, handle, new TemplateMatchOptions()));
        await Assert.ThrowsAsync<InvalidOperationException>(() => new ManagedTemplateMatcher().MatchAsync(
            new CapturedImage { Data = image, Width = W, Height = H, Channels = 1, BitsPerPixel = 8, PixelFormat = VisionImagePixelFormat.Gray8 }, handle, new TemplateMatchOptions()));
    }

    [Fact]
    public void TemplateLargerThanImageFindsNothing()
    {
        var ncc = new NccTemplateMatching();
        ncc.CreateTemplate(new byte[50 * 5], 50, 5);
        Assert.Null(ncc.Match(new byte[W * H], W, H, 0.5));
        // Calling Match before CreateTemplate throws.
        Assert.Throws<InvalidOperationException>(() => new SadTemplateMatching().Match(new byte[W * H], W, H));
    }

    [Fact]
    public void SubPixelRefinementMovesTowardTheTruePeak()
    {
        // A Gaussian bump of height 80 over a base of 100.
        static byte Blob(double x, double y) => (byte)(100 + 80 * Math.Exp(-(x * x + y * y) / 8));
        var image = new byte[20 * 20];
        var template = new byte[7 * 7];
        // The image peak sits at column 10.3, row 10. With the template's peak at index 3, the
        // true centre is 10.3 − 3 + 3.5 = 10.8 in x and 10.5 in y, which the ranges below check
        // from the coarse start (10.5, 10.5).
        for (var i = 0; i < image.Length; i++) image[i] = Blob(i % 20 - 10.3, i / 20 - 10);
        for (var i = 0; i < template.Length; i++) template[i] = Blob(i % 7 - 3, i / 7 - 3);
        var refined = SubPixelRefinement.RefineMatchPosition(image, 20, 20, new MatchResult { X = 10.5, Y = 10.5 }, template, 7, 7)!;
        Assert.InRange(refined.X, 10.6, 11);
        Assert.Equal(10.5, refined.Y, 2);
    }
}
