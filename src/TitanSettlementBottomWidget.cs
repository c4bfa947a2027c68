/*
 * Fills the bottom of the titan settlement screen from the fight scene's titanResult: a battle
 * reward cell, a team reward cell and a weekly silver text. All three are computed once in Init,
 * after resultDto is read, and no listeners update them later. The nested RewardCell either
 * activates with a localized title and a number, or is set inactive with a disable text id.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Player;
using Chiji.Network;
using Chiji.cache.proxy_model;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.Game.Data;
using Google.Protobuf.Collections;

public class TitanSettlementBottomWidget : UIComponent
{
    /// <summary>
    /// Localization ids assigned to LocalizationText.Id on the reward cells.
    /// </summary>
    const int BattleRewardStrId = 16139;
    const int TeamRewardStrId = 16140;
    const int BlockRewardStrId = 16141;
    const int EscapeRewardStrId = 16142;
    const int LoseMvpStrId = 16143;
    const int BlockNoneStrId = 16144;
    const int EscapeNoneStrId = 16145;

    enum EWidget
    {
        Win,
        Team,
        WeekText,
    }

    Text weekCoinText;
    RewardCell winCell;
    RewardCell teamCell;
    TitanFightResultDTO resultDto;
    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        winCell = inventory.AddComponent<RewardCell>((int)EWidget.Win);
        winCell.Initialize(m_window);
        teamCell = inventory.AddComponent<RewardCell>((int)EWidget.Team);
        teamCell.Initialize(m_window);
        weekCoinText = inventory.GetComponent<Text>((int)EWidget.WeekText);

        resultDto = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().titanResult;
        UpdateWinCell();
        UpdateTeamCell();
        UpdateLimitText();
        return base.Init();
    }

    void UpdateWinCell()
    {
        // The battle reward is the smaller of the two cash2 fields; for example, Phase1Cash2 120
        // and EndCash2 90 show 90.
        winCell.SetEnable(BattleRewardStrId, Mathf.Min(resultDto.Phase1Cash2, resultDto.EndCash2));
    }

    void UpdateTeamCell()
    {
        // The host counts as MVP unless another team member has a strictly higher score. Ties, and
        // members without a remote model entry, keep it true.
        bool isMVp = true;
        RepeatedField<int> players = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers;
        var dict = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers;
        int hostId = CtiPlayerManager.instance.HostPlayerID;
        RemoteFightPlayerPM pm;
        // Without the host's model, the team cell is neither enabled nor disabled.
        if (!dict.TryGetValue(hostId, out pm))
        {
            return;
        }
        // pm is reused as the out variable in the loop below, so the host's score has to be copied
        // first.
        int curScore = pm.score;

        for (int i = 0; i < players.Count; i++)
        {
            if (hostId == players[i])
                continue;
            if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(players[i], out pm))
            {
                if (pm.score > curScore)
                {
                    isMVp = false;
                    break;
                }
            }
        }

        // Winners get the backpack chip reward regardless of score. Losers get it only as MVP, and
        // otherwise the cell shows the LoseMvp text.
        if (resultDto.IsWin || isMVp)
        {
            teamCell.SetEnable(TeamRewardStrId, resultDto.BackpackChip);
        }
        else
        {
            teamCell.SetDisable(LoseMvpStrId);
        }
    }

    void UpdateLimitText()
    {
        Chiji.cache.proxy_model.PlayerPM playerPM = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        int silverLimit = 0;
        if (playerPM != null && this.resultDto != null)
        {
            // At the weekly cap, the earned figure shown is the configured limit itself; otherwise
            // it is the player's weeklyEarnCash2. With a null player model or result, 0 is shown.
            bool bMax = this.resultDto.IsCash2WeeklyMax;
            if (bMax == true)
            {
                silverLimit = StaticDataManager.instance.GetFightSceneConfig().WeekSilverLimit;
            }
            else
            {
                silverLimit = playerPM.weeklyEarnCash2;
            }
        }

        // The hat bonus is appended, as in 300/1000(+200), only when hat info exists for the
        // player's hat level.
        UpHatInfo info = playerPM != null ? UpHatPanel.GetHatInfo(playerPM.hatLevel) : null;
        if (info != null)
        {
            weekCoinText.text = string.Format("{0}/{1}(+{2})", silverLimit, StaticDataManager.instance.GetFightSceneConfig().WeekSilverLimit, info.coinLimitPlus);
        }
        else
        {
            weekCoinText.text = string.Format("{0}/{1}", silverLimit, StaticDataManager.instance.GetFightSceneConfig().WeekSilverLimit);
        }
    }

    class RewardCell : UIComponent
    {
        LocalizationText disableText;
        Text numText;
        LocalizationText titleText;
        enum EWidget
        {
            NumText,
            DisableText,
            TitleText,
        }

        protected override bool Init()
        {
            GameObjectInventory inventory = GetComponent<GameObjectInventory>();
            disableText = inventory.GetComponent<LocalizationText>((int)EWidget.DisableText);
            disableText.Initialize(m_window);
            numText = inventory.GetComponent<Text>((int)EWidget.NumText);
            titleText = inventory.GetComponent<LocalizationText>((int)EWidget.TitleText);
            titleText.Initialize(m_window);
            return base.Init();
        }

        /// <summary>
        /// Write-only property that just forwards to SetActive.
        /// </summary>
        bool IsEnable
        {
            set
            {
                SetActive(value);
            }
        }

        public void SetEnable(int titleId, int num)
        {
            IsEnable = true;
            titleText.Id = titleId;
            numText.text = NumericStringManager.instance.GetNumber(num);
        }

        public void SetDisable(int disableId)
        {
            // numText is left untouched here, so a cell disabled after being enabled keeps its old
            // number.
            IsEnable = false;
            disableText.Id = disableId;
        }
    }
}
