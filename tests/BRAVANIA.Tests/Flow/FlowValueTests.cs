/*
 * Checks ValueComparer and the flow value types that resolve against an IFlowContext. Context is a
 * small in-memory IFlowContext: variables live in a dictionary, and a ResourceRef becomes a
 * variable name through the Names map. Each value type can therefore be traced from reference to
 * name to stored value, with no other service involved.
 */
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Core.Resources;
using BRAVANIA.Flow.Abstractions;
using BRAVANIA.Flow.Abstractions.Values;
using BRAVANIA.Flow.Models;
using BRAVANIA.Variable.Abstractions;
using BRAVANIA.Variable.Models;

namespace BRAVANIA.Tests.Flow;

public class FlowValueTests
{
    /// <summary>A caller's flow context: variables by name, references named through a map.</summary>
    private sealed class Context : IFlowContext
    {
        /// <summary>
        /// Maps references to variable names. A reference missing from the map gives a null name,
        /// so reading through it gives null.
        /// </summary>
        public Dictionary<ResourceRef, string> Names { get; } = [];
        public Guid FlowId { get; } = Guid.NewGuid();
        public IDictionary<string, object> Variables { get; } = new Dictionary<string, object>();
        public IVariableService VariableService => null!;
        public ILogService Logger { get; } = new TestLog();
        public FlowProject Project { get; } = new();
        public string CurrentFlowName => "Main";
        public Stack<string> ExecutionStack { get; } = new();
        public T? GetVariable<T>(string name) => (T?)GetVariable(name);
        public object? GetVariable(string name) => Variables.TryGetValue(name, out var v) ? v : null;
        public string? ResolveVariableName(ResourceRef reference) => Names.GetValueOrDefault(reference);
        public object? GetVariable(ResourceRef reference) => ResolveVariableName(reference) is { } n ? GetVariable(n) : null;
        public T? GetVariable<T>(ResourceRef reference) => (T?)GetVariable(reference);
        public void SetVariable<T>(string name, T value) => Variables[name] = value!;
        public void SetVariable(string name, object value) => Variables[name] = value;
        public void SetVariable(ResourceRef reference, object value) => SetVariable(ResolveVariableName(reference)!, value);
        public T? GetService<T>() where T : class => null;
        public void ReportProgress(double progress, long elapsedMs = 0, long totalMs = 0, string? message = null) { }
    }

    [Fact]
    public void ComparisonsFollowTheType()
    {
        // Double equality uses a tolerance: a difference of 0.00005 matches, while 0.001 does not.
        // With VarType.Int, the string "5" is converted before it is compared with 3.
        Assert.True(ValueComparer.Compare(1.00005, 1.0, "==", VarType.Double).IsMatched);
        Assert.False(ValueComparer.Compare(1.001, 1.0, "==", VarType.Double).IsMatched);
        Assert.True(ValueComparer.Compare("5", 3, ">", VarType.Int).IsMatched);
        var boolOrder = ValueComparer.Compare(true, "true", ">", VarType.Bool);
        // An ordering comparison on booleans is a failed comparison carrying this error message,
        // not a false match. Equality on booleans works, with the string "true" converted.
        Assert.Equal((false, "布尔变量仅支持 = 和 != 比较"), (boolOrder.IsSuccess, boolOrder.ErrorMessage));
        Assert.True(ValueComparer.Compare(true, "true", "==", VarType.Bool).IsMatched);
        // Two nulls are equal, but a null never satisfies an ordering comparison.
        Assert.True(ValueComparer.Compare(null, null, "==", VarType.String).IsMatched);
        Assert.False(ValueComparer.Compare(null, 1, "<", VarType.Int).IsMatched);
    }

    [Fact]
    public void ValuesResolveThroughTheCallersContext()
    {
        var ctx = new Context();
        // A string literal resolved as Int becomes the number 5.
        Assert.Equal(5, LiteralValue.OfString("5").Resolve(ctx, VarType.Int));

        var node = Guid.NewGuid();
        // A node's output is read from the variable named __port/<node id>/Out. Resolved with a
        // type, it is converted to 42.0. Resolved without one, the stored string comes back.
        ctx.Variables[$"__port/{node}/Out"] = "42";
        Assert.Equal(42.0, new NodeOutRef { NodeId = node }.Resolve(ctx, VarType.Double));
        Assert.Equal("42", new NodeOutRef { NodeId = node }.Resolve(ctx));

        // Setting Source to Flow turns a Variable reference into a FlowVariable one, as the next
        // line checks.
        var local = new VarRef { Ref = new ResourceRef(ResourceKind.Variable, Guid.NewGuid()), VarType = VarType.Int, Source = VarRefSource.Flow };
        Assert.Equal(ResourceKind.FlowVariable, local.Ref.Kind);
        ctx.Names[local.Ref] = "Count";
        ctx.Variables["Count"] = "7";
        Assert.Equal(7, local.Resolve(ctx));
        Assert.Equal("Count", local.ResolveName(ctx));
        // SetVariable with a suffix writes to the resolved name plus the suffix, so Count and _max
        // give Count_max.
        ctx.SetVariable(local, "_max", 9);
        Assert.Equal(9, ctx.Variables["Count_max"]);

        // A ResourceValue over a variable reference yields the variable's stored value, while one
        // over an axis yields the reference itself.
        Assert.Equal("7", ResourceValue.Of(local.Ref).Resolve(ctx));
        var axis = new ResourceRef(ResourceKind.Axis, Guid.NewGuid());
        Assert.Equal(axis, ResourceValue.Of(axis).Resolve(ctx));
        // A VarRef whose reference has no name in the map resolves to null.
        Assert.Null(VarRef.Of(new ResourceRef(ResourceKind.Variable, Guid.NewGuid())).Resolve(ctx));
    }
}
