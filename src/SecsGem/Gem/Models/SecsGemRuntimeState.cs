/*
 * Keeps the equipment's live values as properties with private setters, so only its Set and Clear
 * methods change them, and each method writes one related group of values in a single locked step.
 * The getters take no lock, so a caller reading several properties in a row can see values from
 * two different updates; only the active alarm set is copied under the lock. One instance is
 * shared by all sessions.
 */
namespace BRAVANIA.SecsGem.Gem.Models;

/// <summary>
/// Live equipment data shared by all sessions: loaded process program, process state, carrier,
/// material tracking, active alarms and spooling. Writers take the lock; each value read is one
/// reference.
/// </summary>
public sealed class SecsGemRuntimeState
{
    /// <summary>
    /// Guards every write and the active alarm set; the plain property getters do not take it.
    /// </summary>
    private readonly object _sync = new();
    /// <summary>
    /// A set, so setting an alarm that is already active or clearing one that is not changes
    /// nothing.
    /// </summary>
    private readonly HashSet<uint> _activeAlarms = [];

    /// <summary>
    /// Starts empty and changes only through SetLoadedProcessProgram.
    /// </summary>
    public string LoadedProcessProgramId { get; private set; } = string.Empty;
    public GemProcessState ProcessState { get; private set; } = GemProcessState.Idle;
    /// <summary>
    /// Null until the first Executing state; the end time stays null until the first Completed or
    /// Aborted state.
    /// </summary>
    public DateTime? LastProcessStartTime { get; private set; }
    public DateTime? LastProcessEndTime { get; private set; }
    public string LastProcessAbortReason { get; private set; } = string.Empty;
    public string ControlJobId { get; private set; } = string.Empty;
    public string ControlJobState { get; private set; } = string.Empty;
    public string ProcessJobId { get; private set; } = string.Empty;
    public string ProcessJobState { get; private set; } = string.Empty;

    public string LoadPortId { get; private set; } = string.Empty;
    public string LoadPortState { get; private set; } = string.Empty;
    public string CarrierId { get; private set; } = string.Empty;
    public string CarrierSlotMap { get; private set; } = string.Empty;
    public string CarrierState { get; private set; } = string.Empty;
    public string CarrierActionState { get; private set; } = string.Empty;
    public string LastCarrierAction { get; private set; } = string.Empty;
    public DateTime? LastCarrierActionTime { get; private set; }
    public bool LastRfidReadSucceeded { get; private set; }
    public DateTime? LastRfidReadTime { get; private set; }
    public string LastMaterialEvent { get; private set; } = string.Empty;

    public string MaterialId { get; private set; } = string.Empty;
    public string MaterialLocation { get; private set; } = string.Empty;
    public string MaterialState { get; private set; } = string.Empty;
    public string MaterialCarrierId { get; private set; } = string.Empty;
    public string MaterialSlotMap { get; private set; } = string.Empty;
    public string LastMaterialTrackingSource { get; private set; } = string.Empty;
    public DateTime? LastMaterialTrackingTime { get; private set; }

    public bool IsSpooling { get; private set; }
    /// <summary>
    /// Stored as given by the caller; nothing here checks it against IsSpooling.
    /// </summary>
    public int SpooledMessageCount { get; private set; }

    /// <summary>
    /// One entry per slot of the material slot map, e.g. "1101" gives 1, 1, 0, 1.
    /// </summary>
    public IEnumerable<string> MaterialSlots => MaterialSlotMap.Select(slot => slot.ToString());

    /// <summary>
    /// A copy taken under the lock.
    /// </summary>
    public IReadOnlySet<uint> ActiveAlarms
    {
        // ToHashSet gives a copy, so a caller can enumerate it while SetAlarm keeps changing the
        // live set.
        get { lock (_sync) return _activeAlarms.ToHashSet(); }
    }

    public void SetLoadedProcessProgram(string ppid)
    {
        lock (_sync)
        {
            LoadedProcessProgramId = ppid;
        }
    }

    /// <summary>
    /// Executing stamps the start time; Completed and Aborted stamp the end time, Aborted with its
    /// reason.
    /// </summary>
    public void SetProcessState(GemProcessState state, DateTime time, string abortReason = "")
    {
        lock (_sync)
        {
            ProcessState = state;
            // Executing also clears the previous run's end time and abort reason, so a new start
            // is never paired with an old end. Any other state, such as Idle, changes only
            // ProcessState and keeps the timestamps.
            if (state == GemProcessState.Executing)
            {
                LastProcessStartTime = time;
                LastProcessEndTime = null;
                LastProcessAbortReason = string.Empty;
            }
            else if (state is GemProcessState.Completed or GemProcessState.Aborted)
            {
                LastProcessEndTime = time;
                // Completed stores abortReason too, which defaults to empty. For example,
                // SetProcessState(Completed, t) leaves the reason empty, and an Aborted call
                // without a reason also stores empty.
                LastProcessAbortReason = abortReason;
            }
        }
    }

    /// <summary>
    /// Replaces the whole carrier group at once; the optional states default to empty, so a call
    /// that omits them wipes any earlier carrier state, load-port state or material event.
    /// </summary>
    public void SetCarrierInfo(
        string loadPortId,
        string carrierId,
        string slotMap,
        bool success,
        DateTime time,
        string carrierState = "",
        string loadPortState = "",
        string materialEvent = "")
    {
        lock (_sync)
        {
            LoadPortId = loadPortId;
            CarrierId = carrierId;
            CarrierSlotMap = slotMap;
            LastRfidReadSucceeded = success;
            LastRfidReadTime = time;
            CarrierState = carrierState;
            LoadPortState = loadPortState;
            LastMaterialEvent = materialEvent;
        }
    }

    /// <summary>
    /// Resets every value SetCarrierInfo writes except LoadPortId, which keeps the last load port.
    /// </summary>
    public void ClearCarrierInfo()
    {
        lock (_sync)
        {
            CarrierId = string.Empty;
            CarrierSlotMap = string.Empty;
            CarrierState = string.Empty;
            LoadPortState = string.Empty;
            LastRfidReadSucceeded = false;
            LastRfidReadTime = null;
            LastMaterialEvent = string.Empty;
        }
    }

    /// <summary>
    /// Independent of the carrier group: MaterialCarrierId and MaterialSlotMap never change
    /// CarrierId or CarrierSlotMap, and MaterialSlots is derived from MaterialSlotMap.
    /// </summary>
    public void SetMaterialTracking(
        string materialId,
        string location,
        string state,
        string carrierId,
        string slotMap,
        string source,
        DateTime time)
    {
        lock (_sync)
        {
            MaterialId = materialId;
            MaterialLocation = location;
            MaterialState = state;
            MaterialCarrierId = carrierId;
            MaterialSlotMap = slotMap;
            LastMaterialTrackingSource = source;
            LastMaterialTrackingTime = time;
        }
    }

    /// <summary>
    /// True adds the id and false removes it; calling either one twice has the same effect as
    /// calling it once.
    /// </summary>
    public void SetAlarm(uint alarmId, bool isSet)
    {
        lock (_sync)
        {
            if (isSet)
            {
                _activeAlarms.Add(alarmId);
            }
            else
            {
                _activeAlarms.Remove(alarmId);
            }
        }
    }

    /// <summary>
    /// Both values are written together, so a reader taking the lock sees a matching pair.
    /// </summary>
    public void SetSpoolingState(bool isSpooling, int count)
    {
        lock (_sync)
        {
            IsSpooling = isSpooling;
            SpooledMessageCount = count;
        }
    }
}
