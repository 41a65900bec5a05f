/*
 * Declares a stream-bound frame handler that checks stream and function before handling.
 */
using BRAVANIA.SecsGem.Secs2;

namespace BRAVANIA.SecsGem.Gem.Abstractions;

public interface ISecsStreamHandler
{
    byte Stream { get; }
    bool CanHandle(byte stream, byte function);
    Task<HsmsFrame?> HandleAsync(HsmsFrame request, CancellationToken cancellationToken);
}
