/*
 * Maps an index to a child GameObject by name, taking the name from an EWidget enum nested in a
 * script on this object, then from the shape names, then from the number itself. Get searches the
 * direct children of the slot's holder and creates a missing child with its own inventory, so
 * widgets form nested inventories. UIView shapes the objects as their components appear, and names
 * in absentNames yield null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// 控件清单：按序号（面板内部的 EWidget 枚举）取得子控件。
/// 没有预制时，序号对应的子物体在第一次取用时创建，以 EWidget 成员命名，
/// 并带有自己的 GameObjectInventory（控件清单是嵌套的）；需要固定数量或名字的子物体由视图文件（UIView）给出
/// </summary>
public class GameObjectInventory : MonoBehaviour
{
    // 视图文件给出的子物体数量与名字（-1 表示没有）
    [NonSerialized] public int shapeCount = -1;
    /// <summary>
    /// Names used for indexes when no EWidget enum is found: index i takes shapeNames[i].
    /// </summary>
    [NonSerialized] public string[] shapeNames;
    [NonSerialized] public List<string> appliedShapes = new List<string>();
    // 视图文件给出的放在另一个控件之下的控件：控件名 -> 其上级控件名
    [NonSerialized] public Dictionary<string, string> slotHolders;
    /// <summary>
    /// Number of scripts at the last shaping; -1 makes the first ShapeByComponents call shape.
    /// </summary>
    private int shapedComponentCount = -1;
    // 预制上没有的控件（EWidget 成员名，视图文件的预制项给出）：取用时为 null，调用方以 ...Safely 处理
    public string[] absentNames;

    /// <summary>
    /// Caches each script type's EWidget enum, or null, so the reflection search runs once per
    /// type; it is static and shared by all inventories.
    /// </summary>
    private static readonly Dictionary<Type, Type> widgetEnumCache = new Dictionary<Type, Type>();

    public GameObject this[int index]
    {
        get { return Get(index); }
    }

    /// <summary>
    /// 控件数量：视图文件给出的数量；否则为拥有者 EWidget 枚举的成员数；否则为现有子物体数
    /// </summary>
    public int Count
    {
        get
        {
            ShapeByComponents();
            // A count from the view wins over the enum; members named Count or Max are left out,
            // so an enum with A, B, Count gives 2.
            if (shapeCount >= 0)
            {
                return shapeCount;
            }
            Type widgetEnum = FindWidgetEnum();
            if (widgetEnum != null)
            {
                int count = 0;
                foreach (FieldInfo member in widgetEnum.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (member.Name != "Count" && member.Name != "Max")
                    {
                        count++;
                    }
                }
                return count;
            }
            return transform.childCount;
        }
    }

    /// <summary>
    /// 第 index 个控件（没有则创建）
    /// </summary>
    public GameObject Get(int index)
    {
        ShapeByComponents();
        string name = SlotName(index);
        // Checked before any lookup, so a listed name is never created.
        if (absentNames != null && Array.IndexOf(absentNames, name) >= 0)
        {
            return null;
        }
        Transform holder = HolderOf(name);
        Transform child = FindDirectChild(holder, name);
        if (child == null)
        {
            // A child named by the number is also accepted, e.g. index 2 of a member Icon matches
            // a child named "Icon" or else "2".
            string indexName = index.ToString();
            if (name != indexName)
            {
                child = FindDirectChild(holder, indexName);
            }
        }
        if (child != null)
        {
            return child.gameObject;
        }
        // A missing widget is created, so Get returns null only for absent names.
        return CreateChild(name, holder);
    }

    // 控件所在的物体：本物体，或视图文件给出的上级控件（没有则创建；".." 为本物体的上一级）
    private Transform HolderOf(string name)
    {
        string holderName;
        if (slotHolders == null || !slotHolders.TryGetValue(name, out holderName))
        {
            return transform;
        }
        // ".." places the widget beside this object, under its parent.
        if (holderName == "..")
        {
            return transform.parent;
        }
        // Holders can have holders of their own: the chain is resolved recursively, and any
        // missing holder is created along the way.
        Transform holder = HolderOf(holderName);
        Transform slot = FindDirectChild(holder, holderName);
        return slot != null ? slot : CreateChild(holderName, holder).transform;
    }

    /// <summary>
    /// 第 index 个控件上的组件 T，没有则添加
    /// </summary>
    public T GetComponent<T>(int index, bool logIfMissing = true) where T : Component
    {
        GameObject go = Get(index);
        if (go == null)
        {
            return null;
        }
        // T is added when missing, so the result is null only when the widget is listed as absent.
        UIView.Shape(go, typeof(T));
        T component = go.GetComponent<T>();
        if (component == null)
        {
            component = go.AddComponent<T>();
        }
        return component;
    }

    /// <summary>
    /// 在第 index 个控件上添加组件 T（控件脚本）
    /// </summary>
    public T AddComponent<T>(int index) where T : Component
    {
        GameObject go = Get(index);
        if (go == null)
        {
            return null;
        }
        UIView.Shape(go, typeof(T));
        return go.AddComponent<T>();
    }

    /// <summary>
    /// 创建名为 name 的子控件（带自己的控件清单），并按视图文件整形
    /// </summary>
    public GameObject CreateChild(string name)
    {
        return CreateChild(name, transform);
    }

    private GameObject CreateChild(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        go.AddComponent<GameObjectInventory>();
        UIView.Shape(go);
        return go;
    }

    private static Transform FindDirectChild(Transform parent, string name)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.name == name)
            {
                return child;
            }
        }
        return null;
    }

    private string SlotName(int index)
    {
        Type widgetEnum = FindWidgetEnum();
        if (widgetEnum != null)
        {
            // Members are matched by constant value, not position, so an enum with explicit values
            // maps each index to the member holding it.
            foreach (FieldInfo member in widgetEnum.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (Convert.ToInt64(member.GetRawConstantValue()) == index)
                {
                    return member.Name;
                }
            }
        }
        if (shapeNames != null && index >= 0 && index < shapeNames.Length)
        {
            return shapeNames[index];
        }
        return index.ToString();
    }

    // 物体上的组件添加后，按组件类型整形一次
    private void ShapeByComponents()
    {
        MonoBehaviour[] behaviours = GetComponents<MonoBehaviour>();
        // Reshapes only when the number of scripts has changed since the last call.
        if (behaviours.Length == shapedComponentCount)
        {
            return;
        }
        shapedComponentCount = behaviours.Length;
        for (int i = 0; i < behaviours.Length; i++)
        {
            if (behaviours[i] != null && behaviours[i] != this)
            {
                UIView.Shape(gameObject, behaviours[i].GetType());
            }
        }
    }

    // 拥有本清单的控件脚本中嵌套的 EWidget 枚举
    private Type FindWidgetEnum()
    {
        MonoBehaviour[] behaviours = GetComponents<MonoBehaviour>();
        for (int i = 0; i < behaviours.Length; i++)
        {
            if (behaviours[i] == null || behaviours[i] == this)
            {
                continue;
            }
            Type widgetEnum = WidgetEnumOf(behaviours[i].GetType());
            if (widgetEnum != null)
            {
                return widgetEnum;
            }
        }
        return null;
    }

    private static Type WidgetEnumOf(Type type)
    {
        Type result;
        if (widgetEnumCache.TryGetValue(type, out result))
        {
            return result;
        }
        // Base classes are searched up to MonoBehaviour, so a subclass inherits the EWidget of its
        // base; the name is compared without case.
        for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (Type nested in t.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (nested.IsEnum && string.Equals(nested.Name, "EWidget", StringComparison.OrdinalIgnoreCase))
                {
                    result = nested;
                    break;
                }
            }
            if (result != null)
            {
                break;
            }
        }
        // A null result is cached too, so scripts without the enum are not searched again.
        widgetEnumCache[type] = result;
        return result;
    }
}
