/// <summary>Kind of loading tip: the bit of TipText.Type, and the key of StaticDataManager.TipTextMap.</summary>
public enum ETipType
{
    Solo = 0,
}
