/*
 * Defines every permission code as a string constant grouped by area in nine nested classes. Each
 * value is the nested class name, a dot, then the action, so the same action word under different
 * areas still yields distinct strings. Because these are const, each value is copied into calling
 * code at compile time; changing one needs every caller rebuilt, and any grant already held under
 * the old string no longer equals it.
 */
namespace BRAVANIA.Core.Security;

/// <summary>
/// 聚合权限编码。
/// 本类为源头权威，生产代码统一引用此处常量。
/// </summary>
public static class PermissionCodes
{
    /// <summary>
    /// Platform-wide administrative rights such as user management, backup, restore, update and
    /// time sync, kept apart from the machine-area groups below.
    /// </summary>
    public static class System
    {
        public const string UserMgmt = "System.UserMgmt";
        /// <summary>
        /// Config appears in six groups, System, Variable, Motion, Comm, Alarm and Safety; only the
        /// area prefix tells them apart.
        /// </summary>
        public const string Config = "System.Config";
        public const string Plugin = "System.Plugin";
        public const string Log = "System.Log";
        public const string Export = "System.Export";
        public const string Backup = "System.Backup";
        public const string Restore = "System.Restore";
        public const string Diagnose = "System.Diagnose";
        public const string Update = "System.Update";
        public const string Vendor = "System.Vendor";
        public const string TimeSync = "System.TimeSync";
    }

    /// <summary>
    /// Codes are plain strings with no built-in hierarchy, so View, Edit, Config, Inject and Patch
    /// are five unrelated values here.
    /// </summary>
    public static class Variable
    {
        public const string View = "Variable.View";
        public const string Edit = "Variable.Edit";
        public const string Config = "Variable.Config";
        public const string Inject = "Variable.Inject";
        public const string Patch = "Variable.Patch";
    }

    /// <summary>
    /// Largest group, thirteen codes, spanning axis operations, configuration, override,
    /// maintenance and calibration.
    /// </summary>
    public static class Motion
    {
        public const string View = "Motion.View";
        public const string Jog = "Motion.Jog";
        public const string Home = "Motion.Home";
        public const string Move = "Motion.Move";
        public const string Enable = "Motion.Enable";
        public const string Zero = "Motion.Zero";
        public const string ClearError = "Motion.ClearError";
        public const string EStop = "Motion.EStop";
        public const string Config = "Motion.Config";
        public const string CardConfig = "Motion.CardConfig";
        public const string Override = "Motion.Override";
        public const string Maintenance = "Motion.Maintenance";
        public const string Calibrate = "Motion.Calibrate";
    }

    /// <summary>
    /// Write and ForceWrite are separate codes, so a role can hold one without the other.
    /// </summary>
    public static class IO
    {
        public const string View = "IO.View";
        public const string Write = "IO.Write";
        public const string ForceWrite = "IO.ForceWrite";
    }

    /// <summary>
    /// Twelve codes: the first seven cover running and editing flows, the rest control debugging.
    /// </summary>
    public static class Flow
    {
        public const string View = "Flow.View";
        public const string Run = "Flow.Run";
        public const string Stop = "Flow.Stop";
        public const string Edit = "Flow.Edit";
        public const string Create = "Flow.Create";
        public const string Delete = "Flow.Delete";
        public const string Deploy = "Flow.Deploy";

        /// <summary>状态流调试控制。</summary>
        public const string Pause = "Flow.Pause";
        /// <summary>
        /// Resume, Abort, StepInto and Trace continue the debug-control group that Pause opens.
        /// </summary>
        public const string Resume = "Flow.Resume";
        public const string Abort = "Flow.Abort";
        public const string StepInto = "Flow.StepInto";
        public const string Trace = "Flow.Trace";
    }

    /// <summary>
    /// Eleven codes from viewing and editing through approval, locking, activation, export and
    /// import; OverrideBoundary is distinct from the Override codes in Motion and Safety.
    /// </summary>
    public static class Recipe
    {
        public const string View = "Recipe.View";
        public const string Edit = "Recipe.Edit";
        public const string Create = "Recipe.Create";
        public const string Delete = "Recipe.Delete";
        public const string Switch = "Recipe.Switch";
        public const string Activate = "Recipe.Activate";
        public const string Approve = "Recipe.Approve";
        public const string Lock = "Recipe.Lock";
        public const string Export = "Recipe.Export";
        public const string Import = "Recipe.Import";
        public const string OverrideBoundary = "Recipe.OverrideBoundary";
    }

    public static class Comm
    {
        public const string View = "Comm.View";
        public const string Config = "Comm.Config";
        public const string Debug = "Comm.Debug";
    }

    /// <summary>
    /// Ack, Clear, Inhibit and Suppress are four separate codes rather than levels of one right.
    /// </summary>
    public static class Alarm
    {
        public const string View = "Alarm.View";
        public const string Ack = "Alarm.Ack";
        public const string Clear = "Alarm.Clear";
        public const string Config = "Alarm.Config";
        public const string Inhibit = "Alarm.Inhibit";
        public const string Suppress = "Alarm.Suppress";
    }

    /// <summary>
    /// Holds both Override and Bypass as separate codes alongside reset and maintenance.
    /// </summary>
    public static class Safety
    {
        public const string View = "Safety.View";
        public const string Config = "Safety.Config";
        public const string Override = "Safety.Override";
        public const string Bypass = "Safety.Bypass";
        public const string Acknowledge = "Safety.Acknowledge";
        public const string Reset = "Safety.Reset";
        public const string Maintenance = "Safety.Maintenance";
    }
}
