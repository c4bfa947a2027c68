/*
 * Runs a parachute button that pulses its icon and triggers the parachute on click. Update drives
 * a four-state cycle of wait, shrink, wait and grow, timing each state with a countdown loaded
 * from GetTime. The click handler checks the auto-parachute flag, which an EventManager listener
 * keeps current.
 */
using UnityEngine;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game;
using Chiji.Game.Player;
using io.dranonix.chiji.fbs;

public class ParachuteBtn : UIComponent
{
    public float increaseTime = 1f;
    public float increaseInterval;

    public float decreaseTime = 1f;
    public float decreaseInterval;

    public Vector3 increaseScale = new Vector3(1f, 1f, 1f);
    public Vector3 decreaseScale = new Vector3(0.75f, 0.75f, 1f);

    public bool isConst = true;

    /// <summary>
    /// Order matters: Update advances by adding one and wraps at Count, so Increasing is followed
    /// by WaitDecrease.
    /// </summary>
    private enum EState
    {
        WaitDecrease,
        Decreasing,
        WaitIncrease,
        Increasing,
        Count
    }
    
    private enum EWidget
    {
		iconObj,
		Btn,
    }

    private RectTransform iconTrans;

    private EState curState;
    private float curTime;

    private bool isAutoParaEnable;

    protected override bool Init()
    {
        var inventory = GetComponent<GameObjectInventory>();
        iconTrans = inventory.GetComponent<RectTransform>((int)EWidget.iconObj);
        var btnObj = inventory.Get((int)EWidget.Btn);
        UIEventListener.Get(btnObj).SetEvent(UIEventType.PointerClick, OnBtnClicked);
        return base.Init();
    }

    protected override void RegisterListener()
    {
        Singleton<EventManager>.instance.RegisterListener<bool>(EventID.AutoParachute_Enable_Changed,OnAutoParaEnableChanged);
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        Singleton<EventManager>.instance.RemoveListener<bool>(EventID.AutoParachute_Enable_Changed, OnAutoParaEnableChanged);
        base.RemoveListener();
    }

    void OnAutoParaEnableChanged(bool isEnable)
    {
        isAutoParaEnable = isEnable;
    }

    void OnBtnClicked(UIEvent e)
    {
		// With auto parachute on, a click only broadcasts a warning and the input handler is not
		// called.
		if(isAutoParaEnable)
		{
			Singleton<EventManager>.instance.BroadCast(EventID.AutoParachute_Show_Warn);
			return;
		}
		Singleton<InputHandler>.instance.Parachute();
    }

    void Update()
    {
        curTime -= Time.deltaTime;

        switch (curState)
        {
            case EState.Decreasing:
                // curTime counts down from decreaseTime, so the fraction rises from 0 to 1; with
                // decreaseTime 1 and curTime 0.25 it is 0.75, or about 0.92 after the sine
                // ease-out.
                if (isConst) iconTrans.localScale = Vector3.Lerp(increaseScale, decreaseScale, (decreaseTime - curTime) /decreaseTime);
                else iconTrans.localScale = Vector3.Lerp(increaseScale, decreaseScale, Mathf.Sin((decreaseTime - curTime) / decreaseTime * Mathf.PI * 0.5f));
                break;

            case EState.Increasing:
                if (isConst) iconTrans.localScale = Vector3.Lerp(decreaseScale, increaseScale, (increaseTime - curTime) / increaseTime);
                else iconTrans.localScale = Vector3.Lerp(decreaseScale, increaseScale, Mathf.Sin((increaseTime - curTime) / increaseTime * Mathf.PI * 0.5f));
                break;
        }

        // The state starts as WaitDecrease with curTime 0, so the first frame moves straight to
        // Decreasing; leftover negative time is dropped when the next duration is loaded.
        if (curTime < 0f)
        {
            curState = (EState)((int)curState + 1);
            if ((int)curState >= (int)EState.Count) curState = (EState)((int)curState % (int)EState.Count);
            curTime = GetTime(curState);
        }
    }

    float GetTime(EState state)
    {
        switch (state)
        {
            case EState.Decreasing:
                return decreaseTime;
            case EState.WaitDecrease:
                return decreaseInterval;
            case EState.Increasing:
                return increaseTime;
            case EState.WaitIncrease:
                return increaseInterval;
        }
        // Count and any other value give zero, and wait intervals left at their default of 0 last
        // a single frame.
        return 0;
    }
}
