/*
 * Header for the leaderboard list that swaps the count and rate column labels between win and kill
 * boards.
 */
using Chiji.Gameplay;
using Chiji.Gameplay.UI;

public class LobbyRankTitleWidget:UIComponent
{
    enum EWidget
    {
        CountText,
        RateText,
    }
    private LocalizationText countText;
    private LocalizationText rateText;

    private const int winCountId =  70074;
    private const int winRateId =  70073;

    private const int killCountId = 70078;
    private const int killRateId = 70077;

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();

        countText = inventory.GetComponent<LocalizationText>((int)EWidget.CountText,false);
        countText.Initialize(m_window);
        rateText = inventory.GetComponent<LocalizationText>((int)EWidget.RateText,false);
        rateText.Initialize(m_window);

        return base.Init();
    }

    /// <summary>
    /// Rank types other than Win and Kill leave the current labels unchanged.
    /// </summary>
    public void SetType(ERankType type)
    {
        switch (type)
        {
            case ERankType.Win:
                countText.Id = winCountId;
                rateText.Id = winRateId;
                break;
            case ERankType.Kill:
                countText.Id = killCountId;
                rateText.Id = killRateId;
                break;
        }
    }
}
