/*
 * Top-bar currency display that switches between showing two cash amounts and two chip amounts.
 * The CashType_Show event picks the mode through CashTypeChange, which toggles the icons and fills
 * the texts from the player proxy model. Proxy model update events then refresh single texts. Cash
 * field cash1 is always written to money2Text and cash2 to money1Text, both in the mode switch and
 * in the update handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Data;

public class MoneyTopPanel : UIBase<MoneyTopPanel>
{
    public enum CashTopType
    {
        cashItem,    
        chipItem,   
    }

    /// <summary>
    /// The values index the inventory slots, so member order must match the slot order in the
    /// prefab's GameObjectInventory.
    /// </summary>
    private enum EWidget
    {
        Money1Img,
        Money2Img,
        Chip1Img,
        Chip2Img,
        Money1Text,
        Monet2Text,
        Chip1Text,
        Chip2Text,
    }

    private GameObject money1Img;
    private GameObject money2Img;
    private GameObject chip1Img;
    private GameObject chip2Img;

    private Text money1Text;    
    private Text money2Text;
    private Text chip1Text;
    private Text chip2Text;

    /// <summary>
    /// Starts as chipItem so that the cashItem call in SetUIObject gets past the same-type guard
    /// and actually sets up the cash view.
    /// </summary>
    CashTopType type = CashTopType.chipItem;

    protected override void SetUIObject()
    {
        money1Img = inventory.Get((int)EWidget.Money1Img);
        money2Img = inventory.Get((int)EWidget.Money2Img);
        chip1Img = inventory.Get((int)EWidget.Chip1Img);
        chip2Img = inventory.Get((int)EWidget.Chip2Img);

        money1Text = inventory.GetComponent<Text>((int)EWidget.Money1Text);
        money2Text = inventory.GetComponent<Text>((int)EWidget.Monet2Text);
        chip1Text = inventory.GetComponent<Text>((int)EWidget.Chip1Text);
        chip2Text = inventory.GetComponent<Text>((int)EWidget.Chip2Text);

        CashTypeChange(CashTopType.cashItem);

        base.SetUIObject();
    }

    /// <summary>
    /// Each subscription here has a matching removal in RemoveListener, and the two must stay
    /// paired.
    /// </summary>
    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<CashTopType>(EventID.CashType_Show, CashTypeChange);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20005].BubbleEventHandler += OnPlayerCash1Update;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20006].BubbleEventHandler += OnPlayerCash2Update;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20017].BubbleEventHandler += OnPlayerChipUpdate;                
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<CashTopType>(EventID.CashType_Show, CashTypeChange);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20005].BubbleEventHandler -= OnPlayerCash1Update;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20006].BubbleEventHandler -= OnPlayerCash2Update;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20017].BubbleEventHandler -= OnPlayerChipUpdate;
    }

    private void CashTypeChange(CashTopType obj)
    {
        // Skips repeated requests for the mode already shown.
        if (type == obj) return;
        var pm = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        switch (obj)
        {
            case CashTopType.cashItem:
                chip1Img.SetActive(false);
                chip2Img.SetActive(false);
                money1Img.SetActive(true);
                money2Img.SetActive(true);
                money2Text.text = pm.cash1.ToString();
                money1Text.text = pm.cash2.ToString();
                break;
            case CashTopType.chipItem:
                chip1Img.SetActive(true);
                chip2Img.SetActive(true);
                money1Img.SetActive(false);
                money2Img.SetActive(false);
                ChangeShowNum(pm);
                break;
            default:
                break;
        }
        type = obj;
    }


    /// <summary>
    /// Updates only cash1's text, which lives in money2Text, and does so whatever the current mode
    /// is.
    /// </summary>
    private void OnPlayerCash1Update(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
    {
        money2Text.text = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().cash1.ToString();
    }

    private void OnPlayerCash2Update(Chiji.Network.ProxyModelUpdateEvent bubbleEvent)
    {
        money1Text.text = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().cash2.ToString();
    }

    /// <summary>
    /// Chip counts come from chipMap under the ids in the game config. An id missing from the map
    /// shows as 0.
    /// </summary>
    private void ChangeShowNum(Chiji.cache.proxy_model.PlayerPM pm)
    {
        io.dranonix.chiji.fbs.GameConfig gf = StaticDataManager.instance.GetGameConfig();
        if (pm.chipMap.ContainsKey(gf.Cash3RId))
        {
            chip1Text.text = pm.chipMap[gf.Cash3RId].ToString();
        }
        else
        {
            chip1Text.text = "0";
        }
        if (pm.chipMap.ContainsKey(gf.Cash4RId))
        {
            chip2Text.text = pm.chipMap[gf.Cash4RId].ToString();
        }
        else
        {
            chip2Text.text = "0";
        }
    }

    /// <summary>
    /// Reads the player model again instead of using the event payload.
    /// </summary>
    private void OnPlayerChipUpdate(Chiji.Network.ProxyModelUpdateEvent bubbleEvent)
    {
        var pm = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        ChangeShowNum(pm);
    }
}
