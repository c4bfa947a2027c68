/*
 * Shows one shared waiting overlay for as long as at least one wait reason is open. TryOpen adds a
 * reason to a static set and creates the window on first use, reusing it after that. TryClose
 * removes a reason and hides the panel once the set is empty, while ForceClose empties the set at
 * once. Because the set is static and outlives the component, Init sets the new panel's visibility
 * from it. Leaving the lobby or the battle calls ForceClose through the registered listeners.
 */
using System.Collections.Generic;
using Chiji.Gameplay.UI;

/// <summary>
/// 等待界面：常驻的遮罩，只要还有一个等待原因未关闭就显示
/// </summary>
public class WaitingPanel : UIComponent
{
    private const string windowPath = "Exporter/UI/Common/Prefabs/WaitingPanel";

    private static WaitingPanel instance;
    private static readonly HashSet<WaitingID> openIds = new HashSet<WaitingID>();

    private static WaitingPanel CreateWindow()
    {
        if (instance == null)
        {
            UIWindow window = Singleton<UIWindowManager>.instance.CreateWindow(windowPath, true);
            instance = window.gameObject.AddComponent<WaitingPanel>();
            instance.Initialize(window);
        }
        return instance;
    }

    public static void TryOpen(WaitingID id)
    {
        // Because this is a set, one TryClose undoes any number of opens of the same reason. For
        // example, open Login and then WaitRankData, and close Login: the panel stays shown until
        // WaitRankData is closed too.
        openIds.Add(id);
        CreateWindow().SetActive(true);
    }

    public static void TryClose(WaitingID id)
    {
        openIds.Remove(id);
        if (openIds.Count == 0 && instance != null)
        {
            instance.SetActive(false);
        }
    }

    public static void ForceClose()
    {
        openIds.Clear();
        if (instance != null)
        {
            instance.SetActive(false);
        }
    }

    protected override bool Init()
    {
        SetActive(openIds.Count > 0);
        return base.Init();
    }

    // A wait belongs to the state that opened it: leaving the lobby or the battle ends every wait.
    protected override void RegisterListener()
    {
        Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RegisterListener(Chiji.Gameplay.Utilities.EventID.Exit_Lobby, ForceClose);
        Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RegisterListener(Chiji.Gameplay.Utilities.EventID.Exit_Battle, ForceClose);
    }

    protected override void RemoveListener()
    {
        Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RemoveListener(Chiji.Gameplay.Utilities.EventID.Exit_Lobby, ForceClose);
        Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RemoveListener(Chiji.Gameplay.Utilities.EventID.Exit_Battle, ForceClose);
    }
}
