/*
 * Immutable value pairing a path or prefix with queue statistics.
 */
namespace BRAVANIA.Variable.Models;

public readonly record struct SubscriptionStats
(
    string PathOrPrefix,
    int QueueDepth,
    long OverflowCount
);
