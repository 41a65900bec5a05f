/*
 * Saves a flow project as a folder and loads it back: a project.json index, one JSON file per flow
 * under flows/, and a global variables file under variables/. SaveProject writes every flow file
 * first and collects the file names in station order, then device-flow order. BuildIndex maps
 * those names back to stations and device flows by walking the flows in the same order with a
 * shared counter, so the two loops must keep visiting flows identically. LoadProject reads the
 * index, then each flow file it lists, and skips files that are missing. Both load and save apply
 * the station variable defaults and flow variable ids to the project in memory.
 */
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Flow.Abstractions;
using BRAVANIA.Flow.Models;

namespace BRAVANIA.Flow.Services;

/// <summary>
/// 流程项目存储服务：多文件结构（project.json + flows/）
/// </summary>
public class FlowProjectStorageService
{
    private readonly IJsonStore _jsonStore;
    private readonly IFileStorageService _fileStorageService;
    private readonly IFlowStoragePathService _pathService;
    private readonly ILogService _logger;

    public FlowProjectStorageService(IJsonStore jsonStore,
        IFileStorageService fileStorageService,
        IFlowStoragePathService pathService,
        ILogService logger)
    {
        _jsonStore = jsonStore;
        _fileStorageService = fileStorageService;
        _pathService = pathService;
        _logger = logger;
    }

    /// <summary>
    /// Accepts either the project folder or the path of its project.json, and is true only when
    /// that project.json exists. Example: a folder "P" that holds project.json gives true, while
    /// "P/other.json" gives false even when that file exists.
    /// </summary>
    public bool IsFolderProject(string path)
    {
        if (Directory.Exists(path))
            return File.Exists(Path.Combine(path, "project.json"));
        if (Path.GetFileName(path) == "project.json")
            return File.Exists(path);
        return false;
    }

    public FlowProject? LoadProject(string path)
    {
        // A folder path is used as given; any other path, such as the project.json file itself,
        // becomes its parent folder, so "X/project.json" and "X" load the same project.
        var dir = Directory.Exists(path) ? path : Path.GetDirectoryName(path);
        if (string.IsNullOrEmpty(dir)) return null;

        var indexPath = Path.Combine(dir, "project.json");
        if (!File.Exists(indexPath))
        {
            _logger.Warn($"project.json 不存在: {indexPath}");
            return null;
        }

        return LoadFolderProject(dir, indexPath);
    }

    public bool SaveProject(FlowProject project, string? projectDir = null)
    {
        // An explicit projectDir wins; otherwise the folder comes from project.Path or, failing
        // that, from the project name.
        var dir = projectDir ?? ResolveProjectDir(project);
        if (string.IsNullOrEmpty(dir)) { _logger.Warn("保存项目失败：无法确定项目目录"); return false; }

        try
        {
            // The defaults are applied before anything is written, so the saved flow files and
            // index already contain them.
            FlowLocalVariableDefaults.EnsureStationNodeVariableGroups(project);
            FlowLocalVariableDefaults.EnsureStationNodeResultVariables(project);
            project.EnsureFlowVariableIds();

            // 目标是文件路径 → 改为文件夹
            if (File.Exists(dir))
                dir = ResolveProjectDirFromFilePath(project, dir);

            // All three folders are created before the first write, so none of the writes below
            // need their own folder checks.
            _fileStorageService.EnsureDirectory(dir);
            var flowsDir = Path.Combine(dir, "flows");
            _fileStorageService.EnsureDirectory(flowsDir);
            var variablesDir = Path.Combine(dir, "variables");
            _fileStorageService.EnsureDirectory(variablesDir);

            // Filled in station and flow order, device flows last; BuildIndex relies on that same
            // order to assign files back to stations and device flows.
            var allFlowFiles = new List<string>();
            // 保存所有流程文件
            SaveStationFlows(project.Stations, flowsDir, allFlowFiles);
            // 设备级流程在工站流程之后保存，文件名与之一并去重
            SaveStationFlows([new FlowStation { Flows = project.DeviceFlows }], flowsDir, allFlowFiles);
            // 保存全局变量文件（没有变量组时删除旧文件，加载时不再带回旧变量）
            var globalVarsPath = Path.Combine(variablesDir, "global.vars.json");
            if (project.GlobalVariables.Count > 0)
                _jsonStore.WriteAtomic(globalVarsPath, project.GlobalVariables);
            else
                _fileStorageService.SafeDeleteFile(globalVarsPath);
            // 构建 project.json 索引
            var index = BuildIndex(project, allFlowFiles);
            // The index is written after every flow file, so each name it lists refers to a file
            // that has already been saved.
            var indexPath = Path.Combine(dir, "project.json");
            _jsonStore.WriteAtomic(indexPath, index);

            // Storing the folder as project.Path means a later save without projectDir resolves to
            // this same folder through the Directory.Exists branch of ResolveProjectDir.
            project.Path = dir;
            project.ModifiedAt = DateTime.Now;
            _logger.Info($"项目已保存到文件夹: {Path.GetFileName(dir)}");
            return true;
        }
        catch (Exception ex)
        {
            // Any exception ends the save with false; files written before the failure stay on
            // disk, and project.Path is not updated.
            _logger.Error($"保存项目失败: {dir}", ex);
            return false;
        }
    }

    // ── 读取内部实现 ──────────────────────────────────

    private FlowProject? LoadFolderProject(string projectDir, string indexPath)
    {
        // A null result from the store ends the load with null before any flow is read.
        var index = _jsonStore.ReadOrDefault<FlowProjectIndex>(indexPath);
        if (index == null)
        {
            _logger.Error($"读取项目索引失败: {indexPath}", null);
            return null;
        }

        var project = new FlowProject
        {
            Id = index.Id,
            Name = index.Name,
            Path = projectDir,
            Version = index.Version,
            Description = index.Description,
            MachineTypeId = index.MachineTypeId,
            CreatedAt = index.CreatedAt,
            ModifiedAt = index.ModifiedAt,
            MainFlowName = index.MainFlowName,
            OpenTabs = index.OpenTabs,
            Triggers = index.Triggers,
        };

        var flowsDir = Path.Combine(projectDir, "flows");

        foreach (var stIndex in index.Stations)
        {
            var station = new FlowStation
            {
                Id = stIndex.Id,
                EquipmentModuleId = stIndex.EquipmentModuleId,
                Name = stIndex.Name,
                LocalVariables = stIndex.LocalVariables,
            };

            // 读取工站对应的流程文件
            foreach (var flowFile in stIndex.FlowFiles)
            {
                // Index names are relative to flows/. A missing file is logged and skipped, so the
                // station keeps its remaining flows in index order.
                var flowPath = Path.Combine(flowsDir, flowFile);
                var flow = LoadFlowFile(flowPath);
                if (flow != null)
                    station.Flows.Add(flow);
            }

            project.Stations.Add(station);
        }

        // 读取设备级流程文件
        foreach (var flowFile in index.DeviceFlowFiles)
        {
            var flow = LoadFlowFile(Path.Combine(flowsDir, flowFile));
            if (flow != null)
                project.DeviceFlows.Add(flow);
        }

        // Applied after loading as well, so a loaded project has the same station variable groups
        // and result variables that a save would add.
        FlowLocalVariableDefaults.EnsureStationNodeVariableGroups(project);
        FlowLocalVariableDefaults.EnsureStationNodeResultVariables(project);

        // 加载全局变量
        var globalVarsPath = Path.Combine(projectDir, "variables", "global.vars.json");
        if (_fileStorageService.Exists(globalVarsPath))
        {
            var globalVars = _jsonStore.ReadOrDefault<List<FlowLocalVariable>>(globalVarsPath);
            // An absent or empty variables file leaves GlobalVariables as the new FlowProject set
            // it.
            if (globalVars != null && globalVars.Count > 0)
                project.GlobalVariables = globalVars;
        }

        // Runs last, after the stations, device flows and global variables are all in place.
        project.EnsureFlowVariableIds();
        _logger.Info($"项目已从文件夹加载: {index.Name} ({index.Stations.Count} 工站)");
        return project;
    }

    private FlowDefinition? LoadFlowFile(string path)
    {
        // The existence check comes first so that a missing file gets a warning; any other null
        // comes from the JSON store.
        if (!_fileStorageService.Exists(path))
        {
            _logger.Warn($"流程文件不存在: {path}");
            return null;
        }
        return _jsonStore.ReadOrDefault<FlowDefinition>(path);
    }

    // ── 写入内部实现 ──────────────────────────────────

    private void SaveStationFlows(List<FlowStation> stations, string flowsDir, List<string> savedFiles)
    {
        // Each flow is written as its sanitized name plus ".flow.json", made unique against every
        // name saved so far, case-insensitively. Example: two flows named "Main" become
        // Main.flow.json and Main_2.flow.json.
        foreach (var station in stations)
        {
            foreach (var flow in station.Flows)
            {
                var safeFlowName = SanitizeFileName(flow.Name);
                var flowFile = safeFlowName + ".flow.json";

                // 防止文件名跨工站冲突（同名流程放不同工站时）
                flowFile = EnsureUniqueName(flowFile, savedFiles);

                var flowPath = Path.Combine(flowsDir, flowFile);
                _jsonStore.WriteAtomic(flowPath, flow);
                // The name is recorded after the write; the list serves both the duplicate check
                // and the ordering that BuildIndex depends on.
                savedFiles.Add(flowFile);
            }
        }
    }

    /// <summary>
    /// The index copies the project metadata, and a fresh ModifiedAt is stamped at save time.
    /// </summary>
    private FlowProjectIndex BuildIndex(FlowProject project, List<string> allFlowFiles)
    {
        var index = new FlowProjectIndex
        {
            Id = project.Id,
            Name = project.Name,
            Version = project.Version,
            Description = project.Description,
            MachineTypeId = project.MachineTypeId,
            CreatedAt = project.CreatedAt,
            ModifiedAt = DateTime.Now,
            MainFlowName = project.MainFlowName,
            OpenTabs = project.OpenTabs,
            Triggers = project.Triggers,
        };

        // One shared counter over all stations and then the device flows works because
        // SaveStationFlows added exactly one file per flow in this same order.
        int flowIdx = 0;
        foreach (var station in project.Stations)
        {
            var stIndex = new FlowStationIndex
            {
                Id = station.Id,
                EquipmentModuleId = station.EquipmentModuleId,
                Name = station.Name,
                LocalVariables = station.LocalVariables,
            };

            foreach (var flow in station.Flows)
            {
                // The bound check stops the counter from running past the list; if there are fewer
                // names than flows, the remaining flows get no file entry.
                if (flowIdx < allFlowFiles.Count)
                    stIndex.FlowFiles.Add(allFlowFiles[flowIdx++]);
            }

            index.Stations.Add(stIndex);
        }

        // Device flows take the names that remain, because SaveStationFlows handled them after
        // every station.
        foreach (var flow in project.DeviceFlows)
        {
            if (flowIdx < allFlowFiles.Count)
                index.DeviceFlowFiles.Add(allFlowFiles[flowIdx++]);
        }

        return index;
    }

    // ── 辅助方法 ──────────────────────────────────────

    private string ResolveProjectDir(FlowProject project)
    {
        // The order matters: an existing folder is used as is, an existing file becomes a sibling
        // folder, and a blank or nonexistent path falls back to the path service using the name,
        // or "NewProject" when the name is blank.
        if (!string.IsNullOrWhiteSpace(project.Path))
        {
            if (Directory.Exists(project.Path))
                return project.Path;
            if (File.Exists(project.Path))
                return ResolveProjectDirFromFilePath(project, project.Path);
        }
        var name = string.IsNullOrWhiteSpace(project.Name) ? "NewProject" : project.Name;
        return _pathService.ProjectDir(name);
    }

    /// <summary>
    /// 兼容旧路径：如果 project.Path 是旧单文件路径 → 转化为文件夹路径
    /// </summary>
    private static string ResolveProjectDirFromFilePath(FlowProject project, string filePath)
    {
        var parent = Path.GetDirectoryName(filePath) ?? string.Empty;
        var folderName = !string.IsNullOrWhiteSpace(project.Name)
            ? project.Name
            : Path.GetFileNameWithoutExtension(filePath);
        return Path.Combine(parent, SanitizeFileName(folderName));
    }

    /// <summary>
    /// Each invalid character is replaced one for one with '_', then the result is trimmed. Blank
    /// input gives "Unnamed". Example: " A/B " gives "A_B".
    /// </summary>
    private static string SanitizeFileName(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return "Unnamed";
        var invalid = Path.GetInvalidFileNameChars();
        var chars = new char[name.Length];
        for (int i = 0; i < name.Length; i++)
            chars[i] = Array.IndexOf(invalid, name[i]) >= 0 ? '_' : name[i];
        return new string(chars).Trim();
    }

    private static string EnsureUniqueName(string fileName, List<string> existing)
    {
        if (!existing.Contains(fileName, StringComparer.OrdinalIgnoreCase))
            return fileName;

        // The first call strips ".json" and the second strips ".flow". Numbering starts at 2 and
        // rises until a name is free: if Main.flow.json and Main_2.flow.json are taken, the result
        // is Main_3.flow.json. Since case is ignored, "main.flow.json" also counts as taken.
        var baseName = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(fileName)); // strip .flow.json
        var ext = ".flow.json";
        int counter = 2;
        string candidate;
        do
        {
            candidate = $"{baseName}_{counter}{ext}";
            counter++;
        } while (existing.Contains(candidate, StringComparer.OrdinalIgnoreCase));
        return candidate;
    }
}
