/*
 * Shows a directional marker on the battle map for nearby sounds from non-teammates: footsteps,
 * shots, vehicles and grenades. Four event listeners filter each sound source. Handle then works
 * out a rotation toward the source from the camera's attached target and an opacity from distance,
 * and reuses one pooled cell per source id. Each id holds at most one cell, and a sound whose type
 * has a larger enum value replaces a smaller one. A TimerMap, advanced by UpdateFloat, returns the
 * cell to its pool AppearTime seconds after the last sound, so Init must run before any event and
 * Close releases the timers.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Util;
using System.Collections.Generic;

public class BattleMapSoundSignalWidget : UIComponent, IUpdatable
{
    /// <summary>
    /// Capacity passed to each pool's Init.
    /// </summary>
    private const int Capacity = 10;
	/// <summary>
	/// Seconds a marker stays after the last accepted sound from its source; each new sound
	/// restarts this countdown.
	/// </summary>
	private const float AppearTime = 2f;

	/// <summary>
	/// Per-id countdowns; on expiry its OnTimeUp callback returns that id's cell to its pool.
	/// </summary>
	private TimerMap				    timerMap = null;
    /// <summary>
    /// Maps a source id to its current marker. An entry set to null after a timeout stays in the
    /// map and is refilled by Handle.
    /// </summary>
    private Dictionary<int, SoundCell>  playerMap = new Dictionary<int, SoundCell>();
	/// <summary>
	/// Indexed by the integer value of ESoundSignalType. A slot stays null when the inventory has
	/// no pool for it, and Handle then ignores that type.
	/// </summary>
	private SimpleObjPool[]			    pools = new SimpleObjPool[4];

	/// <summary>
	/// Slot indices of the pools in the GameObjectInventory; Init maps them onto ESoundSignalType
	/// indices, so the Car slot fills the Vehicle entry.
	/// </summary>
	private enum EWidget
	{
        Foot = 0,
        Shot = 1,
        Car = 2,
        Grenade = 3,
	}

	/// <summary>
	/// Pooled marker. Its first child holds the Image whose alpha is set, and signalType records
	/// which pool it must be released to.
	/// </summary>
	private class SoundCell : MonoBehaviour
	{
        private Image image = null;
		public ESoundSignalType signalType;

		/// <summary>
		/// Must run before Set, since Set reads the cached image.
		/// </summary>
		public void Init()
		{
			this.image = transform.GetChild(0).GetComponent<Image>();
		}

        /// <summary>
        /// Rotates the marker about Z to point at the source. Alpha is applied only in Titan mode;
        /// otherwise the image keeps its current color.
        /// </summary>
        public void Set(float dir, float alpha)
        {
			transform.localEulerAngles = new Vector3(0f, 0f, dir);
            if (CtiUtility.IsTitanMode())
            {
				Color c = this.image.color;
				c.a = alpha;
				this.image.color = c;
            }
        }
	}

	/// <summary>
	/// Fetches each optional pool by its inventory slot and gives it a creation callback that
	/// attaches a SoundCell tagged with the matching type.
	/// </summary>
	protected override bool Init()
	{
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        pools[(int)ESoundSignalType.Foot] = inventory.GetComponent<SimpleObjPool>((int)EWidget.Foot, false);
        if (pools[(int)ESoundSignalType.Foot] != null)
        {
            pools[(int)ESoundSignalType.Foot].Init(Capacity, this.OnFootPoolObjInit);
        }

        pools[(int)ESoundSignalType.Shot] = inventory.GetComponent<SimpleObjPool>((int)EWidget.Shot, false);
        if (pools[(int)ESoundSignalType.Shot] != null)
        {
            pools[(int)ESoundSignalType.Shot].Init(Capacity, this.OnShotPoolObjInit);
        }

        pools[(int)ESoundSignalType.Vehicle] = inventory.GetComponent<SimpleObjPool>((int)EWidget.Car, false);
        if (pools[(int)ESoundSignalType.Vehicle] != null)
        {
            pools[(int)ESoundSignalType.Vehicle].Init(Capacity, this.OnVehiclePoolObjInit);
        }

        pools[(int)ESoundSignalType.Grenade] = inventory.GetComponent<SimpleObjPool>((int)EWidget.Grenade, false);
        if (pools[(int)ESoundSignalType.Grenade] != null)
        {
            pools[(int)ESoundSignalType.Grenade].Init(Capacity, this.OnGrenadePoolObjInit);
        }

		// Timers remove themselves on expiry (AutoRemove), and expiry is routed to OnTimeUp.
		this.timerMap = Singleton<SmartReferencePool>.instance.Fetch<TimerMap>(32, 4);
		this.timerMap.AutoRemove = true;
		this.timerMap.OnTimeUp = this.OnTimeUp;

        return base.Init();
	}

	protected override void RegisterListener()
	{
		// Grenade events carry the grenade's own position; the other three use the emitting
		// entity's position.
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RegisterListener<int, float, float>(EventID.BattleSoundSource_Foot, this.OnReceiveFoot);
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RegisterListener<int, float, float>(EventID.BattleSoundSource_Shot, this.OnReceiveShot);
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RegisterListener<int, float, float>(EventID.BattleSoundSource_Car, this.OnReceiveCar);
        Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RegisterListener<int, Vector3, float, float>(EventID.BattleSoundSource_Grenade, this.OnReceiveGrenade);
	}

	protected override void RemoveListener()
	{
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RemoveListener<int, float, float>(EventID.BattleSoundSource_Foot, this.OnReceiveFoot);
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RemoveListener<int, float, float>(EventID.BattleSoundSource_Shot, this.OnReceiveShot);
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RemoveListener<int, float, float>(EventID.BattleSoundSource_Car, this.OnReceiveCar);
		Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RemoveListener<int, Vector3, float, float>(EventID.BattleSoundSource_Grenade, this.OnReceiveGrenade);
    }

    private void OnReceiveFoot(int playerId, float maxDist, float volume)
    {
        if (this.CanAppearPlayer(playerId))
        {
            var player = Singleton<Chiji.Game.Player.CtiPlayerManager>.instance.GetPlayer(playerId);
            // Footsteps show only when the player's velocity magnitude exceeds 5.
            if (player.playerEntity.entityActivity.currentVelocity.magnitude > 5f)
            {
                this.Handle(playerId, ESoundSignalType.Foot, player.playerEntity.cachedTrans.transform.position, maxDist, 1f);
            }
        }
    }

    private void OnReceiveShot(int playerId, float maxDist, float volume)
    {
        if (this.CanAppearPlayer(playerId))
        {
            var player = Singleton<Chiji.Game.Player.CtiPlayerManager>.instance.GetPlayer(playerId);
            this.Handle(playerId, ESoundSignalType.Shot, player.playerEntity.cachedTrans.transform.position, maxDist, 1f);
        }
    }

    private void OnReceiveCar(int vehicleId, float maxDist, float volume)
    {
        if (this.CanAppearVehicle(vehicleId))
        {
            // The vehicle is looked up through the player manager under the same id.
            var vehicle = Singleton<Chiji.Game.Player.CtiPlayerManager>.instance.GetPlayer(vehicleId);
            this.Handle(vehicleId, ESoundSignalType.Vehicle, vehicle.playerEntity.cachedTrans.transform.position, maxDist, 1f);
        }
    }

    private void OnReceiveGrenade(int playerId, Vector3 grePos, float maxDist, float volume)
    {
        if (this.CanAppearPlayer(playerId))
        {
            this.Handle(playerId, ESoundSignalType.Grenade, grePos, maxDist, 1f);
        }
    }

    /// <summary>
    /// True only for a valid player who is in the area-of-interest set, is not on the local team,
    /// and has an actionVolume of at least 1.
    /// </summary>
    private bool CanAppearPlayer(int playerId)
    {
        return CtiUtility.IsPlayerValid(playerId)
            && Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().aoi.Contains(playerId)
            && !Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers.Contains(playerId)
            && Singleton<Chiji.Game.Player.CtiPlayerManager>.instance.GetPlayer(playerId).playerEntity.actionVolume >= 1f;
    }

    /// <summary>
    /// Requires a vehicle with an entity and a transform that is in the area-of-interest set.
    /// Returns false if any valid teammate's activity has an action pointer whose owner id equals
    /// this vehicle id, so such vehicles get no marker.
    /// </summary>
    private bool CanAppearVehicle(int vehicleId)
    {
        var vehicle = Singleton<Chiji.Game.Player.CtiPlayerManager>.instance.GetPlayer(vehicleId);
        if (vehicle != null && vehicle.playerEntity != null && vehicle.playerEntity.cachedTrans != null
            && Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().aoi.Contains(vehicleId))
        {
            var teamMembers = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM().teamMembers;
            for (int i = 0; i < teamMembers.Count; i++)
            {
                var member = Singleton<Chiji.Game.Player.CtiPlayerManager>.instance.GetPlayer(teamMembers[i]);
                if (CtiUtility.IsPlayerValid(member))
                {
                    var activity = member.playerEntity.entityActivity as Chiji.Game.Entity.CtiAbstractActivity;
                    if (activity != null && activity.ActionPointer() != null && activity.ActionPointer().Owner.miID == vehicleId)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns false, leaving dir at 0, when there is no valid battle camera target. Negating maps
    /// the yaw (clockwise seen from above) onto a UI Z rotation (counterclockwise), so a source due
    /// east (yaw 90) gives -90.
    /// </summary>
    private bool CalcDir(Vector3 tarPos, out float dir)
    {
        dir = 0f;
        if (Singleton<CameraSystem>.instance.IsBattleCameraValid()
            && Singleton<CameraSystem>.instance.battleCamera.AttachedTarget != null)
        {
            var srcPos = Singleton<CameraSystem>.instance.battleCamera.AttachedTarget.transform.position;
            var difPos = tarPos - srcPos;
            dir = -Quaternion.LookRotation(difPos).eulerAngles.y;
            return true;
        }
        return false;
    }

    /// <summary>
    /// A near-zero maxDist is replaced by 1 so the division cannot fail. Only sources closer than
    /// 85% of maxDist pass, with alpha = (1 - difDist / maxDist * 0.85) * volum; for example,
    /// maxDist 100, distance 50 and volum 1 give 1 - 0.5 * 0.85 = 0.575. Returns false outside that
    /// range or when there is no camera target.
    /// </summary>
    private bool CalcAlpha(Vector3 tarPos, float maxDist, float volum, out float alpha)
    {
        if (Mathf.Abs(maxDist) < 0.001f)
        {
            maxDist = 1f;
        }

        alpha = 1f;
        if (Singleton<CameraSystem>.instance.IsBattleCameraValid()
            && Singleton<CameraSystem>.instance.battleCamera.AttachedTarget != null)
        {
            var srcPos = Singleton<CameraSystem>.instance.battleCamera.AttachedTarget.transform.position;
            var difDist = (tarPos - srcPos).magnitude;
            if (difDist < maxDist * 0.85f)
            {
                alpha = (1f - difDist / maxDist * 0.85f) * volum;
                return true;
            }
        }
        return false;
    }

	/// <summary>
	/// Drops the event when its type has no pool.
	/// </summary>
	public void Handle(int id, ESoundSignalType signalType, Vector3 srcPos, float maxDist, float value)
	{
        if (this.pools[(int)signalType] == null)
        {
            return;
        }

		float dir = 0f;
		float alpha = 1f;
		// Both checks must pass; CalcAlpha runs only after CalcDir succeeds.
		if (this.CalcDir(srcPos, out dir) &&
			this.CalcAlpha(srcPos, maxDist, value, out alpha))
		{
			SoundCell soundCell = null;
			// For a new id, a cell is fetched from the type's pool and recorded.
			if (!this.playerMap.TryGetValue(id, out soundCell))
			{
                soundCell = this.pools[(int)signalType].FetchComponent<SoundCell>();
				this.playerMap.Add(id, soundCell);
			}
			else if (soundCell == null)
			{
                // For an entry left null by OnTimeUp, a fresh cell is fetched.
                soundCell = this.pools[(int)signalType].FetchComponent<SoundCell>();
				this.playerMap[id] = soundCell;
			}
			else if (soundCell.signalType < signalType)
			{
                // A type with a larger enum value replaces the shown one. The old cell goes back
                // to its own pool before the new one is fetched.
                this.pools[(int)soundCell.signalType].Release(soundCell.gameObject);
                soundCell = this.pools[(int)signalType].FetchComponent<SoundCell>();
				this.playerMap[id] = soundCell;
			}
			else if (soundCell.signalType != signalType)
			{
				// A cell of a larger type is already showing, so this sound is ignored and does
				// not restart the timer.
				return;
			}

			soundCell.Set(dir, alpha);

			// Starts or restarts this id's countdown, so the marker lasts AppearTime after the
			// latest accepted sound.
			this.timerMap.Start(id, AppearTime);
		}
		else
		{
			// When the source is out of range or there is no camera target, this id's timer is
			// forced to expire.
			this.timerMap.ForceTimeOut(id);
		}
	}

	/// <summary>
	/// Pool creation callbacks: each attaches and initializes a SoundCell and tags it with its
	/// pool's type, which Handle and OnTimeUp use to pick the pool for Release.
	/// </summary>
	public object OnFootPoolObjInit(GameObject go)
	{
		var soundCell = go.AddComponent<SoundCell>();
		soundCell.Init();
        soundCell.signalType = ESoundSignalType.Foot;
        return soundCell;
    }

	public object OnShotPoolObjInit(GameObject go)
	{
		var soundCell = go.AddComponent<SoundCell>();
		soundCell.Init();
        soundCell.signalType = ESoundSignalType.Shot;
        return soundCell;
    }

	public object OnVehiclePoolObjInit(GameObject go)
	{
		var soundCell = go.AddComponent<SoundCell>();
		soundCell.Init();
        soundCell.signalType = ESoundSignalType.Vehicle;
        return soundCell;
    }

	public object OnGrenadePoolObjInit(GameObject go)
	{
		var soundCell = go.AddComponent<SoundCell>();
		soundCell.Init();
        soundCell.signalType = ESoundSignalType.Grenade;
        return soundCell;
    }

	/// <summary>
	/// Releases the cell to the pool matching its signalType and leaves a null entry instead of
	/// removing the key; Handle's null branch refills it.
	/// </summary>
	private void OnTimeUp(int id)
	{
        SoundCell soundCell = null;
        if (this.playerMap.TryGetValue(id, out soundCell))
        {
            if (soundCell != null && this.pools[(int)soundCell.signalType] != null)
            {
                this.pools[(int)soundCell.signalType].Release(soundCell.gameObject);
                this.playerMap[id] = null;
            }
        }
    }

    /// <summary>
    /// Drives every countdown; markers only time out while this keeps being called.
    /// </summary>
    public void UpdateFloat(float deltaTime)
    {
        this.timerMap.Update(deltaTime);
    }

	/// <summary>
	/// Releases the timer map before the base teardown.
	/// </summary>
	public override void Close()
	{
        this.timerMap.Release();
        base.Close();
    }
}
