/*
 * Immutable record of a path, its optional getter and poll interval.
 */
namespace BRAVANIA.Variable.Runtime;

using System.Collections.Concurrent;
using BRAVANIA.Variable.Models;

public readonly record struct PollableBinding
(
    string Path,
    Func<object>? Getter,
    int PollIntervalMs
);
