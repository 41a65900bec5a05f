/*
 * Groups a SECS/GEM handler's dependencies into three init-only holders: core dependencies, three
 * of which must be set at creation, shared state objects, and optional services that may stay
 * null.
 */
using System;

using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Gem.Models;

namespace BRAVANIA.SecsGem.Gem.Services;

public sealed class SecsGemHandlerCore
{
    /// <summary>
    /// A delegate, so options are obtained anew whenever it is invoked.
    /// </summary>
    public required Func<SecsGemOptions> LoadOptions { get; init; }
    public required ISecsGemVariableRegistry VariableRegistry { get; init; }
    public required SecsGemErrorReplyFactory ErrorReplyFactory { get; init; }
    public ISecsGemSettings? Settings { get; init; }
}

public sealed class SecsGemHandlerState
{
    public SecsGemRuntimeState Runtime { get; init; }
    public SecsGemSessionState Session { get; init; }
    public SecsGemHostDynamicState HostDynamic { get; init; }
}

public sealed class SecsGemHandlerStreams
{
    /// <summary>
    /// Each service here may be null and must be checked before use.
    /// </summary>
    public IUserPromptService? UserPrompt { get; init; }
    public IProcessProgramStore? ProcessProgramStore { get; init; }
    public ISecsGemSpoolService? Spool { get; init; }
    public ISecsGemModelCatalog? ModelCatalog { get; init; }
    public ISecsGemEventReportPublisher? EventReportPublisher { get; init; }
}
