/*
 * Maps project and flow names to storage locations: the root, the projects directory, each
 * project's directory and index JSON, its flows directory, the per-flow JSON and the global
 * variables JSON.
 */
namespace BRAVANIA.Flow.Abstractions;

public interface IFlowStoragePathService
{
    string ResolveRootPath();
    string ProjectsDir();
    string ProjectDir(string projectName);
    string ProjectIndexJson(string projectName);
    string FlowsDir(string projectName);
    string FlowJson(string projectName, string flowName);
    string GlobalVariablesJson(string projectName);
}
