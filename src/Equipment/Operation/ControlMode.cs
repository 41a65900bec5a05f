/*
 * Control modes, matching the local, remote and lock requests of control authority.
 */
namespace BRAVANIA.Equipment.Operation;

public enum ControlMode
{
    Local,
    Remote,
    Locked
}
