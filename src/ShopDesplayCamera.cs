/*
 * Drives a lobby shop preview in which a parachute or a character model is shown and spun by drag
 * input that keeps coasting after release. ShopDisplayCamera is a static front: its Instance is
 * built from a prefab on first use, but only while the game is in LobbyState. It creates two
 * ShopDisplay components and sends each static input, press, release and show call on to them.
 * ShopDisplay keeps the last five drag deltas with their times, and on release turns them into a
 * velocity that Update slows down until it stops. Character models are cached per rid in a static
 * dictionary, and the cache is cleared when the camera is destroyed.
 */
using Chiji.Gameplay;
using Chiji.Util;
using Chiji.Game.Data;
using SA.Common.Pattern;
using System.Collections.Generic;
using UnityEngine;

public class ShopDisplay : MonoBehaviour
{
    enum EObjType
    {
        ObjRoot = 0,
    }

    /// <summary>
    /// Size of the drag sample ring; Input wraps its index at the literal 5, so the two must stay
    /// equal.
    /// </summary>
    const int Sampling = 5;
    /// <summary>
    /// Linear slowdown applied against the fling velocity each second; a fling of speed 360 coasts
    /// for 360 / 180 = 2 seconds.
    /// </summary>
    const float deaccelerate = 180.0f;

    GameObject objRoot;
    GameObject obj;

    /// <summary>
    /// Ring buffers of recent deltas and their Time.time stamps, written at index and zeroed by
    /// StopMoving.
    /// </summary>
    Vector2[] deltaVectors = new Vector2[Sampling];
    float[] times = new float[Sampling];

    bool isMoving = false;
    Vector2 velocity;
    float curTime;
    int index = 0;

    bool banPitch;
    bool banYaw;

    /// <summary>
    /// Must run before SetObj, because SetObj parents the model under objRoot, which is read here.
    /// </summary>
    public void Init(bool banPitch, bool banYaw)
    {
        this.banPitch = banPitch;
        this.banYaw = banYaw;

        var inventory = GetComponent<GameObjectInventory>();
        objRoot = inventory.Get((int)EObjType.ObjRoot);
    }

    public void Input(Vector2 delta)
    {
        if (banPitch) delta.y = 0;
        if (banYaw) delta.x = 0;
        // Store the sample, then wrap the index to 0 after slot 4, so the buffer always holds the
        // five most recent drags.
        deltaVectors[index] = delta;
        times[index] = Time.time;
        index++;
        if (index >= 5)
            index = 0;
        ApplyDelta(delta);
    }

    public void Down()
    {
        StopMoving();
    }

    public void Up()
    {
        StartMoving();
    }

    void ApplyDelta(Vector2 delta)
    {
        // Vertical drag turns the model around X and horizontal drag around Y with the sign
        // flipped; if either axis is banned it rotates in local space, otherwise in world space.
        if (obj != null)
            obj.transform.Rotate(new Vector3(delta.y, -delta.x, 0), (banPitch || banYaw) ? Space.Self : Space.World);
    }

    public void SetObj(GameObject go)
    {
        obj = go;
        obj.SetParent(objRoot);
        gameObject.SetActive(true);
    }

    public void ResetModel()
    {
        if (obj != null)
        {
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localEulerAngles = Vector3.zero;
            obj.transform.localScale = Vector3.one;
        }
        // Also clears any fling, so a reset model does not keep spinning.
        StopMoving();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        isMoving = false;
    }

    void StartMoving()
    {
        // Velocity is the mean delta divided by the time since the mean sample time: five deltas
        // of (10,0) stamped 1.0 to 1.4 and a release at 1.5 give (10,0) / 0.3 ≈ (33.3,0), so
        // curTime ≈ 0.19 s. Slots not filled since Down stay zero and still count, which lowers
        // both averages.
        Vector2 dis = Vector2.zero;
        float sum = 0;
        for (int i = 0; i < Sampling; i++)
        {
            dis += deltaVectors[i];
            sum += times[i];
        }
        isMoving = true;
        velocity = (dis / Sampling) / (Time.time - sum / Sampling);
        // Time until the speed would reach zero at the constant deceleration.
        curTime = velocity.magnitude / deaccelerate;
    }

    void StopMoving()
    {
        for (int i = 0; i < Sampling; i++)
        {
            deltaVectors[i] = Vector2.zero;
            times[i] = 0;
        }
        index = 0;
        isMoving = false;
    }

    void Update()
    {
        if (isMoving)
        {
            curTime -= Time.deltaTime;
            // The motion ends when curTime drops below zero, not when velocity reaches zero.
            velocity = velocity - deaccelerate * velocity.normalized * Time.deltaTime;
            // Scaling by deltaTime gives a per-frame delta in the same units as the Input deltas.
            ApplyDelta(velocity * Time.deltaTime);
            if (curTime < 0)
                isMoving = false;
        }
    }
}
public class ShopDisplayCamera : MonoBehaviour
{
    /// <summary>
    /// 因为实例里的人物模型不是同公用的，所有使用一个字典储存它们，便于换装
    /// </summary>
    private static Dictionary<int, CtiAvatarPlayer> heroObjDic = new Dictionary<int, CtiAvatarPlayer>();

    enum ERoot
    {
        ParachuteRoot = 0,
        CharactorRoot = 1,
    }

    enum EShowType
    {
        None,
        Parachute,
        Charactor,
    }

    const string cameraPath = "Exporter/UI/Lobby/Prefabs/ShopDisplayCamera";

    static ShopDisplayCamera instance = null;
    static ShopDisplayCamera Instance
    {
        get
        {
            // Outside LobbyState this returns null unless the camera already exists, so the static
            // entry points check for null.
            if (instance == null && GameManager.instance.stateMachine.currentState is LobbyState)
            {
                var prefab = SA.Common.ResourceManager.instance.GetPrefab(cameraPath);
                var go = Instantiate(prefab);
                go.transform.localScale = Vector3.one;
                // instance is assigned before Initialize runs, so the static SetActive call inside
                // Initialize reaches this object and does not create another.
                instance = go.AddComponent<ShopDisplayCamera>();
                instance.Initialize();
            }
            return instance;
        }
    }

    public ShopDisplay parachuteDisplay;
    public ShopDisplay charactorDisplay;

    ParachuteModel parachuteModel;

    EShowType curShowType;

    /// <summary>
    /// Builds both displays, loads a default parachute (ids 0, 0) and the player's equipped hero,
    /// then hides the character and deactivates the root, so nothing shows until Show is called.
    /// </summary>
    public void Initialize()
    {
        var inventory = GetComponent<GameObjectInventory>();
        parachuteDisplay = inventory.AddComponent<ShopDisplay>((int)ERoot.ParachuteRoot);
        parachuteDisplay.Init(false, false);
        charactorDisplay = inventory.AddComponent<ShopDisplay>((int)ERoot.CharactorRoot);
        // With pitch banned, drags only turn the character around its vertical axis.
        charactorDisplay.Init(true, false);
        ParachuteFactory parachuteFactory = new ParachuteFactory();
        parachuteModel = parachuteFactory.CreateParachute(0, 0);
        parachuteDisplay.SetObj(parachuteModel.gameObject);
        parachuteDisplay.ResetModel();

        var pm = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        CtiAvatarPlayer avatar = GetHero(pm.equipAgent, pm);
        charactorDisplay.SetObj(avatar.gameObject);
        charactorDisplay.ResetModel();
        charactorDisplay.Hide();
        SetActive(false);
    }

    /// <summary>
    /// 镜头里的模型的创建
    /// </summary>
    /// <param name="rid">rid.</param>
    public static void SetObj(int rid)
    {
        var pm = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        CtiAvatarPlayer avatar = GetHero(rid, pm);
        if (avatar != null)
        {
            Instance.charactorDisplay.SetObj(avatar.gameObject);
            Instance.charactorDisplay.ResetModel();
        }
    }

    public static CtiAvatarPlayer GetHero(int rid, Chiji.cache.proxy_model.PlayerPM pm)
    {
        // Deactivates every cached avatar first, so only the returned one stays active. Hat and
        // backpack from pm are applied only when an avatar is first created. The result is null
        // when CreateObject yields no object.
        ShowCharacter sh = new ShowCharacter();
        foreach (var item in heroObjDic)
        {
            item.Value.SetActiveSafely(false);
        }
        if (heroObjDic.ContainsKey(rid))
        {
            heroObjDic[rid].SetActiveSafely(true);
            return heroObjDic[rid];
        }
        bool isMale = TeamMateContainer.GetAgentGender(rid);
        GameObject heroObj = sh.CreateObject(rid);
        if (heroObj != null)
        {
            var obj = Instantiate(heroObj);
            CtiAvatarPlayer avatarPlayer = obj.GetComponent<CtiAvatarPlayer>();
            avatarPlayer.Wear(CtiAvatarPlayer.E_TYPE.E_HAT, pm.equipHat, isMale);
            avatarPlayer.Wear(CtiAvatarPlayer.E_TYPE.E_BACKPACK, pm.equipBackpack, isMale);
            heroObjDic.Add(rid, avatarPlayer);
            return avatarPlayer;
        }
        return null;
    }


    /// <summary>
    /// 当有饰品被买下立即穿到视角里的人物身上
    /// </summary>
    /// <param name="rid"></param>
    public static void SetAvatar(int rid, bool gender)
    {
        var pm = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        if (Instance == null)
        {
            return;
        }
        // The item's slot is chosen by which static table holds rid; if neither holds it, nothing
        // is worn, but the character is still shown.
        if (StaticDataManager.instance.GetHatInfoMap().ContainsKey(rid))
        {
            GetHero(pm.equipAgent, pm).Wear(CtiAvatarPlayer.E_TYPE.E_HAT, rid, gender);
        }
        else if (StaticDataManager.instance.GetBackPackInfoMap().ContainsKey(rid))
        {
            GetHero(pm.equipAgent, pm).Wear(CtiAvatarPlayer.E_TYPE.E_BACKPACK, rid, gender);
        }
        // Repeated GetHero calls return the same cached avatar for the equipped agent.
        Instance.Show(GetHero(pm.equipAgent, pm).gameObject, EShowType.Charactor);
        Instance.parachuteDisplay.Hide();

    }

    public static void SetRotate(float angles)
    {
        var pm = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        if (Instance == null)
        {
            return;
        }
        // The reset runs first, so the given yaw is set on top of zeroed local angles.
        Instance.charactorDisplay.ResetModel();
        GetHero(pm.equipAgent, pm).transform.localRotation = Quaternion.Euler(0, angles, 0);
    }

    public static void SetParachute(int bgId, int paId)
    {
        if (Instance == null)
        {
            return;
        }
        Instance.parachuteModel.SetParachute(bgId, paId);
        Instance.Show(Instance.parachuteModel.gameObject, EShowType.Parachute);
        Instance.charactorDisplay.Hide();
    }

    public static void SetActive(bool isActive)
    {
        if (Instance == null)
        {
            return;
        }
        Instance.parachuteDisplay.ResetModel();
        Instance.charactorDisplay.ResetModel();
        Instance.gameObject.SetActive(isActive);
    }

    public static void Input(Vector2 delta)
    {
        if (Instance == null)
        {
            return;
        }
        Instance.parachuteDisplay.Input(delta);
        Instance.charactorDisplay.Input(delta);
    }

    public static void HandleUp()
    {
        if (Instance == null)
        {
            return;
        }
        Instance.parachuteDisplay.Up();
        Instance.charactorDisplay.Up();
    }

    public static void HandleDown()
    {
        if (Instance == null)
        {
            return;
        }
        Instance.parachuteDisplay.Down();
        Instance.charactorDisplay.Down();
    }

    /// <summary>
    /// The model is reset only when the shown type changes, so showing the same type again keeps
    /// the player's rotation. With None, nothing is displayed and only the type is recorded.
    /// </summary>
    void Show(GameObject go, EShowType showType)
    {
        ShopDisplay display = null;
        switch (showType)
        {
            case EShowType.Charactor:
                display = charactorDisplay;
                break;
            case EShowType.Parachute:
                display = parachuteDisplay;
                break;
        }
        if (display != null)
        {
            if (showType != curShowType)
            {
                display.ResetModel();
            }
            display.SetObj(go);
        }
        curShowType = showType;
    }

    void OnDestroy()
    {
        // Clearing the static cache and the instance lets the next Instance access in the lobby
        // build the camera again.
        heroObjDic.Clear();
        instance = null;
    }
}
