/*
 * Turns a component's configured hardware slots into runtime binding lists, and fills in slots
 * from templates. ResolveBindings passes each slot to AddRuntimeBinding. That method trims the
 * bound value and keeps Tcp values as names. Every other value must parse as a non-negative
 * integer and goes into the list for its kind, with duplicates dropped. EnsureTemplateSlots
 * changes the component's slot list in place, appending a Clone of each template whose key is
 * missing. CountBindings counts every slot with a non-blank value.
 */
namespace BRAVANIA.Equipment.Config;

public sealed record ComponentHardwareBindings(
    IReadOnlyList<int> AxisNumbers,
    IReadOnlyList<int> InputPoints,
    IReadOnlyList<int> OutputPoints,
    IReadOnlyList<int> AnalogInputChannels,
    IReadOnlyList<int> AnalogOutputChannels,
    IReadOnlyList<string> TcpNames)
{
    /// <summary>
    /// One shared instance whose six lists are all empty.
    /// </summary>
    public static ComponentHardwareBindings Empty { get; } = new(
        [], [], [], [], [], []);
}

public static class ComponentHardwareSlots
{
    public static ComponentHardwareBindings ResolveBindings(ComponentOptions component)
    {
        ArgumentNullException.ThrowIfNull(component);
        var axes = new List<int>();
        var inputs = new List<int>();
        var outputs = new List<int>();
        var analogInputs = new List<int>();
        var analogOutputs = new List<int>();
        var tcpNames = new List<string>();
        foreach (var slot in component.HardwareSlots)
        {
            AddRuntimeBinding(slot, axes, inputs, outputs, analogInputs, analogOutputs, tcpNames);
        }

        return new ComponentHardwareBindings(axes, inputs, outputs, analogInputs, analogOutputs, tcpNames);
    }

    public static int CountBindings(ComponentOptions component)
    {
        ArgumentNullException.ThrowIfNull(component);
        // Counts raw non-blank values, so it can exceed what ResolveBindings yields. For example,
        // "abc" or "-1" on an Axis slot is counted here but never resolved.
        return component.HardwareSlots.Count(slot => !string.IsNullOrWhiteSpace(slot.BoundValue));
    }

    public static bool EnsureTemplateSlots(
        ComponentOptions component,
        IEnumerable<HardwareSlotOptions> templates)
    {
        ArgumentNullException.ThrowIfNull(component);
        ArgumentNullException.ThrowIfNull(templates);
        var changed = false;
        // Keys are seeded ignoring case, and blank keys are left out. Because Add returns false on
        // a repeat, a template is skipped when its key matches an existing slot (for example
        // "Axis1" against "AXIS1") or an earlier template in the same sequence.
        var existingKeys = new HashSet<string>(
            component.HardwareSlots.Where(slot => !string.IsNullOrWhiteSpace(slot.Key)).Select(slot => slot.Key),
            StringComparer.OrdinalIgnoreCase);
        foreach (var template in templates)
        {
            if (template is null || string.IsNullOrWhiteSpace(template.Key) || !existingKeys.Add(template.Key))
            {
                continue;
            }

            // Returns true only if at least one clone was appended.
            component.HardwareSlots.Add(Clone(template));
            changed = true;
        }

        return changed;
    }

    public static HardwareSlotOptions Clone(HardwareSlotOptions source)
    {
        ArgumentNullException.ThrowIfNull(source);
        // Every copy gets a fresh Guid, so it never shares its template's Id. BoundValue is copied
        // too, so a template with a preset value yields an already bound slot.
        return new HardwareSlotOptions
        {
            Id = Guid.NewGuid(),
            Key = source.Key,
            Name = source.Name,
            Kind = source.Kind,
            Required = source.Required,
            BoundValue = source.BoundValue,
        };
    }

    private static void AddRuntimeBinding(
        HardwareSlotOptions slot,
        ICollection<int> axes,
        ICollection<int> inputs,
        ICollection<int> outputs,
        ICollection<int> analogInputs,
        ICollection<int> analogOutputs,
        ICollection<string> tcpNames)
    {
        // Trimming lets " 3 " parse as 3, and a whitespace-only value counts as unbound.
        var boundValue = slot.BoundValue?.Trim();
        if (string.IsNullOrWhiteSpace(boundValue))
        {
            return;
        }

        if (slot.Kind == HardwareSlotKind.Tcp)
        {
            // Names are compared ignoring case and the first spelling wins, so "Cam" followed by
            // "CAM" leaves just "Cam".
            AddUnique(tcpNames, boundValue, StringComparer.OrdinalIgnoreCase);
            return;
        }

        // NumberStyles.Integer allows surrounding whitespace and a sign. "-1" parses but is
        // rejected by the port check, and "1.5" fails. Invariant culture keeps parsing the same on
        // every machine.
        if (!int.TryParse(
            boundValue,
            System.Globalization.NumberStyles.Integer,
            System.Globalization.CultureInfo.InvariantCulture,
            out var port) || port < 0)
        {
            return;
        }

        // Any kind without a case here adds nothing.
        switch (slot.Kind)
        {
            case HardwareSlotKind.Axis:
                AddUnique(axes, port);
                break;
            case HardwareSlotKind.Di:
                AddUnique(inputs, port);
                break;
            case HardwareSlotKind.Do:
                AddUnique(outputs, port);
                break;
            case HardwareSlotKind.Ai:
                AddUnique(analogInputs, port);
                break;
            case HardwareSlotKind.Ao:
                AddUnique(analogOutputs, port);
                break;
        }
    }

    private static void AddUnique<T>(ICollection<T> values, T value)
    {
        // A linear search keeps first-appearance order with no extra set.
        if (!values.Contains(value))
        {
            values.Add(value);
        }
    }

    private static void AddUnique(ICollection<string> values, string value, StringComparer comparer)
    {
        // This is LINQ Contains with the given comparer, so the match ignores case.
        if (!values.Contains(value, comparer))
        {
            values.Add(value);
        }
    }
}
