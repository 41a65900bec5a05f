/*
 * Contract for finding algorithms: lists descriptors by capability and resolves an implementation
 * by interface type, with an optional algorithm id.
 */
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Abstractions;

public interface IVisionAlgorithmProvider
{
    IReadOnlyList<VisionAlgorithmDescriptor> GetAlgorithms(VisionAlgorithmCapability capability);

    TAlgorithm Resolve<TAlgorithm>(string? algorithmId = null)
        where TAlgorithm : class, IVisionAlgorithm;

    bool TryResolve<TAlgorithm>(out TAlgorithm algorithm, string? algorithmId = null)
        where TAlgorithm : class, IVisionAlgorithm;
}
