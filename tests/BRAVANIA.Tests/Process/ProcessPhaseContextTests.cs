/*
 * Checks ProcessPhaseContext as the link between a recipe step's parameters, the variable store
 * and simulated outputs. Parameters are read as doubles, with a fallback when a parameter is
 * invalid. A setpoint written for a key goes to the variable named in that key's RspCfgDefinition,
 * and a key with no definition gives null reads and a null subscription. The second test checks
 * that a dot-decimal parameter parses the same under a comma-decimal culture.
 */
using System.Globalization;
using BRAVANIA.Process.Abstractions;
using BRAVANIA.Process.Models;
using BRAVANIA.Simulation;
using BRAVANIA.Variable.Models;
using BRAVANIA.Variable.Runtime;

namespace BRAVANIA.Tests.Process;

public class ProcessPhaseContextTests
{
    [Fact]
    public void StepValuesGoToAndComeFromVariablesAndOutputs()
    {
        var store = new VariableStore();
        // The O2 definition below points at this path.
        store.Register(new VariableDefinition { Id = Guid.NewGuid(), Path = "Gas.O2.SV", Type = VarType.Double });
        // O2 holds a string marked valid and Ar a number marked invalid, so the reads below cover
        // string parsing and the fallback.
        var step = new RecipeStep
        {
            StepParams =
            {
                [ProcessStepKey.O2] = new StepParam { Key = ProcessStepKey.O2, Value = "12.5", IsValid = true },
                [ProcessStepKey.Ar] = new StepParam { Key = ProcessStepKey.Ar, Value = 5, IsValid = false },
            }
        };
        var defs = new Dictionary<ProcessStepKey, RspCfgDefinition>
        {
            [ProcessStepKey.O2] = new() { Key = ProcessStepKey.O2, Variable = new VariablePath("Gas.O2.SV") },
        };
        var log = new TestLog();
        var ctx = new ProcessPhaseContext(step, new ProcessExecutionContext(), store, log, defs);

        Assert.Equal(12.5, ctx.GetParamDouble(ProcessStepKey.O2));
        // Ar is invalid, so the given default -1 is returned rather than 5.
        Assert.Equal(-1, ctx.GetParamDouble(ProcessStepKey.Ar, -1));
        Assert.False(ctx.HasValidParam(ProcessStepKey.Ar));
        var seen = new List<double>();
        using var sub = ctx.SubscribePv(ProcessStepKey.O2, seen.Add);
        ctx.WriteSv(ProcessStepKey.O2, ctx.GetParamDouble(ProcessStepKey.O2));
        // Pending changes are delivered by PumpEdges, and the check on what the subscriber saw
        // comes after it.
        store.PumpEdges();
        Assert.Equal(12.5, ctx.ReadPv(ProcessStepKey.O2));
        Assert.Equal([12.5], seen);
        // H2 has no definition, so its read returns null and subscribing returns null instead of a
        // disposable.
        ctx.WriteSv(ProcessStepKey.H2, 3);
        Assert.Null(ctx.ReadPv(ProcessStepKey.H2));
        Assert.Null(ctx.SubscribePv(ProcessStepKey.H2, seen.Add));

        // Without the flag only O2 comes back, although Ar is also set; with true the keys follow
        // RecipeStep.GasKeys in full.
        Assert.Equal([ProcessStepKey.O2], step.GetGases().Select(p => p.Key));
        Assert.Equal(RecipeStep.GasKeys, step.GetGases(true).Select(p => p.Key));

        var valve = new SimulatedDigitalOutput("Valve1");
        var mfc = new SimulatedAnalogOutput("MFC1");
        ctx.SetDigitalOutput(valve, true);
        ctx.SetAnalogOutput(mfc, ctx.GetParamDouble(ProcessStepKey.O2));
        Assert.True(valve.Read());
        Assert.Equal(12.5, mfc.Read());
        // Analog writes are logged, and the line must end with the output name and the value.
        Assert.Contains(log.Lines, l => l.EndsWith("AO MFC1=12.5"));
    }

    [Fact]
    public void DotDecimalParametersReadTheSameOnACommaDecimalMachine()
    {
        // Saves the current culture so the finally block can restore it for later code on this
        // thread.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // O2 is a string and Ar a double, and both must read as 12.5 under de-DE, where the
            // decimal separator is a comma.
            var step = new RecipeStep
            {
                StepParams =
                {
                    [ProcessStepKey.O2] = new StepParam { Key = ProcessStepKey.O2, Value = "12.5", IsValid = true },
                    [ProcessStepKey.Ar] = new StepParam { Key = ProcessStepKey.Ar, Value = 12.5, IsValid = true },
                }
            };
            var ctx = new ProcessPhaseContext(step, new ProcessExecutionContext(), null, new TestLog(), new Dictionary<ProcessStepKey, RspCfgDefinition>());
            Assert.Equal(12.5, ctx.GetParamDouble(ProcessStepKey.O2));
            Assert.Equal(12.5, ctx.GetParamDouble(ProcessStepKey.Ar));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
