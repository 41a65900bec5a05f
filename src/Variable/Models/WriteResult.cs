/*
 * Immutable write outcome; Applied is true only for the Applied verdict.
 */
namespace BRAVANIA.Variable.Models;

public readonly record struct WriteResult
(
    WriteVerdict Verdict,
    long Version
)
{
    public bool Applied => this.Verdict == WriteVerdict.Applied;
}
