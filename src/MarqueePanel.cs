/*
 * Runs a scrolling marquee banner fed by server marquee updates. OnMarqueeUpdate keeps only
 * updates meant for the current lobby or battle state. MarqueeInfo.Adapt turns each kept update
 * into a pooled entry holding its text, player name and flag pairs, priority and repeat count.
 * AddInfo keeps infoList ordered by priority and starts scrolling if the banner is idle.
 * StartNextScroll shows the front entry and places it off the right edge. Update then moves it
 * left until it passes zero, at which point StartNextScroll runs again. Leaving the lobby or a
 * battle drops the entries of that popup type.
 */
using Chiji.Gameplay.UI;
using Chiji.Game.Data;
using io.dranonix.chiji.fbs;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MarqueePanel : UIComponent
{
    private const string windowPath = "Exporter/UI/Common/Prefabs/Marquee";

    /// <summary>
    /// Values are slot indices into the prefab's GameObjectInventory, so their order must match the
    /// prefab.
    /// </summary>
    private enum EWidget
    {
        Text,
        Mask,
        Flag1,
        Flag2,
        Flag3,
        Flag4,
        Name1,
        Name2,
        Name3,
        Name4,
        Content,
    }
    
    /// <summary>
    /// Number of flag and name slots; player pairs beyond this count are not displayed.
    /// </summary>
    private const int playerCount = 4;

    private Text text;
    private RectTransform contentTrans;
    /// <summary>
    /// Cached in Init and used as the starting offset, so a resized mask takes effect only after
    /// Init runs again.
    /// </summary>
    private float maskWidth;

    private bool isScrolling = false;
    
    private static List<int> winMarqueeIdList = new List<int>() { 33003, 33004, 33005 };
    /// <summary>
    /// Scroll speed in units per second, negative so the content moves left.
    /// </summary>
    private Vector2 Velocity = new Vector2(-50f, 0);

    private Image[] images = new Image[playerCount];
    private Text[] texts = new Text[playerCount];

    /// <summary>
    /// Pooled display entry built from one marquee update.
    /// </summary>
    private class MarqueeInfo : AbstractSmartObj
    {
        public int priority;
        public string textStr = string.Empty;
        public List<KeyValuePair<string, int>> playerInfoList = new List<KeyValuePair<string, int>>();
        /// <summary>
        /// Number of scroll passes still owed; StartNextScroll decrements it before each pass.
        /// </summary>
        public int count;
        public int type;

        /// <summary>
        /// Returns false only when formatting the text throws, in which case the caller returns the
        /// entry to the pool. The list is cleared first because pooled entries are reused.
        /// </summary>
        public bool Adapt(Io.Dranonix.ChijiProtocol.Pb.MarqueeDTO dto)
        {
            priority = dto.Priority;
            bool template = dto.IsTemplate;
            playerInfoList.Clear();
            // Template updates are resolved through noticeInfoMap by rid. On a miss, rid itself is
            // used as a localization id.
            if(template)
            {
                int rid = dto.Rid;
                NoticeInfo info;
                if(Singleton<StaticDataManager>.instance.noticeInfoMap.TryGetValue(rid,out info))
                {
                    textStr = Singleton<StaticDataManager>.instance.GetLocalizationText(info.Text);
                    // A priority of zero or less in the update falls back to the notice table's
                    // priority.
                    if (priority <= 0)
                        priority = info.Priority;
                }
                else
                {
                    textStr = Singleton<StaticDataManager>.instance.GetLocalizationText(rid);
                }
            }
            else
            {
                textStr = dto.Content;
            }

            if (dto.Params.Count > 0)
            {
                object[] _array = new object[dto.Params.Count];
                for(int i=0;i < dto.Params.Count;i++)
                {
                    _array[i] = dto.Params[i];
                }

                // For rids in winMarqueeIdList, the parameters are read as (name, number) pairs
                // instead of format arguments. For example, five parameters give two pairs, the
                // fifth is ignored, and a pair whose number fails to parse is skipped.
                if (winMarqueeIdList.Contains(dto.Rid))
                {
                    for (int i = 0; i < _array.Length / 2; i++)
                    {
                        int nationId;
                        if (int.TryParse((string)_array[i * 2 + 1], out nationId))
                        {
                            playerInfoList.Add(new KeyValuePair<string, int>((string)_array[i * 2], nationId));
                        }
                    }
                }
                else
                {
                    // A format string that asks for more arguments than were sent throws here, and
                    // the update is dropped.
                    try
                    {
                        textStr = string.Format(textStr, _array);
                    }
                    catch
                    {
                        return false;
                    }
                }

            }

            count = dto.PopupCount;
            type = dto.PopupType;
            return true;
        }

        /// <summary>
        /// Only the text is reset; Adapt clears the player list on reuse.
        /// </summary>
        public override void OnRelease()
        {
            textStr = string.Empty;
        }
    }

    private List<MarqueeInfo> infoList = new List<MarqueeInfo>();
    
    public static MarqueePanel CreateWindow()
    {
        UIWindow window = Singleton<UIWindowManager>.instance.CreateWindow(windowPath, true);
        MarqueePanel ins = window.gameObject.AddComponent<MarqueePanel>();
        ins.Initialize(window);
        return ins;
    }

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();

        text = inventory.GetComponent<Text>((int)EWidget.Text);
        contentTrans = inventory.GetComponent<RectTransform>((int)EWidget.Content);

        RectTransform maskTrans = inventory.GetComponent<RectTransform>((int)EWidget.Mask);
        maskWidth = maskTrans.rect.width;

        images[0] = inventory.GetComponent<Image>((int)EWidget.Flag1);
        images[1] = inventory.GetComponent<Image>((int)EWidget.Flag2);
        images[2] = inventory.GetComponent<Image>((int)EWidget.Flag3);
        images[3] = inventory.GetComponent<Image>((int)EWidget.Flag4);

        texts[0] = inventory.GetComponent<Text>((int)EWidget.Name1);
        texts[1] = inventory.GetComponent<Text>((int)EWidget.Name2);
        texts[2] = inventory.GetComponent<Text>((int)EWidget.Name3);
        texts[3] = inventory.GetComponent<Text>((int)EWidget.Name4);

        SetActive(false);
        return base.Init();
    }
    
    protected override void RegisterListener()
    {
        Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RegisterListener(Chiji.Gameplay.Utilities.EventID.Exit_Lobby, OnLobbyExit);
        Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RegisterListener(Chiji.Gameplay.Utilities.EventID.Exit_Battle, OnBattleExit);
        // Hooks server event 30002; RemoveListener must detach the same handler.
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[30002].BubbleEventHandler += OnMarqueeUpdate;
    }

    protected override void RemoveListener()
    {
        Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RemoveListener(Chiji.Gameplay.Utilities.EventID.Exit_Lobby, OnLobbyExit);
        Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RemoveListener(Chiji.Gameplay.Utilities.EventID.Exit_Battle, OnBattleExit);
        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[30002].BubbleEventHandler -= OnMarqueeUpdate;
    }

    /// <summary>
    /// Removes only OutFight entries, so entries of the All type stay queued.
    /// </summary>
    private void OnLobbyExit()
    {
        Clear(Io.Dranonix.ChijiProtocol.Pb.MarqueePopupType.OutFight);
        SetActive(false);
    }
    
    private void OnBattleExit()
    {
        Clear(Io.Dranonix.ChijiProtocol.Pb.MarqueePopupType.InFight);
        SetActive(false);
    }

    private void OnMarqueeUpdate(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
    {
        Io.Dranonix.ChijiProtocol.Pb.MarqueeDTO dto = (Io.Dranonix.ChijiProtocol.Pb.MarqueeDTO)bubbleevent.attachData;
        // Updates are accepted in the lobby only when they are OutFight or All, and in battle only
        // when they are InFight or All; in any other state they are ignored.
        if(MonoSingleton<Chiji.Gameplay.GameManager>.instance.stateMachine.currentState is LobbyState)
        {
            if (dto.PopupType != (int)Io.Dranonix.ChijiProtocol.Pb.MarqueePopupType.OutFight && dto.PopupType != (int)Io.Dranonix.ChijiProtocol.Pb.MarqueePopupType.All)
                return;
        }
        else if (MonoSingleton<Chiji.Gameplay.GameManager>.instance.stateMachine.currentState is BattleState)
        {
            if (dto.PopupType != (int)Io.Dranonix.ChijiProtocol.Pb.MarqueePopupType.InFight && dto.PopupType != (int)Io.Dranonix.ChijiProtocol.Pb.MarqueePopupType.All)
                return;
        }
        else
            return;

        MarqueeInfo info = Singleton<SmartReferencePool>.instance.Fetch<MarqueeInfo>();
        if (info.Adapt(dto))
        {
            AddInfo(info);
        }
        else
        {
            info.Release();
        }
    }

    /// <summary>
    /// Inserts the entry before the first one with a strictly lower priority, so equal priorities
    /// keep their arrival order. For example, with priorities [5, 3, 3], a new 4 goes to index 1
    /// and a new 3 goes to the end.
    /// </summary>
    private void AddInfo(MarqueeInfo info)
    {
        int index = infoList.Count;
        for (int i = 0; i < infoList.Count; i++)
        {
            if(info.priority > infoList[i].priority)
            {
                index = i;
                break;
            }
        }
        infoList.Insert(index, info);
        if (!isScrolling)
        {
            StartNextScroll();
        }
    }
    
    private void Clear(Io.Dranonix.ChijiProtocol.Pb.MarqueePopupType type)
    {
        // Matches are collected into a separate list first, so removing them from infoList does
        // not disturb the loop.
        List<MarqueeInfo> list = infoList.FindAll((MarqueeInfo info) => info.type == (int)type);
        for(int i=0;i < list.Count;i++)
        {
            list[i].Release();
            infoList.Remove(list[i]);
        }
    }

    /// <summary>
    /// With nothing queued, the flag is cleared and the panel is hidden, so the next AddInfo starts
    /// scrolling again.
    /// </summary>
    private void StartNextScroll()
    {
        if(infoList.Count <= 0)
        {
            isScrolling = false;
            SetActive(false);
            return;
        }

        SetActive(true);
        isScrolling = true;
        
        // The front entry stays at the front while it still has passes left, so it repeats unless
        // a higher-priority entry is inserted ahead of it. A count of 1 or less gives a single
        // pass.
        MarqueeInfo info = infoList[0];
        info.count--;
        text.text = info.textStr;
        for(int i=0;i < playerCount;i++)
        {
            bool active = i < info.playerInfoList.Count;
            images[i].SetActiveSafely(active);
            texts[i].SetActiveSafely(active);
            if (active)
            {
                texts[i].text = info.playerInfoList[i].Key;
                images[i].sprite = UISpriteUtility.GetNationSprite(info.playerInfoList[i].Value);
                LayoutRebuilder.ForceRebuildLayoutImmediate(texts[i].transform as RectTransform);
            }
        }

        // The entry can be released once its text and player data have been copied into the
        // widgets above.
        if (info.count <= 0)
        {
            infoList[0].Release();
            infoList.RemoveAt(0);
        }

        // The layouts are rebuilt at once so contentTrans.rect.width reflects the new text before
        // the start position is computed.
        LayoutRebuilder.ForceRebuildLayoutImmediate(text.transform as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentTrans);
        // Starts the content past the mask by its own width. For example, with a mask of 600 and
        // content of 400, x starts at 1000 and drops below 0 after 1000 / 50 = 20 seconds.
        contentTrans.anchoredPosition = new Vector2(maskWidth + contentTrans.rect.width, contentTrans.anchoredPosition.y);
    }

    void Update()
    {
        if(isScrolling)
        {
            contentTrans.anchoredPosition += Velocity * Time.deltaTime;
            // Crossing zero ends this pass and either starts the next entry or hides the panel.
            if (contentTrans.anchoredPosition.x < 0)
            {
                StartNextScroll();
            }
        }
    }
}
