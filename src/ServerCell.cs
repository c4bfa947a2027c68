/*
 * Shows one server entry in a list and tells listeners which server the player clicked. SetCell
 * keeps the ServerCellInfo and shows its name. A click broadcasts that same info object.
 */
using Chiji.Gameplay.UI;
using UnityEngine.UI;
using Chiji.Gameplay.Utilities;

public class ServerCell : UICell
{

    private enum EWidget
    {
        NameText = 0,
    }


    public ServerCellInfo info;

    private Text nameText;

    protected override bool Init()
    {
        GameObjectInventory cmp = base.GetComponent<GameObjectInventory>();
        nameText = cmp.GetComponent<Text>((int)EWidget.NameText);
        UIEventListener.Get(gameObject).SetEvent(UIEventType.PointerClick, OnClicked);
        return base.Init();
    }

    private void OnClicked(UIEvent e)
    {
        // Sends whatever info holds at the moment of the click, which is null if SetCell has not
        // run yet.
        Singleton<EventManager>.instance.BroadCast<ServerCellInfo>(EventID.LoginPanel_ServerCell_Selected, info);
    }

    public override void SetCell(object obj)
    {
        // The cast throws InvalidCastException if obj is not a ServerCellInfo.
        info = (ServerCellInfo)obj;
        nameText.text = info.nameStr;
        base.SetCell(obj);
    }
}

public class ServerCellInfo
{
    public int id;
    public string urlStr;
    public string nameStr;

    public ServerCellInfo(int id,string urlStr,string nameStr)
    {
        this.id = id;
        this.urlStr = urlStr;
        this.nameStr = nameStr;
    }
}
