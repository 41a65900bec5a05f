/*
 * Builds every flow project path from the data root that the injected storage path service
 * returns, composing each path from a shorter one so that all of them share one root. Nothing is
 * created on disk or checked for existence; the methods only combine strings.
 */
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Flow.Abstractions;

namespace BRAVANIA.Flow.Services;

/// <summary>
/// 流程项目路径：数据分区下 projects/&lt;项目&gt;/，内含 project.json、flows/ 与 variables/global.vars.json，
/// 与 FlowProjectStorageService 写入的结构一致。
/// </summary>
public sealed class FlowStoragePathService : IFlowStoragePathService
{
    private readonly IStoragePathService _storagePaths;

    public FlowStoragePathService(IStoragePathService storagePaths)
    {
        _storagePaths = storagePaths;
    }

    /// <summary>
    /// Each call asks the storage service again, so the root is not cached.
    /// </summary>
    public string ResolveRootPath() => _storagePaths.GetDataRootPath();

    public string ProjectsDir() => Path.Combine(ResolveRootPath(), "projects");

    public string ProjectDir(string projectName) => Path.Combine(ProjectsDir(), projectName);

    public string ProjectIndexJson(string projectName) => Path.Combine(ProjectDir(projectName), "project.json");

    public string FlowsDir(string projectName) => Path.Combine(ProjectDir(projectName), "flows");

    /// <summary>
    /// For project "P" and flow "Main" this gives &lt;root&gt;/projects/P/flows/Main.flow.json.
    /// </summary>
    public string FlowJson(string projectName, string flowName) => Path.Combine(FlowsDir(projectName), flowName + ".flow.json");

    public string GlobalVariablesJson(string projectName) => Path.Combine(ProjectDir(projectName), "variables", "global.vars.json");
}
