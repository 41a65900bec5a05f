using BRAVANIA.SecsGem.Hsms;

namespace BRAVANIA.SecsGem.Gem.Models;

/// <summary>
/// State of one connection as the session and the two GEM state machines publish it. Each change
/// event is raised only when the value really changes, outside the lock.
/// </summary>
public sealed class SecsGemSessionState
{
    private readonly object _sync = new();
    private HsmsConnectionState _hsmsState;
    private GemCommunicationState _communicationState;
    private GemCommunicationStateDetail _communicationStateDetail;
    private GemControlStateDetail _controlStateDetail;

    public event Action<HsmsConnectionState>? HsmsStateChanged;

    public event Action<GemCommunicationState>? CommunicationStateChanged;

    public HsmsConnectionState HsmsState
    {
        get { lock (_sync) return _hsmsState; }
    }

    public GemCommunicationState CommunicationState
    {
        get { lock (_sync) return _communicationState; }
    }

    public GemCommunicationStateDetail CommunicationStateDetail
    {
        get { lock (_sync) return _communicationStateDetail; }
    }

    public GemControlStateDetail ControlStateDetail
    {
        get { lock (_sync) return _controlStateDetail; }
    }

    /// <summary>
    /// Only the two online details map to an online mode; every other detail is Offline.
    /// </summary>
    public GemControlMode ControlMode => ControlStateDetail switch
    {
        GemControlStateDetail.OnlineLocal => GemControlMode.OnlineLocal,
        GemControlStateDetail.OnlineRemote => GemControlMode.OnlineRemote,
        _ => GemControlMode.Offline,
    };

    /// <summary>
    /// Set by the HSMS session on every link state change.
    /// </summary>
    public void SetHsmsState(HsmsConnectionState state)
    {
        lock (_sync)
        {
            if (_hsmsState == state)
            {
                return;
            }

            _hsmsState = state;
        }

        HsmsStateChanged?.Invoke(state);
    }

    public void SetCommunicationState(GemCommunicationState state)
    {
        lock (_sync)
        {
            if (_communicationState == state)
            {
                return;
            }

            _communicationState = state;
        }

        CommunicationStateChanged?.Invoke(state);
    }

    /// <summary>
    /// Any detail other than Communicating also means NotCommunicating to the host.
    /// </summary>
    public void SetCommunicationStateDetail(GemCommunicationStateDetail detail)
    {
        lock (_sync)
        {
            _communicationStateDetail = detail;
        }

        if (detail != GemCommunicationStateDetail.Communicating)
        {
            SetCommunicationState(GemCommunicationState.NotCommunicating);
        }
    }

    public void SetControlStateDetail(GemControlStateDetail detail)
    {
        lock (_sync)
        {
            _controlStateDetail = detail;
        }
    }
}
