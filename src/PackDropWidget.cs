using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Data;
using Chiji.Game.Weapon;

public class PackDropWidget : UIComponent
{
    private enum EWidget
    {
        CountSlider,
        CurCountText,
        MaxCountText,
        ConfirmBtn,
        CancelBtn,
    }

    private Slider countSlider;
    private Text curCountText;
    private Text maxCountText;

    private PackItemCell selectedCell;
    private int minCount;
    private int maxCount;
    private int curCount;
    private int range;

    protected override bool Init()
    {
    	GameObjectInventory inven = GetComponent<GameObjectInventory>();
    	countSlider = inven.GetComponent<Slider>((int)EWidget.CountSlider);
    	countSlider.onValueChanged.AddListener(OnCountSliderChanged);
    	curCountText = inven.GetComponent<Text>((int)EWidget.CurCountText);
    	maxCountText = inven.GetComponent<Text>((int)EWidget.MaxCountText);
    	GameObject confirmBtn = inven.Get((int)EWidget.ConfirmBtn);
    	GameObject cancelBtn = inven.Get((int)EWidget.CancelBtn);
    	
    	UIEventListener.Get(confirmBtn).SetEvent(UIEventType.PointerClick,EventID.PackPanel_ConfirmBtn_Clicked);
    	UIEventListener.Get(cancelBtn).SetEvent(UIEventType.PointerClick,EventID.PackPanel_CancelBtn_Clicked);
    	return base.Init();
    }

    protected override void RegisterListener()
    {
    	EventManager.instance.RegisterListener<PackBaseCell>(EventID.PackPanel_Item_Selected,OnItemSelected);
    	EventManager.instance.RegisterListener(EventID.PackPanel_ConfirmBtn_Clicked, OnConfirmBtnClicked);
    }

    protected override void RemoveListener()
    {
    	EventManager.instance.RemoveListener<PackBaseCell>(EventID.PackPanel_Item_Selected,OnItemSelected);
    	EventManager.instance.RemoveListener(EventID.PackPanel_ConfirmBtn_Clicked, OnConfirmBtnClicked);
    }

    #region 事件

    private void OnItemSelected(PackBaseCell cell)
    {	
    	selectedCell = cell as PackItemCell;
    }
    
    public override void SetActive (bool isActive)
    {
    	if (isActive && selectedCell != null) {
			ItemDataManager.ItemDataCtx item = ItemDataManager.instance.GetItem (selectedCell.info.rid) as ItemDataManager.ItemDataCtx;
			int itemCount = selectedCell.info.count;
    		int initCount = itemCount;
    		CtiAmmoData ammoData = item.mData as CtiAmmoData;
    		if (ammoData != null) {
				initCount = Mathf.Min (itemCount, ammoData.miMaxClip);
    		}
    		minCount = 1;
    		maxCount = itemCount;
    		range = maxCount - minCount;
    		curCount = initCount;
    		
    		curCountText.text = NumericStringManager.instance.GetNumber(curCount);
    		maxCountText.text = NumericStringManager.instance.GetNumber(maxCount);
    		
    		countSlider.wholeNumbers = true;
			countSlider.minValue = 0f;
			countSlider.maxValue = maxCount;
			countSlider.value = curCount;
		}
		
    	base.SetActive (isActive);
    }

    private void OnCountSliderChanged(float value)
    {
    	curCount = Mathf.FloorToInt(value);
    	curCountText.text = NumericStringManager.instance.GetNumber(curCount);
    }

    private void OnConfirmBtnClicked(UIEvent e)
    {
        if (curCount <= 0)
        {
            return;
        }

    	CtiCommoncmd.instance.DropItem(selectedCell.info.rid, curCount);

    	if (selectedCell.info != null)
    	{
    		selectedCell.info.count -= curCount;
    	}

    	OnItemSelected(selectedCell);
    }
    #endregion

    void Update()
    {
	#if UNITY_EDITOR
    	if (Input.GetKeyDown(KeyCode.UpArrow))
    	{
    		countSlider.value += range / 10;
    		curCountText.text = NumericStringManager.instance.GetNumber(Mathf.FloorToInt(countSlider.value));
    	}
    	if (Input.GetKeyDown(KeyCode.DownArrow))
    	{
    		countSlider.value -= range / 10;
    		curCountText.text = NumericStringManager.instance.GetNumber(Mathf.FloorToInt(countSlider.value));
    	}
	#endif
    }
}
