/*
 * Base window component: CreateWindow reuses the window the UIWindowManager already holds for a
 * path and returns its existing T, or creates the window, attaches a new T and initializes it. The
 * sealed Init caches the inventory, runs SetUIObject, then Refress, so lookups made in SetUIObject
 * are ready before the first refresh.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;

/// <summary>
/// UI父类
/// </summary>
public class UIBase<T> : UIComponent where T : UIComponent
{
    protected GameObjectInventory inventory;
    /// <summary>
    /// 创建窗体，此方法存在，重载了不同的窗体创建方法
    /// </summary>
    /// <param name="windowPath"></param>
    /// <returns></returns>
    public static T CreateWindow (string windowPath)
    {
        // Windows created through this overload pass false for isImmortal.
        return CreateWindow(windowPath, false);
    }

    public static T CreateWindow (string windowPath, bool isImmortal)
    {
        UIWindow uiWindow = Singleton<UIWindowManager>.instance.GetWindow(windowPath, false);
        T self;
        if (uiWindow == null)
        {
            uiWindow = Singleton<UIWindowManager>.instance.CreateWindow(windowPath, isImmortal);
            self = uiWindow.gameObject.AddComponent<T>();
            self.Initialize(uiWindow);
        }
        else
        {
            // An existing window is not initialized again, and its T must already be attached,
            // since only the creation branch adds one.
            self = uiWindow.gameObject.GetComponent<T>();
        }
        return self;
    }
    protected  sealed override bool Init ()
    {
        inventory = gameObject.GetComponent<GameObjectInventory>();
        SetUIObject();
        Refress();
        return base.Init();
    }

     /// <summary>
     /// GameObjectInventory组件，属于Chiji，在这里是关于UI的管理方式。一部分为C#原始的引用方式，一部分为unity自带的序号管理方式;
     /// 序号管理后的数组可以再拖拽，兼容性更强。具体设置，自行百度。
     /// </summary>
    protected virtual void SetUIObject ()
    {
    }
    protected static GameObject FindChild (GameObject go, string path) { return go.FindChild(path); }
    protected static C FindChildComponent<C> (GameObject go, string path) where C : Component { return go.FindChildComponent<C>(path); }
     /// <summary>
     /// 刷新
     /// </summary>
   public virtual void Refress ()
    {
    }
}
