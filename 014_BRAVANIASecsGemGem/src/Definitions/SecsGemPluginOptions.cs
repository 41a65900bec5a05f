using BRAVANIA.Core.Config;

namespace BRAVANIA.SecsGem.Gem.Definitions;

/// <summary>
/// The program settings' SecsGem section: where the SECS/GEM settings file is.
/// </summary>
[ConfigPath("SecsGem")]
public sealed class SecsGemPluginOptions
{
    /// <summary>
    /// JsonSecsGemSettings file; a relative path is taken from the program settings file's folder.
    /// </summary>
    public string SettingsFile { get; set; } = "secsgem.json";
}
