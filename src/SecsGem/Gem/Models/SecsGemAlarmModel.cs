namespace BRAVANIA.SecsGem.Gem.Models;

/// <summary>
/// GEM 알람 메타데이터와 현재 발동/해제 상태를 함께 표현하는 읽기 전용 모델입니다.
/// </summary>
public sealed record SecsGemAlarmModel(
    uint AlId,
    byte AlarmCode,
    string Name,
    string Text,
    bool Enabled,
    bool IsSet);
