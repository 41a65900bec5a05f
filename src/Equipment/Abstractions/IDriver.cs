/*
 * Contract for a disposable driver, identified by type and id, that reports its status and
 * availability.
 */
using BRAVANIA.Equipment.States;

namespace BRAVANIA.Equipment.Abstractions;

public interface IDriver : IDisposable
{
    string DriverType { get; }
    string DriverId { get; }

    DriverStatus Status { get; }

    bool IsAvailable { get; }
}
