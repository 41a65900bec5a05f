/*
 * Finds and rewrites resource references inside the parameter values of flow nodes. Scan walks
 * each value recursively through typed ResourceValue and ResourceRef values, Newtonsoft JSON
 * tokens, strings holding JSON text, dictionaries, enumerables, and public readable properties
 * reached by reflection. It records each non-empty reference with a path-like location.
 * FindMissingExternalReferences filters those results against a catalog and groups them by
 * resource. RebindResourceReferences walks the same shapes through RebindValue, swaps references
 * found in a replacement map, and writes changed values back into their containers. A
 * reference-equality visited set, created per parameter, stops cycles and repeated visits.
 */
using System.Collections;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BRAVANIA.Core.Resources;
using BRAVANIA.Flow.Abstractions.Values;
using BRAVANIA.Flow.Models;

namespace BRAVANIA.Flow.Services;

public sealed class FlowResourceReferenceScanner
{
    /// <summary>
    /// Strings longer than this many characters are never parsed as JSON, for both scanning and
    /// rebinding.
    /// </summary>
    private const int MaxJsonStringLength = 1048576;

    /// <summary>
    /// Skips empty and variable-kind references and those the catalog has, then folds repeated
    /// references into one item that lists every location. Example: the same resource in two nodes
    /// yields one item with two locations. Items are ordered by kind, then by id.
    /// </summary>
    public IReadOnlyList<FlowResourceReferenceScanItem> FindMissingExternalReferences(
        FlowDefinition flow,
        IResourceCatalog catalog)
    {
        if (flow == null) throw new ArgumentNullException(nameof(flow));
        if (catalog == null) throw new ArgumentNullException(nameof(catalog));

        var grouped = new Dictionary<ResourceRef, FlowResourceReferenceScanItem>();
        foreach (var reference in Scan(flow))
        {
            if (reference.Resource.IsEmpty || reference.Resource.Kind == ResourceKind.Variable ||
                catalog.Exists(reference.Resource))
            {
                continue;
            }

            if (grouped.TryGetValue(reference.Resource, out var existing))
                existing.Locations.Add(reference.Location);
            else
                grouped.Add(reference.Resource, new FlowResourceReferenceScanItem(
                    reference.Resource,
                    new List<string> { reference.Location }));
        }

        return grouped.Values
            .OrderBy(item => item.Resource.Kind)
            .ThenBy(item => item.Resource.Id)
            .ToList();
    }

    public IReadOnlyList<FlowResourceReference> Scan(FlowDefinition flow)
    {
        if (flow == null) throw new ArgumentNullException(nameof(flow));

        var results = new List<FlowResourceReference>();
        // Null nodes and null parameter values are skipped.
        foreach (var node in flow.Nodes.Where(node => node != null))
        {
            foreach (var pair in node.Parameters.Where(pair => pair.Value != null))
            {
                // Each parameter gets a new visited set, so an object shared by two parameters is
                // reported under both locations.
                var visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
                // Locations start with the node id in "N" format (32 hex digits without hyphens),
                // for example "Nodes[<id>].Parameters.Timeout", and extend with ".Name" and
                // "[index]" as the walk descends.
                ScanValue(pair.Value, $"Nodes[{node.Id:N}].Parameters.{pair.Key}", results, visited);
            }
        }
        return results;
    }

    public int RebindResourceReferences(
        FlowDefinition flow,
        IReadOnlyDictionary<ResourceRef, ResourceRef> replacements)
    {
        if (flow == null) throw new ArgumentNullException(nameof(flow));
        if (replacements == null) throw new ArgumentNullException(nameof(replacements));
        // An empty map returns 0 without walking any node.
        if (replacements.Count == 0) return 0;

        var count = 0;
        foreach (var node in flow.Nodes.Where(node => node != null))
        {
            // The keys are copied first, so the loop does not run over the live key collection it
            // assigns into.
            foreach (var key in node.Parameters.Keys.ToArray())
            {
                var visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
                if (RebindValue(node.Parameters[key], replacements, visited, out var rebound))
                {
                    node.Parameters[key] = rebound;
                    // The count is the number of changed parameters, not of references: a
                    // parameter holding three replaced references adds 1.
                    count++;
                }
            }
        }
        return count;
    }

    private static void ScanValue(
        object? value,
        string location,
        List<FlowResourceReference> results,
        HashSet<object> visited)
    {
        // FlowVariable values are neither reported nor descended into.
        if (value == null || value is FlowVariable) return;

        switch (value)
        {
            case ResourceValue resourceValue:
                AddResource(resourceValue.Ref, location, results);
                return;
            case ResourceRef resource:
                AddResource(resource, location, results);
                return;
            case JObject jObject:
                ScanJObject(jObject, location, results, visited);
                return;
            case JArray jArray:
                ScanJArray(jArray, location, results, visited);
                return;
            case JValue jValue:
                // Non-string JSON values arrive here as null, which LooksLikeJson rejects.
                ScanJsonString(jValue.Value as string, location, results);
                return;
            case string text:
                ScanJsonString(text, location, results);
                return;
        }

        // Only non-terminal objects enter the visited set, so primitive-like values are never
        // tracked and are simply not walked.
        var type = value.GetType();
        if (IsTerminal(type) || !visited.Add(value)) return;

        // The dictionary check must come before the enumerable check because dictionaries are
        // enumerable too; this way locations use "[key]" instead of a position.
        if (value is IDictionary dictionary) { ScanDictionary(dictionary, location, results, visited); return; }
        if (value is IEnumerable enumerable) { ScanEnumerable(enumerable, location, results, visited); return; }

        ScanObjectProperties(value, location, results, visited);
    }

    private static void ScanJObject(
        JObject obj,
        string location,
        List<FlowResourceReference> results,
        HashSet<object> visited)
    {
        // A resource object is reported, and its properties are still walked, so references nested
        // inside it are also found.
        if (!visited.Add(obj)) return;

        if (TryReadResource(obj, out var resource)) AddResource(resource, location, results);
        foreach (var property in obj.Properties())
            ScanValue(property.Value, location + "." + property.Name, results, visited);
    }

    private static void ScanJArray(
        JArray array,
        string location,
        List<FlowResourceReference> results,
        HashSet<object> visited)
    {
        if (!visited.Add(array)) return;
        for (var index = 0; index < array.Count; index++)
            ScanValue(array[index], $"{location}[{index}]", results, visited);
    }

    private static void ScanDictionary(
        IDictionary dictionary,
        string location,
        List<FlowResourceReference> results,
        HashSet<object> visited)
    {
        // No visited check here, because ScanValue already added the dictionary before dispatching
        // to it.
        foreach (DictionaryEntry entry in dictionary)
            ScanValue(entry.Value, $"{location}[{entry.Key}]", results, visited);
    }

    private static void ScanEnumerable(
        IEnumerable enumerable,
        string location,
        List<FlowResourceReference> results,
        HashSet<object> visited)
    {
        var index = 0;
        foreach (var item in enumerable)
            ScanValue(item, $"{location}[{index++}]", results, visited);
    }

    private static void ScanObjectProperties(
        object value,
        string location,
        List<FlowResourceReference> results,
        HashSet<object> visited)
    {
        foreach (var property in value.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
            // Indexers are skipped because GetValue would need index arguments, and write-only
            // properties are skipped because they cannot be read.
            if (!property.CanRead || property.GetIndexParameters().Length != 0) continue;
            ScanValue(property.GetValue(value), location + "." + property.Name, results, visited);
        }
    }

    private static void ScanJsonString(string? text, string location, List<FlowResourceReference> results)
    {
        // Text that starts with '{' or '[' but fails to parse is ignored. The parsed tokens are
        // new objects, so they get their own visited set.
        if (!LooksLikeJson(text)) return;

        try
        {
            ScanValue(JToken.Parse(text!), location, results,
                new HashSet<object>(ReferenceEqualityComparer.Instance));
        }
        catch
        {
        }
    }

    private static bool RebindValue(
        object? value,
        IReadOnlyDictionary<ResourceRef, ResourceRef> replacements,
        HashSet<object> visited,
        out object? rebound)
    {
        // rebound starts as the input, so any false return leaves the caller's value as it was.
        rebound = value;
        if (value == null || value is FlowVariable) return false;

        switch (value)
        {
            // A ResourceValue is changed in place and returned as the same instance. A matched
            // ResourceRef is returned as a new value that the caller must store back.
            case ResourceValue resourceValue
                when TryGetReplacement(resourceValue.Ref, replacements, out var resourceValueReplacement):
                resourceValue.Ref = resourceValueReplacement;
                rebound = resourceValue;
                return true;
            // A ResourceValue without a replacement stops the walk; its other members are not
            // visited.
            case ResourceValue:
                return false;
            case ResourceRef resource
                when TryGetReplacement(resource, replacements, out var resourceReplacement):
                rebound = resourceReplacement;
                return true;
            case ResourceRef:
                return false;
            case JObject jObject:
                return RebindJObject(jObject, replacements, visited);
            case JArray jArray:
                return RebindJArray(jArray, replacements, visited);
            // A JSON string value holding embedded JSON is rewritten in place, as Scan reads it.
            case JValue jValue when RebindJsonString(jValue.Value as string, replacements, out var json):
                jValue.Value = json;
                return true;
            case string text:
                // A string holding JSON comes back as new compact text, which the containing
                // dictionary, list or property then stores.
                return RebindJsonString(text, replacements, out rebound);
        }

        var type = value.GetType();
        if (IsTerminal(type) || !visited.Add(value)) return false;

        if (value is IDictionary dictionary) return RebindDictionary(dictionary, replacements, visited);
        // IList is checked before IEnumerable so elements can be written back by index; other
        // enumerables can only change in place.
        if (value is IList list) return RebindList(list, replacements, visited);
        if (value is IEnumerable enumerable) return RebindEnumerableObjects(enumerable, replacements, visited);
        return RebindObjectProperties(value, replacements, visited);
    }

    private static bool RebindJObject(
        JObject obj,
        IReadOnlyDictionary<ResourceRef, ResourceRef> replacements,
        HashSet<object> visited)
    {
        if (!visited.Add(obj)) return false;

        var changed = false;
        if (TryReadResource(obj, out var resource) && TryGetReplacement(resource, replacements, out var replacement))
        {
            // The JSON resource object is updated in place: kind is written as the enum name and
            // id as the Guid, while the "$kind" marker is kept.
            obj["kind"] = replacement.Kind.ToString();
            obj["id"] = replacement.Id;
            changed = true;
        }

        // The properties are copied first because assigning property.Value swaps tokens in the
        // object being enumerated.
        foreach (var property in obj.Properties().ToArray())
        {
            if (!RebindJToken(property.Value, replacements, visited, out var rebound)) continue;
            property.Value = rebound;
            changed = true;
        }
        return changed;
    }

    private static bool RebindJArray(
        JArray array,
        IReadOnlyDictionary<ResourceRef, ResourceRef> replacements,
        HashSet<object> visited)
    {
        if (!visited.Add(array)) return false;

        var changed = false;
        for (var index = 0; index < array.Count; index++)
        {
            if (!RebindJToken(array[index], replacements, visited, out var rebound)) continue;
            array[index] = rebound;
            changed = true;
        }
        return changed;
    }

    private static bool RebindJToken(
        JToken token,
        IReadOnlyDictionary<ResourceRef, ResourceRef> replacements,
        HashSet<object> visited,
        out JToken rebound)
    {
        rebound = token;
        // Only a JToken can be stored back into a JSON container, so any other result counts as no
        // change.
        if (!RebindValue(token, replacements, visited, out var result) || !(result is JToken jToken))
            return false;
        rebound = jToken;
        return true;
    }

    private static bool RebindDictionary(
        IDictionary dictionary,
        IReadOnlyDictionary<ResourceRef, ResourceRef> replacements,
        HashSet<object> visited)
    {
        var changed = false;
        // The keys are copied first so the dictionary can be written to inside the loop.
        foreach (var key in dictionary.Keys.Cast<object>().ToArray())
        {
            if (!RebindValue(dictionary[key], replacements, visited, out var rebound)) continue;
            dictionary[key] = rebound;
            changed = true;
        }
        return changed;
    }

    private static bool RebindList(
        IList list,
        IReadOnlyDictionary<ResourceRef, ResourceRef> replacements,
        HashSet<object> visited)
    {
        var changed = false;
        for (var index = 0; index < list.Count; index++)
        {
            if (!RebindValue(list[index], replacements, visited, out var rebound)) continue;
            list[index] = rebound;
            changed = true;
        }
        return changed;
    }

    private static bool RebindEnumerableObjects(
        IEnumerable enumerable,
        IReadOnlyDictionary<ResourceRef, ResourceRef> replacements,
        HashSet<object> visited)
    {
        var changed = false;
        foreach (var item in enumerable)
        {
            // Elements cannot be replaced here, so only changes made in place, where the same
            // reference comes back, count. A replacement that produces a new value, such as a
            // ResourceRef, is dropped.
            if (item != null && RebindValue(item, replacements, visited, out var rebound) && ReferenceEquals(item, rebound))
                changed = true;
        }
        return changed;
    }

    private static bool RebindObjectProperties(
        object value,
        IReadOnlyDictionary<ResourceRef, ResourceRef> replacements,
        HashSet<object> visited)
    {
        var changed = false;
        foreach (var property in value.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
            if (!property.CanRead || property.GetIndexParameters().Length != 0) continue;
            // The current value is read through reflection and rebound recursively; visited guards
            // against cycles between objects.
            var current = property.GetValue(value);
            if (!RebindValue(current, replacements, visited, out var rebound)) continue;
            // Read-only properties count as changed only when the change happened in place inside
            // the current object; a new value they cannot take is left out.
            if (!ReferenceEquals(current, rebound))
            {
                if (!property.CanWrite) continue;
                property.SetValue(value, rebound);
            }
            changed = true;
        }
        return changed;
    }

    private static bool RebindJsonString(
        string? text,
        IReadOnlyDictionary<ResourceRef, ResourceRef> replacements,
        out object? rebound)
    {
        rebound = text;
        if (!LooksLikeJson(text)) return false;

        try
        {
            // The parsed text is rewritten and serialized only when something changed, using
            // Formatting.None, so the original whitespace is lost. Example: "{ \"a\": 1 }" becomes
            // {"a":1}.
            if (!RebindValue(JToken.Parse(text!), replacements,
                    new HashSet<object>(ReferenceEqualityComparer.Instance), out var parsed))
                return false;
            if (!(parsed is JToken token)) return false;

            rebound = token.ToString(Formatting.None);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private static bool TryReadResource(JObject obj, out ResourceRef resource)
    {
        resource = default(ResourceRef);
        // An object counts as a resource only when "$kind" is "Resource" (any case) and "kind"
        // parses as a ResourceKind (case-insensitively). A missing id becomes Guid.Empty.
        if (!string.Equals((string?)obj["$kind"], "Resource", StringComparison.OrdinalIgnoreCase))
            return false;
        if (!Enum.TryParse<ResourceKind>((string?)obj["kind"], true, out var kind))
            return false;
        resource = new ResourceRef(kind, (Guid?)obj["id"] ?? Guid.Empty);
        return true;
    }

    private static bool TryGetReplacement(
        ResourceRef resource,
        IReadOnlyDictionary<ResourceRef, ResourceRef> replacements,
        out ResourceRef replacement)
    {
        replacement = default(ResourceRef);
        // Only non-empty, non-variable references are replaced, and a map entry whose target is
        // empty is treated as no replacement.
        return !resource.IsEmpty && resource.Kind != ResourceKind.Variable &&
               replacements.TryGetValue(resource, out replacement) && !replacement.IsEmpty;
    }

    private static void AddResource(ResourceRef resource, string location,
        List<FlowResourceReference> results)
    {
        if (!resource.IsEmpty)
            results.Add(new FlowResourceReference(resource, location));
    }

    private static bool LooksLikeJson(string? text)
    {
        // After the length limit, the first non-whitespace character decides: "  [1,2]" is true
        // and "abc" is false.
        if (string.IsNullOrWhiteSpace(text) || text!.Length > MaxJsonStringLength) return false;
        var trimmed = text.TrimStart();
        return trimmed.StartsWith('{') || trimmed.StartsWith('[');
    }

    private static bool IsTerminal(Type type)
    {
        // These types hold no references, so the walk stops at them. Strings are handled earlier
        // by their own case.
        return type.IsPrimitive || type.IsEnum || type == typeof(decimal) ||
               type == typeof(DateTime) || type == typeof(DateTimeOffset) ||
               type == typeof(TimeSpan) || type == typeof(Guid);
    }
}
