/*
 * Exercises the variable store through scaled raw and engineering writes, deadband and change
 * detection, and the verdicts for read-only, missing and unconvertible values. It also covers
 * queued notifications, prefix ownership, run scopes, re-registration, prefix removal and rename.
 * The last checks cover the scale formula evaluator, type selection, path normalization and value
 * conversion. Notifications are held until PumpEdges or FlushConflated is called, so Set and
 * SetRaw alone deliver nothing to subscribers.
 */
using BRAVANIA.Variable.Evaluation;
using BRAVANIA.Variable.Models;
using BRAVANIA.Variable.Runtime;
using BRAVANIA.Variable.Services;
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Tests.Variable;

public class VariableStoreTests
{
    private static readonly WriteOrigin Origin = new("test");

    [Fact]
    public void StoreScalesWritesPublishesAndScopes()
    {
        var store = new VariableStore();
        var sent = new List<object>();
        // ScaleForward turns raw values into engineering units, and ScaleInverse turns engineering
        // values back for the binding's Setter, which collects what is sent out.
        store.Register(
            new VariableDefinition { Path = "Line1/Temp", Type = VarType.Double, ScaleForward = "raw*0.1", ScaleInverse = "eng*10", Deadband = 0.5 },
            new VariableBinding { Setter = sent.Add });
        var edges = new List<VariableEdge>();
        var batches = new List<VariableBatch>();
        using var edgeSub = store.SubscribeEdges("Line1/", edges.Add);
        using var batchSub = store.SubscribeConflated("Line1/", batches.Add);

        Assert.Equal(WriteVerdict.Applied, store.SetRaw("Line1/Temp", 1000, VarQuality.Good, Origin).Verdict);
        Assert.Equal(100.0, store.Get("Line1/Temp")!.Value.Value);
        // 1003 raw scales to 100.3, only 0.3 from 100.0, which is below the 0.5 deadband, so the
        // write is suppressed.
        Assert.Equal(WriteVerdict.DeadbandSuppressed, store.SetRaw("Line1/Temp", 1003, VarQuality.Good, Origin).Verdict);
        // An engineering-unit command: 120 goes out through the setter as 120*10 = 1200, and it is
        // the single value sent, since the SetRaw writes never reached the setter.
        Assert.Equal(WriteVerdict.Applied, store.Set("Line1/Temp", 120, Origin).Verdict);
        Assert.Equal(1200.0, Convert.ToDouble(Assert.Single(sent)));
        // The string "120" converts to the stored 120.0, so nothing changes.
        Assert.Equal(WriteVerdict.Unchanged, store.Set("Line1/Temp", "120", Origin).Verdict);
        Assert.Equal(120.0, store.Get("/Line1/Temp/")!.Value.Value);

        // Only the two applied writes queue an edge. The suppressed and unchanged ones add none.
        Assert.Empty(edges);
        store.PumpEdges();
        Assert.Equal([100.0, 120.0], edges.Select(e => (double)e.Value!));
        // Conflation yields one batch with a single change holding the latest value, 120.
        store.FlushConflated();
        Assert.Equal(120.0, Assert.Single(Assert.Single(batches).Changes).Value);

        // The Axis prefix makes Motion the owner of global/Axis/X/Pos, whose group path is Axis/X,
        // as ExtractGroupPath shows below.
        store.RegisterPrefix("Axis", "Motion");
        store.Register(new VariableDefinition { Path = "global/Axis/X/Pos" });
        Assert.Equal("Motion", store.GetDefinition("global/Axis/X/Pos").Owner);

        // Scoped variables live under Run/r1/ in the shared store while the scope is open. Scope
        // reads of unscoped paths fall through to the store, and disposing the scope removes its
        // variables.
        using (var scope = store.CreateScope("r1"))
        {
            scope.Seed(new VariableDefinition { Path = "Count", Type = VarType.Int }, 5);
            scope.Set("Count", 6);
            Assert.Equal(6, store.Get("Run/r1/Count")!.Value.Value);
            Assert.Equal(120.0, scope.Get("Line1/Temp")!.Value.Value);
        }
        Assert.Null(store.Get("Run/r1/Count"));
    }

    [Fact]
    public void FirstAcquisitionIsAppliedAndDeadbandHoldsAfterwards()
    {
        var store = new VariableStore();
        store.Register(new VariableDefinition { Path = "A", Type = VarType.Double });
        store.Register(new VariableDefinition { Path = "B", Type = VarType.Double, Deadband = 0.5 });
        store.Register(new VariableDefinition { Path = "C", Type = VarType.Long, Deadband = 5 });

        Assert.Equal(WriteVerdict.Applied, store.SetRaw("A", 0.0, VarQuality.Good, Origin).Verdict);
        Assert.Equal(VarQuality.Good, store.Get("A")!.Value.Quality);
        // The first acquisition counts as applied even for 0.0. Repeating the same value and
        // quality is Unchanged, while a quality change alone is Applied.
        Assert.Equal(WriteVerdict.Unchanged, store.SetRaw("A", 0.0, VarQuality.Good, Origin).Verdict);
        Assert.Equal(WriteVerdict.Applied, store.SetRaw("A", 0.0, VarQuality.Bad, Origin).Verdict);

        Assert.Equal(WriteVerdict.Applied, store.SetRaw("B", 0.2, VarQuality.Good, Origin).Verdict);
        // The deadband is measured from the last applied value: 0.6 is 0.4 from 0.2 and is
        // suppressed, while 0.8 is 0.6 away and is applied.
        Assert.Equal(WriteVerdict.DeadbandSuppressed, store.SetRaw("B", 0.6, VarQuality.Good, Origin).Verdict);
        Assert.Equal(WriteVerdict.Applied, store.SetRaw("B", 0.8, VarQuality.Good, Origin).Verdict);

        Assert.Equal(WriteVerdict.Applied, store.SetRaw("C", 100L, VarQuality.Good, Origin).Verdict);
        Assert.Equal(WriteVerdict.DeadbandSuppressed, store.SetRaw("C", 103L, VarQuality.Good, Origin).Verdict);
    }

    [Fact]
    public void ReadOnlyRefusesCommandsButTakesAcquisitionAndBadValuesAreRejected()
    {
        var store = new VariableStore();
        store.Register(new VariableDefinition { Path = "RO", Type = VarType.Int, Access = VarAccess.ReadOnly });
        store.Register(new VariableDefinition { Path = "P", Type = VarType.VisionPoint });

        // Read-only blocks commands through Set but not acquisition through SetRaw. The refused
        // command still appears in the trace at index 0.
        Assert.Equal(WriteVerdict.ReadOnly, store.Set("RO", 3, Origin).Verdict);
        Assert.Equal(WriteVerdict.Applied, store.SetRaw("RO", 3, VarQuality.Good, Origin).Verdict);
        Assert.Equal(WriteVerdict.NotFound, store.Set("Missing", 1, Origin).Verdict);
        Assert.Equal(WriteVerdict.Rejected, store.Set("P", "{bad json", Origin).Verdict);
        Assert.Equal(WriteVerdict.ReadOnly, store.GetTrace("RO")[0].Verdict);
    }

    [Fact]
    public void ReRegisterRemoveAndRenameKeepTheOtherVariables()
    {
        var store = new VariableStore();
        store.Register(new VariableDefinition { Path = "S", Type = VarType.String });
        store.Set("S", "{bad", Origin);
        // Re-registering S as VisionPoint leaves a null value in place of the unparsable string,
        // and T from the same range is added.
        store.RegisterRange([new VariableDefinition { Path = "S", Type = VarType.VisionPoint }, new VariableDefinition { Path = "T" }]);
        Assert.Null(store.Get("S")!.Value.Value);
        Assert.NotNull(store.Get("T"));

        store.Register(new VariableDefinition { Path = "G1/a" });
        store.Register(new VariableDefinition { Path = "G10/b" });
        // Prefix removal matches whole segments, so G1 removes G1/a but not G10/b.
        store.RemoveByPrefix("G1");
        Assert.Null(store.Get("G1/a"));
        Assert.NotNull(store.Get("G10/b"));

        static string Nested(int depth) => string.Concat(Enumerable.Repeat("R/", depth)) + "v";
        // This registers R/v through R/R/R/R/R/R/v. Renaming R to R/R adds one segment to each
        // path, so depths 2 to 7 exist afterwards even though each new name was an old one.
        for (var i = 1; i <= 6; i++) store.Register(new VariableDefinition { Path = Nested(i) });
        Assert.True(store.RenameByPrefix("R", "R/R"));
        Assert.All(Enumerable.Range(2, 6), i => Assert.NotNull(store.Get(Nested(i))));
    }

    [Fact]
    public void ScaleFormulasEvaluateAndBadOnesAreRefused()
    {
        // ^ is right-associative, so 2^3^2 is 2^9 = 512. Unary minus binds before ^, so -2^2 is 4.
        Assert.Equal(15, ScaleFormulaEvaluator.Evaluate("raw*0.1+5", 100), 9);
        Assert.Equal(512, ScaleFormulaEvaluator.Evaluate("2^3^2", 0));
        Assert.Equal(4, ScaleFormulaEvaluator.Evaluate("-2^2", 0));
        Assert.Equal(10, ScaleFormulaEvaluator.Evaluate("clamp(x,0,10)", 15));
        Assert.Equal(4, ScaleFormulaEvaluator.Evaluate("Math.Sqrt(x)", 16));

        // Validation gives the first bad token's position. The 1/x formula passes validation, and
        // only evaluating it at 0 throws.
        Assert.False(ScaleFormulaEvaluator.TryValidate("2x", out var error));
        Assert.Equal("Unexpected token. Position=1, Formula='2x'.", error);
        Assert.False(ScaleFormulaEvaluator.TryValidate("foo(x)", out _));
        Assert.False(ScaleFormulaEvaluator.TryValidate("(x+1", out _));
        Assert.True(ScaleFormulaEvaluator.TryValidate("1/x", out _));
        Assert.Throws<InvalidOperationException>(() => ScaleFormulaEvaluator.Evaluate("1/x", 0));
    }

    [Fact]
    public void TypesPathsAndVisionValuesResolve()
    {
        var registry = new VariableTypeRegistry();
        // A null category is resolved from the type name, and an unknown type under Motion falls
        // back to Basic string.
        Assert.Equal(("Vision", "lineResult"), VariableTypeSelection.Normalize(registry, null, "lineResult"));
        Assert.Equal(("Basic", "string"), VariableTypeSelection.Normalize(registry, "Motion", "x"));
        Assert.Equal(VarType.EllipseResult, registry.ToVarType("ellipseResult"));
        Assert.Equal("Axis/X", VariablePath.ExtractGroupPath("global/Axis/X/Pos"));
        Assert.Equal("global/Axis/X", VariablePath.Normalize(" \\global\\Axis\\X/ "));

        Assert.Equal(new VisionPoint(1.5, 2), VariableValueConverter.ConvertValue(VarType.VisionPoint, "{\"X\":1.5,\"Y\":2}"));
        Assert.Equal(0.9, ((MatchResult)VariableValueConverter.ConvertValue(VarType.MatchResult, "{\"X\":1.5,\"Score\":0.9}")!).Score);
        // Any nonzero numeric string is true. Float-to-integer conversion truncates toward zero:
        // 2.9 gives 2 and -3.7 gives -3.
        Assert.Equal(true, VariableValueConverter.ConvertValue(VarType.Bool, "2"));
        Assert.Equal(2, VariableValueConverter.ConvertValue(VarType.Int, 2.9f));
        Assert.Equal(-3L, VariableValueConverter.ConvertValue(VarType.Long, -3.7f));
    }
}
