using BRAVANIA.SecsGem.Gem.Standards;

namespace BRAVANIA.SecsGem.Gem.Definitions;

/// <summary>
/// The full GEM model plus recipe storage settings.
/// </summary>
public class SecsGemOptions
{
    /// <summary>
    /// Device id the equipment answers to; requests for another id get S9F1.
    /// </summary>
    public ushort DeviceId { get; set; }
    public string Mdln { get; set; } = GemStandard.Defaults.Mdln;
    public string SoftRev { get; set; } = GemStandard.Defaults.SoftRev;
    /// <summary>
    /// Spooling keeps S6F11 (SpoolEvents) and S5F1 (SpoolAlarms) while the link is not selected,
    /// up to MaxSpoolMessages, the oldest dropped first.
    /// </summary>
    public bool SpoolingEnabled { get; set; }
    public bool SpoolEvents { get; set; } = true;
    public bool SpoolAlarms { get; set; } = true;
    public int MaxSpoolMessages { get; set; } = 100;
    /// <summary>
    /// Wait between S1F13 attempts of the communication state machine; zero or less means 10 s.
    /// </summary>
    public TimeSpan EstablishCommunicationsTimeout { get; set; } = TimeSpan.FromSeconds(10);
    public List<SecsGemVariableDefinition> Variables { get; set; } = [];
    public List<SecsGemReportDefinition> Reports { get; set; } = [];
    public List<SecsGemEventDefinition> Events { get; set; } = [];
    public List<SecsGemAlarmDefinition> Alarms { get; set; } = [];
    public List<SecsGemDataVariableDefinition> DataVariables { get; set; } = [];
    public List<SecsGemEquipmentConstantDefinition> EquipmentConstants { get; set; } = [];
    public List<SecsGemBusinessEventMapping> BusinessEventMappings { get; set; } = [];
    public bool GenerateSecsItemsWithFixedLength { get; set; } = true;
    /// <summary>
    /// ProcessProgramFolderPath and ProcessProgramConnectionString apply according to the storage
    /// chosen here.
    /// </summary>
    public string ProcessProgramLocation { get; set; } = "Database";
    public string ProcessProgramFolderPath { get; set; } = "ProcessPrograms";
    public string ProcessProgramConnectionString { get; set; } = string.Empty;
    public List<string> RecipeList { get; set; } = [];
    public bool ZeroLengthConstantOutboundSemantics { get; set; } = false;
}
