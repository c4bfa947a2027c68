namespace Chiji.Sound
{
    /// <summary>Ids (Sound table) of the door sounds.</summary>
    public enum SoundID
    {
        DOOR_OPEN = 4,
        DOOR_CLOSE = 5,
    }
}
