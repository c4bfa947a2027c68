/// <summary>Upgrade panel tabs (UpGradeSelected index): backpack, hat.</summary>
public enum UpGradeType
{
    bag = 0,
    hat = 1,
}
