/*
 * Immutable per-path record of getter/setter presence and getter failure tracking.
 */
namespace BRAVANIA.Variable.Models;

public readonly record struct BindingHealth
(
    string Path,
    bool HasGetter,
    bool HasSetter,
    bool GetterFailing,
    DateTime LastPollTime,
    int SuppressedFailureCount,
    string LastFailureMessage
);
