/*
 * Declares one cancellable operation that publishes for a single collection event ID.
 */
namespace BRAVANIA.SecsGem.Gem.Abstractions;

public interface ISecsGemEventReportPublisher
{
    Task PublishAsync(uint collectionEventId, CancellationToken cancellationToken);
}
