/*
 * Drives an entity's Animator parameters and runs its CtiEntityState abilities, which are grouped
 * into numbered tracks. Awake makes ten empty tracks and fills the ability array through
 * AddActorStates when nothing was serialized. Init then takes the Animator from the actor model,
 * swaps the controller by the remote player's gender and files each ability into its track.
 * Setters and triggers act only while the animator exists, is initialized and this component is
 * enabled. Weapon and aim values are cached, so Update can push them again on the first usable
 * frame after OnDisable.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Chiji.Game.Entity;
using Chiji.Game.Data;
using Chiji.cache.proxy_model;

public class CtiAnimatorHandler : MonoBehaviour
{
    /// <summary>
    /// Damp time in seconds used by Update when easing the forward and horizontal input parameters
    /// toward their targets.
    /// </summary>
    private const float defaultDampTime = 0.1f;
    [SerializeField]
    [HideInInspector]
    private CtiEntityState[] abilities = new CtiEntityState[0];
    /// <summary>
    /// Indexed by each ability's TrackIndex, which must fall in 0 to 9 or Init throws.
    /// </summary>
    private List<CtiEntityState>[] tracks = new List<CtiEntityState>[10];

    /// <summary>
    /// Scratch list shared by every track in UpdateState and cleared before each one.
    /// </summary>
    List<CtiEntityState> startedState = new List<CtiEntityState>();

    /// <summary>
    /// Target values written by the input setters; the animator's own parameters only move toward
    /// them in Update.
    /// </summary>
    float forwardInput;
    float horizontalInput;
    /// <summary>
    /// Last yaw read back from the animator, compared against in SetYawValue.
    /// </summary>
    float yawValue;

    Animator animator;
    CtiEntityHandler entityHandler;

    static int yawHash = Animator.StringToHash("Yaw");
    static int stateHash = Animator.StringToHash("State");
    static int intDataHash = Animator.StringToHash("Int Data");
    static int speedHash = Animator.StringToHash("Speed");
    static int forwardInputHash = Animator.StringToHash("Forward Input");
    static int horizontalInputHash = Animator.StringToHash("Horizontal Input");
    static int postureStateHash = Animator.StringToHash("PostureState");
    static int weaponStateHash = Animator.StringToHash("WeaponState");
    static int velocityXHash = Animator.StringToHash("VelocityX");
    static int velocityYHash = Animator.StringToHash("VelocityY");
    static int velocityZHash = Animator.StringToHash("VelocityZ");
    static int isGroundedHash = Animator.StringToHash("IsGrounded");
    static int curWeaponSlotHash = Animator.StringToHash("CurWeaponSlot");
    static int nextWeaponSlotHash = Animator.StringToHash("NextWeaponSlot");
    static int reloadHash = Animator.StringToHash("Reload");
    static int attackHash = Animator.StringToHash("Attack");
    static int startDriveHash = Animator.StringToHash("StartDrive");
    static int changeWeaponHash = Animator.StringToHash("ChangeWeapon");
    static int updateWeaponHash = Animator.StringToHash("UpdateWeapon");
    static int reloadSpeedHash = Animator.StringToHash("ReloadSpeed");
    static int equipSpeedHash = Animator.StringToHash("EquipSpeed");
    static int unEquipSpeedHash = Animator.StringToHash("UnEquipSpeed");
    static int isWalkHash = Animator.StringToHash("IsWalk");
    static int isSprintHash = Animator.StringToHash("IsSprint");
    static int isDriverHash = Animator.StringToHash("IsDriver");
    static int isAimHash = Animator.StringToHash("IsAim");
    static int pitchHash = Animator.StringToHash("Pitch");
    static int startSkillHash = Animator.StringToHash("StartSkill");
    static int stopSkillHash = Animator.StringToHash("StopSkill");
    static int skillIdHash = Animator.StringToHash("SkillId");
    static int startAidHash = Animator.StringToHash("StartAid");
    static int stopAidHash = Animator.StringToHash("StopAid");
    static int summonHash = Animator.StringToHash("Summon");

    /// <summary>
    /// Latest values given to the weapon and aim setters and to ChangeWeapon, replayed by Update
    /// after the component was disabled.
    /// </summary>
    bool isAimCache = false;
    bool changeWeaponCache = false;
    int weaponStateCache = 0;
    int nextWeaponSlotCache = 0;
    int curWeaponSlotCache = 0;

    /// <summary>
    /// Cleared by OnDisable; Update sets it again once it has replayed the caches.
    /// </summary>
    bool applyCache = true;

    public float ForwardInputValue
    {
        // The getter reads the damped animator value, while the setter only stores the target, so
        // reading right after writing can return a different number.
        get { return animator.GetFloat(forwardInputHash); }
        set { forwardInput = value; }
    }

    public float HorizontalInputValue
    {
        get { return animator.GetFloat(horizontalInputHash); }
        set { horizontalInput = value; }
    }

    public int PostureStateValue
    {
        get { return animator.GetInteger(postureStateHash); }

        // When the animator cannot take it, the value is dropped; posture has no cache to replay.
        set
        {
            if (animator != null && animator.isInitialized == true && enabled == true)
            {
                animator.SetInteger(postureStateHash, value);
            }
        }
    }

    public int WeaponStateValue
    {
        get { return animator.GetInteger(weaponStateHash); }

        set
        {
            if (animator != null && animator.isInitialized == true && enabled == true)
            {
                animator.SetInteger(weaponStateHash, value);
            }

            // Cached even when the write succeeds, so the replay always has the most recent value.
            weaponStateCache = value;
        }
    }

    public float VelocityXValue
    {
        get { return animator.GetFloat(velocityXHash); }
        set
        {
            if (animator != null && animator.isInitialized == true && enabled == true)
            {
                animator.SetFloat(velocityXHash, value);
            }
        }
    }

    public float VelocityYValue
    {
        get { return animator.GetFloat(velocityYHash); }
        set
        {
            if (animator != null && animator.isInitialized == true && enabled == true)
            {
                animator.SetFloat(velocityYHash, value);
            }
        }
    }

    public float VelocityZValue
    {
        get { return animator.GetFloat(velocityZHash); }
        set
        {
            if (animator != null && animator.isInitialized == true && enabled == true)
            {
                animator.SetFloat(velocityZHash, value);
            }
        }
    }

    public float PitchValue
    {
        get { return animator.GetFloat(pitchHash); }
        set
        {
            if (animator != null && animator.isInitialized == true && enabled == true)
            {
                animator.SetFloat(pitchHash, value);
            }
        }
    }

    public bool IsGrounded
    {
        get { return animator.GetBool(isGroundedHash); }
        set
        {
            if (animator != null && animator.isInitialized == true && enabled == true)
            {
                animator.SetBool(isGroundedHash, value);
            }
        }
    }

    public int CurWeaponSlotValue
    {
        get { return animator.GetInteger(curWeaponSlotHash); }
        set
        {
            if (animator != null && animator.isInitialized == true && enabled == true)
            {
                animator.SetInteger(curWeaponSlotHash, value);
            }

            curWeaponSlotCache = value;
        }
    }

    public int NextWeaponSlotValue
    {
        get { return animator.GetInteger(nextWeaponSlotHash); }
        set
        {
            if (animator != null && animator.isInitialized == true && enabled == true)
            {
                animator.SetInteger(nextWeaponSlotHash, value);
            }

            nextWeaponSlotCache = value;
        }
    }

    public int SkillId
    {
        get { return animator.GetInteger(skillIdHash); }
        set
        {
            if (animator != null && animator.isInitialized == true && enabled == true)
            {
                animator.SetInteger(skillIdHash, value);
            }
        }
    }

    public float ReloadSpeed
    {
        set
        {
            if (animator != null && animator.isInitialized == true && enabled == true)
            {
                animator.SetFloat(reloadSpeedHash, value);
            }
        }
    }

    public float EquipSpeed
    {
        set
        {
            if (animator != null && animator.isInitialized == true && enabled == true)
            {
                animator.SetFloat(equipSpeedHash, value);
            }
        }
    }

    public float UnEquipSpeed
    {
        set
        {
            if (animator != null && animator.isInitialized == true && enabled == true)
            {
                animator.SetFloat(unEquipSpeedHash, value);
            }
        }
    }

    public bool IsWalk
    {
        set
        {
            if (animator != null && animator.isInitialized == true && enabled == true)
            {
                animator.SetBool(isWalkHash, value);
            }
        }
    }

    public bool IsSprint
    {
        set
        {
            if (animator != null && animator.isInitialized == true && enabled == true)
            {
                animator.SetBool(isSprintHash, value);
            }
        }
    }

    public bool IsDriver
    {
        set
        {
            if (animator != null && animator.isInitialized == true && enabled == true)
            {
                animator.SetBool(isDriverHash, value);
            }
        }
    }
    /// <summary>
    /// Unlike the weapon setters, the cache is written only when the animator write is skipped, so
    /// a successful write leaves the older cached value in place.
    /// </summary>
    public bool IsAim
    {
        set
        {
            if (animator != null && animator.isInitialized == true && enabled == true)
            {
                animator.SetBool(isAimHash, value);
            }
            else
            {
                isAimCache = value;
            }
        }
    }

    public void Reload()
    {
        if (animator != null && animator.isInitialized == true && enabled == true)
        {
            animator.SetTrigger(reloadHash);
        }
    }

    public void Attack()
    {
        if (animator != null && animator.isInitialized == true && enabled == true)
        {
            animator.SetTrigger(attackHash);
        }
    }

    public void Summon()
    {
        if (animator != null && animator.isInitialized == true && enabled == true)
        {
            animator.SetTrigger(summonHash);
        }
    }

    public void StartDrive()
    {
        if (animator != null && animator.isInitialized == true && enabled == true)
        {
            animator.SetTrigger(startDriveHash);
        }
    }

    public void StartSkill()
    {
        if (animator != null && animator.isInitialized == true && enabled == true)
        {
            animator.SetTrigger(startSkillHash);
        }
    }

    public void StopSkill()
    {
        if (animator != null && animator.isInitialized == true && enabled == true)
        {
            animator.SetTrigger(stopSkillHash);
        }
    }

    public void StartAid()
    {
        if (animator != null && animator.isInitialized == true && enabled == true)
        {
            animator.SetTrigger(startAidHash);
        }
    }

    public void StopAid()
    {
        if (animator != null && animator.isInitialized == true && enabled == true)
        {
            animator.SetTrigger(stopAidHash);
        }
    }

    /// <summary>
    /// If the trigger cannot fire now, it is remembered and fired by Update during the replay;
    /// firing it clears the flag.
    /// </summary>
    public void ChangeWeapon()
    {
        if (animator != null && animator.isInitialized == true && enabled == true)
        {
            animator.SetTrigger(changeWeaponHash);
            changeWeaponCache = false;
        }
        else
        {
            changeWeaponCache = true;
        }
    }

    public void UpdateWeapon()
    {
        if (animator != null && animator.isInitialized == true && enabled == true)
        {
            animator.SetTrigger(updateWeaponHash);
        }
    }

    public Animator Animator
    {
        get { return animator; }
    }

    void Awake()
    {
        for (int i = 0; i < tracks.Length; i++)
        {
            tracks[i] = new List<CtiEntityState>();
        }
        // A serialized, non-empty set is kept as it is.
        if (abilities.Length == 0) abilities = CtiEntityState.AddActorStates(gameObject);
    }

    /// <summary>
    /// Must run before any getter, because the getters and SetYawValue use the animator without a
    /// null check.
    /// </summary>
    public void Init(CtiEntityHandler entityHandler)
    {
        this.entityHandler = entityHandler;
        var obj = entityHandler.ActorModel;
        animator = obj.GetComponent<Animator>();

        RemoteFightPlayerPM playerPM;
        // If the master's uid is not among the remote players, or the gender is neither case
        // below, the model keeps whatever controller it already has.
        if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(entityHandler.Master.entityUid, out playerPM))
        {
            switch ((Io.Dranonix.ChijiProtocol.Pb.GenderType)Singleton<StaticDataManager>.instance.GetAgent(playerPM.rid).Gender)
            {
                case Io.Dranonix.ChijiProtocol.Pb.GenderType.Boy:
                    animator.runtimeAnimatorController = Resources.Load("AnimatorControllerMan") as RuntimeAnimatorController;
                    break;
                case Io.Dranonix.ChijiProtocol.Pb.GenderType.Girl:
                    animator.runtimeAnimatorController = Resources.Load("AnimatorControllerWoman") as RuntimeAnimatorController;
                    break;
            }
        }
        
        // The host player's animator keeps animating even when off screen.
        if (entityHandler.Master.entityUid == Singleton<Chiji.Game.Player.CtiPlayerManager>.instance.HostPlayerID)
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

        // Each ability is initialized and appended to its track in array order; that order decides
        // which ability is first in the track, the default one UpdateState starts.
        for (int i = 0; i < abilities.Length; i++)
        {
            abilities[i].Init();
            tracks[abilities[i].TrackIndex].Add(abilities[i]);
        }
    }

    public void Sync()
    {

    }

    void OnDisable()
    {
        applyCache = false;
    }

   void Update()
    {
        UpdateState(Time.deltaTime);

        // Input damping and the aim copy run only while the animator is usable; track updates
        // above run every frame regardless.
        if (animator != null && animator.isInitialized == true && enabled == true)
        {
            // Differences of 0.0001 or less are treated as settled, so no damped write is made.
            if (Mathf.Abs(forwardInput - animator.GetFloat(forwardInputHash)) > 0.0001f)
            {
                animator.SetFloat(forwardInputHash, forwardInput, defaultDampTime, Time.deltaTime);
            }

            if (Mathf.Abs(horizontalInput - animator.GetFloat(horizontalInputHash)) > 0.0001f)
            {
                animator.SetFloat(horizontalInputHash, horizontalInput, defaultDampTime, Time.deltaTime);
            }

            // Copies aim from the entity handler every frame, which overrides any earlier IsAim
            // call.
            IsAim = entityHandler.IsAim;
        }

        // Runs once after a disable, on the first frame the animator is usable again.
        if (!applyCache && animator != null && animator.isInitialized == true && enabled == true)
        {
            applyCache = true;

            CurWeaponSlotValue = curWeaponSlotCache;
            NextWeaponSlotValue = nextWeaponSlotCache;
            WeaponStateValue = weaponStateCache;
            // Runs after the per-frame aim copy above, so for this frame the cached aim value is
            // what the animator holds.
            IsAim = isAimCache;

            if (changeWeaponCache)
            {
                ChangeWeapon();
            }
        }
    }

    /// <summary>
    /// Each track is walked from its last ability to its first. Every ability gets the list of
    /// abilities in the same track that already returned Start this frame. With three abilities,
    /// index 2 sees an empty list; if it starts, index 1 and then index 0 see it listed. If no
    /// ability in a non-empty track returns Start, the track's first ability is started as its
    /// default.
    /// </summary>
    void UpdateState(float deltaTime)
    {
        for (int i = 0; i < tracks.Length; i++)
        {
            List<CtiEntityState> track = tracks[i];
            startedState.Clear();

            for (int n = track.Count - 1; n >= 0; n--)
            {
                CtiEntityState ability = track[n];

                CtiEntityState.ESubState state = ability.UpdateState(deltaTime, startedState);

                if (state == CtiEntityState.ESubState.Start)
                {
                    startedState.Add(ability);
                }
            }

            if (startedState.Count == 0 && track.Count > 0)
            {
                track[0].StartState();
            }
        }
    }

    /// <summary>
    /// Changes of 0.001 or less are ignored. A larger change is damped over 0.2 seconds, and the
    /// stored value is the animator's partly moved value rather than the target. Calling again with
    /// 90 after 0 therefore keeps easing frame by frame until the animator gets within 0.001 of 90.
    /// </summary>
    public void SetYawValue(float value)
    {
        if (Math.Abs(value - yawValue) > 0.001f)
        { 
            animator.SetFloat(yawHash, value, 0.2f, Time.deltaTime);
            yawValue = animator.GetFloat(yawHash);
        }
    }

    /// <summary>
    /// Only flags WillStart on every ability of the given type or a derived type; nothing starts
    /// here, and the flag is left for the ability's own update.
    /// </summary>
    public void TryStartState(Type type)
    {
        for (int i = 0; i < abilities.Length; i++)
        {
            if (type.IsAssignableFrom(abilities[i].GetType()))
            {
                abilities[i].WillStart = true;
            }
        }
    }

    /// <summary>
    /// Unlike TryStartState, this stops every matching ability at once.
    /// </summary>
    public void TryStopState(Type type)
    {
        for (int i = 0; i < abilities.Length; i++)
        {
            if (type.IsAssignableFrom(abilities[i].GetType()))
            {
                abilities[i].StopState();
            }
        }
    }

    /// <summary>
    /// Returns the last-listed ability in the track whose state is Start, or null if none is. The
    /// index must be 0 to 9.
    /// </summary>
    public CtiEntityState GetTopState(int trackIndex)
    {
        List<CtiEntityState> track = tracks[trackIndex];

        for (int n = track.Count - 1; n >= 0; n--)
        {
            CtiEntityState ability = track[n];

            if (ability.State == CtiEntityState.ESubState.Start)
            {
                return ability;
            }
        }

        return null;
    }
}
