/*
 * Checks ProcessActionRunner's two combinators with TimedAction, an action that waits a set time
 * and then succeeds or fails. RunAllAsync must report the first failure by its position in the
 * list, not by finish time, and must let every action run to its end. RunAnyAsync must return the
 * first action to finish and cancel the others. Both must succeed on an empty list.
 */
using BRAVANIA.Process.Abstractions;
using BRAVANIA.Process.Models;
using BRAVANIA.Process.Services;

namespace BRAVANIA.Tests.Process;

public class ProcessActionRunnerTests
{
    /// <summary>
    /// Records whether its delay was cancelled before rethrowing, so a test can tell a cancelled
    /// action from one that finished.
    /// </summary>
    private sealed class TimedAction(string name, int delayMs, bool ok) : IProcessAction
    {
        public bool Cancelled { get; private set; }

        public string ActionName => name;

        public async Task<ProcessActionResult> ExecuteAsync(ProcessPhaseContext context, CancellationToken ct)
        {
            try { await Task.Delay(delayMs, ct); }
            catch (OperationCanceledException) { Cancelled = true; throw; }
            return ok ? ProcessActionResult.Ok() : ProcessActionResult.Fail($"{name} failed");
        }
    }

    /// <summary>
    /// Shared context with no variable store and no step definitions, which the timed actions never
    /// read.
    /// </summary>
    private static readonly ProcessPhaseContext Context = new(new RecipeStep(), new ProcessExecutionContext(), null, new TestLog(), new Dictionary<ProcessStepKey, RspCfgDefinition>());

    [Fact]
    public async Task AllReturnsTheFirstFailureInListOrder()
    {
        var a = new TimedAction("a", 50, true);
        // b fails at about 10 ms and c at about 5 ms, yet b's message is expected because b comes
        // first in the list. a still runs its 50 ms and is not cancelled.
        var result = await ProcessActionRunner.RunAllAsync([a, new TimedAction("b", 10, false), new TimedAction("c", 5, false)], Context, CancellationToken.None);

        Assert.Equal((false, "b failed"), (result.Success, result.ErrorMessage));
        Assert.False(a.Cancelled);
        Assert.True((await ProcessActionRunner.RunAllAsync([], Context, CancellationToken.None)).Success);
    }

    [Fact]
    public async Task AnyReturnsTheFirstToFinishAndCancelsTheRest()
    {
        var slow = new TimedAction("slow", 5000, true);
        var watch = System.Diagnostics.Stopwatch.StartNew();
        var result = await ProcessActionRunner.RunAnyAsync([slow, new TimedAction("fast", 10, false)], Context, CancellationToken.None);

        Assert.Equal((false, "fast failed"), (result.Success, result.ErrorMessage));
        Assert.True(slow.Cancelled);
        // The 4000 ms bound, below slow's 5000 ms delay, shows the runner returned without waiting
        // for the cancelled action.
        Assert.True(watch.ElapsedMilliseconds < 4000);
        Assert.True((await ProcessActionRunner.RunAnyAsync([], Context, CancellationToken.None)).Success);
    }
}
