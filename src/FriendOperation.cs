/// <summary>Friend list mode of the friend panel: all friends, or the list for deleting friends.</summary>
public enum FriendOperation
{
    All,
    Delete,
}
