/*
 * Shows the cash cost of the next upgrade level for either the hat or the bag. UpGradeSelected is
 * driven by an int event: it switches which icon is visible and immediately recomputes the
 * matching count. The proxy-model handlers keyed 20015 and 20016 recompute the hat and bag counts
 * whenever the player model changes. Each count comes from GetCashData for the current level plus
 * one, and the whole component is hidden when that level has no cash record.
 */
using Chiji.Game.Data;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using io.dranonix.chiji.fbs;
using UnityEngine;
using UnityEngine.UI;

public class BuyUseChipComponent : UIBase<BuyUseChipComponent>
{
    #region attribute

    /// <summary>
    /// The member order must match the inventory slot order, since each member is cast to int to
    /// fetch its object.
    /// </summary>
    private enum EWidget
    {
        HatImg,
        BagImg,
        NumHat,
        NumBag
    }

    #endregion

    #region Implementation

    private GameObject hatImg;
    private GameObject bagImg;
    private Text num_hat;
    private Text num_bag;

    protected override void SetUIObject()
    {
        hatImg = inventory.Get((int)EWidget.HatImg);
        bagImg = inventory.Get((int)EWidget.BagImg);
        num_hat = inventory.GetComponent<Text>((int)EWidget.NumHat);
        num_bag = inventory.GetComponent<Text>((int)EWidget.NumBag);
        base.SetUIObject();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<int>(EventID.UpGradeSelectedNext,UpGradeSelected);
        // Bag updates come from handler 20016 and hat updates from 20015; RemoveListener must
        // detach the same pairs.
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20016].BubbleEventHandler += UpdateBagNum;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20015].BubbleEventHandler += UpdateHatNum;
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<int>(EventID.UpGradeSelectedNext,UpGradeSelected);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20016].BubbleEventHandler -= UpdateBagNum;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20015].BubbleEventHandler -= UpdateHatNum;
        
        base.RemoveListener();
    }

    private void UpdateHatNum(Chiji.Network.ProxyModelUpdateEvent bubbleEvent)
    {
        Chiji.cache.proxy_model.PlayerPM playerPm =
            ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        // Prices the level after the current one, so hatLevel 3 looks up level 4. A null
        // ByteBuffer means GetCashData found no record, and the component is hidden.
        var data = GetCashData(UpGradeType.hat, playerPm.hatLevel + 1);
        if (null != data.ByteBuffer)
        {
            num_hat.text = data.Count.ToString();
            SetActive(true);
        } 
        else
        {
            SetActive(false);
        }
    }

    private void UpdateBagNum(Chiji.Network.ProxyModelUpdateEvent bubbleEvent)
    {
        Chiji.cache.proxy_model.PlayerPM playerPm =
            ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        var data = GetCashData(UpGradeType.bag, playerPm.backpackLevel + 1);
        if (null != data.ByteBuffer)
        {
            num_bag.text = data.Count.ToString();
            SetActive(true);
        }  else
        {
            SetActive(false);
        }
    }

    /// <summary>
    /// Values other than bag or hat leave both icons and counts unchanged. The update methods are
    /// called with null because they never read their event argument.
    /// </summary>
    private void UpGradeSelected(int type)
    {
        Chiji.cache.proxy_model.PlayerPM playerPm =
            ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        switch ((UpGradeType)type)
        {
            case UpGradeType.bag:
                hatImg.SetActive(false);
                bagImg.SetActive(true);
                UpdateBagNum(null);
                break;
            case UpGradeType.hat:
                hatImg.SetActive(true);
                bagImg.SetActive(false);
                UpdateHatNum(null);
                break;
            default:
                break;
        }
    }
    
    /// <summary>
    /// Returns the Cash entry of the static level record. It returns a default CashData when the
    /// type is unknown, the level record is absent or it has no Cash, and callers tell these cases
    /// apart by testing ByteBuffer.
    /// </summary>
    public static CashData GetCashData(UpGradeType type,int level)
    {
        switch (type)
        {
            case UpGradeType.bag:
                var backpack = StaticDataManager.instance.getBackPackLevelInfo(level);
                if (null != backpack.ByteBuffer)
                {
                    if(null != backpack.Cash)
                        return backpack.Cash.Value;    
                }
                break;
            case UpGradeType.hat:
                var hat = StaticDataManager.instance.getHatLevelInfo(level);
                if(null != hat.ByteBuffer)
                {
                    if(null != hat.Cash)
                        return hat.Cash.Value;
                }
                break;
            default:
                return new CashData();
        }
        return new CashData();
    }

    #endregion
}
