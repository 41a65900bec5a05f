/*
 * Contract for control authority. A snapshot can be read synchronously, and asynchronous requests
 * take local or remote control, lock it or unlock it. Each request takes an owner and a reason,
 * can be cancelled, and returns the resulting snapshot.
 */
namespace BRAVANIA.Equipment.Operation;

public interface IControlAuthorityService
{
    ControlAuthoritySnapshot GetSnapshot();

    Task<ControlAuthoritySnapshot> RequestLocalAsync(
        string owner,
        string reason,
        CancellationToken cancellationToken = default);

    Task<ControlAuthoritySnapshot> RequestRemoteAsync(
        string owner,
        string reason,
        CancellationToken cancellationToken = default);

    Task<ControlAuthoritySnapshot> LockAsync(
        string owner,
        string reason,
        CancellationToken cancellationToken = default);

    Task<ControlAuthoritySnapshot> UnlockAsync(
        string owner,
        string reason,
        CancellationToken cancellationToken = default);
}
