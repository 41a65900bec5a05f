using BRAVANIA.SecsGem.Secs2;

namespace BRAVANIA.SecsGem.Gem.Services;

/// <summary>
/// 只建立錯誤回覆, 不負責 Session 送出. 代表 S9 固定使用 stream 9。
/// </summary>
public sealed class SecsGemErrorReplyFactory
{
    /// <summary>
    /// 接收到不支援的 DeviceID 時建立對應的 S9 錯誤回覆。
    /// </summary>
    /// <param name="offendingHeader">含有錯誤資訊的 SECS Header 元數據</param>
    /// <returns>對應的 SECS/HSMS 錯誤訊息幀</returns>
    public HsmsFrame UnrecognizedDeviceId(SecsHeader offendingHeader) => Create(offendingHeader, 1);

    /// <summary>
    /// 接收到不支援的串流 (Stream) 時建立對應的 S9 錯誤回覆。
    /// </summary>
    /// <param name="offendingHeader">含有錯誤資訊的 SECS Header 元數據</param>
    /// <returns>對應的 SECS/HSMS 錯誤訊息幀</returns>
    public HsmsFrame UnrecognizedStream(SecsHeader offendingHeader) => Create(offendingHeader, 3);

    /// <summary>
    /// 接收到不支援的功能代碼 (Function) 時建立對應的 S9 錯誤回覆。
    /// </summary>
    /// <param name="offendingHeader">含有錯誤資訊的 SECS Header 元數據</param>
    /// <returns>對應的 SECS/HSMS 錯誤訊息幀</returns>
    public HsmsFrame UnrecognizedFunction(SecsHeader offendingHeader) => Create(offendingHeader, 5);

    /// <summary>
    /// 處理非法資料傳輸時，建立對應的 S9 錯誤回覆訊息。
    /// </summary>
    /// <param name="offendingHeader">導致錯誤的原始訊息標頭，其系統位元組將被重複包含在回覆中。</param>
    /// <returns>代表錯誤狀態的 <see cref="HsmsFrame"/>。</returns>
    public HsmsFrame IllegalData(SecsHeader offendingHeader) => Create(offendingHeader, 7);

    /// <summary>
    /// 交易逾時時建立對應的 S9 錯誤回覆訊息。
    /// </summary>
    /// <param name="offendingHeader">導致錯誤的原始訊息標頭，其系統位元組將被重複包含在回覆中。</param>
    /// <returns>代表交易逾時狀態的 <see cref="HsmsFrame"/>。</returns>
    public HsmsFrame TransactionTimeout(SecsHeader offendingHeader) => Create(offendingHeader, 9);
    /// <summary>
    /// 處理資料過長傳輸時，建立對應的 S9 錯誤回覆訊息。
    /// </summary>
    /// <param name="offendingHeader">導致錯誤的原始訊息標頭，其系統位元組將被重複包含在回覆中。</param>
    /// <returns>代表錯誤狀態的 <see cref="HsmsFrame"/>。</returns>
    public HsmsFrame DataTooLong(SecsHeader offendingHeader) => Create(offendingHeader, 11);

    /// <summary>
    /// 根據提供的標頭與功能碼，建立對應的 S9 錯誤回覆幀。
    /// </summary>
    /// <param name="offendingHeader">導致錯誤的原始訊息標頭，其系統位元組將被重複包含在回覆中。</param>
    /// <param name="function">錯誤代碼對應的功能碼。</param>
    /// <returns>包含錯誤訊息的 <see cref="HsmsFrame"/> 響應幀。</returns>
    private static HsmsFrame Create(SecsHeader offendingHeader, byte function)
    {
        // The S9 body is the offending message's 10-byte header as binary, so the buffer is
        // exactly header length; WriteTo must fill all ten bytes or trailing zeros are sent.
        Span<byte> content = stackalloc byte[SecsHeader.Length];
        offendingHeader.WriteTo(content);
        // The reply keeps the offending device id and system bytes and clears the W-bit, so the
        // host can match it to its request and never answers it.
        return new HsmsFrame(
            SecsHeader.Data(offendingHeader.DeviceId, 9, function, false, offendingHeader.SystemBytes),
            SecsItem.Binary(content.ToArray()));
    }
}
