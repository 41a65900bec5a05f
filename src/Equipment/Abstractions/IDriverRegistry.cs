/*
 * Contract for a driver store. It supports adding drivers, replacing them, removing them in bulk
 * by predicate, typed lookup by id, and listing them by type or in full.
 */
namespace BRAVANIA.Equipment.Abstractions;

public interface IDriverRegistry
{
    void Register(IDriver driver);

    void RegisterOrReplace(IDriver driver);

    int RemoveWhere(Func<IDriver, bool> predicate);

    T Resolve<T>(string driverId) where T : class, IDriver;

    IEnumerable<IDriver> GetByType(string driverType);

    IEnumerable<IDriver> All { get; }
}
