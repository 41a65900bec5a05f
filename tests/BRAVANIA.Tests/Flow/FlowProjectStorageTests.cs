/*
 * Checks that FlowProjectStorageService saves a flow project as a folder of JSON files under the
 * storage root's data zone. Loading it back must give the same ids, names, node parameters and
 * variables. CreateStorage is shared with the resource reference tests, so both use one folder
 * layout. A missing project is reported through the log, and LoadProject returns null.
 */
using BRAVANIA.Core.Config;
using BRAVANIA.Core.Services;
using BRAVANIA.Flow.Models;
using BRAVANIA.Flow.Services;

namespace BRAVANIA.Tests.Flow;

public class FlowProjectStorageTests
{
    /// <summary>The storage service as the program joins it: JSON store, files and the data zone of the storage root.</summary>
    internal static FlowProjectStorageService CreateStorage(string root, TestLog log)
        => new(new JsonStore(), new FileStorageService(), new FlowStoragePathService(new StoragePathService(root)), log);

    [Fact]
    public void ProjectSavesToItsFolderAndLoadsBack()
    {
        using var temp = new TempDir();
        var log = new TestLog();
        var storage = CreateStorage(temp.Path, log);
        var move = new FlowNodeData { Name = "Move1", NodeType = "MoveAbs" };
        // An int goes in here, and after the round trip the test expects a long of 20.
        move.Parameters["Speed"] = 20;
        var project = new FlowProject
        {
            Name = "Demo",
            Stations =
            [
                new FlowStation { Name = "ST1", Flows = [new FlowDefinition { Name = "Main", Nodes = [move] }] },
                new FlowStation { Name = "ST2", Flows = [new FlowDefinition { Name = "Main" }] },
            ],
            GlobalVariables = [new FlowLocalVariable { Name = "G", Variables = [new FlowVariable { Name = "Speed", DataType = "double", Value = 1.5 }] }],
        };

        // Saving sets project.Path to data/projects/Demo under the root. Both stations have a flow
        // named Main, so their files get distinct names: Main and Main_2.
        Assert.True(storage.SaveProject(project));

        var dir = Path.Combine(temp.Path, "data", "projects", "Demo");
        Assert.Equal(dir, project.Path);
        Assert.True(storage.IsFolderProject(dir));
        foreach (var file in new[] { "project.json", "flows/Main.flow.json", "flows/Main_2.flow.json", "variables/global.vars.json" })
            Assert.True(File.Exists(Path.Combine(dir, file)), file);
        // Saving also gives the station a local variable group under the default station-node
        // group name. Here it holds one variable for the single node, named flow.node.Result.
        var group = project.Stations[0].LocalVariables[0];
        Assert.Equal(FlowLocalVariableDefaults.StationNodeVariablesGroupName, group.Name);
        Assert.Equal("Main.Move1.Result", Assert.Single(group.Variables).Name);

        // This call passes the project.json file, while the next test passes the folder path, so
        // LoadProject accepts both forms.
        var loaded = storage.LoadProject(Path.Combine(dir, "project.json"))!;
        Assert.Equal(project.Id, loaded.Id);
        Assert.Equal(["ST1", "ST2"], loaded.Stations.Select(s => s.Name));
        Assert.Equal(project.Stations.Select(s => s.Flows[0].Id), loaded.Stations.Select(s => s.Flows[0].Id));
        var node = Assert.Single(loaded.Stations[0].Flows[0].Nodes);
        Assert.Equal((move.Id, "Move1", 20L), (node.Id, node.Name, node.Parameters["Speed"]));
        Assert.Equal(project.AllFlowVariables.Select(v => v.Id), loaded.AllFlowVariables.Select(v => v.Id));
        // Global variables are enumerated with a path made of Global, then the group name, then
        // the variable name, here Global.G.Speed.
        var (speed, path) = loaded.EnumerateFlowVariables().First();
        Assert.Equal(("Global.G.Speed", 1.5), (path, speed.Value));
    }

    [Fact]
    public void DeviceFlowsAndTriggersLoadBack()
    {
        using var temp = new TempDir();
        var storage = CreateStorage(temp.Path, new TestLog());
        var init = new FlowDefinition { Name = "Main", Category = FlowCategory.Init };
        var project = new FlowProject
        {
            Name = "Dev",
            DeviceFlows = [init],
            Stations = [new FlowStation { Name = "ST1", Flows = [new FlowDefinition { Name = "Main" }] }],
            Triggers = [new FlowTriggerMapping { Name = "Start", FlowId = init.Id }],
        };

        Assert.True(storage.SaveProject(project));
        var loaded = storage.LoadProject(project.Path)!;

        Assert.Equal(project.Stations[0].Flows[0].Id, loaded.Stations[0].Flows[0].Id);
        // Device flows keep their category through the round trip. A trigger's FlowId resolves
        // through FindFlow to the very same loaded device flow object, not a copy.
        Assert.Equal(init.Id, Assert.Single(loaded.GetDeviceFlowsByCategory(FlowCategory.Init)).Id);
        Assert.Same(loaded.DeviceFlows[0], loaded.FindFlow(Assert.Single(loaded.Triggers).FlowId));
    }

    [Fact]
    public void MissingProjectIsReportedNotLoaded()
    {
        using var temp = new TempDir();
        var log = new TestLog();
        var storage = CreateStorage(temp.Path, log);

        // The bare temp root holds no project.json. It is therefore not a folder project, and
        // loading it gives null plus a warning line that starts with this text.
        Assert.False(storage.IsFolderProject(temp.Path));
        Assert.Null(storage.LoadProject(temp.Path));
        Assert.Contains(log.Lines, l => l.StartsWith("WARN project.json 不存在"));
    }
}
