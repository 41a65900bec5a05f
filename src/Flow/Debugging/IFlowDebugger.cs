namespace BRAVANIA.Flow.Debugging;

/// <summary>
/// Flow otomasyon motoru için hata ayıklama kontratı.
/// Infrastructure (UI, Sockets) bu arayüzü kullanarak akışı yönetir.
/// </summary>
public interface IFlowDebugger
{
    /// <summary>Aktif breakpoint'lerin salt okunur listesi.</summary>
    IReadOnlySet<Guid> Breakpoints { get; }

    // --- Breakpoint Yönetimi ---
    void SetBreakpoint(Guid nodeId);
    /// <summary>
    /// Removing a breakpoint on a step is its own member, distinct from clearing all breakpoints.
    /// </summary>
    void RemoveBreakpoint(Guid nodeId);
    void ToggleBreakpoint(Guid nodeId);
    void ClearBreakpoints();

    /// <summary>
    /// Belirtilen düğüm breakpoint'inde mi?
    /// </summary>
    bool ShouldBreakOn(Guid nodeId, string flowName, string nodeName);

    // --- Execution Kontrolü ---
    Task ContinueAsync(CancellationToken ct = default);
    /// <summary>
    /// Stepping is asynchronous and accepts a cancellation token, so a caller can abandon a wait
    /// for the next stop.
    /// </summary>
    Task StepOverAsync(CancellationToken ct = default);
    Task StepIntoAsync(CancellationToken ct = default);
}
