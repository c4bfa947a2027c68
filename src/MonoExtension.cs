using UnityEngine;
using UnityEngine.UI;

/// <summary>Null-safe setters for scene objects and widgets: each does nothing on a missing object or an unchanged value.</summary>
public static class MonoExtension
{
    public static void SetActiveSafely(this GameObject go, bool active)
    {
        if (go != null && go.activeSelf != active)
        {
            go.SetActive(active);
        }
    }

    public static void SetActiveSafely(this Component component, bool active)
    {
        if (component != null)
        {
            component.gameObject.SetActiveSafely(active);
        }
    }

    public static void SetColorSafely(this Graphic graphic, Color color)
    {
        if (graphic != null && graphic.color != color)
        {
            graphic.color = color;
        }
    }

    public static void SetFillAmountSafely(this Image image, float amount)
    {
        if (image != null && image.fillAmount != amount)
        {
            image.fillAmount = amount;
        }
    }

    public static void SetSpriteSafely(this Image image, Sprite sprite)
    {
        if (image != null && image.sprite != sprite)
        {
            image.sprite = sprite;
        }
    }

    public static void SetTextSafely(this Text text, string value)
    {
        if (text != null && text.text != value)
        {
            text.text = value;
        }
    }

    public static void SetEnableSafely(this Behaviour behaviour, bool enable)
    {
        if (behaviour != null && behaviour.enabled != enable)
        {
            behaviour.enabled = enable;
        }
    }

    /// <summary>Puts <paramref name="child"/> under <paramref name="parent"/>, keeping its local position, rotation and scale.</summary>
    public static void SetParent(this GameObject child, GameObject parent)
    {
        if (child != null)
        {
            child.transform.SetParent(parent != null ? parent.transform : null, false);
        }
    }

    /// <summary>
    /// The object below <paramref name="go"/> at the path <paramref name="name"/> ("Head/NameText"), or, for a plain
    /// name, the first object so named at any depth; null when there is none.
    /// </summary>
    public static GameObject FindChild(this GameObject go, string name)
    {
        if (go == null)
        {
            return null;
        }
        Transform found = name.IndexOf('/') >= 0 ? go.transform.Find(name) : FindChild(go.transform, name);
        return found != null ? found.gameObject : null;
    }

    /// <summary>The <typeparamref name="T"/> of the object that <see cref="FindChild(GameObject, string)"/> finds, or null.</summary>
    public static T FindChildComponent<T>(this GameObject go, string name) where T : Component
    {
        GameObject child = go.FindChild(name);
        return child != null ? child.GetComponent<T>() : null;
    }

    private static Transform FindChild(Transform parent, string name)
    {
        for (int i = 0; i < parent.childCount; ++i)
        {
            Transform child = parent.GetChild(i);
            if (child.name == name)
            {
                return child;
            }
        }
        for (int i = 0; i < parent.childCount; ++i)
        {
            Transform found = FindChild(parent.GetChild(i), name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}
