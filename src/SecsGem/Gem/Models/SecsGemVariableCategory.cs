namespace BRAVANIA.SecsGem.Gem.Models
{
    /// <summary>
    /// GEM defines three variable classes that equipment can expose to a host:
    /// - Status Variables (SVs)
    /// - Data Variables (DVs)
    /// - Equipment Constants (ECs)
    /// </summary>
    public enum SecsGemVariableCategory
    {
        /// <summary>
        /// Explicit values keep the numeric codes fixed, so reordering members won't change stored
        /// or transmitted values.
        /// </summary>
        Status = 0,        // Status Variables
        DataValue = 1,     // Data Value Variables
        EquipmentConstant = 2 // Equipment Constant Variables
    }
}
