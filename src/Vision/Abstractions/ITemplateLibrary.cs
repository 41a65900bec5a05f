/*
 * Contract for a store of VisionTemplateInfo records keyed by Guid: listing, lookup, saving,
 * deletion, and asynchronous import from a source file with an optional camera key.
 */
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Abstractions;

public interface ITemplateLibrary
{
    IReadOnlyList<VisionTemplateInfo> ListTemplates();
    VisionTemplateInfo GetTemplate(Guid templateId);

    Task<VisionTemplateInfo> ImportTemplateAsync(
        string sourceFilePath,
        string name,
        string? cameraKey = null,
        CancellationToken cancellationToken = default);

    void SaveTemplate(VisionTemplateInfo template);
    bool DeleteTemplate(Guid templateId);
}
