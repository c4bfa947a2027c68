/*
 * Shows a one-time choice window before the guide and starts the guide game once the player
 * confirms. CreateWindow builds the window, attaches this component and initializes it, which runs
 * Init. The two toggles are kept so that switching one on switches the other off. The new toggle
 * starts on. Confirming hides the panel, records guide progress as 1 in the settings and enters
 * the guide game.
 */
using UnityEngine;
using DG.Tweening;
using Chiji.Gameplay.UI;
using UnityEngine.UI;
using Chiji.Gameplay.Utilities;

public class SelectGuidePanel : UIComponent
{
    private enum EWidget
    {
        NewToggle = 0,
        OldToggle,
        ConfirmBtn,
    }    
    private const string windowPath = "Exporter/UI/Lobby/Prefabs/BeforeGuide";

	private MultiToggle newToggle;
	private MultiToggle oldToggle;

    public static SelectGuidePanel CreateWindow()
    {
        UIWindow win = UIWindowManager.instance.CreateWindow(windowPath, false);
        SelectGuidePanel panel = win.gameObject.AddComponent<SelectGuidePanel>();
        panel.Initialize(win);

        return panel;
    }


    protected override bool Init()
    {
        GameObjectInventory cmp = base.GetComponent<GameObjectInventory>();

		newToggle = cmp.AddComponent<MultiToggle>((int)EWidget.NewToggle);
		newToggle.Initialize(m_window);

		oldToggle = cmp.AddComponent<MultiToggle>((int)EWidget.OldToggle);
		oldToggle.Initialize(m_window);

		GameObject confirmBtn = cmp.Get((int)EWidget.ConfirmBtn);

        UIEventListener.Get(confirmBtn).SetEvent(UIEventType.PointerClick, OnConfirmBtn);

		// Default choice. Each toggle listener only clears the other one when its own toggle turns
		// on, so turning one off never switches the other on.
		newToggle.Value = true.ToInt();
		oldToggle.Value = false.ToInt();
        return base.Init();

    }

	protected override void RegisterListener()
	{
        newToggle.RegisterListener(OnNewToggleChanged);
        oldToggle.RegisterListener(OnOldToggleChanged);
	}

	protected override void RemoveListener()
	{
        newToggle.RemoveListener(OnNewToggleChanged);
        oldToggle.RemoveListener(OnOldToggleChanged);
	}

	private void OnNewToggleChanged(int pre, int cur)
	{
		if (cur.ToBool ()) 
		{
			oldToggle.Value = false.ToInt();
		}
	}

	private void OnOldToggleChanged(int pre, int cur)
	{
		if (cur.ToBool ()) 
		{
			newToggle.Value = false.ToInt();
		}
	}
	    

    private void OnConfirmBtn(UIEvent e)
    {
		if (newToggle.Value.ToBool()) 
		{
			SetActive (false);
		}
		else
		{
			SetActive (false);
		}

		// Saving the progress before entering the guide game means the setting is already stored
		// when the game starts.
		Singleton<SettingManager>.instance.SetEnum (ESettingType.GuideProgress, 1);

		Chiji.Game.CtiGameplayFramework.instance.EnterGuideGame ();

    }
}
