/*
 * Runs one weapon entity through its life: spawning its view in the world, moving between ground
 * and owner, becoming active, and timing its sub-states. Spawn builds or reuses the view; PickUp
 * and Drop reparent it and switch its collision, material, layer and shadows. Deploy and Holster
 * move between carried and active states, and for a local owner they add or remove FrameTick on
 * the physics tick list. FrameTick counts the deploy and reload timers toward E_READY.
 * ProcessEvent maps numbered events onto these same methods, and weapon sounds are scaled by the
 * owner's action volume.
 */
using UnityEngine;
using Chiji.Game.Player;
using Chiji.PhysX;
using Chiji.Gameplay.Utilities;
using Chiji.Network;

namespace Chiji.Game.Weapon
{
	abstract public class CtiBaseCombatWeapon : ItemEntity
	{
		#region E_ENUM_TYPE
		/// <summary>
		/// Attach(int) passes these slots on as plain ints: Deploy uses 1 (E_RIGHTHAND), and
		/// Attach() uses 3 (E_RIGHTBACK) or 5 (E_RIGHTWAIST).
		/// </summary>
		public enum E_WEAPON_ATTACH
		{
			E_LEFTHAND = 0,
			E_RIGHTHAND,
			E_LEFTBACK,		//左肩
			E_RIGHTBACK,		//右肩
			E_LEFTWAIST,	//左腰
			E_RIGHTWAIST	//右腰
		};
		public enum E_WEAPON_STATE
		{
			E_WEAPON_NOT_CARRIED,
			E_WEAPON_IS_CARRIED_BY_PLAYER,
			E_WEAPON_IS_ACTIVE,
		};

		public enum E_WEAPON_SUB_STATE
		{
			E_DEPLOY,
			E_HOSTLE,
			E_RELOAD,
			E_RELOAD_SINGLY,
			E_READY,
			E_NONE
		};
		#endregion

		#region ServerDefinedEventType
		/// <summary>
		/// ProcessEvent compares e.eventID against these numbers, so renumbering one sends events
		/// to a different handler.
		/// </summary>
		public enum E_WEAPON_EVENT
		{
			E_EVENT_SPAWN_WEAPON = 0,
			E_EVENT_DROP_WEAPON = 1,
			E_EVENT_PICKUP_WEAPON = 2,
			E_EVENT_DEPLOY_WEAPON = 3,
			E_EVENT_HOLSTER_WEAPON = 4,
			E_EVENT_RELOAD_WEAPON = 5,
			E_EVENT_FIRE_WEAPON = 6
		};
		#endregion

		#region Attribute
		protected IBulletEntity m_bulletEntity;

		public E_WEAPON_SUB_STATE m_eSubType = E_WEAPON_SUB_STATE.E_READY;

		public float m_fFireDuration;
		/// <summary>
		/// Timer shared by every timed sub-state in FrameTick. It is zeroed only when a timer
		/// finishes, so time left from an interrupted phase carries into the next one.
		/// </summary>
		float mfTick = 0.0f;

		public E_WEAPON_STATE m_iWeaponState;
		public E_WEAPON_STATE m_iWeaponOldState;

		protected float m_flNextPrimaryAttack = 0.0f;	//after this time, shoot bullet
		protected float m_flNextSecondaryAttack = 0.0f;
		protected float m_flTimeWeaponIdle = 0.0f;		//after this time, play Idle animation
		public float m_flNextEmptySoundTime = 0.0f;
		protected CtiWeaponBaseView mView;

		protected CtiWeaponData mWeaponData;
		protected CtiAbstractPlayer mOwner;
		protected int mUid = 0;		//武器全球唯一ID
		#endregion

		public IBulletEntity bulletEnt { get {return m_bulletEntity;} }

		public CtiWeaponData WeaponData{ get{return mWeaponData;} 	}

		public CtiWeaponBaseView GetView(){ return mView; }

		/// <summary>
		/// Does nothing unless the item looked up by rid is a weapon. Unlike the overload below, it
		/// sets neither mUid nor the spawn wrapper.
		/// </summary>
		public void Spawn(int rid){
			var item = Data.ItemDataManager.instance.GetItem (rid);
			if (item.meType == Data.ItemDataManager.E_TYPE.E_WEAPON) {
				mWeaponData = (CtiWeaponData)(object)item.mData;
				Precache ();
				m_flNextEmptySoundTime = 0;
				m_iWeaponState = E_WEAPON_STATE.E_WEAPON_NOT_CARRIED;
				SetModel (mWeaponData, Vector3.zero);

			}

		}

		public override void Spawn(int uid,ItemData wpData, Vector3 pos){
			mWeaponData = (CtiWeaponData)(object)wpData;
			Precache ();
			m_flNextEmptySoundTime = 0;
			m_iWeaponState = E_WEAPON_STATE.E_WEAPON_NOT_CARRIED;
			SetModel (mWeaponData, pos);
			mUid = uid;
			// Makes sure the view has an ItemSpawnWrapper holding uid and this entity, reusing an
			// existing wrapper rather than adding a second one.
			if (mView != null) {
				mWrapper = mView.GetComponent<ItemSpawnWrapper>();
				if (mWrapper == null)
				{
					mWrapper = mView.gameObject.AddComponent<ItemSpawnWrapper>();
				}
				mWrapper.uid = uid;
				mWrapper.SetEntity(this);
			}
		}

		/// <summary>
		/// The order matters: UnAttach clears the parent first, so the position set afterwards is a
		/// world position. mOwner is cleared last because the layer and tick checks still read it.
		/// </summary>
		public override void Drop(Vector3 offset){
			SetWeaponState( E_WEAPON_STATE.E_WEAPON_NOT_CARRIED);

			UnAttach ();

			if (mView != null) {	
				mView.SetCollsion(true);
				mView.ChangeMaterial(CtiMaterialChange.E_STATE.E_ONGROUND);
				if (mOwner is CtiLocalPlayer)
					mView.ChangeLayer (false);
				mView.transform.position = offset;
				mView.gameObject.transform.localRotation = Quaternion.Euler (new Vector3 (0.0f, 0.0f, 90.0f));
				SetWeaponVisible (true);
				mView.mRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			}

			if (mOwner is CtiLocalPlayer)
				CtiPhysics.instance ().RemoveFrameTickableObj (FrameTick);
			mOwner = null;
			base.Drop (offset);
		}

		public override void PickUp(CtiAbstractPlayer player){
			// mOwner must be set before Attach, which returns early while there is no owner.
			mOwner = player;
			SetWeaponState( E_WEAPON_STATE.E_WEAPON_IS_CARRIED_BY_PLAYER);

			if (mView != null) {
				mView.SetCollsion(false);
				mView.ChangeMaterial(CtiMaterialChange.E_STATE.E_ONHAND);
				if (mOwner is CtiLocalPlayer)
					mView.ChangeLayer (true);
				Attach();
				mView.gameObject.transform.localRotation = Quaternion.identity;
				mView.mRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;

			}

			base.PickUp (player);
		}

		public virtual void Deploy(){
			// Acts only on a carried weapon that has an owner; from any other state the call is
			// ignored.
			if (mOwner != null && m_iWeaponState == E_WEAPON_STATE.E_WEAPON_IS_CARRIED_BY_PLAYER) {
				SetWeaponState( E_WEAPON_STATE.E_WEAPON_IS_ACTIVE);
				Attach (1);	//persistent attach 


				m_eSubType = E_WEAPON_SUB_STATE.E_DEPLOY;

				// WeaponSound reads mOwner, which the check above has already confirmed.
				WeaponSound(CtiWeaponData.E_SOUND_TYPE.E_DEPLOY);

				if (mOwner is CtiLocalPlayer)
					CtiPhysics.instance ().AddFrameTickableObj (FrameTick);
			}
		}

		public virtual void Holster(){
			// Acts only on an active weapon. The tick is removed here, so FrameTick stops for a
			// local owner.
			if (mOwner != null && m_iWeaponState == E_WEAPON_STATE.E_WEAPON_IS_ACTIVE) {
				SetWeaponState( E_WEAPON_STATE.E_WEAPON_IS_CARRIED_BY_PLAYER);
				Attach();

				m_eSubType = E_WEAPON_SUB_STATE.E_HOSTLE;

				if (mOwner is CtiLocalPlayer)
					CtiPhysics.instance().RemoveFrameTickableObj(FrameTick);
			}
		}
		/// <summary>
		/// Picks the carry slot from the firearm type. Any other type matches no case, and the view
		/// keeps its current parent.
		/// </summary>
		protected virtual void Attach(){
			switch (WeaponData.meWeaponType) {
			case io.dranonix.chiji_protocol.FirearmsType.ASSAULT_RIFLE:
			case io.dranonix.chiji_protocol.FirearmsType.SNIPER_RIFLE:
			case io.dranonix.chiji_protocol.FirearmsType.SHOTGUN:
				Attach (3);
				break;
			case io.dranonix.chiji_protocol.FirearmsType.HANDGUN:
			case io.dranonix.chiji_protocol.FirearmsType.SUBMACHINE_GUN:
				Attach (5);
				break;
			}
		}

		public virtual bool Shoot(){
			return true;
		}

		public virtual bool Shoot(Vector3 point,Vector3 dir){
			return true;
		}

		public virtual bool Reload(){
			return true;
		}

		/// <summary>
		/// Unknown ids fall through with no effect, and every path returns true. Each event reads
		/// its payload under fixed keys.
		/// </summary>
		public override bool ProcessEvent(CtiClientEvent e)
		{

			if (e.eventID == (int)E_WEAPON_EVENT.E_EVENT_SPAWN_WEAPON) {
				CtiWeaponData wpData = e.Get<CtiWeaponData> ("weapondata");
				Vector3 pos = e.Get<Vector3> ("position");
				int uid = e.Get<int> ("uid");
				Spawn (uid,wpData,pos);
			} else if (e.eventID == (int)E_WEAPON_EVENT.E_EVENT_DROP_WEAPON) {
				Vector3 offset = e.Get<Vector3> ("offset");
				Drop (offset);
			} else if (e.eventID == (int)E_WEAPON_EVENT.E_EVENT_PICKUP_WEAPON) {
				CtiAbstractPlayer player = e.Get<CtiAbstractPlayer> ("player");
				PickUp (player);
			} else if (e.eventID == (int)E_WEAPON_EVENT.E_EVENT_DEPLOY_WEAPON) {
				Deploy ();
			} else if (e.eventID == (int)E_WEAPON_EVENT.E_EVENT_HOLSTER_WEAPON) {
				Holster ();
			} else if (e.eventID == (int)E_WEAPON_EVENT.E_EVENT_RELOAD_WEAPON) {
				Reload ();
			} else if (e.eventID == (int)E_WEAPON_EVENT.E_EVENT_FIRE_WEAPON) {
				Shoot ();
			}
			return true;
		}

		public virtual void SetWeaponVisible(bool bv){
			if (mView != null) {
				mView.gameObject.SetActive(bv);
			}
		}

		/// <summary>
		/// Runs only while the weapon is active. Example: mfDeploy 0.5 with deltaTime 0.2 gives
		/// mfTick 0.2, 0.4, 0.6, and the fourth frame sees 0.6 &gt; 0.5 and switches to E_READY.
		/// E_READY, E_RELOAD_SINGLY and E_NONE are not timed here.
		/// </summary>
		public override void FrameTick(float deltaTime){
			if (m_iWeaponState == E_WEAPON_STATE.E_WEAPON_IS_ACTIVE) {
				if (m_eSubType == E_WEAPON_SUB_STATE.E_DEPLOY) {
					if (mfTick > mWeaponData.mfDeploy) {	//转为其他状态
						mfTick = 0;
						m_eSubType = E_WEAPON_SUB_STATE.E_READY;

					} else {
						
						mfTick += deltaTime;
					} 
				} else if (m_eSubType == E_WEAPON_SUB_STATE.E_HOSTLE) {
					// The holster phase has a fixed one-second limit instead of a value taken from
					// weapon data.
					if (mfTick > 1.0f) {
						mfTick = 0;
						SetWeaponState (E_WEAPON_STATE.E_WEAPON_IS_CARRIED_BY_PLAYER);
					} else {
						mfTick += deltaTime;
					}
				} else if (m_eSubType == E_WEAPON_SUB_STATE.E_RELOAD) {
					if (mfTick > GetReloadDuration()) {	
						mfTick = 0;
						m_eSubType = E_WEAPON_SUB_STATE.E_READY;
					} else {
						mfTick += deltaTime;
					}
				
				}
			}
		}

		virtual protected bool IsPredicted(){
			return false;
		}

		virtual protected void Precache(){
			mWeaponData.Precache ();
		}

		/// <summary>
		/// The view is built only once; later spawns move and show the existing one. Scale is
		/// applied only when the view is built, while the 90° roll about Z is set on every call.
		/// </summary>
		void SetModel(CtiWeaponData wpData, Vector3 pos){
			if (mView == null) {
				var go = Object.Instantiate (wpData.GetModelPrefab (), pos, Quaternion.identity) as GameObject;
				go.transform.localScale = wpData.mvScale;
				mView = go.GetComponent<CtiWeaponBaseView> ();
				if (mView == null)
					mView = go.AddComponent<CtiWeaponBaseView> ();
			} else {
				mView.transform.position = pos;
				SetWeaponVisible (true);
			}

			mView.gameObject.transform.localRotation = Quaternion.Euler (new Vector3(0.0f,0.0f,90.0f));
		}

		/// <summary>
		/// Each state change goes through here, so m_iWeaponOldState always holds the state from
		/// just before the latest change.
		/// </summary>
		protected void SetWeaponState(E_WEAPON_STATE st){
			m_iWeaponOldState = m_iWeaponState;
			m_iWeaponState = st;
		}

		virtual public void UnAttach(){
			if (mView != null) {
				// With no parent, a zero local position puts the view at the world origin until
				// the caller moves it.
				mView.transform.parent = null;
				mView.transform.localPosition = Vector3.zero;
				mView.transform.localRotation = Quaternion.identity;
			}
		}

		virtual protected void Attach(int attachType){
			// Returns without doing anything if the view, the owner or the owner's attach point is
			// missing.
			if (mView == null || mOwner == null || mOwner.entityAttachPoint == null)
				return;
			mView.transform.SetParent (mOwner.entityAttachPoint.GetAttachPoint (attachType));
			// The offsets from weapon data are applied in the attach point's local space.
			mView.transform.localPosition = mWeaponData.mOffsetPos;
			mView.transform.localRotation = mWeaponData.mOffsetRot;
		}

		protected void WeaponSound(CtiWeaponData.E_SOUND_TYPE type){
			// A rid of 0 or less means no sound is configured, and nothing plays. Volume and range
			// start at 1 and 50 and can be overwritten by GetSoundInfo.
			int rid = WeaponData.WeaponSoundRid (type);
			if (rid > 0) {
				AudioClip clip = Singleton<Sound.BattleSoundClipPreload>.instance.GetAudioClip (rid);
				float fVolume = 1.0f;
				float fRange = 50.0f;
				Singleton<Sound.BattleSoundClipPreload>.instance.GetSoundInfo (rid, ref fVolume, ref fRange);

				// Dereferences mOwner, so the weapon must have an owner when this is called.
				fVolume *= mOwner.actionVolume;

				var compo = MonoSingleton<Sound.SoundManager>.instance.PlaySoundEx (clip, fVolume, false, false, mOwner.cachedTrans);
				if (compo != null) {
					compo.Set3DMaxDistance (fRange);

					// Only shoot sounds broadcast BattleSoundSource_Shot, carrying the owner uid,
					// the range and the final volume.
					if (type == CtiWeaponData.E_SOUND_TYPE.E_SHOOT){
						EventManager.instance.BroadCast<int, float, float> (EventID.BattleSoundSource_Shot, mOwner.entityUid, fRange, fVolume);
					}
				}
			}
		}

		/// <summary>
		/// The caller's fVolume takes the place of the table volume; GetSoundInfo still supplies
		/// the range.
		/// </summary>
		protected void WeaponSound(CtiWeaponData.E_SOUND_TYPE type, float fVolume){
			int rid = WeaponData.WeaponSoundRid (type);
			if (rid > 0) {
				AudioClip clip = Singleton<Sound.BattleSoundClipPreload>.instance.GetAudioClip (rid);
				float fDefaultVolume = 1.0f;
				float fRange = 50.0f;
				Singleton<Sound.BattleSoundClipPreload>.instance.GetSoundInfo (rid, ref fDefaultVolume, ref fRange);

				fVolume *= mOwner.actionVolume;

				var compo = MonoSingleton<Sound.SoundManager>.instance.PlaySoundEx (clip, fVolume, false, false, mOwner.cachedTrans);
				if (compo != null) {
					compo.Set3DMaxDistance (fRange);

					if (type == CtiWeaponData.E_SOUND_TYPE.E_SHOOT){
							EventManager.instance.BroadCast<int, float, float> (EventID.BattleSoundSource_Shot, mOwner.entityUid, fRange, fVolume);
					}
				}
			}
		}

		protected void StopWeaponSound(CtiWeaponData.E_SOUND_TYPE type){
		}

		protected void WeaponIdle(){
			if (HasWeaponIdleTimeElapsed ()) {
				PlayWeaponIdleAnim();
			}
		}

		bool HasWeaponIdleTimeElapsed(){
			// realGameTime is scaled by 0.001 before the comparison, so m_flTimeWeaponIdle must be
			// given in that scaled unit. For example, realGameTime 12500 compares as 12.5.
			if (CtiGameplayFramework.instance.realGameTime * 0.001f > m_flTimeWeaponIdle) {
				return true;
			}
			return false;
		}

		protected void SetWeaponIdleTime(float time){
			m_flTimeWeaponIdle = time;
		}

		protected virtual void  PlayWeaponReloadAnim(){
			if (mView != null) {
				mView.PlayAnimator ("Reload");
			}
		}

		protected	virtual void PlayWeaponIdleAnim()
		{
			if (mView != null) {
				mView.PlayAnimator ("Idle");
			}
		}

		protected virtual void PlayWeaponPrimaryAttackAnim()
		{
			if (mView != null) {
				mView.PlayAnimator ("Attack");
			}
		}

		public void Hide(){
			// A weapon that is carried or active stays visible; only a weapon that is not carried
			// is hidden.
			if (m_iWeaponState == E_WEAPON_STATE.E_WEAPON_IS_CARRIED_BY_PLAYER || m_iWeaponState  == E_WEAPON_STATE.E_WEAPON_IS_ACTIVE)
				return;
			if (mView != null) {
				SetWeaponVisible (false);
			}
		}

		/// <summary>
		/// Plays the shoot sound, which also triggers the shot broadcast, and then the attack
		/// animation.
		/// </summary>
		public virtual void ShootRemote(){
			WeaponSound (CtiWeaponData.E_SOUND_TYPE.E_SHOOT);
			PlayWeaponPrimaryAttackAnim ();
		}

		public virtual void ShootRemote(int weaponRId, Vector3 point,Vector3 dir){
		}

		public virtual void ShootRemote(Vector3 dir){
		}

		public virtual void ReloadRemote(){
			WeaponSound (CtiWeaponData.E_SOUND_TYPE.E_RELOAD);
			PlayWeaponReloadAnim ();
		}

		#region ItemEntityInterface
		public override void Remove ()
		{
			// The view is removed before the base entity.
			if (mView != null) {
				mView.Remove ();
			}
			base.Remove ();
		}

		public override void OnUse(int uid,Vector3 pos)
		{
			// Sets the view up like a dropped weapon: placed at pos, colliding, on the non-local
			// layer, with shadows off.
			SetWeaponVisible (true);
			if (mView != null)
			{
				mView.transform.position = pos;
				mView.SetCollsion(true);
				mView.ChangeLayer(false);
				mView.mRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			}

			base.OnUse (uid, pos);
		}
			
		public override void UnUse()
		{
			base.UnUse ();
		}
		#endregion

		#region Gameplay
		virtual protected float GetReloadDuration(){
			return mWeaponData.mfReloadDuration;
		}

		virtual public int GetRange(){
			return mWeaponData.miRange;
		}

		virtual public ItemEntity AttachPickableObject(ItemEntity obj){
			return null;
		}

		virtual public int GetRestAmmoCount(){
			if (WeaponData != null && mOwner != null)
				return (mOwner.entityData as CtiPlayerData).GetAmmoCount (WeaponData.meAmmo1Type);
			return 0;
		}

		virtual public float GetUnEquipSpeed(){
			if (WeaponData != null)
				return 0.1333f/(float)WeaponData.mfDeploy;
			return 1.0f;
		}

		virtual public int GetWeaponType(){
			if (WeaponData != null)
				return (int)WeaponData.meWeaponType;
			// Returns -1 when there is no weapon data; otherwise it returns the firearm type as an
			// int.
			return -1;
		}

		virtual public E_WEAPON_SUB_STATE GetCombatWeaponState(){
			return m_eSubType;
		}

		virtual public int GetClip1(){
			return 0;
		}

		virtual public Data.ItemDataManager.E_TYPE GetItemType(){
			return Data.ItemDataManager.E_TYPE.E_WEAPON;
		}
		#endregion

		#region AI
		virtual public bool PickableItemAttachable(){ return false;}
		#endregion
	}
}
