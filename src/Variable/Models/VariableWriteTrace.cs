/*
 * Immutable record of one write attempt with its source, verdict and version.
 */
namespace BRAVANIA.Variable.Models;

public readonly record struct VariableWriteTrace
(
    DateTime Timestamp,
    string Source,
    object? Value,
    WriteVerdict Verdict,
    long Version
);
