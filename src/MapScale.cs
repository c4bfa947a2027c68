/*
 * Draws a ruler of tick lines and text labels along one edge of a map view, for either the
 * horizontal or the vertical axis. Init takes template objects and containers from the inventory
 * and hides the templates. Initialize then sets the axis and label set, which sizes a pool of
 * cloned ticks and labels from the viewport and map extents. Every frame, Update slides the pooled
 * ticks to follow the map's position and scale, and relabels each one by its cell index.
 * SetScaleNames reads mapTrans and parentTrans, so Init must have run before it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Chiji.Gameplay.UI;

/// <summary>
/// 标尺
/// </summary>
public class MapScale : UIComponent
{
    /// <summary>
    /// Values are cast to int and used as slot indices into the GameObjectInventory on this object,
    /// so their order has to match its slots.
    /// </summary>
    private enum EWidget{
        LineRoot,
        DynamicLineObj,
        TextRoot,
        DynamicText,
        MapTrans,
    }

    /// <summary>
    /// Holds one label per map cell; its length also fixes how many cells the map is divided into.
    /// </summary>
    private string[] scaleNames;

    private EAxis axis;
    private GameObject dynamicLine;
    private GameObject dynamicText;
    private Transform lineRoot;
    private Transform textRoot;
    private RectTransform mapTrans;
    private RectTransform parentTrans;

    private List<GameObject> lineList = new List<GameObject>();
    private List<Text> textList = new List<Text>();

    private int devideCount;
    //parentSize表示当前视口窗口大小
    private float parentSize;

    public void Initialize(UIWindow window, EAxis axis, BattleMapConfig config)
    {
        Initialize(window);
        SetScaleType(axis);
        // The switch has no default, so any other axis value leaves scaleNames and the pools
        // unset.
        switch (axis)
        {
            case EAxis.Horizontal:
                SetScaleNames(config.horzScaleNames);
                break;
            case EAxis.Vertical:
                SetScaleNames(config.vertScaleNames);
                break;
        }
    }

    protected override bool Init()
    {
        var widgetInventory = GetComponent<GameObjectInventory>();

        dynamicLine = widgetInventory.Get((int)EWidget.DynamicLineObj);
        dynamicText = widgetInventory.Get((int)EWidget.DynamicText);

        lineRoot = widgetInventory.Get((int)EWidget.LineRoot).transform;
        textRoot = widgetInventory.Get((int)EWidget.TextRoot).transform;

        mapTrans = widgetInventory.GetComponent<RectTransform>((int)EWidget.MapTrans, false);
        parentTrans = transform.parent as RectTransform;

        dynamicLine.SetActiveSafely(false);
        dynamicText.SetActiveSafely(false);

        return base.Init();
    }

    private void SetScaleType(EAxis axis)
    {
        this.axis = axis;
    }

    private void SetScaleNames(string[] names)
    {
        scaleNames = names;
        devideCount = names.Length;

        var round = 0.0f;
        switch (axis)
        {
            case EAxis.Horizontal:
                round = mapTrans.rect.width;
                parentSize = parentTrans.rect.width;
                break;

            case EAxis.Vertical:
                round = mapTrans.rect.height;
                parentSize = parentTrans.rect.height;
                break;
        }

        // The pool size is how many cells of the unscaled map fit in the viewport, plus one for a
        // partial cell at the edge. For example, a viewport of 800 with 8 names and a map width of
        // 1600 gives ceil(800*8/1600)+1 = 5 ticks.
        var count = Mathf.CeilToInt(parentSize * devideCount / round) + 1;

        SetDynamicCount(count);
    }

    private void SetDynamicCount(int count)
    {
        // The template is switched on while cloning so that each copy starts active, then hidden
        // again. The loops start at the current count, so the pools only grow and repeated calls
        // never duplicate objects.
        if (dynamicLine != null)
        {
            dynamicLine.SetActiveSafely(true);
            for (var index = lineList.Count; index < count; ++index)
            {
                AddNewLine();
            }
            dynamicLine.SetActiveSafely(false);
        }

        if (dynamicText != null)
        {
            dynamicText.SetActiveSafely(true);
            for (var index = textList.Count; index < count; ++index)
            {
                AddNewText();
            }
            dynamicText.SetActiveSafely(false);
        }
    }

    //region Add New
    private void AddNewText()
    {
        var newTextObj = GameObject.Instantiate(dynamicText, textRoot.transform);
        var newText = newTextObj.GetComponent<Text>();

        textList.Add(newText);
    }


    private void AddNewLine()
    {
        var newLineObj = GameObject.Instantiate(dynamicLine, lineRoot.transform);

        lineList.Add(newLineObj);
    }
    //endregion

    /// <summary>
    /// 设置标尺在行/列
    /// </summary>
    private void Update()
    {
        var size = 0.0f;
        var basePosition = 0.0f;
        var startPosition = 0.0f;

        switch (axis)
        {
            case EAxis.Horizontal:
                //mapTrans的实际宽度、高度
                size = mapTrans.rect.width * mapTrans.localScale.x;
                startPosition = mapTrans.localPosition.x + parentSize / 2;
                break;
            case EAxis.Vertical:
                size = mapTrans.rect.height * mapTrans.localScale.y;
                startPosition = mapTrans.localPosition.y - parentSize / 2;
                break;
        }

        // This is one cell's on-screen length after the map's scale is applied.
        var devideSize = (float)(size) / devideCount;

        var halfDevideSize = devideSize / 2;
        int startIndex = 0;

        // Steps startPosition by whole cells until it lies within half a cell of zero, counting
        // the steps in startIndex. For example, with a cell of 100 and a start of 250, it goes to
        // 150 (index -1), then to 50 (index -2), and stops. Tick i then sits at 50+100i and shows
        // scaleNames[i-2].
        while (Mathf.Abs(startPosition) > halfDevideSize)
        {
            if (startPosition > 0)
            {
                startIndex--;
                startPosition -= devideSize;
            }
            else
            {
                startIndex++;
                startPosition += devideSize;
            }
        }

        switch (axis)
        {
            case EAxis.Horizontal:
                // The loop runs over lineList but also indexes textList, so the text pool must be
                // at least as large as the line pool.
                for (var index = 0; index < lineList.Count; ++index)
                {
                    var newPosition = new Vector3(startPosition + devideSize * index, 0, 0);
                    //调整横尺位置
                    (lineList[index].transform as RectTransform).anchoredPosition = newPosition;
                    //调整横尺上数字位置
                    (textList[index].transform as RectTransform).anchoredPosition = newPosition;
                    //调整每一个数字所代表的信息
                    if (startIndex + index < scaleNames.Length && startIndex + index >= 0)
                    {
                        textList[index].text = scaleNames[startIndex + index];
                    }
                    else
                    {
                        // Ticks that fall before the first cell or past the last one get an empty
                        // label instead of a name.
                        textList[index].text = string.Empty;
                    }
                }
                break;

            case EAxis.Vertical:
                for (var index = 0; index < lineList.Count; ++index)
                {
                    // Vertical ticks run downward from startPosition, because the anchored y
                    // decreases as the index grows.
                    var newPosition = new Vector3(0, startPosition - devideSize * index, 0);
                    //调整竖尺位置
                    (lineList[index].transform as RectTransform).anchoredPosition = newPosition;
                    //调整竖尺上数字位置
                    (textList[index].transform as RectTransform).anchoredPosition = newPosition;
                    //调整每一个数字所代表的信息
                    var tempIndex = devideCount - startIndex + index;
                    // Labels are counted from the other end: the index is devideCount minus
                    // startIndex plus the tick's position. Values outside the array blank the
                    // label.
                    if (tempIndex >= 0 && tempIndex < scaleNames.Length)
                    {
                        textList[index].text = scaleNames[tempIndex];
                    }
                    else
                    {
                        textList[index].text = string.Empty;
                    }
                }
                break;
        }
    }
}
