using Chiji.Gameplay.Utilities;
using Io.Dranonix.CommonProtocol.Pb;

/// <summary>The player's game-wide choices, read from the saved settings (SettingManager).</summary>
public class GameSettings : Singleton<GameSettings>
{
    /// <summary>Language of the texts.</summary>
    public I18NType Language
    {
        get { return (I18NType)SettingManager.instance.GetEnum(ESettingType.Language); }
    }

    /// <summary>Graphics quality.</summary>
    public EQuality Quality
    {
        get { return (EQuality)SettingManager.instance.GetEnum(ESettingType.Quality); }
    }
}
