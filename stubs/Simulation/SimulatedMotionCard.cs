// Stand-in for a motion card (IMotionCard): no hardware; axes hold position, speed, servo and motion in memory.
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;

namespace BRAVANIA.Simulation;

/// <summary>
/// Simulated card: an absolute move ends at once at its target, a jog runs at its speed until stopped.
/// Reads return 0 once initialized, -1 before.
/// </summary>
public sealed class SimulatedMotionCard : IMotionCard
{
    private readonly object _gate = new();
    private readonly double[] _position;
    private readonly double[] _speed;
    private readonly bool[] _servo;
    private readonly AxisState[] _axes;

    public SimulatedMotionCard(int axisCount, int cardId = 0)
    {
        CardId = cardId;
        _position = new double[axisCount];
        _speed = new double[axisCount];
        _servo = new bool[axisCount];
        _axes = Enumerable.Range(0, axisCount).Select(i => new AxisState { Index = i }).ToArray();
    }

    public int CardId { get; }

    public string CardName => $"Simulated{CardId}";

    public bool IsInitialized { get; private set; }

    public int AxisCount => _axes.Length;

    public int DiCount => 0;

    public int DoCount => 0;

    public int AdCount => 0;

    public int DaCount => 0;

    public IReadOnlyList<IAxis> Axes => _axes;

    public IReadOnlyList<IDiPort> DiPorts => [];

    public IReadOnlyList<IDoPort> DoPorts => [];

    public IReadOnlyList<IAdPort> AdPorts => [];

    public IReadOnlyList<IDaPort> DaPorts => [];

    public int Initialize()
    {
        IsInitialized = true;
        return 0;
    }

    public int Close()
    {
        IsInitialized = false;
        return 0;
    }

    public void Dispose() => Close();

    public int GetPosition(int axisNo, out double position) => Read(axisNo, () => _position[axisNo], out position);

    public int GetSpeed(int axisNo, out double speed) => Read(axisNo, () => _speed[axisNo], out speed);

    public int GetServo(int axisNo, out int status) => Read(axisNo, () => _servo[axisNo] ? 1 : 0, out status);

    public int GetAxisStatus(int axisNo, out int status) => Read(axisNo, () => (int)(
        (_servo[axisNo] ? MotionStatus.Enabled : MotionStatus.None)
        | (_speed[axisNo] != 0 ? MotionStatus.Moving : MotionStatus.InPosition)), out status);

    public int GetAxisDone(int axisNo, out int status) => Read(axisNo, () => _speed[axisNo] == 0 ? 1 : 0, out status);

    public int SetServo(int axisNo, int status) => Write(axisNo, () => _servo[axisNo] = status != 0);

    public int AbsMove(int axisNo, double position, double startVelocity, double maxVelocity, double acceleration, double deceleration)
        => Write(axisNo, () => _position[axisNo] = position);

    public int JogMove(int axisNo, double startVelocity, double maxVelocity, double acceleration, double deceleration)
        => Write(axisNo, () => _speed[axisNo] = maxVelocity);

    public int AxisStop(int axisNo, double deceleration) => Write(axisNo, () => _speed[axisNo] = 0);

    private int Read<T>(int axisNo, Func<T> read, out T value)
    {
        lock (_gate)
        {
            value = default!;
            if (!IsInitialized || axisNo < 0 || axisNo >= _axes.Length)
            {
                return -1;
            }

            value = read();
            return 0;
        }
    }

    private int Write(int axisNo, Action write)
    {
        lock (_gate)
        {
            if (!IsInitialized || axisNo < 0 || axisNo >= _axes.Length)
            {
                return -1;
            }

            write();
            return 0;
        }
    }

    public int GetStatus() => throw new NotSupportedException();

    public int GetDi(int index, out int status) => throw new NotSupportedException();

    public int GetDo(int index, out int status) => throw new NotSupportedException();

    public int SetDo(int index, int value) => throw new NotSupportedException();

    public int GetAd(int channel, out double value) => throw new NotSupportedException();

    public int GetDa(int channel, out double value) => throw new NotSupportedException();

    public int SetDa(int channel, double value) => throw new NotSupportedException();

    public void ApplyAxisParams(IReadOnlyList<AxisParam> axisParams) => throw new NotSupportedException();

    public int SetPosition(int axisNo, double position) => throw new NotSupportedException();

    public int RelMove(int axisNo, double distance, double startVelocity, double maxVelocity, double acceleration, double deceleration) => throw new NotSupportedException();

    public int HomeMove(int axisNo, int mode, int direction, double velocity, double acceleration, double deceleration, double offsetMm) => throw new NotSupportedException();

    public int AxisEStop(int axisNo, double deceleration) => throw new NotSupportedException();
}
