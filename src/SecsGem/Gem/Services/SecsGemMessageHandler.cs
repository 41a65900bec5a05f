/*
 * Acts as a self-contained equipment-side responder. Its constructors build a fixed set of stream
 * handlers from the injected services, and each request with a W-bit goes to the first of them
 * that accepts its stream and function. Replies for a wrong device ID, an unhandled stream or
 * function, and malformed data are S9 messages from the error reply factory. The two public
 * constructors differ in whether a settings service is given. Without a settings service the
 * stream 5 handler is not created, and without a model repository the stream 14 handler is not
 * created. AttachSessionCallbacks forwards session callbacks to the created handlers that accept
 * them.
 */
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Gem.Handlers;
using BRAVANIA.SecsGem.Gem.Models;
using BRAVANIA.SecsGem.Hsms;
using BRAVANIA.SecsGem.Secs2;

namespace BRAVANIA.SecsGem.Gem.Services;

/// <summary>
/// 模擬 Equipment Side，對 Host Request 產生符合 GEM 狀態機的回應。
/// </summary>
public sealed class SecsGemMessageHandler : ISecsGemMessageHandler, ISecsGemSessionCallbackTarget
{
    /// <summary>
    /// Invoked for each request, so the device ID comparison uses current settings rather than a
    /// value captured at construction.
    /// </summary>
    private readonly Func<SecsGemOptions> _loadOptions;
    private readonly SecsGemErrorReplyFactory _errorReplyFactory;
    /// <summary>
    /// Built once in the constructor and never replaced; AttachSessionCallbacks and HandleAsync
    /// both work on this same list.
    /// </summary>
    private readonly IReadOnlyList<ISecsStreamHandler> _streamHandlers;

    /// <summary>
    /// 建立模擬 SECS/GEM 訊息處理器。
    /// </summary>
    /// <param name="settingsService">系統設定檔存取介面</param>
    /// <param name="variableRegistry">變數名單管理器</param>
    /// <param name="errorReplyFactory">錯誤回覆訊息工廠</param>
    /// <param name="runtimeState">執行時狀態</param>
    /// <param name="sessionState">會話狀態</param>
    /// <param name="hostDynamicState">主機動態狀態</param>
    /// <param name="userPromptService">使用者提示服務</param>
    /// <param name="processProgramStore">製程程式儲存服務</param>
    /// <param name="spoolService">假脫機服務</param>
    /// <param name="modelRepository">模型檔案資料庫倉儲服務</param>
    /// <param name="eventReportPublisher">CEID 事件發布服務</param>
    public SecsGemMessageHandler(
        ISecsGemSettings settingsService,
        ISecsGemVariableRegistry variableRegistry,
        SecsGemErrorReplyFactory errorReplyFactory,
        SecsGemRuntimeState? runtimeState = null,
        SecsGemSessionState? sessionState = null,
        SecsGemHostDynamicState? hostDynamicState = null,
        IUserPromptService? userPromptService = null,
        IProcessProgramStore? processProgramStore = null,
        ISecsGemSpoolService? spoolService = null,
        ISecsGemModelRepository? modelRepository = null,
        ISecsGemEventReportPublisher? eventReportPublisher = null)
        : this(
            settingsService.LoadOptions,
            settingsService,
            variableRegistry,
            errorReplyFactory,
            runtimeState,
            sessionState,
            hostDynamicState,
            userPromptService,
            processProgramStore,
            spoolService,
            modelRepository,
            eventReportPublisher)
    {
    }

    /// <summary>
    /// 建立模擬 SECS/GEM 訊息處理器。
    /// </summary>
    /// <param name="loadOptions">載入目前 SECS/GEM 設定的委派函數</param>
    /// <param name="variableRegistry">變數名單管理器</param>
    /// <param name="errorReplyFactory">錯誤回覆訊息工廠</param>
    /// <param name="userPromptService">使用者提示服務</param>
    /// <param name="processProgramStore">製程程式儲存服務</param>
    /// <param name="runtimeState">執行時狀態</param>
    /// <param name="sessionState">會話狀態</param>
    /// <param name="hostDynamicState">主機動態狀態</param>
    /// <param name="spoolService">假脫機服務</param>
    /// <param name="modelRepository">模型檔案資料庫倉儲服務</param>
    /// <param name="eventReportPublisher">CEID 事件發布服務</param>
    public SecsGemMessageHandler(
        Func<SecsGemOptions> loadOptions,
        ISecsGemVariableRegistry variableRegistry,
        SecsGemErrorReplyFactory errorReplyFactory,
        IUserPromptService? userPromptService = null,
        IProcessProgramStore? processProgramStore = null,
        SecsGemRuntimeState? runtimeState = null,
        SecsGemSessionState? sessionState = null,
        SecsGemHostDynamicState? hostDynamicState = null,
        ISecsGemSpoolService? spoolService = null,
        ISecsGemModelRepository? modelRepository = null,
        ISecsGemEventReportPublisher? eventReportPublisher = null)
        : this(
            loadOptions,
            settingsService: null,
            variableRegistry,
            errorReplyFactory,
            runtimeState,
            sessionState,
            hostDynamicState,
            userPromptService,
            processProgramStore,
            spoolService,
            modelRepository,
            eventReportPublisher)
    {
    }

    /// <summary>
    /// 建立模擬 SECS/GEM 訊息處理器，並建立所有 Stream 處理器。
    /// </summary>
    /// <param name="loadOptions">載入目前 SECS/GEM 設定的委派函數</param>
    /// <param name="settingsService">系統設定檔存取介面</param>
    /// <param name="variableRegistry">變數名單管理器</param>
    /// <param name="errorReplyFactory">錯誤回覆訊息工廠</param>
    /// <param name="runtimeState">執行時狀態</param>
    /// <param name="sessionState">會話狀態</param>
    /// <param name="hostDynamicState">主機動態狀態</param>
    /// <param name="userPromptService">使用者提示服務</param>
    /// <param name="processProgramStore">製程程式儲存服務</param>
    /// <param name="spoolService">假脫機服務</param>
    /// <param name="modelRepository">模型檔案資料庫倉儲服務</param>
    /// <param name="eventReportPublisher">CEID 事件發布服務</param>
    private SecsGemMessageHandler(
        Func<SecsGemOptions> loadOptions,
        ISecsGemSettings? settingsService,
        ISecsGemVariableRegistry variableRegistry,
        SecsGemErrorReplyFactory errorReplyFactory,
        SecsGemRuntimeState? runtimeState,
        SecsGemSessionState? sessionState,
        SecsGemHostDynamicState? hostDynamicState,
        IUserPromptService? userPromptService,
        IProcessProgramStore? processProgramStore,
        ISecsGemSpoolService? spoolService,
        ISecsGemModelRepository? modelRepository,
        ISecsGemEventReportPublisher? eventReportPublisher)
    {
        _loadOptions = loadOptions;
        _errorReplyFactory = errorReplyFactory;
        // When no runtime state is supplied, one new instance is created here. It is shared by the
        // S2 and S18 handlers, and by the S14 handler when one exists, so they see each other's
        // changes.
        SecsGemRuntimeState effectiveRuntimeState = runtimeState ?? new SecsGemRuntimeState();
        // Every optional service is passed through as given, possibly null; each handler receives
        // only the services its constructor takes.
        _streamHandlers = CreateStreamHandlers(
            loadOptions,
            settingsService,
            variableRegistry,
            errorReplyFactory,
            effectiveRuntimeState,
            sessionState,
            hostDynamicState,
            userPromptService,
            processProgramStore,
            spoolService,
            modelRepository,
            eventReportPublisher);
    }

    /// <summary>
    /// 將 Session 層的控制狀態與診斷回呼傳入所有需要相關支援的處理器。
    /// </summary>
    /// <param name="setControlMode">用於設定控制狀態的回呼</param>
    /// <param name="raiseDiagnostic">用於廣播系統診斷日誌的回呼</param>
    /// <param name="startTrace">用於啟動 S2F23 追蹤功能的回呼</param>
    public void AttachSessionCallbacks(
        Action<GemControlMode, string> setControlMode,
        Action<SecsGemDiagnosticLevel, SecsGemDiagnosticDirection, string, string> raiseDiagnostic,
        Action<SecsGemTraceRequest>? startTrace = null)
    {
        // Handlers that do not implement the callback interface are skipped.
        foreach (ISecsGemSessionCallbackTarget target in _streamHandlers.OfType<ISecsGemSessionCallbackTarget>())
        {
            target.AttachSessionCallbacks(setControlMode, raiseDiagnostic, startTrace);
        }
    }

    /// <summary>
    /// Primary 有 W-bit 時回 Secondary；no W-bit 訊息只消化不回覆。
    /// </summary>
    /// <param name="request">請求幀之資料</param>
    /// <param name="cancellationToken">用於支援取消非同步操作的權杖</param>
    /// <returns>若需回應則傳回內容幀，否則為 null</returns>
    public async Task<HsmsFrame?> HandleAsync(HsmsFrame request, CancellationToken cancellationToken)
    {
        SecsHeader header = request.Header;
        SecsGemOptions options = _loadOptions();
        // Unlike the dispatcher, the device ID is checked before the W-bit, so a message with a
        // wrong device ID gets S9F1 even when it expects no reply.
        if (header.DeviceId != options.DeviceId)
        {
            return _errorReplyFactory.UnrecognizedDeviceId(header);
        }

        // A matching device ID with no W-bit returns null before any handler is looked up, so the
        // message's content is never processed.
        if (!header.WaitBit)
        {
            return null;
        }

        // The first handler in creation order that accepts the stream and function wins.
        ISecsStreamHandler? handler = _streamHandlers.FirstOrDefault(item =>
            item.CanHandle(header.Stream, header.Function));
        if (handler is null)
        {
            // The fixed stream list decides between the two codes, whatever handlers were actually
            // created. For example, S5F1 with no settings service finds no handler, but stream 5
            // is listed, so the reply is S9F5. S3F1 gets S9F3.
            return IsSupportedStream(header.Stream)
                ? _errorReplyFactory.UnrecognizedFunction(header)
                : _errorReplyFactory.UnrecognizedStream(header);
        }

        try
        {
            // Only FormatException, InvalidDataException and OverflowException become S9F7 with
            // the offending header; other exceptions propagate to the caller.
            return await handler.HandleAsync(request, cancellationToken).ConfigureAwait(false);
        }
        catch (FormatException)
        {
            return _errorReplyFactory.IllegalData(header);
        }
        catch (InvalidDataException)
        {
            return _errorReplyFactory.IllegalData(header);
        }
        catch (OverflowException)
        {
            return _errorReplyFactory.IllegalData(header);
        }
    }

    /// <summary>
    /// 建立預設的 SECS/GEM L2 Stream 處理器集合（S1、S2、S5、S6、S7、S10、S14 與 S18）。
    /// </summary>
    private static IReadOnlyList<ISecsStreamHandler> CreateStreamHandlers(
        Func<SecsGemOptions> loadOptions,
        ISecsGemSettings? settingsService,
        ISecsGemVariableRegistry variableRegistry,
        SecsGemErrorReplyFactory errorReplyFactory,
        SecsGemRuntimeState runtimeState,
        SecsGemSessionState? sessionState,
        SecsGemHostDynamicState? hostDynamicState,
        IUserPromptService? userPromptService,
        IProcessProgramStore? processProgramStore,
        ISecsGemSpoolService? spoolService,
        ISecsGemModelRepository? modelRepository,
        ISecsGemEventReportPublisher? eventReportPublisher)
    {
        // These six handlers are always created, in this order. The S1 handler gets the error
        // reply factory and a null last argument, and any optional service may reach a handler as
        // null.
        List<ISecsStreamHandler> handlers =
        [
            new S1EquipmentStatusStreamHandler(loadOptions, variableRegistry, errorReplyFactory, sessionState, null),
            new S2EquipmentControlStreamHandler(
                loadOptions,
                variableRegistry,
                runtimeState,
                sessionState,
                hostDynamicState,
                spoolService,
                modelRepository,
                settingsService,
                processProgramStore,
                eventReportPublisher),
            new S6EventReportStreamHandler(spoolService),
            new S7ProcessProgramStreamHandler(loadOptions, sessionState, hostDynamicState, processProgramStore),
            new S10TerminalStreamHandler(userPromptService),
            new S18RfidMaterialStreamHandler(runtimeState, eventReportPublisher)
        ];

        // Only the settings-based public constructor supplies a settings service. Through the
        // loadOptions-based constructor, the S5 handler is never registered and the S2 handler
        // receives a null settings service.
        if (settingsService is not null)
        {
            handlers.Add(new S5AlarmStreamHandler(settingsService, hostDynamicState));
        }

        // Without a model repository the S14 handler is absent, yet stream 14 still counts as
        // supported in IsSupportedStream.
        if (modelRepository is not null)
        {
            handlers.Add(new S14ObjectServicesStreamHandler(modelRepository, runtimeState, hostDynamicState));
        }

        // Handlers added conditionally go after the six fixed ones, so they are matched only when
        // none of those accept the message.
        return handlers;
    }

    /// <summary>
    /// This list is fixed and separate from the handlers created above. A stream missing here gets
    /// S9F3 instead of S9F5 for an unknown function, and a listed stream with no handler gets S9F5.
    /// </summary>
    private static bool IsSupportedStream(byte stream) => stream is 1 or 2 or 5 or 6 or 7 or 10 or 14 or 18;
}
