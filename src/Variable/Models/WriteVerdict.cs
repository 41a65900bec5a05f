/*
 * Outcomes a variable write can report: applied, or one of several reasons it was not.
 */
namespace BRAVANIA.Variable.Models;

public enum WriteVerdict
{
    Applied,
    NotFound,
    ReadOnly,
    Unchanged,
    DeadbandSuppressed,
    Rejected
}
