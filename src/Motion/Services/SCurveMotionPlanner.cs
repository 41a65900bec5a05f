/*
 * Plans a straight move as a jerk-limited seven-segment S-curve and samples it over time. Plan
 * clamps its inputs, then compares the distance with two profiles: the shortest one linking the
 * start and end velocities, and the one that reaches max velocity. From that it picks an
 * infeasible minimum profile, a profile with cruise, or a bisected lower peak with no cruise.
 * CreateAccelerationPhase builds each ramp as an upward PhasePlan; the deceleration ramp runs from
 * the end velocity up to the peak and is played backwards when sampled. BuildCurveData then
 * samples the acceleration ramp, the cruise and the mirrored deceleration into the lists of
 * MotionCurveData.
 */
using BRAVANIA.Motion.Models;

namespace BRAVANIA.Motion.Services;

/// <summary>
/// 通用速度/加速度/加加速度的 7 段 S 型运动规划器。
/// </summary>
public sealed class SCurveMotionPlanner
{
    /// <summary>
    /// Tolerance for comparing times, velocities and distances, and the floor applied to the
    /// acceleration, deceleration and jerk limits.
    /// </summary>
    private const double Epsilon = 1e-9;
    private readonly double _defaultSampleIntervalSec;

    public SCurveMotionPlanner(double defaultSampleIntervalSec = 0.02)
    {
        // A default interval that is zero, negative or tiny falls back to 0.02 s, so the sampling
        // step is always positive.
        _defaultSampleIntervalSec = defaultSampleIntervalSec > Epsilon ? defaultSampleIntervalSec : 0.02;
    }

    public MotionPlanResult Plan(
        double distanceMm,
        double startVelocityMmPerSec,
        double endVelocityMmPerSec,
        double maxVelocityMmPerSec,
        double maxAccelerationMmPerSec2,
        double maxDecelerationMmPerSec2,
        double maxJerkMmPerSec3,
        double? sampleIntervalSec = null)
    {
        var targetDistanceMm = Math.Max(0d, distanceMm);
        var requestedStartVelocity = Math.Max(0d, startVelocityMmPerSec);
        var requestedEndVelocity = Math.Max(0d, endVelocityMmPerSec);
        // Max velocity is raised to at least the faster endpoint, so no ramp has to go down. For
        // example, start 50, end 20 and max 30 plan with max 50, and a negative max becomes the
        // faster endpoint.
        var requestedMaxVelocity = Math.Max(Math.Max(requestedStartVelocity, requestedEndVelocity), maxVelocityMmPerSec);
        // Flooring at Epsilon keeps the divisions by acceleration and jerk away from zero; a tiny
        // limit gives a very long ramp instead.
        var maxAcceleration = Math.Max(Epsilon, maxAccelerationMmPerSec2);
        var maxDeceleration = Math.Max(Epsilon, maxDecelerationMmPerSec2);
        var maxJerk = Math.Max(Epsilon, maxJerkMmPerSec3);
        // A per-call interval overrides the default, and a non-positive one falls back to it.
        var interval = sampleIntervalSec.GetValueOrDefault(_defaultSampleIntervalSec);
        if (interval <= Epsilon)
        {
            interval = _defaultSampleIntervalSec;
        }

        // Distance needed to ramp from the start velocity up to max and from max down to the end
        // velocity, with no cruise.
        var accelerationFullPlan = CreateAccelerationPhase(requestedStartVelocity, requestedMaxVelocity, maxAcceleration, maxJerk);
        var decelerationFullPlan = CreateAccelerationPhase(requestedEndVelocity, requestedMaxVelocity, maxDeceleration, maxJerk);
        var fullDistance = accelerationFullPlan.Distance + decelerationFullPlan.Distance;

        // The shortest profile ramps only the slower endpoint to the faster one, leaving the other
        // ramp empty. For example, start 0 and end 100 give a 0→100 acceleration ramp and an empty
        // deceleration ramp.
        var triangularPeakVelocity = Math.Max(requestedStartVelocity, requestedEndVelocity);
        var accelerationTriangularPlan = CreateAccelerationPhase(requestedStartVelocity, triangularPeakVelocity, maxAcceleration, maxJerk);
        var decelerationTriangularPlan = CreateAccelerationPhase(requestedEndVelocity, triangularPeakVelocity, maxDeceleration, maxJerk);
        var triangularDistance = accelerationTriangularPlan.Distance + decelerationTriangularPlan.Distance;

        var isFeasible = true;
        double peakVelocityMmPerSec;
        PhasePlan accelerationPlan;
        PhasePlan decelerationPlan;
        double cruiseDistance;

        // When the target is shorter than that minimum, no profile fits. The minimum profile is
        // still returned, flagged infeasible, so PlannedDistanceMm exceeds RequestedDistanceMm.
        if (targetDistanceMm + Epsilon < triangularDistance)
        {
            peakVelocityMmPerSec = triangularPeakVelocity;
            accelerationPlan = accelerationTriangularPlan;
            decelerationPlan = decelerationTriangularPlan;
            cruiseDistance = 0d;
            isFeasible = false;
        }
        else if (targetDistanceMm + Epsilon >= fullDistance)
        {
            peakVelocityMmPerSec = requestedMaxVelocity;
            accelerationPlan = accelerationFullPlan;
            decelerationPlan = decelerationFullPlan;
            cruiseDistance = targetDistanceMm - fullDistance;
        }
        else
        {
            // Between the two limits, max velocity is out of reach, so bisection finds a lower
            // peak whose two ramps together cover the target with no cruise.
            peakVelocityMmPerSec = SolvePeakVelocity(
                targetDistanceMm,
                requestedStartVelocity,
                requestedEndVelocity,
                requestedMaxVelocity,
                maxAcceleration,
                maxDeceleration,
                maxJerk);
            accelerationPlan = CreateAccelerationPhase(requestedStartVelocity, peakVelocityMmPerSec, maxAcceleration, maxJerk);
            decelerationPlan = CreateAccelerationPhase(requestedEndVelocity, peakVelocityMmPerSec, maxDeceleration, maxJerk);
            cruiseDistance = 0d;
        }

        // Equals the target in the cruise case and matches it to bisection precision in the solved
        // case.
        var plannedDistance = accelerationPlan.Distance + cruiseDistance + decelerationPlan.Distance;
        var cruiseTimeSec = peakVelocityMmPerSec > Epsilon ? cruiseDistance / peakVelocityMmPerSec : 0d;
        var totalTime = accelerationPlan.Duration + cruiseTimeSec + decelerationPlan.Duration;

        var curveData = BuildCurveData(accelerationPlan, decelerationPlan, peakVelocityMmPerSec, cruiseDistance, totalTime, plannedDistance, interval);

        var result = new MotionPlanResult
        {
            RequestedDistanceMm = targetDistanceMm,
        };

        result.IsFeasible = isFeasible;
        result.PlannedDistanceMm = plannedDistance;
        result.PeakVelocityMmPerSec = peakVelocityMmPerSec;
        result.PeakAccelerationMmPerSec2 = accelerationPlan.PeakAcceleration;
        result.PeakDecelerationMmPerSec2 = decelerationPlan.PeakAcceleration;
        result.HasCruise = cruiseDistance > Epsilon;
        // Uses a looser 1e-6 tolerance than Epsilon, so the flag holds only for the cruise case or
        // a peak within 1e-6 of max.
        result.ReachesMaxVelocity = Math.Abs(peakVelocityMmPerSec - requestedMaxVelocity) <= 1e-6;
        result.ReachesMaxAcceleration = accelerationPlan.ReachesMaxAcceleration;
        result.ReachesMaxDeceleration = decelerationPlan.ReachesMaxAcceleration;
        result.AccelerationDistanceMm = accelerationPlan.Distance;
        result.CruiseDistanceMm = cruiseDistance;
        result.DecelerationDistanceMm = decelerationPlan.Distance;
        result.AccelerationTimeSec = accelerationPlan.Duration;
        result.CruiseTimeSec = cruiseTimeSec;
        result.DecelerationTimeSec = decelerationPlan.Duration;
        result.CurveData = curveData;
        return result;
    }

    private static PhasePlan CreateAccelerationPhase(double startVelocity, double endVelocity, double maxAcceleration, double maxJerk)
    {
        // Ramps only go upward. For example, 100 to 80 gives an empty plan with zero duration and
        // distance.
        var deltaVelocity = Math.Max(0d, endVelocity - startVelocity);
        if (deltaVelocity <= Epsilon)
        {
            return new PhasePlan
            {
                StartVelocity = startVelocity,
                EndVelocity = endVelocity,
                DeltaVelocity = 0d,
                Jerk = maxJerk,
            };
        }

        // This is the velocity gained by jerking up to maxAcceleration and straight back down.
        // Below it, the ramp never reaches maxAcceleration and has no constant part.
        var switchingVelocity = maxAcceleration * maxAcceleration / maxJerk;
        if (deltaVelocity + Epsilon < switchingVelocity)
        {
            // For example, dv 50 with J 10000 and A 1000 (switching at 100) gives a jerk time of
            // about 0.0707 s, a peak of 707, a duration of 0.141 s and, from rest, a distance of
            // 3.54, which is the mean velocity 25 times the duration.
            var jerkTime = Math.Sqrt(deltaVelocity / maxJerk);
            var peakAcceleration = maxJerk * jerkTime;
            var duration = 2d * jerkTime;
            var distance = 2d * startVelocity * jerkTime + maxJerk * jerkTime * jerkTime * jerkTime;
            return new PhasePlan
            {
                StartVelocity = startVelocity,
                EndVelocity = endVelocity,
                DeltaVelocity = deltaVelocity,
                Jerk = maxJerk,
                JerkTime = jerkTime,
                ConstantAccelerationTime = 0d,
                PeakAcceleration = peakAcceleration,
                Duration = duration,
                Distance = distance,
                ReachesMaxAcceleration = false,
            };
        }

        // For example, dv 200 with A 1000 and J 10000 gives 0.1 s of jerk on each side plus 0.1 s
        // of constant acceleration, 0.3 s in all. From rest the terms sum to 10+15+5 = 30, which
        // is the mean velocity 100 times 0.3.
        var jerkTimeToMax = maxAcceleration / maxJerk;
        var constantAccelerationTime = Math.Max(0d, deltaVelocity / maxAcceleration - jerkTimeToMax);
        var totalDuration = 2d * jerkTimeToMax + constantAccelerationTime;
        var distanceToMax = startVelocity * totalDuration
            + maxAcceleration * maxAcceleration * maxAcceleration / (maxJerk * maxJerk)
            + 1.5d * maxAcceleration * maxAcceleration * constantAccelerationTime / maxJerk
            + 0.5d * maxAcceleration * constantAccelerationTime * constantAccelerationTime;

        return new PhasePlan
        {
            StartVelocity = startVelocity,
            EndVelocity = endVelocity,
            DeltaVelocity = deltaVelocity,
            Jerk = maxJerk,
            JerkTime = jerkTimeToMax,
            ConstantAccelerationTime = constantAccelerationTime,
            PeakAcceleration = maxAcceleration,
            Duration = totalDuration,
            Distance = distanceToMax,
            ReachesMaxAcceleration = true,
        };
    }

    private static MotionCurveData BuildCurveData(
        PhasePlan accelerationPhase,
        PhasePlan decelerationPhase,
        double peakVelocity,
        double cruiseDistance,
        double totalTime,
        double plannedDistance,
        double sampleIntervalSec)
    {
        var curve = new MotionCurveData
        {
            Distance = plannedDistance,
            StartPosition = 0d,
            EndPosition = plannedDistance,
            TotalTime = totalTime,
            MaxVelocity = peakVelocity,
            Acceleration = accelerationPhase.PeakAcceleration,
            Deceleration = decelerationPhase.PeakAcceleration,
        };

        // At least two intervals are sampled, and the loop is inclusive, so there are
        // sampleCount+1 points with the last time clamped to totalTime; a move no longer than one
        // interval is split into two equal intervals, so no time repeats.
        var sampleCount = totalTime <= Epsilon ? 1 : Math.Max(2, (int)Math.Ceiling(totalTime / sampleIntervalSec));
        // When the move lasts longer than one interval, the step is the interval itself; otherwise
        // it is the move split evenly. For example, 0.25 s at 0.1 s gives times 0, 0.1, 0.2 and
        // then 0.3 clamped to 0.25, and 0.05 s at 0.1 s gives steps of 0.025. A zero-length move
        // gives two samples, both at time 0.
        var sampleStep = totalTime <= sampleIntervalSec ? totalTime / sampleCount : sampleIntervalSec;
        var cruiseDuration = peakVelocity > Epsilon ? cruiseDistance / peakVelocity : 0d;

        for (var index = 0; index <= sampleCount; index++)
        {
            var currentTime = totalTime <= Epsilon
                ? 0d
                : Math.Min(index * sampleStep, totalTime);

            MotionState state;
            // Each sample falls in exactly one region: acceleration ramp, cruise, or deceleration,
            // with Epsilon deciding the boundaries.
            if (currentTime <= accelerationPhase.Duration + Epsilon)
            {
                state = EvaluateAccelerationPhase(accelerationPhase, currentTime);
            }
            else if (currentTime <= accelerationPhase.Duration + cruiseDuration + Epsilon)
            {
                var cruiseElapsed = currentTime - accelerationPhase.Duration;
                state = new MotionState
                {
                    Time = currentTime,
                    Position = accelerationPhase.Distance + peakVelocity * cruiseElapsed,
                    Velocity = peakVelocity,
                    Acceleration = 0d,
                };
            }
            else
            {
                // Time within the deceleration ramp. Its local position is offset by the
                // acceleration and cruise distances.
                var decelerationElapsed = currentTime - accelerationPhase.Duration - cruiseDuration;
                var decelerationState = EvaluateDecelerationPhase(decelerationPhase, decelerationElapsed);
                state = new MotionState
                {
                    Time = currentTime,
                    Position = accelerationPhase.Distance + cruiseDistance + decelerationState.Position,
                    Velocity = decelerationState.Velocity,
                    Acceleration = decelerationState.Acceleration,
                };
            }

            curve.TimePoints.Add(state.Time);
            curve.Accelerations.Add(state.Acceleration);
            curve.Velocities.Add(state.Velocity);
            curve.Positions.Add(state.Position);
        }

        // The last sample is set to the exact end state to remove rounding drift. The deceleration
        // plan's StartVelocity is the move's end velocity because that ramp is stored mirrored,
        // and the position becomes plannedDistance rather than the requested distance.
        if (curve.TimePoints.Count > 0)
        {
            var lastIndex = curve.TimePoints.Count - 1;
            curve.TimePoints[lastIndex] = totalTime;
            curve.Accelerations[lastIndex] = 0d;
            curve.Velocities[lastIndex] = decelerationPhase.StartVelocity;
            curve.Positions[lastIndex] = plannedDistance;
        }

        return curve;
    }

    private static MotionState EvaluateAccelerationPhase(PhasePlan phasePlan, double timeSec)
    {
        // An empty ramp reports the start velocity at rest position and time.
        if (phasePlan.Duration <= Epsilon)
        {
            return new MotionState
            {
                Time = 0d,
                Position = 0d,
                Velocity = phasePlan.StartVelocity,
                Acceleration = 0d,
            };
        }

        // Times outside the ramp are pinned to its ends.
        var currentTime = Clamp(timeSec, 0d, phasePlan.Duration);
        var jerkTime = phasePlan.JerkTime;
        var constantAccelerationTime = phasePlan.ConstantAccelerationTime;
        var jerk = phasePlan.Jerk;

        // Jerk-up segment: acceleration rises linearly from 0.
        if (currentTime <= jerkTime + Epsilon)
        {
            var acceleration = jerk * currentTime;
            var velocity = phasePlan.StartVelocity + 0.5d * jerk * currentTime * currentTime;
            var position = phasePlan.StartVelocity * currentTime + jerk * currentTime * currentTime * currentTime / 6d;
            return new MotionState
            {
                Time = currentTime,
                Position = position,
                Velocity = velocity,
                Acceleration = acceleration,
            };
        }

        // State at the end of the jerk-up segment, which is where the later segments start.
        var phaseOnePosition = phasePlan.StartVelocity * jerkTime + jerk * jerkTime * jerkTime * jerkTime / 6d;
        var phaseOneVelocity = phasePlan.StartVelocity + 0.5d * jerk * jerkTime * jerkTime;

        // Constant-acceleration segment; ConstantAccelerationTime is 0 for short ramps, so this
        // segment is then empty.
        if (currentTime <= jerkTime + constantAccelerationTime + Epsilon)
        {
            var constantElapsed = currentTime - jerkTime;
            var acceleration = phasePlan.PeakAcceleration;
            var velocity = phaseOneVelocity + acceleration * constantElapsed;
            var position = phaseOnePosition + phaseOneVelocity * constantElapsed + 0.5d * acceleration * constantElapsed * constantElapsed;
            return new MotionState
            {
                Time = currentTime,
                Position = position,
                Velocity = velocity,
                Acceleration = acceleration,
            };
        }

        var constantPhaseEndTime = jerkTime + constantAccelerationTime;
        var constantPhasePosition = phaseOnePosition + phaseOneVelocity * constantAccelerationTime + 0.5d * phasePlan.PeakAcceleration * constantAccelerationTime * constantAccelerationTime;
        var constantPhaseVelocity = phaseOneVelocity + phasePlan.PeakAcceleration * constantAccelerationTime;

        // Jerk-down segment: acceleration falls from the peak, reaching 0 at Duration.
        var transitionTime = currentTime - constantPhaseEndTime;
        var transitionAcceleration = phasePlan.PeakAcceleration - jerk * transitionTime;
        var transitionVelocity = constantPhaseVelocity + phasePlan.PeakAcceleration * transitionTime - 0.5d * jerk * transitionTime * transitionTime;
        var transitionPosition = constantPhasePosition + constantPhaseVelocity * transitionTime
            + 0.5d * phasePlan.PeakAcceleration * transitionTime * transitionTime
            - jerk * transitionTime * transitionTime * transitionTime / 6d;
        return new MotionState
        {
            Time = currentTime,
            Position = transitionPosition,
            Velocity = transitionVelocity,
            Acceleration = transitionAcceleration,
        };
    }

    /// <summary>
    /// The ramp is stored as an upward ramp from the end velocity to the peak. Evaluating it at
    /// Duration − t plays it backwards: at t = 0 it gives the peak velocity at position 0, and at t
    /// = Duration the end velocity at position Distance.
    /// </summary>
    private static MotionState EvaluateDecelerationPhase(PhasePlan phasePlan, double timeSec)
    {
        if (phasePlan.Duration <= Epsilon)
        {
            return new MotionState
            {
                Time = 0d,
                Position = 0d,
                Velocity = phasePlan.StartVelocity,
                Acceleration = 0d,
            };
        }

        var currentTime = Clamp(timeSec, 0d, phasePlan.Duration);
        var reverseState = EvaluateAccelerationPhase(phasePlan, phasePlan.Duration - currentTime);
        return new MotionState
        {
            Time = currentTime,
            Position = phasePlan.Distance - reverseState.Position,
            Velocity = reverseState.Velocity,
            Acceleration = -reverseState.Acceleration,
        };
    }

    /// <summary>
    /// Bisects the peak between the faster endpoint and max velocity. Covered distance grows with
    /// the peak, so a peak whose ramps overshoot the target lowers the upper bound, and any other
    /// raises the lower bound.
    /// </summary>
    private static double SolvePeakVelocity(
        double targetDistanceMm,
        double startVelocityMmPerSec,
        double endVelocityMmPerSec,
        double maxVelocityMmPerSec,
        double maxAccelerationMmPerSec2,
        double maxDecelerationMmPerSec2,
        double maxJerkMmPerSec3)
    {
        var low = Math.Max(startVelocityMmPerSec, endVelocityMmPerSec);
        var high = Math.Max(low, maxVelocityMmPerSec);

        // Eighty halvings shrink the bracket by a factor of 2^80, far below Epsilon for any
        // practical velocity.
        for (var iteration = 0; iteration < 80; iteration++)
        {
            var middle = (low + high) * 0.5;
            var accelerationPlan = CreateAccelerationPhase(startVelocityMmPerSec, middle, maxAccelerationMmPerSec2, maxJerkMmPerSec3);
            var decelerationPlan = CreateAccelerationPhase(endVelocityMmPerSec, middle, maxDecelerationMmPerSec2, maxJerkMmPerSec3);
            var totalDistance = accelerationPlan.Distance + decelerationPlan.Distance;

            if (totalDistance > targetDistanceMm)
            {
                high = middle;
            }
            else
            {
                low = middle;
            }
        }

        return (low + high) * 0.5;
    }

    /// <summary>
    /// Bounds a value to the given range without throwing.
    /// </summary>
    private static double Clamp(double value, double min, double max)
    {
        if (value < min)
        {
            return min;
        }

        if (value > max)
        {
            return max;
        }

        return value;
    }

    /// <summary>
    /// One upward ramp from StartVelocity to EndVelocity. Duration is 2·JerkTime plus
    /// ConstantAccelerationTime, and for the deceleration ramp StartVelocity is the move's final
    /// velocity.
    /// </summary>
    private sealed class PhasePlan
    {
        public double StartVelocity { get; set; }
        public double EndVelocity { get; set; }
        public double DeltaVelocity { get; set; }
        public double Jerk { get; set; }
        public double JerkTime { get; set; }
        public double ConstantAccelerationTime { get; set; }
        public double PeakAcceleration { get; set; }
        public double Duration { get; set; }
        public double Distance { get; set; }
        public bool ReachesMaxAcceleration { get; set; }
    }

    /// <summary>
    /// A sampled point: time, position along the move, velocity and acceleration.
    /// </summary>
    private sealed class MotionState
    {
        public double Time { get; set; }
        public double Position { get; set; }
        public double Velocity { get; set; }
        public double Acceleration { get; set; }
    }
}
