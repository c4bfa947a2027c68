/// <summary>Chat channel of a chat bubble.</summary>
public enum BubbleType
{
    World,
    Team,
    Friend,
}
