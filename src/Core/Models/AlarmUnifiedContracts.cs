/*
 * Data contracts shared by alarm producers and consumers: source and message descriptors, the
 * Alarm record, the policy decision, and request and query objects. Source and message
 * constructors turn null arguments into empty strings or an empty dictionary, so their properties
 * start non-null. A new Alarm starts Active with a fresh GUID and local timestamps.
 */
using System;
using System.Collections.Generic;
using BRAVANIA.Core.Enums;

namespace BRAVANIA.Core.Models;

public sealed class AlarmSource
{
    public AlarmSource(string? pluginId, string? sourceType, string? sourceKey)
    {
        PluginId = pluginId ?? string.Empty;
        SourceType = sourceType ?? string.Empty;
        SourceKey = sourceKey ?? string.Empty;
    }

    public string PluginId { get; set; }
    public string SourceType { get; set; }
    public string SourceKey { get; set; }
}

public sealed class AlarmMessage
{
    public AlarmMessage(string? key, string? defaultText, IReadOnlyDictionary<string, object?>? args = null)
    {
        Key = key ?? string.Empty;
        DefaultText = defaultText ?? string.Empty;
        Args = args ?? new Dictionary<string, object?>();
    }

    public string Key { get; set; }
    public string DefaultText { get; set; }
    public IReadOnlyDictionary<string, object?> Args { get; set; }
}

public class Alarm
{
    /// <summary>
    /// Id is a new GUID per instance and is separate from the AlarmId code string.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public string AlarmId { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public AlarmLevel Level { get; set; } = AlarmLevel.Warning;
    public AlarmState State { get; set; } = AlarmState.Active;
    /// <summary>
    /// Both timestamps take local time, not UTC, at construction unless a caller overwrites them.
    /// </summary>
    public DateTime OccurredTime { get; set; } = DateTime.Now;
    public DateTime UpdatedTime { get; set; } = DateTime.Now;
    public DateTime? ClearedTime { get; set; }
    public AlarmMessage? MessageInfo { get; set; }
    public AlarmSource? SourceInfo { get; set; }
    public Dictionary<string, object?>? Payload { get; set; }
    /// <summary>
    /// An alarm counts as cleared if either the Cleared flag is set or ClearedTime has a value,
    /// e.g. State Active with a ClearedTime still reads as cleared.
    /// </summary>
    public bool IsCleared => State.HasFlag(AlarmState.Cleared) || ClearedTime.HasValue;
}

public sealed class AlarmActionDecision
{
    public AlarmAction Action { get; set; } = AlarmAction.Notify;
    public string Reason { get; set; } = string.Empty;
}

public sealed class AlarmRaiseRequest
{
    public string AlarmId { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public AlarmLevel Level { get; set; } = AlarmLevel.Warning;
    public AlarmSource? Source { get; set; }
    public AlarmMessage? Message { get; set; }
    public IReadOnlyDictionary<string, object?>? Payload { get; set; }
    public DateTime? OccurredTime { get; set; }
}

public sealed class AlarmAcknowledgeRequest
{
    public string OperatorId { get; set; } = string.Empty;
    public string Comment { get; set; } = string.Empty;
    public DateTime? Time { get; set; }
}

public sealed class AlarmQuery
{
    /// <summary>
    /// MinLevel is nullable, while the string filters default to empty.
    /// </summary>
    public AlarmLevel? MinLevel { get; set; }
    public string PluginId { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    /// <summary>
    /// A new query defaults to ActiveOnly true, Skip 0 and Take 500.
    /// </summary>
    public bool ActiveOnly { get; set; } = true;
    public string TextContains { get; set; } = string.Empty;
    public int Skip { get; set; }
    public int Take { get; set; } = 500;
}
