/*
 * Bundles one homing request for a single axis; Mode and Direction are raw integers, and every
 * field is 0 until set.
 */
namespace BRAVANIA.Motion.Models
{
    /// <summary>
    /// 回零命令参数。
    /// </summary>
    public class HomeCommand
    {
        public int AxisIndex { get; set; }

        public int Mode { get; set; }

        public int Direction { get; set; }

        public double VelocityMmPerSec { get; set; }

        public double AccelerationMmPerSec2 { get; set; }

        public double DecelerationMmPerSec2 { get; set; }

        public double OffsetMm { get; set; }
    }
}
