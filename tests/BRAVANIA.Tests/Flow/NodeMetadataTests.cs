/*
 * Checks NodeMetadataCatalog, safety policy inference, and what FlowNodeBase gives a node.
 * DelayNode is a real flow node with parameter and settings attributes. Scanning the test assembly
 * must find it and describe it both by node type and by CLR type. The same node then exercises the
 * base class's default ports, its Simulate helper and WaitUntilAsync.
 */
using BRAVANIA.Flow.Abstractions;
using BRAVANIA.Flow.Abstractions.Metadata;
using BRAVANIA.Flow.Metadata;
using BRAVANIA.Flow.Models;

namespace BRAVANIA.Tests.Flow;

[FlowNode("Delay", "Flow Control", "Delay")]
[FlowNodeSettings("DelayEditor")]
public sealed class DelayNode : FlowNodeBase
{
    /// <summary>
    /// The label and order are read back as the parameter's display data. ParamRange gives the 0 to
    /// 10000 bounds that the metadata test checks.
    /// </summary>
    [Param(Label = "Time", Order = 2)]
    [ParamRange(0, 10000)]
    public int Ms { get; set; }

    public override string NodeType => "Delay";

    public override string Group => "Flow Control";

    /// <summary>
    /// Simulates work for Ms milliseconds. At 5 ms it succeeds on port Out. With a cancelled token
    /// it fails with the message "Simulate cancelled".
    /// </summary>
    public override Task<FlowNodeResult> ExecuteAsync(IFlowContext context, CancellationToken ct = default)
        => Simulate("x", Ms, ct);

    /// <summary>
    /// Lets the test call WaitUntilAsync directly and time it.
    /// </summary>
    public static Task<bool> Wait(Func<bool> condition, int timeoutMs, int pollMs) => WaitUntilAsync(condition, timeoutMs, pollMs);
}

public class NodeMetadataTests
{
    private sealed class Provider(string name) : IParamOptionsProvider
    {
        public string Name => name;

        public IReadOnlyList<ParamOptionInfo> Provide(ParamOptionsQuery query) => [];
    }

    [Fact]
    public void FlowNodeClassIsDescribedWithItsParams()
    {
        var catalog = new NodeMetadataCatalog();
        catalog.ScanAssemblies([typeof(DelayNode).Assembly]);

        var d = catalog.GetByNodeType("Delay")!;
        Assert.Equal(FlowNodeSafetyPolicy.None, d.SafetyPolicy);
        Assert.Equal("DelayEditor", d.Settings!.EditorKey);
        var ms = Assert.Single(d.Parameters);
        Assert.Equal(("Ms", "Time", 2, 0d, 10000d), (ms.Name, ms.DisplayLabel, ms.Order, ms.Range!.Min, ms.Range.Max));
        Assert.Same(d, catalog.GetByClrType(typeof(DelayNode)));
        // Node types are looked up case-sensitively: "Delay" is found, "delay" is not.
        Assert.Null(catalog.GetByNodeType("delay"));

        // Provider names, unlike node types, are matched without regard to case.
        var registry = new ParamOptionsProviderRegistry([new Provider("Axes")]);
        Assert.Equal("Axes", registry.Resolve("axes")!.Name);
        Assert.Null(registry.Resolve("Ports"));
    }

    [Fact]
    public void SafetyPolicyIsInferredFromGroupAndType()
    {
        // Motion Control nodes require a safety policy. IO nodes and the custom OpenValve node get
        // Optional. Variable, data processing and log nodes need none, even with an empty group.
        Assert.Equal(FlowNodeSafetyPolicy.Required, FlowNodeSafetyPolicyInference.Infer("MoveAbs", "Motion Control"));
        Assert.Equal(FlowNodeSafetyPolicy.Optional, FlowNodeSafetyPolicyInference.Infer("ReadDI", "IO"));
        Assert.Equal(FlowNodeSafetyPolicy.Optional, FlowNodeSafetyPolicyInference.Infer("OpenValve", "Custom"));
        Assert.Equal(FlowNodeSafetyPolicy.None, FlowNodeSafetyPolicyInference.Infer("SetVariable", "Variable"));
        Assert.Equal(FlowNodeSafetyPolicy.None, FlowNodeSafetyPolicyInference.Infer("Filter", "Data Processing"));
        Assert.Equal(FlowNodeSafetyPolicy.None, FlowNodeSafetyPolicyInference.Infer("Log", ""));
    }

    [Fact]
    public async Task NodeBaseGivesPortsSimulationAndWaiting()
    {
        var node = new DelayNode { Ms = 5 };
        Assert.Equal(["In"], node.InputPorts.Select(p => p.Name));
        Assert.Equal(["Out", "Fail"], node.OutputPorts.Select(p => p.Name));

        // A null context is enough, because this path succeeds without reading it.
        var ok = await node.ExecuteAsync(null!);
        Assert.True(ok.Success);
        Assert.Equal("Out", ok.NextPortName);

        node.Ms = 5000;
        var cancelled = await node.ExecuteAsync(null!, new CancellationToken(true));
        Assert.False(cancelled.Success);
        Assert.Equal("Simulate cancelled", cancelled.ErrorMessage);

        var watch = System.Diagnostics.Stopwatch.StartNew();
        // A condition that never becomes true gives false after the 200 ms timeout. The range
        // leaves room for scheduling delays.
        Assert.False(await DelayNode.Wait(() => false, 200, 50));
        Assert.InRange(watch.ElapsedMilliseconds, 190, 2000);
        // A new DelayNode with Ms at 0 validates, so 0 lies inside the declared range.
        Assert.True(new DelayNode().Validate().IsValid);
    }
}
