using BRAVANIA.SecsGem.Gem.Definitions;

namespace BRAVANIA.SecsGem.Gem.Models;

/// <summary>
/// What one host has set up at run time: reports (S2F33), event links (S2F35), event and alarm
/// enables (S2F37, S5F3) and announced process program uploads (S7F1). An entry here overrides
/// the configured definition with the same id.
/// </summary>
public sealed class SecsGemHostDynamicState
{
    private readonly object _sync = new();
    private readonly Dictionary<uint, bool> _alarmEnabled = [];
    private readonly Dictionary<uint, bool> _eventEnabled = [];
    private readonly Dictionary<uint, IReadOnlyList<uint>> _eventLinks = [];
    private readonly SortedDictionary<uint, SecsGemReportDefinition> _reports = [];
    private readonly Dictionary<string, uint> _pendingUploads = new(StringComparer.OrdinalIgnoreCase);

    public void SetAlarmEnabled(IEnumerable<uint> alarmIds, bool enabled)
    {
        lock (_sync)
        {
            foreach (var alarmId in alarmIds)
            {
                _alarmEnabled[alarmId] = enabled;
            }
        }
    }

    public bool TryGetAlarmEnabled(uint alarmId, out bool enabled)
    {
        lock (_sync)
        {
            return _alarmEnabled.TryGetValue(alarmId, out enabled);
        }
    }

    public void SetEventEnabled(IEnumerable<uint> collectionEventIds, bool enabled)
    {
        lock (_sync)
        {
            foreach (var collectionEventId in collectionEventIds)
            {
                _eventEnabled[collectionEventId] = enabled;
            }
        }
    }

    public bool TryGetEventEnabled(uint collectionEventId, out bool enabled)
    {
        lock (_sync)
        {
            return _eventEnabled.TryGetValue(collectionEventId, out enabled);
        }
    }

    /// <summary>
    /// An empty list is kept too: the event then reports no reports at all.
    /// </summary>
    public void LinkEventReports(uint collectionEventId, IReadOnlyList<uint> reportIds)
    {
        lock (_sync)
        {
            _eventLinks[collectionEventId] = reportIds.ToArray();
        }
    }

    public bool TryGetEventLink(uint collectionEventId, out IReadOnlyList<uint> reportIds)
    {
        lock (_sync)
        {
            if (_eventLinks.TryGetValue(collectionEventId, out var links))
            {
                reportIds = links;
                return true;
            }

            reportIds = [];
            return false;
        }
    }

    /// <summary>
    /// Defines a report; no variable ids deletes it and takes it out of every event link.
    /// </summary>
    public void DefineReport(uint reportId, IReadOnlyList<uint> variableIds)
    {
        lock (_sync)
        {
            if (variableIds.Count > 0)
            {
                _reports[reportId] = new SecsGemReportDefinition
                {
                    RptId = reportId,
                    Name = $"HostReport{reportId}",
                    VariableIdsText = string.Join(",", variableIds),
                };
                return;
            }

            _reports.Remove(reportId);
            foreach (var (collectionEventId, links) in _eventLinks.ToArray())
            {
                _eventLinks[collectionEventId] = links.Where(id => id != reportId).ToArray();
            }
        }
    }

    /// <summary>
    /// Deletes every host report and every host event link.
    /// </summary>
    public void ClearReports()
    {
        lock (_sync)
        {
            _reports.Clear();
            _eventLinks.Clear();
        }
    }

    public IReadOnlyList<SecsGemReportDefinition> GetReports()
    {
        lock (_sync)
        {
            return _reports.Values.ToArray();
        }
    }

    public void RegisterPendingProcessProgramUpload(string ppid, uint length)
    {
        lock (_sync)
        {
            _pendingUploads[ppid] = length;
        }
    }

    public bool TryRemovePendingProcessProgramUpload(string ppid, out uint length)
    {
        lock (_sync)
        {
            return _pendingUploads.Remove(ppid, out length);
        }
    }
}
