/*
 * Two-step template matching: CreateTemplateAsync turns a template image into a
 * TemplateModelHandle, which MatchAsync then needs to search an image, returning a
 * MultiMatchResult.
 */
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Abstractions;

public interface ITemplateMatcher : IVisionAlgorithm
{
    Task<TemplateModelHandle> CreateTemplateAsync(
        CapturedImage templateImage,
        TemplateCreateOptions options,
        CancellationToken cancellationToken = default);

    Task<MultiMatchResult> MatchAsync(
        CapturedImage searchImage,
        TemplateModelHandle template,
        TemplateMatchOptions options,
        CancellationToken cancellationToken = default);
}
