/*
 * Finds targets in 8-bit single-channel images by wrapping the NCC matcher behind the asynchronous
 * template-matching interface. CreateTemplateAsync checks the image, builds an NccTemplateMatching
 * from its pixels, stores it under a new GUID and returns a handle carrying that id. MatchAsync
 * looks that id up and passes the caller's score, count and overlap limits to multi-target
 * matching. A handle can only be resolved by the matcher instance that created it. Both methods do
 * their work synchronously and return completed tasks.
 */
using System.Collections.Concurrent;
using BRAVANIA.Vision.Abstractions;
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Algorithms.TemplateMatching;

/// <summary>
/// 托管参考实现。当前版本只支持 Gray8 图像，适合打通接口和做小图测试。
/// </summary>
public sealed class ManagedTemplateMatcher : ITemplateMatcher
{
    /// <summary>
    /// Keyed by handle id. The concurrent dictionary lets one matcher instance create and look up
    /// templates from several threads.
    /// </summary>
    private readonly ConcurrentDictionary<string, ITemplateMatchingAlgorithm> _templates = new();

    public VisionAlgorithmDescriptor Descriptor { get; } = new()
    {
        Id = "managed-template-matcher",
        Name = "Managed Template Matcher",
        Provider = "BRAVANIA",
        Capabilities = VisionAlgorithmCapability.TemplateMatching,
        Metadata = new Dictionary<string, string>
        {
            ["Engine"] = "Managed",
            ["SupportsRotation"] = "false",
            ["SupportsScale"] = "false"
        }
    };

    public Task<TemplateModelHandle> CreateTemplateAsync(CapturedImage templateImage, TemplateCreateOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(templateImage);
        ArgumentNullException.ThrowIfNull(options);
        // Cancellation is checked only here, before any work starts. Computing the template
        // statistics afterwards cannot be cancelled.
        cancellationToken.ThrowIfCancellationRequested();

        EnsureGray8(templateImage);

        // 创建 NCC 模板
        var algorithm = new NccTemplateMatching();
        algorithm.CreateTemplate(templateImage.Data, templateImage.Width, templateImage.Height);

        // The "N" format gives 32 hex digits with no hyphens. MatchAsync looks up this same string
        // as the handle's Id.
        var id = Guid.NewGuid().ToString("N");
        _templates[id] = algorithm;

        return Task.FromResult(new TemplateModelHandle(
            id,
            Descriptor,
            new Dictionary<string, object?>
            {
                ["Width"] = templateImage.Width,
                ["Height"] = templateImage.Height,
                ["PixelFormat"] = templateImage.PixelFormat.ToString()
            }));
    }

    public Task<MultiMatchResult> MatchAsync(CapturedImage searchImage, TemplateModelHandle template, TemplateMatchOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(searchImage);
        ArgumentNullException.ThrowIfNull(template);
        ArgumentNullException.ThrowIfNull(options);
        cancellationToken.ThrowIfCancellationRequested();

        EnsureGray8(searchImage);

        // This lookup fails for a handle from another matcher instance, or for any id that was
        // never stored here.
        if (!_templates.TryGetValue(template.Id, out var algorithm))
            throw new InvalidOperationException($"Template model '{template.Id}' does not exist in {Descriptor.Id}.");

        // 执行多目标匹配
        var result = algorithm.MatchMultiple(
            searchImage.Data,
            searchImage.Width,
            searchImage.Height,
            options.MinScore,
            options.MaxCount,
            options.MaxOverlap);

        return Task.FromResult(result);
    }

    private static void EnsureGray8(CapturedImage image)
    {
        // All three properties must describe one 8-bit channel, so an image tagged Gray8 that
        // reports a different channel or bit count is still rejected. Pixel format is checked
        // before pixel presence.
        if (image.PixelFormat != VisionImagePixelFormat.Gray8 || image.Channels != 1 || image.BitsPerPixel != 8)
            throw new NotSupportedException("ManagedTemplateMatcher currently supports Gray8 images only. Convert image pixel format before matching.");
        if (!image.HasData)
            throw new ArgumentException("Image has no pixel data.", nameof(image));
    }
}
