/*
 * Shows on its object's Text either a fixed string or the current language's string for a text id,
 * optionally formatted with arguments. The fields literal, id and formatArgs decide which one: a
 * non-null literal wins over the id. Setting Id, SetString or Format clears what the others set,
 * so the most recent call decides. Refresh rebuilds the label from these fields, so a later call
 * picks up a language change.
 */
using Chiji.Game.Data;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 本地化文本：按文本 id 从静态数据取当前语言的字符串，显示在同一物体的 Text 上
/// </summary>
[RequireComponent(typeof(Text))]
public class LocalizationText : LocalizationWidget
{
    private int id;
    private object[] formatArgs;
    private string literal;
    private Text label;

    private Text Label
    {
        get
        {
            // The Text is fetched once and cached, and it is added if the object has none.
            if (label == null)
            {
                label = GetComponent<Text>();
                if (label == null)
                {
                    label = gameObject.AddComponent<Text>();
                }
            }
            return label;
        }
    }

    /// <summary>
    /// 文本 id：设置后显示其本地化字符串
    /// </summary>
    public int Id
    {
        get { return id; }
        set
        {
            id = value;
            // Old arguments and any literal are dropped, so the new id shows unformatted.
            formatArgs = null;
            literal = null;
            Refresh();
        }
    }

    /// <summary>
    /// 当前显示的字符串
    /// </summary>
    public string Text
    {
        get { return Label.text; }
        set { SetString(value); }
    }

    /// <summary>
    /// 当前 id 的本地化字符串
    /// </summary>
    public string LocalizationStr
    {
        // Id 0 stands for no text and gives an empty string without a lookup.
        get { return id != 0 ? Singleton<StaticDataManager>.instance.GetLocalizationText(id) : string.Empty; }
    }

    /// <summary>
    /// 显示一个不随语言变化的字符串
    /// </summary>
    public void SetString(string str)
    {
        literal = str ?? string.Empty;
        formatArgs = null;
        Label.text = literal;
    }

    /// <summary>
    /// 以 id 的本地化字符串为格式显示参数
    /// </summary>
    public void Format(int textId, params object[] args)
    {
        id = textId;
        literal = null;
        formatArgs = args;
        Refresh();
    }

    public void SetActive(bool isActive)
    {
        if (gameObject.activeSelf != isActive)
        {
            gameObject.SetActive(isActive);
        }
    }

    public override void Refresh()
    {
        if (literal != null)
        {
            Label.text = literal;
            return;
        }
        // With no literal and id 0, the label keeps whatever it already shows.
        if (id == 0)
        {
            return;
        }
        string str = LocalizationStr;
        if (formatArgs != null && formatArgs.Length > 0)
        {
            // If the placeholders don't match the arguments, an error is logged and the
            // unformatted string is shown instead.
            try
            {
                str = string.Format(str, formatArgs);
            }
            catch (System.FormatException)
            {
                Debug.LogError("LocalizationText: bad format " + id);
            }
        }
        Label.text = str;
    }
}
