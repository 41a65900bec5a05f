/*
 * Immutable value-equality record of one variable's value, quality, timestamp and version.
 */
namespace BRAVANIA.Variable.Models;

using System;

public readonly record struct VariableSnapshot
(
    Guid Id,
    string Path,
    object? Value,
    VarQuality Quality,
    DateTime Timestamp,
    long Version
);
