/*
 * Keeps an in-memory set of trajectories keyed by name, ignoring case, and loads or saves the
 * whole set as one JSON file through IJsonStore. Load replaces the set with the file's contents,
 * and Save writes every entry back. Both log errors and do not throw them. NormalizeTrajectory
 * runs on load, save, add and update. It fills null collections, assigns a fresh TrajId when the
 * id is empty or already used, and collects axis codes from the points. The id is a second
 * identity that is found by scanning the set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BRAVANIA.Core.Abstractions;

namespace BRAVANIA.Motion.Trajectory
{
    public class TrajectoryService : ITrajectoryService
    {
        private readonly ILogService _logger;
        private readonly IJsonStore _jsonStore;
        private readonly string _configPath;
        private readonly ConcurrentDictionary<string, Trajectory> _trajectories = new(StringComparer.OrdinalIgnoreCase);

        public TrajectoryService(
            ILogService logger,
            BRAVANIA.Core.Abstractions.IStoragePathService storagePathService,
            IJsonStore jsonStore)
        {
            _logger = logger;
            _jsonStore = jsonStore;
            _configPath = storagePathService.GetDataPath("Trajectory", "trajectories.json");
        }

        /// <summary>
        /// Writes an empty set only when the file is missing. An existing file is left as it is.
        /// </summary>
        public void EnsureDefaultTrajectoriesFileExists()
        {
            if (File.Exists(_configPath))
                return;

            _jsonStore.WriteAtomic(_configPath, new Dictionary<string, Trajectory>());
        }

        public void Load()
        {
            try
            {
                var loaded = _jsonStore.ReadOrDefault<Dictionary<string, Trajectory>>(_configPath);
                // A null result leaves the set already in memory unchanged.
                if (loaded != null)
                {
                    _trajectories.Clear();
                    // Sharing one set across the loop means a file entry whose id repeats an
                    // earlier one gets a new id.
                    var usedIds = new HashSet<Guid>();
                    foreach (var kvp in loaded)
                    {
                        var trajectory = NormalizeTrajectory(kvp.Value, kvp.Key, usedIds);
                        // The stored key is the normalized Name, and the file key is used only
                        // when Name is blank. Entries that end up with the same name overwrite one
                        // another, and the last one stays.
                        _trajectories[trajectory.Name] = trajectory;
                    }
                    _logger.Info($"加载轨迹配置: {_trajectories.Count} 条");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("加载轨迹配置失败: " + ex.Message, null);
            }
        }

        public void Save()
        {
            try
            {
                var usedIds = new HashSet<Guid>();
                // Normalizing here changes the stored objects in place, so an id can change on
                // save. Two names that differ only by case make ToDictionary throw. The catch logs
                // that, and nothing is written.
                var toSave = _trajectories.Values
                    .Select(trajectory => NormalizeTrajectory(trajectory, trajectory.Name, usedIds))
                    .ToDictionary(trajectory => trajectory.Name, StringComparer.OrdinalIgnoreCase);

                _jsonStore.WriteAtomic(_configPath, toSave);
                _logger.Info($"保存轨迹配置: {_trajectories.Count} 条");
            }
            catch (Exception ex)
            {
                _logger.Error("保存轨迹配置失败: " + ex.Message, null);
            }
        }

        /// <summary>
        /// Returns the live dictionary, so callers see later additions and removals.
        /// </summary>
        public IReadOnlyDictionary<string, Trajectory> GetTrajectories() => _trajectories;
        public IReadOnlyList<Trajectory> ListTrajectories() =>
            _trajectories.Values.OrderBy(trajectory => trajectory.Name, StringComparer.OrdinalIgnoreCase).ToArray();

        public Trajectory GetTrajectory(string name)
        {
            _trajectories.TryGetValue(name, out var trajectory);
            return trajectory;
        }
        public void AddTrajectory(Trajectory trajectory)
        {
            if (string.IsNullOrEmpty(trajectory.Name))
                throw new ArgumentException("轨迹名称不能为空");
            // Seeding with every existing id means an empty or clashing TrajId is replaced. This
            // holds even when the clash is with an entry of the same name that is about to be
            // overwritten.
            NormalizeTrajectory(trajectory, trajectory.Name, new HashSet<Guid>(_trajectories.Values.Select(item => item.TrajId)));
            EnsureUniqueTrajectoryId(trajectory);
            trajectory.CreatedAt = DateTime.Now;
            trajectory.ModifiedAt = DateTime.Now;
            _trajectories[trajectory.Name] = trajectory;
            _logger.Info($"添加轨迹: {trajectory.Name}, trajId={trajectory.TrajId:D}");
        }
        public bool RemoveTrajectory(string name)
        {
            if (_trajectories.TryRemove(name, out _))
            {
                _logger.Info("删除轨迹: " + name);
                return true;
            }
            return false;
        }
        public void UpdateTrajectory(Trajectory trajectory)
        {
            if (string.IsNullOrEmpty(trajectory.Name))
                throw new ArgumentException("轨迹名称不能为空");
            // Only an empty id inherits the stored id and CreatedAt. An explicit id keeps whatever
            // CreatedAt the caller passed.
            if (trajectory.TrajId == Guid.Empty &&
                _trajectories.TryGetValue(trajectory.Name, out var existing))
            {
                trajectory.TrajId = existing.TrajId;
                trajectory.CreatedAt = existing.CreatedAt;
            }
            // An empty set means the id is not regenerated for clashes here.
            // EnsureUniqueTrajectoryId checks for clashes after the stale name is removed and throws.
            NormalizeTrajectory(trajectory, trajectory.Name, new HashSet<Guid>());
            // Removing the stale name first lets a rename go through. With id G stored under "A",
            // an update named "B" with id G drops "A" and stores "B" without throwing.
            RemoveStaleNameForSameId(trajectory);
            EnsureUniqueTrajectoryId(trajectory);
            trajectory.ModifiedAt = DateTime.Now;
            _trajectories[trajectory.Name] = trajectory;
            _logger.Debug($"更新轨迹: {trajectory.Name}, trajId={trajectory.TrajId:D}");
        }

        public Trajectory GetTrajectory(Guid trajId)
        {
            // Guid.Empty never matches. Any other id is a linear scan, and the first match wins.
            return trajId == Guid.Empty
                ? null
                : _trajectories.Values.FirstOrDefault(trajectory => trajectory.TrajId == trajId);
        }

        public bool RemoveTrajectory(Guid trajId)
        {
            var trajectory = GetTrajectory(trajId);
            return trajectory != null && RemoveTrajectory(trajectory.Name);
        }

        /// <summary>
        /// Changes the given instance, returns that same instance, and adds its final id to
        /// usedIds.
        /// </summary>
        private static Trajectory NormalizeTrajectory(Trajectory trajectory, string fallbackName, ISet<Guid> usedIds)
        {
            trajectory.Name = string.IsNullOrWhiteSpace(trajectory.Name) ? fallbackName : trajectory.Name;
            if (trajectory.TrajId == Guid.Empty || usedIds.Contains(trajectory.TrajId))
                trajectory.TrajId = Guid.NewGuid();
            usedIds.Add(trajectory.TrajId);
            trajectory.AxisCodes ??= new List<string>();
            // The bindings are always copied into a new dictionary that ignores case, whatever
            // comparer the incoming one had. Keys that differ only by case make that constructor
            // throw.
            trajectory.AxisBindings = new Dictionary<string, BRAVANIA.Core.Resources.ResourceRef>(
                trajectory.AxisBindings ?? new Dictionary<string, BRAVANIA.Core.Resources.ResourceRef>(),
                StringComparer.OrdinalIgnoreCase);
            trajectory.Points ??= new List<TrajectoryPoint>();

            foreach (var point in trajectory.Points)
            {
                point.NormalizeAxisPositions();
                foreach (var axisCode in point.AxisPositions.Keys)
                {
                    // Codes are appended in the order they are first seen, and codes already
                    // listed are kept.
                    if (!trajectory.AxisCodes.Contains(axisCode, StringComparer.OrdinalIgnoreCase))
                        trajectory.AxisCodes.Add(axisCode);
                }
            }

            // The defaults x, y and z apply only when there are no codes and no points. Points
            // that hold no positions leave AxisCodes empty.
            if (trajectory.AxisCodes.Count == 0 && trajectory.Points.Count == 0)
                trajectory.AxisCodes.AddRange(TrajectoryAxisCodes.DefaultCartesian);

            return trajectory;
        }

        private void EnsureUniqueTrajectoryId(Trajectory trajectory)
        {
            // Throws when a different name already holds this id. An entry under the same name is
            // not counted as a clash.
            var existing = _trajectories.Values.FirstOrDefault(item =>
                item.TrajId == trajectory.TrajId &&
                !string.Equals(item.Name, trajectory.Name, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
                throw new InvalidOperationException($"轨迹身份重复: {trajectory.TrajId:D}, {existing.Name} / {trajectory.Name}");
        }

        private void RemoveStaleNameForSameId(Trajectory trajectory)
        {
            var stale = _trajectories.FirstOrDefault(kvp =>
                kvp.Value.TrajId == trajectory.TrajId &&
                !string.Equals(kvp.Key, trajectory.Name, StringComparison.OrdinalIgnoreCase));
            // When no entry matches, FirstOrDefault returns a default pair with a null Key, which
            // this check skips. Only the first stale name is removed.
            if (!string.IsNullOrWhiteSpace(stale.Key))
                _trajectories.TryRemove(stale.Key, out _);
        }
    }
}
