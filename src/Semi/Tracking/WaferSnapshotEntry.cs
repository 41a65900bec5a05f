/*
 * Pairs a wafer with its location in one positional record.
 */
using BRAVANIA.Semi.Models;

namespace BRAVANIA.Semi.Tracking;

public sealed record WaferSnapshotEntry(Wafer Wafer, WaferLocation Location);
