/*
 * Connection and activity status that a driver reports.
 */
namespace BRAVANIA.Equipment.States;

public enum DriverStatus
{
    Unknown,
    Online,
    Offline,
    Error,
    Busy
}
