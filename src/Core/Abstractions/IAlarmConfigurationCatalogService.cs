/*
 * Contract that returns every alarm configuration entry in one read-only list.
 */
using System.Collections.Generic;
using BRAVANIA.Core.Models;

namespace BRAVANIA.Core.Abstractions;

public interface IAlarmConfigurationCatalogService
{
    IReadOnlyList<AlarmConfigurationEntry> GetAll();
}
