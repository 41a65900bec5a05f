namespace BRAVANIA.SecsGem.Gem.Models;

/// <summary>
/// SECS-II CEID, 이름, 활성 상태와 연결 RPTID를 표현하는 읽기 전용 모델입니다.
/// </summary>
/// <remarks>
/// 컬렉션 이벤트 식별자와 RPTID는 GEM 버전·설비 사양별 값입니다.
/// </remarks>
public sealed record SecsGemCollectionEventModel(
    uint CeId,
    string Name,
    bool Enabled,
    uint DataId,
    IReadOnlyList<uint> LinkedRptIds);
