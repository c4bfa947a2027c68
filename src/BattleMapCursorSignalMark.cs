/*
 * Draws one player's cursor marker on the battle map as four child direction markers, and shows
 * the child whose index equals the current cursor type. Init builds the children. Child 0 is a
 * NormalDirectionObj with host, team, number and titan widgets; the rest only rotate.
 * OnPlayerUpdate binds every child to the same player. Signal and proxy events feed HandleChange.
 * For search and attack types, and move in titan mode, HandleChange starts a timer; after
 * ShowTime, UpdateFloat restores the cached type. UpdateFloat also sets visibility each frame:
 * teammates are always shown, and enemies only while in a titan within aoi or during a short flash
 * window.
 */
using Chiji.Game.Player;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.Util;
using UnityEngine;
using UnityEngine.UI;

public class BattleMapCursorSignalMark : BattleMapBaseSignalMark, IUpdatable
{
    /// <summary>
    /// Rotating child marker; its eulerAngleZ setter skips changes of 1 degree or less, so with 90
    /// stored a value of 90.5 leaves the transform alone while 92 rotates it and stores 92.
    /// </summary>
    private class SignalDirectionObj : BattleMapBaseSignalMark
    {
        public enum EWidget
        {
            DirObj,
            Count,
        }

        private GameObject obj;
        private float preEulerAngleZ;

        public override float eulerAngleZ
        {
            set
            {
                if (obj != null && Mathf.Abs(preEulerAngleZ - value) > 1.0f)
                {
                    obj.transform.localEulerAngles = Vector3.forward * value;
                    preEulerAngleZ = value;
                }
            }
        }

        protected override bool Init()
        {
            var goi = GetComponent<GameObjectInventory>();

            obj = goi.Get((int)EWidget.DirObj);

            return base.Init();
        }
    }

    /// <summary>
    /// Child at index 0. Its EWidget values start at 1, so inventory slot 0 stays the DirObj that
    /// the base class's Init looks up.
    /// </summary>
    private class NormalDirectionObj : SignalDirectionObj
    {
        private enum EWidget
        {
            HostObj = 1,
            OtherObj = 2,
            BgImage = 3,
            Text = 4,
            TitanObj = 5,
        }

        private Image bgImage;
        private GameObject hostObj;
        private Image otherImage;
        private Text numText;
        private GameObject titanObj;

        protected override bool Init()
        {
            var goi = GetComponent<GameObjectInventory>();

            bgImage  = goi.GetComponent<Image>((int)EWidget.BgImage);
            hostObj  = goi.Get((int)EWidget.HostObj);
            otherImage  = goi.GetComponent<Image>((int)EWidget.OtherObj);
            numText = goi.GetComponent<Text>((int)EWidget.Text);
            titanObj = goi.Get((int)EWidget.TitanObj);

            return base.Init();
        }

        protected override void RegisterListener()
        {
            EventManager.instance.RegisterListener<int, int, bool>(EventID.Actor_Titan_DriveState_Update, OnDriveStateUpdate);

            base.RegisterListener();
        }

        protected override void RemoveListener()
        {
            EventManager.instance.RemoveListener<int, int, bool>(EventID.Actor_Titan_DriveState_Update, OnDriveStateUpdate);
            
            base.RemoveListener();
        }
        
        /// <summary>
        /// Toggles the titan icon only in titan mode, and never for the host player's own mark.
        /// </summary>
        private void OnDriveStateUpdate(int playerId, int titanId, bool flag)
        {
            if (!CtiUtility.IsTitanMode() || CtiPlayerManager.instance.HostPlayerID == playerId)
            {
                return;
            }

            if (playerId == this.playerId)
            {
                titanObj.SetActiveSafely(flag);
            }
        }

        /// <summary>
        /// Host mark shows hostObj with no background or number. A teammate at index 2 shows the
        /// number for 3. An enemy gets EnemyColor on both images and empty text.
        /// </summary>
        protected override void OnPlayerUpdate()
        {
            var isHost = CtiPlayerManager.instance.HostPlayerID == this.playerId;

            var isMyTeam = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers.Contains(this.playerId);

            bgImage.enabled  = !isHost;
            hostObj.SetActiveSafely(isHost);
            otherImage.SetActiveSafely(!isHost);

            if (!isMyTeam)
            {
                otherImage.SetColorSafely(GlobalDefine.EnemyColor);
                bgImage.SetColorSafely(GlobalDefine.EnemyColor);
            }

            // The team number is shown only for non-host teammates outside titan mode; index is
            // zero-based, hence the +1.
            numText.text = isHost || !isMyTeam || CtiUtility.IsTitanMode() ? string.Empty : NumericStringManager.instance.GetNumber(index + 1);
            
            base.OnPlayerUpdate();
        }
    }

    /// <summary>
    /// Seconds a search or attack cursor stays before UpdateFloat reverts to cachedType;
    /// TitanShowTime is the flash window length.
    /// </summary>
    private const float ShowTime = 10f;
    private const float TitanShowTime = 1f;

    /// <summary>
    /// Slot index equals the cursor type passed to ShowCursor, so only types 0 to 3 show a child.
    /// </summary>
    private SignalDirectionObj[] objs = new SignalDirectionObj[4];

    private bool  isStart;
    private float curTime;
    /// <summary>
    /// curType is the type on screen; cachedType is the non-search, non-attack type restored when
    /// the timer ends.
    /// </summary>
    private int   curType;
    private int   cachedType;

    private bool    isEnemy;
    private float   curVisibleTime;
    private bool    isStartVisible;
    private bool    isInTitan;
    private int     titanId;
    private Vector2 prePos;

    protected override bool Init()
    {
        var goi = GetComponent<GameObjectInventory>();

        for (var i = 0; i < objs.Length; i++)
        {
            SignalDirectionObj instance = null;

            // Only slot 0 gets the richer NormalDirectionObj; every child shares this mark's
            // window, mapConfig and roolContext.
            if (i == 0)
            {
                instance = goi.AddComponent<NormalDirectionObj>(i);
            }
            else
            {
                instance = goi.AddComponent<SignalDirectionObj>(i);
            }

            instance.Initialize(m_window, mapConfig, roolContext);

            objs[i] = instance;
        }

        return base.Init();
    }

    protected override void OnPlayerUpdate()
    {
        for (var i = 0; i < objs.Length; ++i)
        {
            objs[i].SetPlayer(playerId, index);
        }

        if (CtiPlayerManager.instance.HostPlayerID == this.playerId)
        {
            // Index childCount is past the end, so the host mark moves to the last sibling and
            // draws over other marks in Unity UI.
            transform.SetSiblingIndex(transform.parent.childCount);
        }

        isEnemy = !ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers.Contains(this.playerId);

        //如果处在巨人模式
        if (CtiUtility.IsTitanMode() && isEnemy)
        {
            SetActive(false);
        }

        // Resets to type 0 first, then UpdatePlayerState may override it from the remote player's
        // state.
        HandleChange(0);

        UpdatePlayerState();

        base.OnPlayerUpdate();
    }



    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<int, int, bool>(EventID.Actor_Titan_DriveState_Update, OnDriveStateUpdate);
        EventManager.instance.RegisterListener<int>(EventID.BattleMap_CursorSignal_Flash, OnSignalFlash);
        EventManager.instance.RegisterListener<int, int>(EventID.BattleMap_CursorType_Changed, OnCursorTypeChanged);
        EventManager.instance.RegisterListener<int, Vector2, int>(EventID.BattleMap_CursorSignal_Update, OnSignalUpdate);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)EProtoDef.PROTO_RemoteFightPlayerPM].BubbleEventHandler += OnPlayerStateChanged;

        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<int, int, bool>(EventID.Actor_Titan_DriveState_Update, OnDriveStateUpdate);
        EventManager.instance.RemoveListener<int>(EventID.BattleMap_CursorSignal_Flash, OnSignalFlash);
        EventManager.instance.RemoveListener<int, int>(EventID.BattleMap_CursorType_Changed, OnCursorTypeChanged);
        EventManager.instance.RemoveListener<int, Vector2, int>(EventID.BattleMap_CursorSignal_Update, OnSignalUpdate);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)EProtoDef.PROTO_RemoteFightPlayerPM].BubbleEventHandler -= OnPlayerStateChanged;

        base.RemoveListener();
    }

    /// <summary>
    /// Only enemy marks in titan mode react. The mark records the titan id and drive state, shows
    /// or hides itself to match, and cancels any running flash window.
    /// </summary>
    private void OnDriveStateUpdate(int playerId, int titanId, bool flag)
    {
        if (!CtiUtility.IsTitanMode())
        {
            return;
        }

        if (ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers.Contains(this.playerId))
        {
            return;
        }

        if (playerId == this.playerId)
        {
            this.titanId = titanId;
            this.isInTitan = flag;
            SetActive(flag);
            isStartVisible = false;
        }
    }

    private void OnSignalFlash(int id)
    {
        // Ignored outside titan mode, for the host's own id, without a mapConfig, or on the big
        // map.
        if (!CtiUtility.IsTitanMode() || id == CtiPlayerManager.instance.HostPlayerID || mapConfig == null || mapConfig.mapType == EMapType.BigMap)
        {
            return;
        }

        //巨人模式下,如果处于变身状态,不进行任何闪烁显示
        if (isInTitan)
        {
            return;
        }

        if (playerId == id)
        {
            SetActive(true);
            isStartVisible = true;
            // Restarts the TitanShowTime window that UpdateFloat counts down.
            curVisibleTime = 0;
        }
    }

    /// <summary> 信号光标提示类型变化 </summary>
    private void OnCursorTypeChanged(int id, int type)
    {
        if (playerId == id)
        {
            HandleChange(type);
        }
    }

    /// <summary> 信号updata </summary>
    private void OnSignalUpdate(int playerId, Vector2 posScale, int dir)
    {
        if (playerId == this.playerId)
        {
            // posScale is kept so UpdateFloat can reposition from it every frame.
            this.posScale = posScale;

            if (mapConfig != null)
            {
                if (mapConfig.mapType == EMapType.HalfMap)
                {
                    var pos = LimitByMapConfig();
                    if ((pos - prePos).sqrMagnitude > 1.0f)
                    {
                        rectTrans.anchoredPosition = pos;
                    }
                }
                else
                {
                    // Position is initSize scaled by posScale; for example, initSize (400,300)
                    // with posScale (0.5,0.25) gives (200,75).
                    var pos = new Vector2(mapConfig.initSize.x * posScale.x,
                                          mapConfig.initSize.y * posScale.y);

                    if ((pos - prePos).sqrMagnitude > 1.0f)
                    {
                        rectTrans.anchoredPosition = pos;
                    }
                }

                // Every child gets the same angle, so switching cursor type keeps the pointing
                // direction.
                for (int i = 0; i < objs.Length; ++i)
                {
                    objs[i].eulerAngleZ = dir;
                }
            }
        }
    }

    private void OnPlayerStateChanged(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
    {
        // curs[0] is compared as the player id; events for other players are dropped.
        if (bubbleevent.curs[0] != playerId) return;

        UpdatePlayerState();
    }

    /// <summary>
    /// Dead maps to type 4, which leaves all four children hidden; dying maps to type 3; any other
    /// state maps to 0. If the player is absent from remotePlayers, nothing changes.
    /// </summary>
    private void UpdatePlayerState()
    {
        Chiji.cache.proxy_model.RemoteFightPlayerPM remotePlayer;
        if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(this.playerId, out remotePlayer))
        {
            switch (remotePlayer.playerState)
            {
                case (int)EPlayerState.E_PLAYER_ST_DEAD:
                    HandleChange(4);
                    break;
                case (int)EPlayerState.E_PLAYER_ST_DYING:
                    HandleChange(3);
                    break;
                default:
                    HandleChange(0);
                    break;
            }
        }
    }

    public void UpdateFloat(float deltaTime)
    {
        if (isStart)
        {
            curTime += deltaTime;

            // Reverts through ShowCursor rather than HandleChange, so cachedType and the timer are
            // not touched again.
            if (curTime > ShowTime)
            {
                isStart = false;
                ShowCursor(cachedType);
            }
        }

        if (isStartVisible)
        {
            curVisibleTime += deltaTime;

            if (curVisibleTime > TitanShowTime)
            {
                isStartVisible = false;
            }
        }
        
        var isMyTeam = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers.Contains(this.playerId);

        // Visible if a teammate, if in a titan whose id is in aoi, or during the flash window on
        // the big map or inside the half-map limit rect.
        if (isMyTeam || (isInTitan && ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().aoi.Contains(titanId)) ||
            (isStartVisible && (mapConfig.mapType == EMapType.BigMap || (mapConfig.mapType == EMapType.HalfMap && IsInLimitRect()))))
        {
            SetActive(true);
            Vector2 pos;

            if (mapConfig.mapType == EMapType.HalfMap)
            {
                pos = LimitByMapConfig();
            }
            else
            {
                pos = new Vector2(mapConfig.initSize.x * posScale.x,
                                  mapConfig.initSize.y * posScale.y);
            }

            // prePos is updated only here, so moves under 1 unit are skipped to avoid per-frame
            // jitter writes.
            if ((pos - prePos).sqrMagnitude > 1.0f)
            {
                rectTrans.anchoredPosition = pos;
                prePos = pos;
            }
        }
        else
        {
            SetActive(false);
        }
    }

    /// <summary>
    /// When a timed type arrives while another timed type is showing, cachedType keeps the earlier
    /// value. For example, 0 then search caches 0, then attack still caches 0, so 10 s later type 0
    /// returns. Any other type stops the timer.
    /// </summary>
    public void HandleChange(int type)
    {
        if (type == (int)ECursorType.CT_SEARCH ||
            type == (int)ECursorType.CT_ATTACK ||
            (CtiUtility.IsTitanMode() && type == (int)ECursorType.CT_MOVE))
        {
            if (curType != (int)ECursorType.CT_SEARCH && curType != (int)ECursorType.CT_ATTACK)
            {
                cachedType = curType;
            }

            isStart = true;
            curTime = 0;
        }
        else
        {
            isStart = false;
        }

        ShowCursor(type);
    }

    public void ShowCursor(int type)
    {
        curType = type;

        for (int i = 0; i < objs.Length; ++i)
        {
            objs[i].SetActive(i == type);
        }
    }
}
