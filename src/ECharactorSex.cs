/// <summary>Character sex chosen at creation (mapped to the protocol's GenderType by AdaptUtility).</summary>
public enum ECharactorSex
{
    Male = 0,
    Female = 1,
    Count,
}
