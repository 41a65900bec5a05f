/*
 * Checks SCurveMotionPlanner and AnalogScaler with numbers that can be worked by hand. With a jerk
 * of 10000 and an acceleration of 1000, each jerk phase lasts 0.1 s, so reaching 100 mm/s takes
 * two such phases and 0.2 s.
 */
using BRAVANIA.Motion.Models;
using BRAVANIA.Motion.Services;

namespace BRAVANIA.Tests.Motion;

public class MotionPlanningTests
{
    private readonly SCurveMotionPlanner _planner = new();

    [Fact]
    public void FeasibleMovePlansAllThreePhases()
    {
        // This accelerates over 0.2 s at an average of 50 mm/s, covering 10 mm. It then cruises
        // the remaining 80 mm in 0.8 s and decelerates like the start. The curve has 61 samples
        // over 1.2 s and ends at 100 mm.
        var plan = _planner.Plan(100, 0, 0, 100, 1000, 1000, 10000);

        Assert.True(plan.IsFeasible);
        Assert.True(plan.HasCruise);
        Assert.Equal(100, plan.PeakVelocityMmPerSec, 3);
        Assert.Equal(1000, plan.PeakAccelerationMmPerSec2, 3);
        Assert.Equal([10, 80, 10], new[] { plan.AccelerationDistanceMm, plan.CruiseDistanceMm, plan.DecelerationDistanceMm }.Select(d => Math.Round(d, 3)));
        Assert.Equal([0.2, 0.8, 0.2], new[] { plan.AccelerationTimeSec, plan.CruiseTimeSec, plan.DecelerationTimeSec }.Select(t => Math.Round(t, 3)));
        Assert.Equal(61, plan.CurveData.TimePoints.Count);
        Assert.Equal(100, plan.CurveData.Positions[^1], 3);
    }

    [Fact]
    public void MoveTooShortForTheProfile()
    {
        // 10 mm leaves room for neither a constant-acceleration nor a cruise phase. Four jerk
        // phases of length T with 2·J·T³ = 10 give T ≈ 0.0794 s. Peak acceleration is then J·T ≈
        // 793.70, peak velocity J·T² ≈ 62.996, and total time 4T ≈ 0.3175 s.
        var triangle = _planner.Plan(10, 0, 0, 100, 1000, 1000, 10000);
        Assert.True(triangle.IsFeasible);
        Assert.False(triangle.HasCruise);
        Assert.Equal(62.996, triangle.PeakVelocityMmPerSec, 3);
        Assert.Equal(793.70, triangle.PeakAccelerationMmPerSec2, 2);
        Assert.Equal(0.3175, triangle.CurveData.TotalTime, 4);

        // Stopping from 50 mm/s takes T = √(50/10000) ≈ 0.0707 s per phase and 50·T ≈ 3.5355 mm,
        // more than the 1 mm asked for. The plan is infeasible and reports the distance it would
        // need.
        var tooShort = _planner.Plan(1, 50, 0, 100, 1000, 1000, 10000);
        Assert.False(tooShort.IsFeasible);
        Assert.Equal(3.5355, tooShort.PlannedDistanceMm, 4);
    }

    [Fact]
    public void AnalogScalesBothWays()
    {
        var volts = new AnalogChannelConfig { ResolutionBits = 12, RangeMin = 0, RangeMax = 10 };

        // With 12 bits, full scale is 4095 counts over 0–10 V. So 2048 counts reads 2048·10/4095 ≈
        // 5.001221 V, and 5 V maps to 2047.5 counts without rounding.
        Assert.Equal(5.001221, AnalogScaler.RawToPhysical(2048, volts), 6);
        Assert.Equal(10, AnalogScaler.RawToPhysical(4095, volts), 9);
        Assert.Equal(2047.5, AnalogScaler.PhysicalToRaw(5, volts), 9);
    }

    [Fact]
    public void ValuesPastTheRangeSaturateOnlyTowardsRaw()
    {
        var volts = new AnalogChannelConfig { ResolutionBits = 12, RangeMin = 0, RangeMax = 10 };

        // Physical-to-raw clamps to 0..4095, while raw-to-physical does not: 8190 counts reads as
        // 20 V. A default config, or a zero-width range from 5 to 5, passes the value through
        // unchanged.
        Assert.Equal(4095, AnalogScaler.PhysicalToRaw(12, volts));
        Assert.Equal(0, AnalogScaler.PhysicalToRaw(-1, volts));
        Assert.Equal(20, AnalogScaler.RawToPhysical(8190, volts), 9);
        Assert.Equal(2048, AnalogScaler.RawToPhysical(2048, new AnalogChannelConfig()));
        Assert.Equal(12, AnalogScaler.PhysicalToRaw(12, new AnalogChannelConfig { ResolutionBits = 12, RangeMin = 5, RangeMax = 5 }));
    }
}
