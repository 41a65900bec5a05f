/*
 * Configuration for safe shutdown: a master enable flag and a list of items. Each item names a
 * digital output, analog output or variable target, the value to drive it to, its order and its
 * own enable flag.
 */
using System.Collections.Generic;

namespace BRAVANIA.Process.Models;

/// <summary>安全关闭配置。</summary>
public sealed class SafeShutdownConfig
{
    public bool IsEnabled { get; set; } = true;
    public List<SafeShutdownItem> Items { get; set; } = [];
}

/// <summary>单项安全停机动作。</summary>
public sealed class SafeShutdownItem
{
    public string Name { get; set; } = string.Empty;
    public ShutdownActionType ActionType { get; set; } = ShutdownActionType.DigitalOutput;
    public string Target { get; set; } = string.Empty;   // DO channel name / Variable path
    public double SafeValue { get; set; }
    public int Order { get; set; }
    public bool IsEnabled { get; set; } = true;
}
