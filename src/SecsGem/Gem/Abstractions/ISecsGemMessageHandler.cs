/*
 * Declares a handler that takes one HSMS frame and asynchronously yields either a frame or null.
 */
using BRAVANIA.SecsGem.Secs2;

namespace BRAVANIA.SecsGem.Gem.Abstractions;

public interface ISecsGemMessageHandler
{
    Task<HsmsFrame?> HandleAsync(HsmsFrame request, CancellationToken cancellationToken);
}
