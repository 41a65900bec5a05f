/*
 * Checks that TrajectoryService keeps trajectories by name without regard to case, writes them to
 * a JSON file under the storage path, and reloads them. It also checks rename by id, removal, and
 * duplicate handling. Each test builds its service over a fresh TempDir, so a second service on
 * the same directory sees only what Save wrote to disk.
 */
using BRAVANIA.Core.Config;
using BRAVANIA.Core.Services;
using BRAVANIA.Motion.Trajectory;
using Traj = BRAVANIA.Motion.Trajectory.Trajectory;

namespace BRAVANIA.Tests.Motion;

public class TrajectoryServiceTests
{
    /// <summary>
    /// Calling this twice on one directory gives two separate instances that share only the files
    /// on disk, which is how the reload path is tested.
    /// </summary>
    private static TrajectoryService Service(TempDir dir) => new(new TestLog(), new StoragePathService(dir.Path), new JsonStore());

    [Fact]
    public void TrajectoriesAreStoredRenamedAndRemoved()
    {
        using var dir = new TempDir();
        var service = Service(dir);
        var axis = new BRAVANIA.Core.Resources.ResourceRef(BRAVANIA.Core.Resources.ResourceKind.Axis, Guid.NewGuid());
        // Positions are keyed by index 0 and 4, and one binding names axis code x. The asserts
        // below expect index 0 to map to code x and index 4 to x1, and the X1 lookup shows codes
        // match whatever their case.
        var t1 = new Traj { Name = "T1", Points = { new TrajectoryPoint { Positions = { [0] = 10, [4] = 5 } } }, AxisBindings = { ["x"] = axis } };
        service.AddTrajectory(t1);
        service.AddTrajectory(new Traj { Name = "T2" });
        Assert.Equal(["x", "x1"], t1.AxisCodes);
        Assert.Equal(5, t1.Points[0].AxisPositions["X1"]);

        service.Save();
        Assert.True(File.Exists(Path.Combine(dir.Path, "data", "Trajectory", "trajectories.json")));
        var reloaded = Service(dir);
        reloaded.Load();
        // A lookup by lower-case t1 finds the trajectory saved as T1.
        Assert.Equal(t1.TrajId, reloaded.GetTrajectory("t1")!.TrajId);
        Assert.Equal(10, reloaded.GetTrajectory("T1")!.Points[0].GetPosition("x", 0));
        Assert.Equal(axis, reloaded.GetTrajectory("T1")!.AxisBindings["x"]);

        // An update that carries the same TrajId but a new name replaces the entry in place, so
        // the list keeps the order T1-renamed, T2.
        reloaded.UpdateTrajectory(new Traj { Name = "T1-renamed", TrajId = t1.TrajId });
        Assert.Equal(["T1-renamed", "T2"], reloaded.ListTrajectories().Select(t => t.Name));
        Assert.Equal(t1.TrajId, reloaded.GetTrajectory("T1-renamed")!.TrajId);

        Assert.True(reloaded.RemoveTrajectory(t1.TrajId));
        // Removal by id succeeds, and the old name then finds nothing and returns false.
        Assert.False(reloaded.RemoveTrajectory("T1"));
        Assert.Equal(["T2"], reloaded.GetTrajectories().Keys);
    }

    [Fact]
    public void DuplicateNameReplacesAndDuplicateIdIsRenewed()
    {
        using var dir = new TempDir();
        var service = Service(dir);
        var first = new Traj { Name = "T1" };
        service.AddTrajectory(first);

        // Same name in another case and the same TrajId: the service is expected to keep only the
        // second object and give it a new id.
        var second = new Traj { Name = "t1", TrajId = first.TrajId };
        service.AddTrajectory(second);
        Assert.Same(second, Assert.Single(service.ListTrajectories()));
        Assert.NotEqual(first.TrajId, second.TrajId);
        // An empty name is rejected with ArgumentException.
        Assert.Throws<ArgumentException>(() => service.AddTrajectory(new Traj { Name = "" }));
    }
}
