/*
 * Checks FlowResourceReferenceScanner, which walks a flow's node parameters for references to
 * resources such as axes, outputs and variables. Scan lists them in parameter order.
 * FindMissingExternalReferences checks them against an IResourceCatalog. RebindResourceReferences
 * swaps them through a map and returns how many it changed. References must be found whether they
 * are stored as typed values, as JSON text, or as JSON text inside a JObject, and they must
 * survive a save and load through FlowProjectStorageService.
 */
using BRAVANIA.Core.Resources;
using BRAVANIA.Flow.Abstractions.Values;
using BRAVANIA.Flow.Models;
using BRAVANIA.Flow.Services;
using Newtonsoft.Json.Linq;

namespace BRAVANIA.Tests.Flow;

public class FlowResourceReferenceTests
{
    /// <summary>
    /// Axis and Out have fixed ids so the JSON text below can embed Out's id. The other references
    /// only need to differ from each other.
    /// </summary>
    private static readonly ResourceRef Axis = new(ResourceKind.Axis, Guid.Parse("11111111-1111-1111-1111-111111111111"));
    private static readonly ResourceRef Out = new(ResourceKind.DigitalOut, Guid.Parse("22222222-2222-2222-2222-222222222222"));
    private static readonly ResourceRef Global = new(ResourceKind.Variable, Guid.NewGuid());
    private static readonly ResourceRef FlowVar = new(ResourceKind.FlowVariable, Guid.NewGuid());
    private static readonly ResourceRef Heater = new(ResourceKind.AnalogOut, Guid.NewGuid());

    /// <summary>
    /// A catalog stub that knows exactly the references passed to it and lists them by kind.
    /// </summary>
    private sealed class Catalog(params ResourceRef[] known) : IResourceCatalog
    {
        public string GetDisplayName(in ResourceRef r) => r.ToString();

        public bool Exists(in ResourceRef r) => known.Contains(r);

        public IReadOnlyList<ResourceRef> List(ResourceKind kind, ResourceScope? scope = null) => known.Where(r => r.Kind == kind).ToList();
    }

    private static FlowDefinition CreateFlow(object globalVar)
    {
        var node = new FlowNodeData { Name = "N1", NodeType = "Move" };
        node.Parameters["Axis"] = ResourceValue.Of(Axis);
        // The same kind of reference written as JSON text with a $kind marker instead of as a
        // typed value, so the scanner has to read it out of the string.
        node.Parameters["Json"] = $"{{\"$kind\":\"Resource\",\"kind\":\"DigitalOut\",\"id\":\"{Out.Id}\"}}";
        // The variable parameter is passed in so that one test can put a Variable reference and
        // another an AnalogOut reference in the same slot.
        node.Parameters["Var"] = globalVar;
        node.Parameters["Local"] = VarRef.Of(FlowVar);
        // A literal holds no reference, so scans of this flow return four entries.
        node.Parameters["Time"] = LiteralValue.OfInt(5);
        return new FlowDefinition { Name = "Main", Nodes = [node] };
    }

    [Fact]
    public void ReferencesAreFoundReportedAndRebound()
    {
        var scanner = new FlowResourceReferenceScanner();
        var flow = CreateFlow(Global);

        Assert.Equal([Axis, Out, Global, FlowVar], scanner.Scan(flow).Select(r => r.Resource));
        // The catalog knows only Axis and FlowVar, yet only Out is reported. The Variable
        // reference Global is also absent from the catalog but is not counted as missing. The
        // location of Out ends with the parameter path.
        var missing = scanner.FindMissingExternalReferences(flow, new Catalog(Axis, FlowVar));
        Assert.Equal(Out, Assert.Single(missing).Resource);
        Assert.EndsWith(".Parameters.Json", Assert.Single(missing[0].Locations));

        var to3 = new ResourceRef(ResourceKind.Axis, Guid.NewGuid());
        var to4 = new ResourceRef(ResourceKind.DigitalOut, Guid.NewGuid());
        // The map has three entries but the count is 2. Axis and Out are rebound, while Global,
        // mapped to an Axis reference, is left unchanged, as the next scan shows.
        Assert.Equal(2, scanner.RebindResourceReferences(flow, new Dictionary<ResourceRef, ResourceRef> { [Axis] = to3, [Out] = to4, [Global] = to3 }));
        Assert.Equal([to3, to4, Global, FlowVar], scanner.Scan(flow).Select(r => r.Resource));
    }

    [Fact]
    public void ResourceInJsonTextInsideAJsonObjectIsRebound()
    {
        var scanner = new FlowResourceReferenceScanner();
        var node = new FlowNodeData { Name = "N1", NodeType = "Write" };
        // The reference is two layers deep: JSON text stored as a string property of a JObject
        // parameter.
        node.Parameters["Config"] = new JObject { ["target"] = $"{{\"$kind\":\"Resource\",\"kind\":\"DigitalOut\",\"id\":\"{Out.Id}\"}}" };
        var flow = new FlowDefinition { Name = "Main", Nodes = [node] };
        var to4 = new ResourceRef(ResourceKind.DigitalOut, Guid.NewGuid());

        Assert.Equal([Out], scanner.Scan(flow).Select(r => r.Resource));
        Assert.Equal(1, scanner.RebindResourceReferences(flow, new Dictionary<ResourceRef, ResourceRef> { [Out] = to4 }));
        Assert.Equal([to4], scanner.Scan(flow).Select(r => r.Resource));
    }

    [Fact]
    public void ReferencesSurviveASaveAndLoad()
    {
        using var temp = new TempDir();
        var storage = FlowProjectStorageTests.CreateStorage(temp.Path, new TestLog());
        var scanner = new FlowResourceReferenceScanner();
        var flow = CreateFlow(Heater);
        var project = new FlowProject { Name = "Refs", Stations = [new FlowStation { Name = "ST1", Flows = [flow] }] };
        // The references are taken before saving so the loaded flow can be compared against the
        // same references in the same order.
        var before = scanner.Scan(flow);

        Assert.True(storage.SaveProject(project));
        var loaded = storage.LoadProject(project.Path)!.Stations[0].Flows[0];

        Assert.Equal(before, scanner.Scan(loaded));
        // Out and Heater are both missing from the catalog and both are reported, in parameter
        // order.
        Assert.Equal([Out, Heater], scanner.FindMissingExternalReferences(loaded, new Catalog(Axis, FlowVar)).Select(m => m.Resource));
        var to3 = new ResourceRef(ResourceKind.Axis, Guid.NewGuid());
        var to5 = new ResourceRef(ResourceKind.AnalogOut, Guid.NewGuid());
        // Only the two mapped references change. Out is not in the map and stays as it was.
        Assert.Equal(2, scanner.RebindResourceReferences(loaded, new Dictionary<ResourceRef, ResourceRef> { [Axis] = to3, [Heater] = to5 }));
        Assert.Equal([to3, Out, to5, FlowVar], scanner.Scan(loaded).Select(r => r.Resource));
    }
}
