/*
 * Holds one player's data for friend lists, friend requests and search results, with the player's
 * rid kept by TemplateForCell.
 */
using UnityEngine;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;

public class Friend : TemplateForCell {
    //头像
    public Sprite head;
    //头像的性别显示
    public int gender;
    //国家
    public Sprite country;
    //国家国籍
    public int nation;
    //昵称
    public string name;
    //好友状态
    public enum FriendState { online, bussy, offline, None }
    /// <summary>
    /// The enum values are compared when sorting and are cast directly from server status numbers,
    /// so their order matters.
    /// </summary>
    public FriendState state;

    public FriendOperation friendOpera;

    public bool hasRedPoint;
    
}
