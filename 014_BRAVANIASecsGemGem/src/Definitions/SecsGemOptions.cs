namespace BRAVANIA.SecsGem.Gem.Definitions;

/// <summary>
/// The full GEM model plus recipe storage settings.
/// </summary>
public class SecsGemOptions
{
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
    public string ProcessProgramFolderPath { get; set; } = string.Empty;
    public string ProcessProgramConnectionString { get; set; } = string.Empty;
    public List<string> RecipeList { get; set; } = [];
    public bool ZeroLengthConstantOutboundSemantics { get; set; } = false;
}
