/*
 * Keeps every registered variable in a slot indexed three ways: by path, by Id, and by a display
 * path built from the group plus the display name. Each write goes through type conversion,
 * optional scaling, a deadband check and a change check before a new snapshot is committed. Writes
 * and quality marks are serialized on the slot's Gate, and the resulting edge is handed to edge
 * subscriptions (bounded queues) and conflated subscriptions (latest edge per path) outside that
 * lock. Subscription callbacks run only when the consumer calls PumpEdges or FlushConflated.
 * Register, remove, rename and reset take _defLock and report through StructureChanged after the
 * lock is released. Run scopes create transient copies under Run/{runId}/, and these are removed
 * by owner when the scope is disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BRAVANIA.Variable.Abstractions;
using BRAVANIA.Variable.Evaluation;
using BRAVANIA.Variable.Models;

namespace BRAVANIA.Variable.Runtime;

/// <summary>
/// 变量的运行时存储：按路径、ID 与显示路径索引变量槽。
/// 写入经类型转换、正向换算、死区与变化判定后生成新快照，
/// 再推送给边沿订阅（逐条排队）与合并订阅（每变量仅保留最新边沿）。
/// 订阅回调在消费边界执行，永不阻塞写路径/采集线程。
/// </summary>
public sealed class VariableStore : IVariableService, IVariableDiagnostics
{
    /// <summary>
    /// Primary index, keyed by the definition path and case-insensitive; exact-path lookups hit
    /// this first and need no lock.
    /// </summary>
    private readonly ConcurrentDictionary<string, Slot> _slots = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Points at the same Slot objects as _slots; DetachSlot removes entries from both so they stay
    /// paired.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, Slot> _byId = new();
    /// <summary>
    /// Maps a normalized prefix to the owner that first claimed it; InferOwnerFromPath reads it to
    /// fill an empty Owner.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _prefixOwners = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// A plain Dictionary rather than a concurrent one, so every read and write of it happens under
    /// _defLock. One key can hold several slots whose group and display name coincide.
    /// </summary>
    private readonly Dictionary<string, List<Slot>> _byDisplayPath = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// _defLock guards structural changes and the display index; _subLock only serializes
    /// replacement of the subscription arrays.
    /// </summary>
    private readonly object _defLock = new();
    private readonly object _subLock = new();
    /// <summary>
    /// The subscription arrays are copy-on-write: they are replaced whole under _subLock, so
    /// Publish and PumpEdges can enumerate them without locking.
    /// </summary>
    private volatile EdgeSubscription[] _edgeSubs = Array.Empty<EdgeSubscription>();
    private volatile ConflatedSubscription[] _conflatedSubs = Array.Empty<ConflatedSubscription>();
    /// <summary>
    /// One counter shared by all slots, so snapshot versions increase across variables and not just
    /// within one; slot creation, applied writes and quality changes each take a number.
    /// </summary>
    private long _version;
    private long _batchVersion;
    private long _structureVersion;
    /// <summary>
    /// Acts as a 0/1 single-flight flag for FlushConflated.
    /// </summary>
    private int _flushGuard;

    /// <summary>
    /// Each slot remembers only its last 32 write attempts; older entries are overwritten.
    /// </summary>
    private const int TraceCapacity = 32;
    /// <summary>
    /// Per edge subscription; once this many edges are waiting, the oldest are dropped and counted.
    /// </summary>
    private const int DefaultEdgeQueueCapacity = 1024;

    /// <summary>
    /// Invoked synchronously on the thread that made the structural change, after _defLock is
    /// released; exceptions it throws are only logged.
    /// </summary>
    public Action<VariableStructureChangeSet> StructureChanged { get; set; }
    /// <summary>
    /// Receives conversion, formula, setter and callback faults; with no handler set they are
    /// dropped.
    /// </summary>
    public Action<string> FaultLog { get; set; }

    // ================= IVariableService =================

    public VariableSnapshot? Get(string path)
    {
        // A blank path returns null before any normalization or lookup.
        if (string.IsNullOrWhiteSpace(path))
        {
            return null;
        }
        // Resolution tries the exact path first, then the display path.
        return TryResolveSlot(path, out var slot) ? slot.Current : null;
    }

    public VariableSnapshot? GetById(Guid id)
    {
        // Registration gives every slot a non-empty Id, so an empty Id is answered without a
        // lookup.
        if (id == Guid.Empty)
        {
            return null;
        }
        return _byId.TryGetValue(id, out var slot) ? slot.Current : null;
    }

    /// <summary>
    /// Matching is a raw case-insensitive StartsWith on the definition path, so "A/B" also matches
    /// "A/BC/x". Display paths are not consulted, and the result follows dictionary enumeration
    /// order rather than GetAll's ordering.
    /// </summary>
    public IReadOnlyList<VariableSnapshot> Find(string pathPrefix)
    {
        if (string.IsNullOrWhiteSpace(pathPrefix))
        {
            return GetAll();
        }

        var result = new List<VariableSnapshot>();
        foreach (var slot in _slots.Values)
        {
            if (slot.Definition.Path.StartsWith(pathPrefix, StringComparison.OrdinalIgnoreCase))
            {
                result.Add(slot.Current);
            }
        }
        return result;
    }

    /// <summary>
    /// A negative Order sorts last, and ties sort by path. For example, Orders 2, -1 and 0 come out
    /// as 0, 2, -1.
    /// </summary>
    public IReadOnlyList<VariableSnapshot> GetAll()
        => _slots.Values
            .OrderBy(s => s.Definition.Order < 0 ? int.MaxValue : s.Definition.Order)
            .ThenBy(s => s.Definition.Path, StringComparer.OrdinalIgnoreCase)
            .Select(s => s.Current)
            .ToList();

    /// <summary>
    /// Returns the stored definition instance rather than a Clone, so changes made to it show
    /// inside the store.
    /// </summary>
    public VariableDefinition GetDefinition(string path)
        => TryResolveSlot(path, out var slot) ? slot.Definition : null;

    /// <summary>
    /// Command-side write: it honours ReadOnly, commits Good quality, skips forward scaling and
    /// deadband, and calls the binding Setter.
    /// </summary>
    public WriteResult Set(string path, object value, WriteOrigin origin)
        => Write(path, value, VarQuality.Good, origin, isRaw: false);

    /// <summary>
    /// Acquisition-side write: it bypasses ReadOnly, applies forward scaling and deadband, keeps
    /// the caller's quality, and never calls the Setter.
    /// </summary>
    public WriteResult SetRaw(string path, object raw, VarQuality quality, WriteOrigin origin)
        => Write(path, raw, quality, origin, isRaw: true);

    private WriteResult Write(string path, object value, VarQuality quality, WriteOrigin origin, bool isRaw)
    {
        if (!TryResolveSlot(path, out var slot))
        {
            return new WriteResult(WriteVerdict.NotFound, 0);
        }

        // The setter and its value are captured under the Gate but invoked only after the lock is
        // released and the edge is published, so a slow or re-entrant Setter does not hold the
        // slot.
        Action<object> setterToInvoke = null;
        object setterValue = null;

        // The edge is built inside the lock so that its value, quality and version match the
        // snapshot just committed.
        var edge = default(VariableEdge);
        WriteResult result;
        lock (slot.Gate)
        {
            var definition = slot.Definition;
            var old = slot.Current;

            // ReadOnly blocks only command writes; raw acquisition writes still land. The refused
            // attempt is traced with the unchanged version.
            if (!isRaw && definition.Access == VarAccess.ReadOnly)
            {
                return Trace(slot, origin, value, WriteVerdict.ReadOnly, old.Version);
            }

            object converted;
            // If conversion fails, the snapshot is left untouched and the attempt is traced as
            // Rejected.
            try { converted = VariableValueConverter.ConvertValue(definition.Type, value); }
            catch (Exception ex)
            {
                FaultLog?.Invoke($"变量 {definition.Path} 值转换失败，拒绝写入: {ex.Message}");
                return Trace(slot, origin, value, WriteVerdict.Rejected, old.Version);
            }

            var engValue = converted;
            if (isRaw)
            {
                engValue = ApplyForwardScale(definition, converted);
                // Deadband applies only when the quality is unchanged, Deadband is positive, the
                // type is numeric, and both values convert to double. Example: with Deadband 0.5
                // and old value 10.0, the value 10.3 is suppressed (0.3 < 0.5), but 10.5 passes.
                // Any quality change skips suppression.
                if (old.Quality == quality && definition.Deadband > 0
                    && IsNumeric(definition.Type)
                    && TryToDouble(old.Value, out var oldNumber)
                    && TryToDouble(engValue, out var newNumber)
                    && Math.Abs(newNumber - oldNumber) < definition.Deadband)
                {
                    return Trace(slot, origin, engValue, WriteVerdict.DeadbandSuppressed, old.Version);
                }
            }

            // Numeric values are compared as doubles, so int 5 equals long 5. A raw write with a
            // new quality counts as a change. A command write ignores quality here, so the same
            // value written onto a non-Good snapshot is reported Unchanged and keeps its quality.
            if (ValuesEqual(definition.Type, old.Value, engValue) && (!isRaw || old.Quality == quality))
            {
                return Trace(slot, origin, engValue, WriteVerdict.Unchanged, old.Version);
            }

            // The version is taken only after the change is confirmed, so refused, suppressed and
            // unchanged writes consume no version numbers.
            var version = Interlocked.Increment(ref _version);
            var snapshot = new VariableSnapshot(
                definition.Id,
                definition.Path,
                engValue,
                isRaw ? quality : VarQuality.Good,
                DateTime.Now,
                version);
            // Commit swaps one volatile reference, so readers of Current see either the whole old
            // snapshot or the whole new one.
            slot.Commit(snapshot);
            result = Trace(slot, origin, engValue, WriteVerdict.Applied, version);

            if (!isRaw)
            {
                // The Setter receives the inverse-scaled value, that is, the engineering value
                // converted back to device units.
                var setter = slot.Binding?.Setter;
                if (setter != null)
                {
                    setterToInvoke = setter;
                    setterValue = ApplyInverseScale(definition, engValue);
                }
            }

            edge = new VariableEdge(definition.Path, engValue, snapshot.Quality, snapshot.Timestamp, version);
        }

        // Publish only enqueues or records the edge; no subscriber callback runs on this thread.
        Publish(edge);

        if (setterToInvoke != null)
        {
            // A Setter failure does not roll back the committed value, and the result stays
            // Applied. An extra trace entry is added with ":SetterFault" appended to the source.
            try { setterToInvoke(setterValue); }
            catch (Exception ex)
            {
                // The Gate is taken again because the trace ring buffer is not synchronized
                // itself, and SnapshotTrace reads it under the same lock.
                lock (slot.Gate)
                {
                    slot.RecordTrace(new VariableWriteTrace(DateTime.Now, origin.Source + ":SetterFault", setterValue, WriteVerdict.Applied, result.Version));
                }
                FaultLog?.Invoke($"变量 {slot.Definition.Path} Setter 执行失败: {ex.Message}");
            }
        }
        return result;
    }

    /// <summary>
    /// Callers hold the slot Gate; every verdict path through Write and MarkQuality records a trace
    /// entry before returning.
    /// </summary>
    private static WriteResult Trace(Slot slot, WriteOrigin origin, object value, WriteVerdict verdict, long version)
    {
        slot.RecordTrace(new VariableWriteTrace(DateTime.Now, origin.Source, value, verdict, version));
        return new WriteResult(verdict, version);
    }

    /// <summary>
    /// 边沿订阅（队列模式）：按变量写入顺序逐条交付，产生即记账、
    /// 边界消费、满溢丢旧计数。回调永不阻塞写路径/采集线程。
    /// </summary>
    public IDisposable SubscribeEdges(string pathOrPrefix, Action<VariableEdge> callback)
    {
        // A null callback throws; the subscription key is resolved once, at subscribe time, and
        // later renames do not change it.
        ArgumentNullException.ThrowIfNull(callback);
        // If pathOrPrefix names an existing variable by its display path, the subscription is
        // bound to that variable's real path.
        var sub = new EdgeSubscription(ResolveSubscriptionPath(pathOrPrefix), callback, DefaultEdgeQueueCapacity, this);
        lock (_subLock)
        {
            // Copy-on-write append: a Publish running on another thread sees either the old array
            // or the new one, never a half-built array.
            _edgeSubs = Append(_edgeSubs, sub);
        }
        return sub;
    }

    /// <summary>
    /// 合并订阅：仅保留每个变量的最新边沿，
    /// 消费侧按刷新间隔取值；写入洪峰下有界。回调不在写路径线程上执行。
    /// </summary>
    public IDisposable SubscribeConflated(string pathOrPrefix, Action<VariableBatch> callback)
    {
        ArgumentNullException.ThrowIfNull(callback);
        // The same subscribe-time key resolution as for edge subscriptions applies.
        var sub = new ConflatedSubscription(ResolveSubscriptionPath(pathOrPrefix), callback, this);
        lock (_subLock)
        {
            _conflatedSubs = Append(_conflatedSubs, sub);
        }
        return sub;
    }

    private void Publish(VariableEdge edge)
    {
        // Each foreach reads the array field once, so a subscription added or removed mid-publish
        // affects only later edges.
        foreach (var s in _edgeSubs)
        {
            if (s.Matches(edge.Path))
            {
                s.Enqueue(edge);
            }
        }
        foreach (var s in _conflatedSubs)
        {
            if (s.Matches(edge.Path))
            {
                s.Record(edge);
            }
        }
    }

    /// <summary>
    /// 把边沿订阅队列里累积的边沿交付回调（消费边界调用；回调里抛出的异常只记录，
    /// 不影响其他订阅与队列）。
    /// </summary>
    public void PumpEdges()
    {
        // Callbacks run on the caller's thread. Each queue is drained until empty, including edges
        // enqueued while draining.
        foreach (var s in _edgeSubs)
        {
            s.Drain(FaultLog);
        }
    }

    /// <summary>
    /// 把合并订阅待办刷新为一个批次发布（按刷新间隔调用）。
    /// 单飞守卫；回调里抛出的异常只记录，绝不阻止后续刷新。
    /// </summary>
    public void FlushConflated()
    {
        // If another flush is already running, this call returns at once without waiting; pending
        // edges stay for the next flush.
        if (Interlocked.CompareExchange(ref _flushGuard, 1, 0) != 0)
        {
            return;
        }
        try
        {
            foreach (var s in _conflatedSubs)
            {
                s.Flush(this, FaultLog);
            }
        }
        finally
        {
            // Releasing the flag in finally keeps any exception escaping a Flush from blocking all
            // later flushes.
            Interlocked.Exchange(ref _flushGuard, 0);
        }
    }

    /// <summary>
    /// One counter is shared by all conflated subscriptions, so batch versions increase across
    /// subscribers.
    /// </summary>
    internal long NextBatchVersion() => Interlocked.Increment(ref _batchVersion);

    /// <summary>
    /// Called from the subscription's Dispose; only the array is updated, and edges already queued
    /// are left behind.
    /// </summary>
    private void Remove(EdgeSubscription sub)
    {
        lock (_subLock)
        {
            _edgeSubs = Remove(_edgeSubs, sub);
        }
    }

    private void Remove(ConflatedSubscription sub)
    {
        lock (_subLock)
        {
            _conflatedSubs = Remove(_conflatedSubs, sub);
        }
    }

    private static T[] Append<T>(T[] source, T item)
    {
        var next = new T[source.Length + 1];
        Array.Copy(source, next, source.Length);
        next[^1] = item;
        return next;
    }

    /// <summary>
    /// An item not found returns the same array. Otherwise the elements on both sides are copied
    /// around the gap; for example, removing b from [a,b,c] (index 1) gives [a,c].
    /// </summary>
    private static T[] Remove<T>(T[] source, T item)
    {
        var index = Array.IndexOf(source, item);
        if (index < 0)
        {
            return source;
        }
        var next = new T[source.Length - 1];
        Array.Copy(source, 0, next, 0, index);
        Array.Copy(source, index + 1, next, index, source.Length - index - 1);
        return next;
    }

    /// <summary>
    /// Publishes a single Add or Update change immediately.
    /// </summary>
    public void Register(VariableDefinition definition, VariableBinding binding = null)
    {
        RegisterInternal(definition, binding, transient: false, notify: true);
    }

    /// <summary>
    /// A null sequence does nothing, and invalid entries are skipped. All resulting changes go out
    /// as one change set.
    /// </summary>
    public void RegisterRange(IEnumerable<VariableDefinition> definitions)
    {
        if (definitions == null)
        {
            return;
        }
        var changes = new List<VariableStructureChange>();
        foreach (var definition in definitions)
        {
            var change = RegisterInternal(definition, null, false, notify: false);
            if (change != null)
            {
                changes.Add(change);
            }
        }
        PublishStructure(changes);
    }

    private VariableStructureChange RegisterInternal(VariableDefinition definition, VariableBinding binding, bool transient, bool notify)
    {
        // A missing definition or a blank path is ignored and produces no change.
        if (definition == null || string.IsNullOrWhiteSpace(definition.Path))
        {
            return null;
        }

        // An inferred owner is written back onto the caller's definition object; with no matching
        // prefix owner, it becomes the empty string.
        if (string.IsNullOrEmpty(definition.Owner))
        {
            definition.Owner = InferOwnerFromPath(definition.Path) ?? string.Empty;
        }

        VariableStructureChange change;
        lock (_defLock)
        {
            // EnsureId also writes the Id onto the caller's object. For an existing path the
            // stored Id is kept, because UpdateExisting clones the old definition.
            EnsureId(definition);
            // The existing slot is found by exact path only (case-insensitive), never by display
            // path.
            if (_slots.TryGetValue(definition.Path, out var existing))
            {
                change = UpdateExisting(existing, definition);
            }
            else
            {
                var slot = CreateSlot(definition, transient);
                // The new slot stores a Clone, so later edits to the caller's definition do not
                // reach the store.
                _slots[definition.Path] = slot;
                _byId[definition.Id] = slot;
                AddDisplayIndex(slot);
                change = new VariableStructureChange { Kind = VariableStructureChangeKind.Add, Path = definition.Path, Definition = Clone(definition) };
            }

            // A binding with neither getter nor setter, or a null binding, leaves any existing
            // binding in place. Bind, by contrast, clears it.
            if (binding != null && (binding.Getter != null || binding.Setter != null))
            {
                if (_slots.TryGetValue(definition.Path, out var slotForBinding))
                {
                    slotForBinding.Binding = binding;
                }
            }
        }

        // Transient registrations never publish and return null, so batch callers do not collect
        // them.
        if (notify && change != null && !transient)
        {
            PublishStructure(new[] { change });
        }
        return transient ? null : change;
    }

    private VariableStructureChange UpdateExisting(Slot slot, VariableDefinition incoming)
    {
        // Some fields are always replaced (Type, Source, Access, IoChannel, Deadband, Kind,
        // Owner). Nullable text keeps the old value when the incoming one is null; PollIntervalMs
        // is kept unless the new one is positive, and Order is kept unless the new one is
        // non-negative. Id and Path stay as stored.
        var old = slot.Definition;
        var merged = Clone(old);
        merged.DisplayName = incoming.DisplayName ?? old.DisplayName;
        merged.Type = incoming.Type;
        merged.Source = incoming.Source;
        merged.Access = incoming.Access;
        merged.Formula = incoming.Formula ?? old.Formula;
        merged.Unit = incoming.Unit ?? old.Unit;
        merged.ScaleForward = incoming.ScaleForward ?? old.ScaleForward;
        merged.ScaleInverse = incoming.ScaleInverse ?? old.ScaleInverse;
        merged.IoChannel = incoming.IoChannel;
        merged.PollIntervalMs = incoming.PollIntervalMs > 0 ? incoming.PollIntervalMs : old.PollIntervalMs;
        merged.Deadband = incoming.Deadband;
        merged.Remarks = incoming.Remarks ?? old.Remarks;
        merged.Order = incoming.Order >= 0 ? incoming.Order : old.Order;
        merged.Kind = incoming.Kind;
        merged.Owner = incoming.Owner ?? string.Empty;
        // DefaultValue comes only from the incoming definition; a null incoming default gives the
        // type default, not the previous default.
        merged.DefaultValue = incoming.DefaultValue != null
            ? VariableValueConverter.ConvertValue(incoming.Type, incoming.DefaultValue)
            : VariableValueConverter.GetDefaultValue(incoming.Type);

        // The old display key must be computed and removed before Definition is replaced, because
        // the key is derived from the definition.
        var oldDisplayPath = CreateDisplayPath(old.Path, old.DisplayName);
        RemoveDisplayIndex(slot, oldDisplayPath);
        slot.Definition = merged;
        AddDisplayIndex(slot);

        // The value is read and committed under the slot's gate, so a write that lands meanwhile
        // is converted too instead of being overwritten. A value the new type cannot take gives
        // way to the new default, so the registration, and the rest of a batch, still go through.
        lock (slot.Gate)
        {
            var oldSnapshot = slot.Current;
            object? convertedValue;
            try { convertedValue = VariableValueConverter.ConvertValue(merged.Type, oldSnapshot.Value); }
            catch (Exception ex)
            {
                FaultLog?.Invoke($"变量 {merged.Path} 旧值无法转换为新类型，改用默认值: {ex.Message}");
                convertedValue = merged.DefaultValue;
            }
            // Quality, Timestamp and Version are kept; only Value, Id and Path change. No edge is
            // published for the converted value.
            slot.Commit(oldSnapshot with { Id = merged.Id, Path = merged.Path, Value = convertedValue });
        }

        // Change sets carry Clones, so handlers cannot alter stored definitions.
        return new VariableStructureChange { Kind = VariableStructureChangeKind.Update, Path = merged.Path, Definition = Clone(merged) };
    }

    private Slot CreateSlot(VariableDefinition definition, bool transient)
    {
        // A default that fails to convert throws out of registration; no slot is created for it.
        var value = definition.DefaultValue != null
            ? VariableValueConverter.ConvertValue(definition.Type, definition.DefaultValue)
            : VariableValueConverter.GetDefaultValue(definition.Type);
        // New slots start with Uncertain quality and take a fresh global version.
        var snapshot = new VariableSnapshot(
            definition.Id,
            definition.Path,
            value,
            VarQuality.Uncertain,
            DateTime.Now,
            Interlocked.Increment(ref _version));
        return new Slot(Clone(definition), snapshot) { Transient = transient };
    }

    public void Remove(string path)
    {
        // Removal matches the exact stored path only; display paths are not resolved here.
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }
        VariableStructureChange change = null;
        var transient = false;
        lock (_defLock)
        {
            if (_slots.TryGetValue(path, out var slot))
            {
                // System variables are refused with a log entry, and no change is published.
                if (slot.Definition.Kind == VariableKind.System)
                {
                    FaultLog?.Invoke($"拒绝删除系统变量: {path}");
                    return;
                }
                DetachSlot(slot);
                transient = slot.Transient;
                // The change carries the path as passed in, which may differ in letter case from
                // the stored path.
                change = new VariableStructureChange { Kind = VariableStructureChangeKind.Remove, Path = path };
            }
        }
        // Removing a transient slot is not reported to structure listeners.
        if (change != null && !transient)
        {
            PublishStructure(new[] { change });
        }
    }

    /// <summary>按路径前缀（组或子树）移除变量槽；系统变量除非显式指定否则跳过。</summary>
    public void RemoveByPrefix(string pathPrefix, bool includeSystem = false)
    {
        if (string.IsNullOrWhiteSpace(pathPrefix))
        {
            return;
        }
        // Matching on prefix plus "/" keeps "A/B" from also removing "A/BC/x".
        string prefix = NormalizePrefix(pathPrefix);
        var changes = new List<VariableStructureChange>();
        lock (_defLock)
        {
            // The matches are materialized with ToList before DetachSlot mutates _slots.
            foreach (var slot in _slots.Values
                .Where(s => (s.Definition.Path.Equals(prefix, StringComparison.OrdinalIgnoreCase)
                             || s.Definition.Path.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase))
                            && (includeSystem || s.Definition.Kind != VariableKind.System))
                .ToList())
            {
                DetachSlot(slot);
                if (!slot.Transient)
                {
                    changes.Add(new VariableStructureChange { Kind = VariableStructureChangeKind.Remove, Path = slot.Definition.Path });
                }
            }
        }
        // An empty change list is dropped inside PublishStructure, so removing nothing notifies
        // nobody.
        PublishStructure(changes);
    }

    /// <summary>
    /// 原子重命名路径前缀：无匹配槽或目标路径冲突时返回 false，不做任何修改。
    /// </summary>
    public bool RenameByPrefix(string oldPrefix, string newPrefix)
    {
        string oldNorm = NormalizePrefix(oldPrefix);
        string newNorm = NormalizePrefix(newPrefix);
        // Blank prefixes, or old and new prefixes equal ignoring case, return false without taking
        // the lock.
        if (string.IsNullOrWhiteSpace(oldNorm)
            || string.IsNullOrWhiteSpace(newNorm)
            || string.Equals(oldNorm, newNorm, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }
        // Only paths strictly under oldNorm + "/" move; a variable whose path equals oldNorm
        // itself is not renamed.
        string oldWithSlash = oldNorm + "/";
        var changes = new List<VariableStructureChange>();

        lock (_defLock)
        {
            var affected = _slots.Values
                .Where(s => s.Definition.Path.StartsWith(oldWithSlash, StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (affected.Count == 0)
            {
                return false;
            }
            // A target may collide with a path that is itself being moved away. Example: renaming
            // "A" to "A/A" with slots "A/x" and "A/A/x" targets "A/A/x" and "A/A/A/x", which is
            // allowed because "A/A/x" is in this set.
            var oldPaths = affected.Select(s => s.Definition.Path).ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Example: with old prefix "Line1" and new prefix "Line2", "Line1/Temp" becomes
            // "Line2/Temp".
            var renames = affected.Select(s => (slot: s, newPath: newNorm + s.Definition.Path.Substring(oldNorm.Length))).ToList();
            // Any collision with an unrelated existing path aborts before anything has changed.
            if (renames.Any(m => _slots.ContainsKey(m.newPath) && !oldPaths.Contains(m.newPath)))
            {
                return false;
            }
            foreach (var (slot, newPath) in renames)
            {
                // A new Slot is built with the same Id, binding, Transient flag and current
                // snapshot. Its trace history and poll health start empty.
                DetachSlot(slot);
                // Each rename is reported as a Remove of the old path followed by an Add of the
                // new path.
                changes.Add(new VariableStructureChange { Kind = VariableStructureChangeKind.Remove, Path = slot.Definition.Path });
                var def = Clone(slot.Definition);
                def.Path = newPath;
                var renamedSlot = new Slot(def, slot.Current with { Id = def.Id, Path = newPath }) { Transient = slot.Transient, Binding = slot.Binding };
                _slots[newPath] = renamedSlot;
                _byId[def.Id] = renamedSlot;
                AddDisplayIndex(renamedSlot);
                changes.Add(new VariableStructureChange { Kind = VariableStructureChangeKind.Add, Path = newPath, Definition = Clone(def) });
            }
        }
        PublishStructure(changes);
        return true;
    }

    public int RemoveByOwner(string owner)
    {
        // An empty owner removes nothing.
        if (string.IsNullOrEmpty(owner))
        {
            return 0;
        }
        var changes = new List<VariableStructureChange>();
        var removed = 0;
        lock (_defLock)
        {
            var victims = _slots.Values
                .Where(s => string.Equals(s.Definition.Owner ?? string.Empty, owner, StringComparison.Ordinal))
                .ToList();
            foreach (var slot in victims)
            {
                DetachSlot(slot);
                // The count includes transient slots, even though only non-transient removals are
                // published.
                removed++;
                if (!slot.Transient)
                {
                    changes.Add(new VariableStructureChange { Kind = VariableStructureChangeKind.Remove, Path = slot.Definition.Path });
                }
            }
        }
        PublishStructure(changes);
        return removed;
    }

    public void RegisterPrefix(string prefix, string owner)
    {
        // A blank prefix or owner is ignored, as is a prefix that normalizes to nothing.
        if (string.IsNullOrWhiteSpace(prefix) || string.IsNullOrWhiteSpace(owner))
        {
            return;
        }
        string normalized = NormalizePrefix(prefix);
        if (normalized.Length == 0)
        {
            return;
        }
        // The first owner to claim a prefix keeps it. A different owner is logged and ignored; the
        // same owner registering again is silent.
        _prefixOwners.AddOrUpdate(normalized, owner, (_, existing) =>
        {
            if (!string.Equals(existing, owner, StringComparison.Ordinal))
            {
                FaultLog?.Invoke($"路径前缀冲突: '{normalized}' 已由 '{existing}' 登记，'{owner}' 重复登记被忽略");
            }
            return existing;
        });
    }

    public void ResetTo(IEnumerable<VariableDefinition> definitions)
    {
        lock (_defLock)
        {
            // Reset drops bindings and transient run variables, while prefix owners are kept;
            // subscribers get one Reset change instead of per-variable removes.
            _slots.Clear();
            // Display-path entries are cleared together with both main indexes so that no stale
            // group survives the reset.
            _byId.Clear();
            _byDisplayPath.Clear();
            foreach (var definition in definitions ?? Enumerable.Empty<VariableDefinition>())
            {
                if (definition == null || string.IsNullOrWhiteSpace(definition.Path))
                {
                    continue;
                }
                // EnsureId writes generated Ids back onto the caller's definitions.
                EnsureId(definition);
                var slot = CreateSlot(definition, false);
                _slots[definition.Path] = slot;
                _byId[definition.Id] = slot;
                AddDisplayIndex(slot);
            }
        }
        // A single Reset change is published even when the new definitions match the old ones; it
        // is delivered only if a hook is set.
        PublishStructure(new[] { new VariableStructureChange { Kind = VariableStructureChangeKind.Reset, Path = string.Empty } });
    }

    /// <summary>
    /// Returns Clones in dictionary enumeration order, not in GetAll's ordering.
    /// </summary>
    public IReadOnlyList<VariableDefinition> SnapshotDefinitions()
        => _slots.Values.Select(s => Clone(s.Definition)).ToList();

    /// <summary>
    /// 运行隔离作用域：只在自己的 Run/{runId}/ 命名空间内
    /// 创建/写入变量，读取可跨到全局。
    /// 所属关系由变量定义里的 Owner 字段表达（Owner = "Run:{runId}"）。
    /// </summary>
    public IVariableScope CreateScope(string runId = null)
        => new VariableScope(this, string.IsNullOrWhiteSpace(runId) ? Guid.NewGuid().ToString("N") : runId);

    /// <summary>
    /// Removes the entries only while they still hold this slot, so a slot a rename has just put
    /// under the same path or ID stays.
    /// </summary>
    private void DetachSlot(Slot slot)
    {
        // The entries to remove are keyed from the slot's current Definition, so this must run
        // before that Definition is replaced.
        _slots.TryRemove(new KeyValuePair<string, Slot>(slot.Definition.Path, slot));
        if (slot.Definition.Id != Guid.Empty)
        {
            _byId.TryRemove(new KeyValuePair<Guid, Slot>(slot.Definition.Id, slot));
        }
        RemoveDisplayIndex(slot, CreateDisplayPath(slot.Definition.Path, slot.Definition.DisplayName));
    }

    private void PublishStructure(IReadOnlyList<VariableStructureChange> changes)
    {
        if (changes == null || changes.Count == 0)
        {
            return;
        }
        // The hook is read once into a local so that a concurrent unset cannot null it between the
        // check and the call.
        var hook = StructureChanged;
        if (hook == null)
        {
            return;
        }
        var set = new VariableStructureChangeSet
        {
            Version = Interlocked.Increment(ref _structureVersion),
            Changes = changes,
        };
        try
        {
            hook(set);
        }
        catch (Exception ex)
        {
            FaultLog?.Invoke($"StructureChanged 钩子异常: {ex.Message}");
        }
    }

    // ================= 绑定与质量 =================

    public void Bind(string path, VariableBinding binding)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }
        // A path that does not resolve is ignored silently.
        if (!TryResolveSlot(path, out var slot))
        {
            return;
        }
        // A binding with neither getter nor setter is stored as null, which clears any existing
        // binding.
        slot.Binding = binding != null && (binding.Getter != null || binding.Setter != null) ? binding : null;
    }

    public IReadOnlyList<PollableBinding> GetPollableBindings()
    {
        var result = new List<PollableBinding>();
        foreach (var slot in _slots.Values)
        {
            var binding = slot.Binding;
            // Only getters whose binding has a positive PollIntervalMs qualify; the definition's
            // own PollIntervalMs is not used here.
            if (binding?.Getter != null && binding.PollIntervalMs > 0)
            {
                result.Add(new PollableBinding(slot.Definition.Path, binding.Getter, binding.PollIntervalMs));
            }
        }
        return result;
    }

    /// <summary>
    /// Changes quality only and keeps the value. It bypasses ReadOnly and deadband, and the same
    /// quality returns Unchanged without taking a version.
    /// </summary>
    public WriteResult MarkQuality(string path, VarQuality quality, WriteOrigin origin)
    {
        if (!TryResolveSlot(path, out var slot))
        {
            return new WriteResult(WriteVerdict.NotFound, 0);
        }

        VariableEdge edge;
        WriteResult result;
        lock (slot.Gate)
        {
            var current = slot.Current;
            if (current.Quality == quality)
            {
                return Trace(slot, origin, current.Value, WriteVerdict.Unchanged, current.Version);
            }
            var version = Interlocked.Increment(ref _version);
            // The with-expression keeps Value, Id and Path, and refreshes Timestamp and Version.
            var snapshot = current with { Quality = quality, Timestamp = DateTime.Now, Version = version };
            slot.Commit(snapshot);
            result = Trace(slot, origin, current.Value, WriteVerdict.Applied, version);
            edge = new VariableEdge(slot.Definition.Path, snapshot.Value, quality, snapshot.Timestamp, version);
        }
        // Published outside the Gate, like Write.
        Publish(edge);
        return result;
    }

    // ================= 追溯/诊断 =================

    public IReadOnlyList<VariableWriteTrace> GetTrace(string path)
        => TryResolveSlot(path, out var slot) ? slot.SnapshotTrace() : Array.Empty<VariableWriteTrace>();

    /// <summary>
    /// Only slots with a binding are listed; the health fields are read without a lock.
    /// </summary>
    public IReadOnlyList<BindingHealth> GetBindingHealth()
    {
        var result = new List<BindingHealth>();
        foreach (var slot in _slots.Values)
        {
            if (slot.Binding != null)
            {
                result.Add(new BindingHealth(slot.Definition.Path, slot.Binding.Getter != null, slot.Binding.Setter != null, slot.GetterFailing, slot.LastPollTime, slot.SuppressedFailureCount, slot.LastFailureMessage));
            }
        }
        return result;
    }

    public IReadOnlyList<SubscriptionStats> GetSubscriptionStats()
        => _edgeSubs.Select(s => s.Stats()).ToList();

    public void NotePollSuccess(string path, DateTime when)
    {
        // An unknown path is ignored. On success the failure state and the suppressed count are
        // cleared.
        if (TryResolveSlot(path, out var slot))
        {
            slot.LastPollTime = when;
            slot.GetterFailing = false;
            slot.SuppressedFailureCount = 0;
            slot.LastFailureMessage = null;
        }
    }

    /// <summary>返回 true 表示应上报（首次失败或错误信息变化）；false 表示仅累加。</summary>
    public bool NotePollFailure(string path, DateTime when, string message)
    {
        if (!TryResolveSlot(path, out var slot))
        {
            return false;
        }
        slot.LastPollTime = when;
        // Example: the failures "timeout", "timeout", "refused" return true, then false
        // (SuppressedFailureCount 1), then true. The count stays 1 until NotePollSuccess resets
        // it.
        var firstOrChanged = !slot.GetterFailing || !string.Equals(slot.LastFailureMessage, message, StringComparison.Ordinal);
        if (!firstOrChanged)
        {
            slot.SuppressedFailureCount++;
        }
        slot.GetterFailing = true;
        slot.LastFailureMessage = message;
        return firstOrChanged;
    }

    private bool TryResolveSlot(string path, out Slot slot)
    {
        slot = null;
        // Lookups go through VariablePath.Normalize, so callers may pass unnormalized forms.
        var normalized = Models.VariablePath.Normalize(path);
        if (string.IsNullOrWhiteSpace(normalized))
        {
            return false;
        }
        // The exact-path hit needs no lock, because _slots is concurrent.
        if (_slots.TryGetValue(normalized, out slot))
        {
            return true;
        }
        lock (_defLock)
        {
            // The display fallback needs _defLock; when several slots share a display path, the
            // first one added wins.
            if (_byDisplayPath.TryGetValue(normalized, out var group) && group.Count > 0)
            {
                slot = group[0];
                return true;
            }
        }
        return false;
    }

    /// <summary>订阅键归一：空 → 全量；以 "/" 结尾 → 前缀；
    /// 否则解析为变量精确路径（无此变量则回退归一化路径 —— 未来变量仍可匹配）。</summary>
    private string ResolveSubscriptionPath(string pathOrPrefix)
    {
        var raw = pathOrPrefix ?? string.Empty;
        // A blank key subscribes to every variable.
        if (string.IsNullOrWhiteSpace(raw))
        {
            return string.Empty;
        }
        if (raw.EndsWith("/", StringComparison.Ordinal))
        {
            // The slash is added back after normalizing so that Matches treats the key as a
            // prefix.
            return Models.VariablePath.Normalize(raw) + "/";
        }
        // A name that does not resolve still subscribes by its normalized path, so a variable
        // registered later under it will match.
        return TryResolveSlot(raw, out var slot) ? slot.Definition.Path : Models.VariablePath.Normalize(raw);
    }

    /// <summary>采集侧工程值：把设备/模拟器原始返回值按正向公式换算成工程单位。</summary>
    private object ApplyForwardScale(VariableDefinition def, object rawValue)
    {
        // No formula, a non-numeric type, or a value that does not convert to double leaves the
        // raw value as it is. Otherwise the formula result is converted back to the variable's
        // type.
        if (string.IsNullOrWhiteSpace(def.ScaleForward) || !IsNumeric(def.Type) || !TryToDouble(rawValue, out var d))
        {
            return rawValue;
        }
        try
        {
            return VariableValueConverter.ConvertValue(def.Type, ScaleFormulaEvaluator.EvaluateForward(def.ScaleForward, d));
        }
        catch (Exception ex)
        {
            // A formula failure is logged, and the write continues with the unscaled value.
            FaultLog?.Invoke($"变量 {def.Path} 正向公式求值失败，使用原始值: {ex.Message}");
            return rawValue;
        }
    }

    /// <summary>命令侧设备值：把工程值按逆向公式换算回原始设备值。</summary>
    private object ApplyInverseScale(VariableDefinition def, object engValue)
    {
        // Mirrors forward scaling for the command side; on failure the engineering value is sent
        // to the Setter.
        if (string.IsNullOrWhiteSpace(def.ScaleInverse) || !IsNumeric(def.Type) || !TryToDouble(engValue, out var d))
        {
            return engValue;
        }
        try
        {
            return VariableValueConverter.ConvertValue(def.Type, ScaleFormulaEvaluator.EvaluateInverse(def.ScaleInverse, d));
        }
        catch (Exception ex)
        {
            FaultLog?.Invoke($"变量 {def.Path} 逆向公式求值失败，使用原值下发: {ex.Message}");
            return engValue;
        }
    }

    /// <summary>
    /// Only Int, Long and Double count as numeric; deadband, scaling and numeric equality depend on
    /// this.
    /// </summary>
    private static bool IsNumeric(VarType type) => type is VarType.Int or VarType.Long or VarType.Double;

    /// <summary>
    /// Common numeric boxes are read directly. Other values go through ToString and
    /// double.TryParse, which uses the current culture; null yields false.
    /// </summary>
    private static bool TryToDouble(object value, out double result)
    {
        result = 0;
        switch (value)
        {
            case null: return false;
            case double d: result = d; return true;
            case float f: result = f; return true;
            case int n: result = n; return true;
            case long l: result = l; return true;
            default: return double.TryParse(value.ToString(), out result);
        }
    }

    private static bool ValuesEqual(VarType type, object oldValue, object newValue)
    {
        // Non-numeric types compare with object.Equals.
        if (!IsNumeric(type))
        {
            return Equals(oldValue, newValue);
        }
        // For numeric types, a value that cannot convert to double is never equal, even to itself,
        // so such writes proceed.
        return TryToDouble(oldValue, out var oldNumber) && TryToDouble(newValue, out var newNumber) && oldNumber.Equals(newNumber);
    }

    /// <summary>
    /// Trims whitespace, then slashes; for example, " /A/B/ " becomes "A/B".
    /// </summary>
    private static string NormalizePrefix(string prefix) => (prefix ?? string.Empty).Trim().Trim('/');

    private string InferOwnerFromPath(string path)
    {
        // With no prefix owners registered, the path is not examined at all.
        if (string.IsNullOrWhiteSpace(path) || _prefixOwners.IsEmpty)
        {
            return null;
        }
        var segments = Models.VariablePath.Segments(path, stripGlobalPrefix: true);
        if (segments.Length == 0)
        {
            return null;
        }
        // Only the first segment, after VariablePath strips the global prefix, is looked up in the
        // prefix owners.
        return _prefixOwners.TryGetValue(segments[0], out var owner) ? owner : null;
    }

    private static void EnsureId(VariableDefinition definition)
    {
        // Only an empty Id is replaced, so an explicitly assigned Id is kept.
        if (definition.Id == Guid.Empty)
        {
            definition.Id = CreateStableId(definition.Path);
        }
    }

    private static Guid CreateStableId(string path)
    {
        // A path that normalizes to blank gets a random Guid, which is not stable across runs.
        var normalizedPath = Models.VariablePath.Normalize(path ?? string.Empty);
        if (string.IsNullOrWhiteSpace(normalizedPath))
        {
            return Guid.NewGuid();
        }
        // The normalized path is upper-cased before hashing, so paths differing only in letter
        // case get the same Id, matching the case-insensitive indexes.
        var hash = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes("BRAVANIA.Variable:" + normalizedPath.ToUpperInvariant()));
        var guidBytes = hash.Take(16).ToArray();
        // The high bits of bytes 7 and 8 are overwritten with fixed patterns; the result is still
        // deterministic for a given path.
        guidBytes[7] = unchecked((byte)((guidBytes[7] & 0x0F) | 0x50));
        guidBytes[8] = unchecked((byte)((guidBytes[8] & 0x3F) | 0x80));
        return new Guid(guidBytes);
    }

    private static string CreateDisplayPath(string path, string name)
    {
        // With a group and a name, the key is group + "/" + trimmed name; with only a name, the
        // name alone; with no name, the path's leaf.
        var leaf = name?.Trim() ?? string.Empty;
        var group = Models.VariablePath.ExtractGroupPath(path);
        if (!string.IsNullOrWhiteSpace(group) && !string.IsNullOrWhiteSpace(leaf))
        {
            return group + "/" + leaf;
        }
        return string.IsNullOrWhiteSpace(leaf) ? Models.VariablePath.ExtractLeaf(path) : leaf;
    }

    private void AddDisplayIndex(Slot slot)
    {
        var key = CreateDisplayPath(slot.Definition.Path, slot.Definition.DisplayName);
        if (!_byDisplayPath.TryGetValue(key, out var group))
        {
            group = new List<Slot>(1);
            _byDisplayPath[key] = group;
        }
        // The Contains check keeps a slot from appearing twice in a group when it is re-indexed.
        if (!group.Contains(slot))
        {
            group.Add(slot);
        }
    }

    private void RemoveDisplayIndex(Slot slot, string key)
    {
        if (_byDisplayPath.TryGetValue(key, out var group))
        {
            group.Remove(slot);
            // Empty groups are removed so that TryResolveSlot's Count check and the dictionary
            // stay small.
            if (group.Count == 0)
            {
                _byDisplayPath.Remove(key);
            }
        }
    }

    /// <summary>
    /// A shallow copy: DefaultValue is shared by reference, and a null Owner becomes the empty
    /// string.
    /// </summary>
    private static VariableDefinition Clone(VariableDefinition source) => new()
    {
        Id = source.Id,
        Path = source.Path,
        DisplayName = source.DisplayName,
        Type = source.Type,
        DefaultValue = source.DefaultValue,
        Source = source.Source,
        Access = source.Access,
        Formula = source.Formula,
        Unit = source.Unit,
        ScaleForward = source.ScaleForward,
        ScaleInverse = source.ScaleInverse,
        IoChannel = source.IoChannel,
        PollIntervalMs = source.PollIntervalMs,
        Deadband = source.Deadband,
        Remarks = source.Remarks,
        Order = source.Order,
        Kind = source.Kind,
        Owner = source.Owner ?? string.Empty
    };

    /// <summary>
    /// 变量槽：持有定义、当前快照与写入追溯环形缓冲；Gate 串行化同一变量的写路径。
    /// </summary>
    private sealed class Slot
    {
        /// <summary>
        /// Serializes writes, quality marks and trace access for this slot only; different slots
        /// never contend.
        /// </summary>
        public readonly object Gate = new();
        private readonly VariableWriteTrace[] _trace = new VariableWriteTrace[TraceCapacity];
        private int _traceCount;
        private int _traceHead;
        /// <summary>
        /// Held as object and cast back in Current, so every read goes through the volatile field.
        /// </summary>
        private volatile object _snapshot;

        public Slot(VariableDefinition definition, VariableSnapshot snapshot)
        {
            Definition = definition;
            _snapshot = snapshot;
        }

        /// <summary>
        /// Replaced by UpdateExisting under _defLock, and read elsewhere without a lock.
        /// </summary>
        public VariableDefinition Definition { get; set; }
        public VariableBinding Binding { get; set; }
        /// <summary>
        /// Marks run-scope copies; their removal or update is not published.
        /// </summary>
        public bool Transient { get; init; }

        /// <summary>采集健康：采集是否处于失败状态及其累计信息。</summary>
        public bool GetterFailing { get; set; }
        public int SuppressedFailureCount { get; set; }
        public DateTime LastPollTime { get; set; }
        public string LastFailureMessage { get; set; }

        public VariableSnapshot Current => (VariableSnapshot)_snapshot;

        public void Commit(VariableSnapshot snapshot) => _snapshot = snapshot;

        /// <summary>
        /// The caller must hold Gate. The head wraps modulo 32 and the count caps at 32; after 40
        /// writes, the head is 8 and the oldest entry sits at index 8.
        /// </summary>
        public void RecordTrace(VariableWriteTrace trace)
        {
            _trace[_traceHead] = trace;
            _traceHead = (_traceHead + 1) % TraceCapacity;
            if (_traceCount < TraceCapacity)
            {
                _traceCount++;
            }
        }

        public IReadOnlyList<VariableWriteTrace> SnapshotTrace()
        {
            lock (Gate)
            {
                var result = new VariableWriteTrace[_traceCount];
                // The oldest entry is at head - count, wrapped. For example, head 8 with count 32
                // starts at 8; head 5 with count 5 starts at 0.
                var start = (_traceHead - _traceCount + TraceCapacity) % TraceCapacity;
                for (var i = 0; i < _traceCount; i++)
                {
                    result[i] = _trace[(start + i) % TraceCapacity];
                }
                return result;
            }
        }
    }

    /// <summary>订阅匹配语义：空前缀 = 全量；以 "/" 结尾 = 组/子树；否则精确路径。</summary>
    private abstract class SubscriptionBase
    {
        protected readonly string _match;

        protected SubscriptionBase(string match) => _match = match;

        public bool Matches(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }
            // An empty match key is the "all variables" subscription.
            if (_match.Length == 0)
            {
                return true;
            }
            // A key ending in "/" matches by case-insensitive prefix, so "Line1/" matches
            // "line1/Temp" but not "Line1" itself.
            return _match.EndsWith("/", StringComparison.Ordinal)
                ? path.StartsWith(_match, StringComparison.OrdinalIgnoreCase)
                : string.Equals(path, _match, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// 边沿订阅：产生即入队（Version 已铸造），
    /// 边界消费，满则丢最旧并计数 —— 消费变慢不阻塞写路径。
    /// </summary>
    private sealed class EdgeSubscription : SubscriptionBase, IDisposable
    {
        private readonly ConcurrentQueue<VariableEdge> _queue = new();
        private readonly int _capacity;
        private readonly Action<VariableEdge> _callback;
        private readonly VariableStore _owner;
        private long _overflow;
        private volatile bool _disposed;

        public EdgeSubscription(string match, Action<VariableEdge> callback, int capacity, VariableStore owner)
            : base(match)
        {
            _callback = callback;
            _capacity = capacity;
            _owner = owner;
        }

        public void Enqueue(VariableEdge edge)
        {
            // After Dispose no new edges are accepted; edges already queued are not cleared.
            if (_disposed)
            {
                return;
            }
            // Example: with capacity 1024 and a full queue, one old edge is dropped and the
            // overflow count rises by 1 before the new edge is added.
            while (_queue.Count >= _capacity && _queue.TryDequeue(out _))
            {
                Interlocked.Increment(ref _overflow);
            }
            _queue.Enqueue(edge);
        }

        public void Drain(Action<string> faultLog)
        {
            // Each callback failure is logged, and draining continues with the next edge.
            while (_queue.TryDequeue(out var edge))
            {
                try { _callback(edge); }
                catch (Exception ex) { faultLog?.Invoke($"边沿订阅回调异常 (变量 {edge.Path}): {ex.Message}"); }
            }
        }

        /// <summary>
        /// Reports the match key, the current queue depth and the total number of dropped edges.
        /// </summary>
        public SubscriptionStats Stats() => new(_match, _queue.Count, Interlocked.Read(ref _overflow));

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            // The flag is set before removal so that a Publish still holding the old array stops
            // enqueueing at once.
            _disposed = true;
            _owner.Remove(this);
        }
    }

    /// <summary>
    /// 合并订阅：仅保留每变量最新边沿，
    /// 由消费侧刷新为批次 —— 写入洪峰下自有界。
    /// </summary>
    private sealed class ConflatedSubscription : SubscriptionBase, IDisposable
    {
        /// <summary>
        /// Keyed by path, case-insensitive. Example: three writes to one variable between flushes
        /// leave one edge carrying the latest version.
        /// </summary>
        private readonly Dictionary<string, VariableEdge> _pending = new(StringComparer.OrdinalIgnoreCase);
        private readonly object _gate = new();
        private readonly Action<VariableBatch> _callback;
        private readonly VariableStore _owner;
        private volatile bool _disposed;

        public ConflatedSubscription(string match, Action<VariableBatch> callback, VariableStore owner)
            : base(match)
        {
            _callback = callback;
            _owner = owner;
        }

        public void Record(VariableEdge edge)
        {
            if (_disposed)
            {
                return;
            }
            lock (_gate)
            {
                // A newer edge simply replaces the pending one for the same path.
                _pending[edge.Path] = edge;
            }
        }

        public void Flush(VariableStore store, Action<string> faultLog)
        {
            List<VariableEdge> drained;
            // The pending edges are swapped out under the lock, and the callback runs after it is
            // released, so Record is never blocked by a slow consumer.
            lock (_gate)
            {
                if (_pending.Count == 0)
                {
                    return;
                }
                drained = _pending.Values.ToList();
                _pending.Clear();
            }
            try
            {
                // Each subscription draws its own batch version, so two subscribers flushed
                // together get different numbers.
                var batch = new VariableBatch { Version = store.NextBatchVersion(), Changes = drained };
                _callback(batch);
            }
            catch (Exception ex)
            {
                faultLog?.Invoke($"合并订阅回调异常: {ex.Message}");
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _owner.Remove(this);
        }
    }

    /// <summary>
    /// 运行隔离作用域：Seed 时在 Run/{runId}/ 下物化只属于本次运行的变量副本，
    /// 写入隔离；读取先命中本次运行的变量，否则透传到全局共享变量。
    /// </summary>
    private sealed class VariableScope : IVariableScope, IDisposable
    {
        private readonly VariableStore _store;
        private readonly string _runId;
        private readonly string _prefix;
        private bool _disposed;
        /// <summary>
        /// Holds the unprefixed names seeded in this scope; Resolve, ImportFrom and SnapshotScoped
        /// depend on it.
        /// </summary>
        private readonly HashSet<string> _seeded = new(StringComparer.OrdinalIgnoreCase);

        public VariableScope(VariableStore store, string runId)
        {
            _store = store;
            _runId = runId;
            Owner = "Run:" + runId;
            // All run copies live under this prefix, and Owner tags them for removal on Dispose.
            _prefix = "Run/" + runId + "/";
        }

        public string Owner { get; }

        /// <summary>
        /// A seeded name maps to its run copy. Any other name passes through unchanged, so Set on
        /// an unseeded name writes the global variable.
        /// </summary>
        public string Resolve(string name)
            => string.IsNullOrWhiteSpace(name) ? name : (_seeded.Contains(name) ? _prefix + name : name);

        public VariableSnapshot? Get(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            // The run copy is tried first, then the global variable of the same name, whether or
            // not the name was seeded.
            return _store.Get(_prefix + name) ?? _store.Get(name);
        }

        public WriteResult Set(string name, object value)
            => _store.Set(Resolve(name), value, new WriteOrigin(Owner));

        public void Seed(VariableDefinition definition, object initial)
        {
            // A missing definition or a blank path is ignored, and nothing is seeded.
            if (definition == null || string.IsNullOrWhiteSpace(definition.Path))
            {
                return;
            }
            var path = definition.Path;
            var instance = Clone(definition);
            // Id 置空：登记时按副本路径派生稳定 ID。
            instance.Path = _prefix + path;
            instance.Owner = Owner;
            instance.Kind = VariableKind.Flow;
            instance.Id = Guid.Empty;
            // A read-only copy refuses the command write below, so it takes the initial value as
            // its default instead.
            if (instance.Access == VarAccess.ReadOnly)
            {
                instance.DefaultValue = initial;
            }
            // 运行副本是进程内临时态：标 transient，不发布结构变更。
            _store.RegisterInternal(instance, null, transient: true, notify: false);
            _seeded.Add(path);
            // This is a command write. If the initial value equals the slot's converted default,
            // the verdict is Unchanged and quality stays Uncertain.
            _store.Set(instance.Path, initial, new WriteOrigin("Seed"));
        }

        public IVariableScope CreateSibling(string runId = null) => _store.CreateScope(runId);

        public void ImportFrom(IVariableScope source)
        {
            // Only another VariableScope can be imported; importing from itself does nothing.
            if (source is not VariableScope from || from == this)
            {
                return;
            }
            foreach (var path in from._seeded)
            {
                // Get falls back to the global variable if the source's copy is gone.
                var value = from.Get(path);
                if (_seeded.Contains(path))
                {
                    // A name already seeded here is overwritten with the source's value instead of
                    // being re-seeded.
                    _store.Set(_prefix + path, value?.Value, new WriteOrigin(Owner));
                    continue;
                }
                // A missing source definition falls back to a String-typed definition, which is
                // then seeded under this scope's prefix.
                var definition = _store.GetDefinition(from._prefix + path) ?? new VariableDefinition { Type = VarType.String };
                definition = Clone(definition);
                definition.Path = path;
                Seed(definition, value?.Value);
            }
        }

        public IReadOnlyDictionary<string, object> SnapshotScoped()
        {
            var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var path in _seeded)
            {
                // A copy that no longer exists yields null for its name.
                result[path] = _store.Get(_prefix + path)?.Value;
            }
            return result;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            // Removes every slot tagged with this Owner. They are transient, so no structure
            // change is published.
            _store.RemoveByOwner(Owner);
        }
    }
}
