using System.Collections.Generic;

namespace BRAVANIA.Process.Models;

/// <summary>工具能力画像 — 驱动前端参数列表与关联规则。</summary>
public sealed class ToolCapability
{
    public string ToolModel { get; set; } = string.Empty;
    public string Chamber { get; set; } = string.Empty;                 // "A" / "B"
    public int MfcChannelCount { get; set; } = 0;                        // 气体 MFC 通道数（对齐 Legacy gasCountCtrl）
    public int PowerChannelCount { get; set; } = 0;                       // 射频通道数（对齐 Legacy rfNumCtrl）
    public int PumpCount { get; set; } = 0;                              // 主泵/真空泵数
    /// <summary>
    /// Upper limits of the tool, separate from the per-field MinValue and MaxValue in
    /// RspCfgDefinition.
    /// </summary>
    public double MaxPower { get; set; }                                // 最大 RF 功率 W
    public double MaxPressure { get; set; }                               // 最大工作压力 Torr（对齐 Legacy mWorkPressure_）
    public List<string> SupportedGases { get; set; } = [];              // 支持的气体名称
    public List<string> Options { get; set; } = [];                      // 可选配件
}
