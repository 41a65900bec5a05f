namespace BRAVANIA.Flow.Models;

public enum FlowCategory
{
    Custom = 0,
    Init = 1,
    /// <summary>
    /// Category values are explicit and skip 2, so stored or transmitted numbers stay stable; don't
    /// renumber them.
    /// </summary>
    AlwaysRunning = 3,
    Reset = 4,
    Auto = 5
}

public enum FlowWorkflowStatus
{
    /// <summary>Çalışmayan</summary>
    Stopped = 0,

    /// <summary>Sırasıyla çalışan</summary>
    Running = 1,

    /// <summary>Durdurulmuş, kalınan yerden devam edecek</summary>
    Paused = 2
}
