/*
 * Event that carries an optional set of variable structure changes; the set is fixed when the
 * event is built and may be null.
 */
using BRAVANIA.Core.Events;
using BRAVANIA.Variable.Models;

namespace BRAVANIA.Variable.Events
{
    /// <summary>
    /// 变量结构变更事件
    /// </summary>
    public sealed class VariableStructureChangedEvent : BRAVANIAEventBase
    {
        public VariableStructureChangedEvent(VariableStructureChangeSet? changeSet)
        {
            ChangeSet = changeSet;
        }

        public VariableStructureChangeSet? ChangeSet { get; }
    }
}
