using BRAVANIA.Equipment.States;

namespace BRAVANIA.Equipment.Operation;

/// <summary>操作上下文：策略判断所需的模式、控制权、命令来源、设备状态与安全/报警标志。</summary>
public sealed record OperationContext(
    OperationMode OperationMode,
    ControlAuthoritySnapshot ControlAuthority,
    CommandSource CommandSource,
    EquipmentState EquipmentState,
    bool HasSafetyViolation = false,
    bool HasBlockingAlarm = false);
