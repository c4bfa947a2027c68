/*
 * Draws one reward entry of a mail, made of a count text and an icon. Init looks the widgets up by
 * EWidget index. SetCell takes a MailRewardInfo and chooses between the flag image and the item
 * image by the reward's id range.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.UI;
using Chiji.Gameplay.UI;

public class EmailRewardCell : UICell
{

    EmailInfo.MailRewardInfo reward;
    Text num_Text;
    UIImage imgItem;
    Image imgFlag;

    enum EWidget
    {
        icon,
        count,
        iconFlag
    }

    protected override bool Init()
    {
        var inventory = GetComponent<GameObjectInventory>();
        num_Text = inventory.GetComponent<Text>((int)EWidget.count);
        imgItem = inventory.GetComponent<UIImage>((int)EWidget.icon);
        imgFlag = inventory.GetComponent<Image>((int)EWidget.iconFlag);
        return base.Init();
    }

    public override void SetCell(object obj)
    {
        reward = (EmailInfo.MailRewardInfo)obj;
        num_Text.text = reward.num.ToString();
        // The icon changes only when an item sprite exists for the id; otherwise both images keep
        // their previous state.
        if (UISpriteUtility.GetItemSprite(reward.rid) != null)
        {
            // Integer division groups ids by thousands: rid 37012 gives 37 and uses the flag
            // image, while rid 12005 gives 12 and uses the item image.
            switch (reward.rid / 1000) {
                case 37://国家旗帜
                case 38://同盟标识
                    imgFlag.sprite = reward.Icon;
                    imgItem.SetActiveSafely(false);
                    imgFlag.SetActiveSafely(true);
                    break;
                default:
                    imgItem.sprite = reward.Icon;
                    imgItem.SetActiveSafely(true);
                    imgFlag.SetActiveSafely(false);
                    break;
            }
        }
        base.SetCell(obj);
    }
}
