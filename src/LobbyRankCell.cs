/*
 * Renders one leaderboard row from a LobbyRankInfo: a rank badge, a nation flag, a name, a count
 * and a rate. The nested widget shows a fixed image for ranks 1 to 3 and a formatted number for
 * higher ranks. The cell's inventory slots are addressed through the EWidget indices.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Sound;
using Chiji.Gameplay.Utilities;

public class LobbyRankCell : UICell
{
    /// <summary>
    /// Reads four inventory slots: slots 0 to 2 hold the rank images and slot 3 holds the text.
    /// </summary>
    class RankNumWidget : UIComponent
    {
        const int ImgCount = 3;
        Text rankText;
        GameObject[] imgRank = new GameObject[ImgCount];

        protected override bool Init()
        {
            GameObjectInventory inventory = GetComponent<GameObjectInventory>();
            for (int i = 0; i < imgRank.Length; i++)
            {
                imgRank[i] = inventory.Get(i);
            }
            rankText = inventory.GetComponent<Text>(ImgCount, false);
            return base.Init();
        }

        /// <summary>
        /// Converts the rank to a zero-based index. For rank 2, index is 1, so only the second
        /// image shows and the text is hidden. CountText equals 3, so rank 4 hides every image and
        /// shows "4" as text. A rank of 0 or less gives an index below 0, so no image and no text
        /// are shown.
        /// </summary>
        public int Value
        {
            set
            {
                int index = value - 1;
                // 判断是否为大于3等级
                if (index >= (int)EWidget.CountText)
                {
                    for (int i = 0; i < imgRank.Length; i++)
                    {
                        imgRank[i].SetActiveSafely(false);
                    }
                    rankText.SetActiveSafely(true);
                    rankText.text = Singleton<NumericStringManager>.instance.GetNumber(value);
                }

                else
                {
                    for (int i = 0; i < imgRank.Length; i++)
                    {
                        imgRank[i].SetActiveSafely(i == index);
                    }
                    rankText.SetActiveSafely(false);
                } 
            }
        }
    }

    /// <summary>
    /// Slot order in this cell's GameObjectInventory; the values cast to int are the slot indices.
    /// </summary>
    enum EWidget
    {
        RankRoot,
        FlagImage,
        NameText,
        CountText,
        RateText,
    }

   

    RankNumWidget rankNumWidget;
    Image flagImage;
    Text nameText;
    Text countText;
    Text rateText;

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();

        rankNumWidget= inventory.AddComponent< RankNumWidget>((int)EWidget.RankRoot);
        rankNumWidget.Initialize(m_window);

        flagImage = inventory.GetComponent<Image>((int)EWidget.FlagImage, false);
        nameText = inventory.GetComponent<Text>((int)EWidget.NameText, false);
        countText = inventory.GetComponent<Text>((int)EWidget.CountText, false);
        rateText = inventory.GetComponent<Text>((int)EWidget.RateText, false);

        return base.Init();
    }

    /// <summary>
    /// The cast throws if obj is not a LobbyRankInfo. Kill rates use fixed-point formatting, so 1.5
    /// appears as 1.50 under a two-decimal culture. Win rates go through GetPercentage2. For any
    /// other rankType, rateText keeps whatever it showed before.
    /// </summary>
    public override void SetCell(object obj)
    {
        LobbyRankInfo info = (LobbyRankInfo)obj;
        rankNumWidget.Value = info.rank;

        flagImage.sprite = UISpriteUtility.GetNationSprite(info.flagId);
        nameText.text = info.name;

        countText.text = Singleton<NumericStringManager>.instance.GetNumber(info.count);

        if (info.rankType == ERankType.Kill)
        {
            rateText.text = string.Format("{0:F}", info.rate);
        }
        else if (info.rankType == ERankType.Win)
        {
            rateText.text = Singleton<NumericStringManager>.instance.GetPercentage2(info.rate);
        }
        base.SetCell(obj);
    }
}
