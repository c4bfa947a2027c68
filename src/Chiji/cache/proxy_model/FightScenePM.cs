/*
 * Keeps a client-side mirror of fight-scene state that arrives as field-indexed protocol entries,
 * and tells listeners about every change. blood builds the whole state from a full snapshot, using
 * the private *_blood parsers to rebuild the nested players, items, parcels, grenades, explosions
 * and vehicles. It then stores the instance in the shared caches dictionary under 22001 and
 * bubbles one event for the whole object. update applies incremental entries after that:
 * FieldIndex picks the member, Curs gives the dictionary keys down to the nested object, and Way
 * picks Add, Remove or a full Update for collections. Each applied entry bubbles a pooled event to
 * the handler registered for its field index.
 */
#pragma warning disable 1591, 0612, 612, 618
using System.Collections.Generic;
using Chiji.Network;
using Chiji.utils.common;
using Google.Protobuf.Collections;
using UnityEngine;
using Io.Dranonix.CommonProtocol.Pb;
using Chiji.resources;
using Chiji;

namespace Chiji.cache.proxy_model 
{
	public class FightScenePM : ProxyCache 
	{
		/// <summary>
		/// Hides the base class's cacheId with new, so inside this class FightScenePM.cacheId is
		/// 22001 whatever the base holds. It is the key this instance is stored under in caches and
		/// the eventType of the whole-object event that blood raises. Every per-field index handled
		/// below is 22002 or higher, so none of them equals it.
		/// </summary>
		private new const int cacheId = 22001;
		/// <summary>
		/// Scalar fields like this one are plain overwrites. blood and update both assign the
		/// incoming value, and update also boxes it into the event's Value and updateObj.
		/// </summary>
		public int sceneUId;
		public int currentFrame;
		public int currentServerTime;
		/// <summary>
		/// Assigned by reference to the VInts list of the incoming entry, not copied element by
		/// element. After blood or update it is the same RepeatedField instance held by that
		/// protocol message. The empty list created here is only what readers see before the first
		/// assignment.
		/// </summary>
		public RepeatedField<int> aoi = new RepeatedField<int>();
		/// <summary>
		/// Keyed by each player's uid as read from its nested data. In update, every player
		/// sub-field from 22007 to 22053 finds its player through Curs[0], so Curs[0] must be one
		/// of these keys or the write is skipped.
		/// </summary>
		public Dictionary<int, RemoteFightPlayerPM> remotePlayers = new Dictionary<int, RemoteFightPlayerPM>();
		/// <summary>
		/// Replaced by a freshly parsed message on every 22054 entry and never merged. Code that
		/// kept a reference to an earlier result still sees the earlier values.
		/// </summary>
		public Io.Dranonix.ChijiProtocol.Pb.FightResultDTO result = new Io.Dranonix.ChijiProtocol.Pb.FightResultDTO();
		/// <summary>
		/// Keyed by item uid. The item sub-fields 22056 to 22060 in update find their item through
		/// Curs[0].
		/// </summary>
		public Dictionary<int, SpawnItemPM> spawnItems = new Dictionary<int, SpawnItemPM>();
		/// <summary>
		/// Like every message-typed field here, it starts as an empty message. It is replaced
		/// wholesale by the parsed payload of its field index, so readers never see a half-applied
		/// mix of old and new fields.
		/// </summary>
		public Io.Dranonix.ChijiProtocol.Pb.SafeZoneDTO safeZone = new Io.Dranonix.ChijiProtocol.Pb.SafeZoneDTO();
		public bool safeZoneShrinkStart;
		public Io.Dranonix.ChijiProtocol.Pb.SafeZoneStepDTO safeZoneStep = new Io.Dranonix.ChijiProtocol.Pb.SafeZoneStepDTO();
		public Io.Dranonix.ChijiProtocol.Pb.SafeZoneSyncDTO safeZoneSync = new Io.Dranonix.ChijiProtocol.Pb.SafeZoneSyncDTO();
		/// <summary>
		/// Maps one int to another. blood reads each pair from the two-element VInts of a 22065
		/// entry (VInts[0] is the key, VInts[1] the value). update takes the key from the last Curs
		/// element and the value from VInt, and inserts or overwrites it.
		/// </summary>
		public Dictionary<int, int> doors = new Dictionary<int, int>();
		/// <summary>
		/// These byte arrays hold the raw payload of their VBytes entry through ToByteArray, which
		/// returns a new array, so writing into one leaves the protobuf message unchanged. This
		/// class only stores and forwards the bytes and never interprets them. Each stays null
		/// until the first entry for its field arrives.
		/// </summary>
		public byte[] playerSpawnPoint;
		public byte[] planeStartPos;
		public byte[] planeEndPos;
		public byte[] planeCurrentPos;
		public byte[] forceParachutePos;
		public byte[] recommendParachutePos;
		public Io.Dranonix.ChijiProtocol.Pb.KillReportDTO killReport = new Io.Dranonix.ChijiProtocol.Pb.KillReportDTO();
		public int sceneStatus;
		public int loadingEndPlayerCount;
		public Io.Dranonix.ChijiProtocol.Pb.HitDTO hit = new Io.Dranonix.ChijiProtocol.Pb.HitDTO();
		public bool allowParachute;
		public Io.Dranonix.ChijiProtocol.Pb.BombZoneDTO bombZoneStep = new Io.Dranonix.ChijiProtocol.Pb.BombZoneDTO();
		public Io.Dranonix.ChijiProtocol.Pb.BombDamageEventDTO bombDamageEvent = new Io.Dranonix.ChijiProtocol.Pb.BombDamageEventDTO();
		/// <summary>
		/// Keyed by parcel uid. Each parcel's items dictionary is in turn keyed by item uid, so
		/// parcel item sub-fields in update need both keys in Curs.
		/// </summary>
		public Dictionary<int, SpawnParcelPM> spawnParcels = new Dictionary<int, SpawnParcelPM>();
		public Io.Dranonix.ChijiProtocol.Pb.AirDropEventDTO airDropEvent = new Io.Dranonix.ChijiProtocol.Pb.AirDropEventDTO();
		public Io.Dranonix.ChijiProtocol.Pb.PlayerMarkDTO mark = new Io.Dranonix.ChijiProtocol.Pb.PlayerMarkDTO();
		/// <summary>
		/// Keyed by grenade uid. The sub-fields 22090 to 22095 locate a grenade by Curs[0].
		/// </summary>
		public Dictionary<int, GrenadePM> throwGrenades = new Dictionary<int, GrenadePM>();
		/// <summary>
		/// Keyed by uid, like throwGrenades. Its sub-fields 22097 to 22099 locate an entry by
		/// Curs[0].
		/// </summary>
		public Dictionary<int, GrenadeExplosionPM> grenadesExplosionPoints = new Dictionary<int, GrenadeExplosionPM>();
		public int fightMode;
		public int remainPlayer;
		public Io.Dranonix.ChijiProtocol.Pb.BattleConfDTO battleConf = new Io.Dranonix.ChijiProtocol.Pb.BattleConfDTO();
		/// <summary>
		/// Starts as an empty string rather than null, so readers can use it before the first 22103
		/// entry arrives without a null check.
		/// </summary>
		public string sceneUUId = string.Empty;
		public int totalRank;
		public bool isHostPlayerSpawned;
		public Io.Dranonix.ChijiProtocol.Pb.FightAmendResultDTO resultAmend = new Io.Dranonix.ChijiProtocol.Pb.FightAmendResultDTO();
		/// <summary>
		/// Keyed by vehicle uid. Inside each vehicle, passengers is keyed by seat uid and
		/// weaponSlot by slotIndex, and those are the keys Curs[1] must carry for the seat and
		/// vehicle-weapon sub-fields.
		/// </summary>
		public Dictionary<int, FightVehiclePM> vehicles = new Dictionary<int, FightVehiclePM>();
		public int magicPos;
		public bool voiceChatToggle;
		public Io.Dranonix.ChijiProtocol.Pb.SpawnBulletsDTO spawnBullets = new Io.Dranonix.ChijiProtocol.Pb.SpawnBulletsDTO();
		public int fightCountdown;
		public Io.Dranonix.ChijiProtocol.Pb.SafeZoneDTO interceptSafeZone = new Io.Dranonix.ChijiProtocol.Pb.SafeZoneDTO();
		public Io.Dranonix.ChijiProtocol.Pb.TitanFightResultDTO titanResult = new Io.Dranonix.ChijiProtocol.Pb.TitanFightResultDTO();
		public Io.Dranonix.ChijiProtocol.Pb.SceneItemAutoPickDTO sceneItemAutoPickTrigger = new Io.Dranonix.ChijiProtocol.Pb.SceneItemAutoPickDTO();
		public int winTeam;
		
		/// <summary>
		/// The same dictionary object as the handler's, not a copy. It is indexed by field index,
		/// or by 22001 for the whole object. The indexer throws KeyNotFoundException when an index
		/// has no entry, so every index this class raises needs a registered listener entry.
		/// </summary>
		Dictionary<int, ProxyModelUpdateListener> eventHandlers; 
        /// <summary>
        /// Shared with the handler. blood writes this instance into it under 22001, which is how
        /// other code finds the current scene model.
        /// </summary>
        Dictionary<int, ProxyCache> caches;
        ProxyModelHandler handler;
		
		/// <summary>
		/// Takes references to the handler's dictionaries instead of copying them. Entries the
		/// handler adds later are therefore visible here, and the caches entry written by blood is
		/// visible to the handler. Constructing the object does not register it anywhere; that only
		/// happens when blood finishes.
		/// </summary>
		public FightScenePM(ProxyModelHandler pmHandler)
		{
			eventHandlers = pmHandler.eventHandlers;
			caches = pmHandler.caches;
			handler = pmHandler;
		}
		
		/// <summary>
		/// Applies a full snapshot in one pass, in entry order. Each collection entry (22006,
		/// 22055, 22079, 22089, 22096, 22107) carries one element and is inserted with
		/// Dictionary.Add, which throws ArgumentException when the uid is already present. So blood
		/// expects empty collections and unique uids. Scalar and message fields are overwritten, so
		/// when an index repeats, its last value wins. Indexes not listed fall through the switch
		/// and are ignored.
		/// </summary>
		public void blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
					case 22002:
						this.sceneUId = pms.Value.VInt;
						break;
					case 22003:
						this.currentFrame = pms.Value.VInt;
						break;
					case 22004:
						this.currentServerTime = pms.Value.VInt;
						break;
					case 22005:
						// Keeps the entry's own RepeatedField, so later changes to that message's
						// list would show through aoi.
						this.aoi = pms.Value.VInts;
						break;
					case 22006:
						// The key is only known once remotePlayers_blood has read every nested
						// entry, so it comes from the built object. If the nested data has no
						// 22007 entry, the player is stored under whatever default uid the new
						// object has.
						RemoteFightPlayerPM remotePlayersItem = remotePlayers_blood(pms.Value.Data);
						remotePlayers.Add(remotePlayersItem.uid, remotePlayersItem);
						break;
					case 22054:
						// ParseFrom builds a new message from the bytes and throws
						// InvalidProtocolBufferException on malformed input. Nothing here catches
						// it, so one bad entry stops the rest of the snapshot, the cache
						// registration and the whole-object event below.
						this.result = Io.Dranonix.ChijiProtocol.Pb.FightResultDTO.Parser.ParseFrom(pms.Value.VBytes);
						break;
					case 22055:
						SpawnItemPM spawnItemsItem = spawnItems_blood(pms.Value.Data);
						spawnItems.Add(spawnItemsItem.uid, spawnItemsItem);
						break;
					case 22061:
						this.safeZone = Io.Dranonix.ChijiProtocol.Pb.SafeZoneDTO.Parser.ParseFrom(pms.Value.VBytes);
						break;
					case 22062:
						this.safeZoneShrinkStart = pms.Value.VBool;
						break;
					case 22063:
						this.safeZoneStep = Io.Dranonix.ChijiProtocol.Pb.SafeZoneStepDTO.Parser.ParseFrom(pms.Value.VBytes);
						break;
					case 22064:
						this.safeZoneSync = Io.Dranonix.ChijiProtocol.Pb.SafeZoneSyncDTO.Parser.ParseFrom(pms.Value.VBytes);
						break;
					case 22065:
						// Key and value travel together in one two-element int list. A list
						// shorter than two makes the RepeatedField indexer throw, and a key
						// already in doors makes Dictionary.Add throw.
						this.doors.Add(pms.Value.VInts[0], pms.Value.VInts[1]);
						break;
					case 22066:
						// ToByteArray gives an independent copy of the payload, so the stored
						// array and the message do not share memory.
						this.playerSpawnPoint = pms.Value.VBytes.ToByteArray();
						break;
					case 22067:
						this.planeStartPos = pms.Value.VBytes.ToByteArray();
						break;
					case 22068:
						this.planeEndPos = pms.Value.VBytes.ToByteArray();
						break;
					case 22069:
						this.planeCurrentPos = pms.Value.VBytes.ToByteArray();
						break;
					case 22070:
						this.forceParachutePos = pms.Value.VBytes.ToByteArray();
						break;
					case 22071:
						this.recommendParachutePos = pms.Value.VBytes.ToByteArray();
						break;
					case 22072:
						this.killReport = Io.Dranonix.ChijiProtocol.Pb.KillReportDTO.Parser.ParseFrom(pms.Value.VBytes);
						break;
					case 22073:
						this.sceneStatus = pms.Value.VInt;
						break;
					case 22074:
						this.loadingEndPlayerCount = pms.Value.VInt;
						break;
					case 22075:
						this.hit = Io.Dranonix.ChijiProtocol.Pb.HitDTO.Parser.ParseFrom(pms.Value.VBytes);
						break;
					case 22076:
						this.allowParachute = pms.Value.VBool;
						break;
					case 22077:
						this.bombZoneStep = Io.Dranonix.ChijiProtocol.Pb.BombZoneDTO.Parser.ParseFrom(pms.Value.VBytes);
						break;
					case 22078:
						this.bombDamageEvent = Io.Dranonix.ChijiProtocol.Pb.BombDamageEventDTO.Parser.ParseFrom(pms.Value.VBytes);
						break;
					case 22079:
						SpawnParcelPM spawnParcelsItem = spawnParcels_blood(pms.Value.Data);
						// Like the other collection cases, the element is keyed by the uid found
						// in its own nested data, not by a separate key in the entry.
						spawnParcels.Add(spawnParcelsItem.uid, spawnParcelsItem);
						break;
					case 22087:
						this.airDropEvent = Io.Dranonix.ChijiProtocol.Pb.AirDropEventDTO.Parser.ParseFrom(pms.Value.VBytes);
						break;
					case 22088:
						this.mark = Io.Dranonix.ChijiProtocol.Pb.PlayerMarkDTO.Parser.ParseFrom(pms.Value.VBytes);
						break;
					case 22089:
						GrenadePM throwGrenadesItem = throwGrenades_blood(pms.Value.Data);
						throwGrenades.Add(throwGrenadesItem.uid, throwGrenadesItem);
						break;
					case 22096:
						GrenadeExplosionPM grenadesExplosionPointsItem = grenadesExplosionPoints_blood(pms.Value.Data);
						grenadesExplosionPoints.Add(grenadesExplosionPointsItem.uid, grenadesExplosionPointsItem);
						break;
					case 22100:
						this.fightMode = pms.Value.VInt;
						break;
					case 22101:
						this.remainPlayer = pms.Value.VInt;
						break;
					case 22102:
						this.battleConf = Io.Dranonix.ChijiProtocol.Pb.BattleConfDTO.Parser.ParseFrom(pms.Value.VBytes);
						break;
					case 22103:
						this.sceneUUId = pms.Value.VString;
						break;
					case 22104:
						this.totalRank = pms.Value.VInt;
						break;
					case 22105:
						this.isHostPlayerSpawned = pms.Value.VBool;
						break;
					case 22106:
						this.resultAmend = Io.Dranonix.ChijiProtocol.Pb.FightAmendResultDTO.Parser.ParseFrom(pms.Value.VBytes);
						break;
					case 22107:
						FightVehiclePM vehiclesItem = vehicles_blood(pms.Value.Data);
						// Vehicles are parsed with their passengers and weapon slots in one call,
						// so the stored vehicle is complete before it enters the dictionary.
						vehicles.Add(vehiclesItem.uid, vehiclesItem);
						break;
					case 22129:
						this.magicPos = pms.Value.VInt;
						break;
					case 22130:
						this.voiceChatToggle = pms.Value.VBool;
						break;
					case 22131:
						this.spawnBullets = Io.Dranonix.ChijiProtocol.Pb.SpawnBulletsDTO.Parser.ParseFrom(pms.Value.VBytes);
						break;
					case 22132:
						this.fightCountdown = pms.Value.VInt;
						break;
					case 22133:
						this.interceptSafeZone = Io.Dranonix.ChijiProtocol.Pb.SafeZoneDTO.Parser.ParseFrom(pms.Value.VBytes);
						break;
					case 22134:
						this.titanResult = Io.Dranonix.ChijiProtocol.Pb.TitanFightResultDTO.Parser.ParseFrom(pms.Value.VBytes);
						break;
					case 22135:
						this.sceneItemAutoPickTrigger = Io.Dranonix.ChijiProtocol.Pb.SceneItemAutoPickDTO.Parser.ParseFrom(pms.Value.VBytes);
						break;
					case 22136:
						this.winTeam = pms.Value.VInt;
						break;
				}
			}
			
			// Removing and then adding does the same as assigning through the indexer. Any
			// instance cached under 22001 is replaced by this one, so lookups in caches return the
			// scene that was blooded most recently.
			if(caches.ContainsKey(FightScenePM.cacheId))
			{
				caches.Remove(FightScenePM.cacheId);
			}
			caches.Add(FightScenePM.cacheId, this);

			// The whole-object event carries this instance as updateObj and 22001 as eventType.
			// Unlike the events in update, it sets no Value, updateWay or curs, so listeners for
			// 22001 receive only the object. Release is called right after Bubble returns, so
			// listeners should take what they need during the call rather than keep the event.
			ProxyModelUpdateEvent evt = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
            evt.updateObj = this;
            evt.eventType = FightScenePM.cacheId;
            eventHandlers[evt.eventType].Bubble(evt);
		    evt.Release();
		}
		
		/// <summary>
		/// Builds a new player from its nested entries. Unknown indexes are ignored, and fields
		/// missing from the data keep the object's defaults. It calls three further parsers, one
		/// each for equipment slots, weapon slots and the spawned titan, and each reads only its
		/// own index range.
		/// </summary>
		private RemoteFightPlayerPM remotePlayers_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			RemoteFightPlayerPM result = new RemoteFightPlayerPM();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
					// Indexes 22012 and 22013 belong to equipment slot entries. They are matched
					// here and ignored; remotePlayers_equipmentSlot_blood reads them from the
					// nested data of each 22011 entry.
					case 22012:
						break;
					case 22013:
						break;
					case 22007:
						result.uid = pms.Value.VInt;
						break;
					case 22008:
						result.rid = pms.Value.VInt;
						break;
					case 22009:
						result.playerMotionState = pms.Value.VInt;
						break;
					case 22010:
						result.playerState = pms.Value.VInt;
						break;
					case 22011:
						EquipmentPM equipmentSlotItem = remotePlayers_equipmentSlot_blood(pms.Value.Data);
						// Equipment slots are keyed by slotType, so two slots with the same
						// slotType make Dictionary.Add throw.
						result.equipmentSlot.Add(equipmentSlotItem.slotType, equipmentSlotItem);
						break;
					case 22014:
						result.activeWeaponSlot = pms.Value.VInt;
						break;
					case 22015:
						WeaponPM weaponSlotItem = remotePlayers_weaponSlot_blood(pms.Value.Data);
						// Weapon slots are keyed by slotType as well, and each weapon arrives
						// already carrying its accessory slots.
						result.weaponSlot.Add(weaponSlotItem.slotType, weaponSlotItem);
						break;
					case 22023:
						result.nickname = pms.Value.VString;
						break;
					case 22024:
						result.hp = pms.Value.VInt;
						break;
					case 22025:
						result.nation = pms.Value.VInt;
						break;
					case 22026:
						result.hatRId = pms.Value.VInt;
						break;
					case 22027:
						result.backpackRId = pms.Value.VInt;
						break;
					case 22028:
						result.parachuteRId = pms.Value.VInt;
						break;
					case 22029:
						result.parachuteBaseRId = pms.Value.VInt;
						break;
					case 22030:
						result.killCount = pms.Value.VInt;
						break;
					case 22031:
						result.vehicleState = pms.Value.VInt;
						break;
					case 22032:
						result.vehicleUId = pms.Value.VInt;
						break;
					case 22033:
						result.gameStatus = pms.Value.VInt;
						break;
					case 22034:
						result.clientAction = pms.Value.VInt;
						break;
					case 22035:
						result.carriedSkillRId = pms.Value.VInt;
						break;
					case 22036:
						// A buff arrives as a key/value pair in VInts. The value is narrowed to
						// byte, which in the default unchecked context keeps only the low eight
						// bits: 300 becomes 44 and -1 becomes 255. A repeated key throws from
						// Dictionary.Add.
						result.attachedBuffEffects.Add(pms.Value.VInts[0], (byte)pms.Value.VInts[1]);
						break;
					case 22037:
						result.castSkill_RemainTime = pms.Value.VInt;
						break;
					case 22038:
						// The only float field of a player; update forwards it through Value as a
						// boxed float.
						result.footstep_VolumeModifier = pms.Value.VFloat;
						break;
					case 22039:
						result.pos = pms.Value.VBytes.ToByteArray();
						break;
					case 22040:
						result.quat = pms.Value.VInt;
						break;
					case 22041:
						result.titanEnergy = pms.Value.VInt;
						break;
					case 22042:
						result.score = pms.Value.VInt;
						break;
					case 22043:
						// A whole new TitanPM is assigned, so a second 22043 entry in the same
						// snapshot replaces the first titan instead of merging with it.
						result.spawnTitan = remotePlayers_spawnTitan_blood(pms.Value.Data);
						break;
					case 22052:
						result.killTitanCount = pms.Value.VInt;
						break;
					case 22053:
						result.myTeamIndex = pms.Value.VInt;
						break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Reads slotType (22012) and rid (22013). The caller keys the result by slotType, so a
		/// slot whose data lacks 22012 is stored under the object's default slotType.
		/// </summary>
		private EquipmentPM remotePlayers_equipmentSlot_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			EquipmentPM result = new EquipmentPM();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
					case 22012:
						result.slotType = pms.Value.VInt;
						break;
					case 22013:
						result.rid = pms.Value.VInt;
						break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Reads one weapon and its accessory slots. The accessories are keyed by their own
		/// slotType, separate from the weapon's slotType that the caller uses as the weapon key.
		/// </summary>
		private WeaponPM remotePlayers_weaponSlot_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			WeaponPM result = new WeaponPM();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
					case 22016:
						result.slotType = pms.Value.VInt;
						break;
					case 22017:
						result.uid = pms.Value.VInt;
						break;
					case 22018:
						result.rid = pms.Value.VInt;
						break;
					case 22019:
						result.rest_ammo = pms.Value.VInt;
						break;
					case 22020:
						WeaponAccessoriesPM slotsItem = remotePlayers_weaponSlot_slots_blood(pms.Value.Data);
						// A duplicate accessory slotType within one weapon throws from
						// Dictionary.Add.
						result.slots.Add(slotsItem.slotType, slotsItem);
						break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Leaf parser for one accessory: it reads only slotType (22021) and rid (22022), and other
		/// indexes are ignored.
		/// </summary>
		private WeaponAccessoriesPM remotePlayers_weaponSlot_slots_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			WeaponAccessoriesPM result = new WeaponAccessoriesPM();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
					case 22021:
						result.slotType = pms.Value.VInt;
						break;
					case 22022:
						result.rid = pms.Value.VInt;
						break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Builds the single titan a player holds. Field indexes 22044 to 22051 are read only here
		/// and in the matching cases of update.
		/// </summary>
		private TitanPM remotePlayers_spawnTitan_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			TitanPM result = new TitanPM();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
					case 22044:
						result.uid = pms.Value.VInt;
						break;
					case 22045:
						result.rid = pms.Value.VInt;
						break;
					case 22046:
						result.hp = pms.Value.VInt;
						break;
					case 22047:
						result.shield = pms.Value.VInt;
						break;
					case 22048:
						// Shares the entry's RepeatedField instead of copying it, the same as aoi.
						result.weaponModules = pms.Value.VInts;
						break;
					case 22049:
						result.pos = pms.Value.VBytes.ToByteArray();
						break;
					case 22050:
						result.quat = pms.Value.VInt;
						break;
					case 22051:
						result.isActive = pms.Value.VBool;
						break;
				}
			}
			return result;
		}
		
		private Io.Dranonix.ChijiProtocol.Pb.FightResultDTO result_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			Io.Dranonix.ChijiProtocol.Pb.FightResultDTO result = new Io.Dranonix.ChijiProtocol.Pb.FightResultDTO();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
				}
			}
			return result;
		}
		
		/// <summary>
		/// Builds one spawned item. Its uid (22056) becomes the key in spawnItems, and bulletUIds
		/// shares the entry's int list.
		/// </summary>
		private SpawnItemPM spawnItems_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			SpawnItemPM result = new SpawnItemPM();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
					case 22056:
						result.uid = pms.Value.VInt;
						break;
					case 22057:
						result.rid = pms.Value.VInt;
						break;
					case 22058:
						result.count = pms.Value.VInt;
						break;
					case 22059:
						result.pos = pms.Value.VBytes.ToByteArray();
						break;
					case 22060:
						result.bulletUIds = pms.Value.VInts;
						break;
				}
			}
			return result;
		}
		
		private Io.Dranonix.ChijiProtocol.Pb.SafeZoneDTO safeZone_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			Io.Dranonix.ChijiProtocol.Pb.SafeZoneDTO result = new Io.Dranonix.ChijiProtocol.Pb.SafeZoneDTO();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
				}
			}
			return result;
		}
		
		private Io.Dranonix.ChijiProtocol.Pb.SafeZoneStepDTO safeZoneStep_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			Io.Dranonix.ChijiProtocol.Pb.SafeZoneStepDTO result = new Io.Dranonix.ChijiProtocol.Pb.SafeZoneStepDTO();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
				}
			}
			return result;
		}
		
		private Io.Dranonix.ChijiProtocol.Pb.SafeZoneSyncDTO safeZoneSync_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			Io.Dranonix.ChijiProtocol.Pb.SafeZoneSyncDTO result = new Io.Dranonix.ChijiProtocol.Pb.SafeZoneSyncDTO();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
				}
			}
			return result;
		}
		
		private Io.Dranonix.ChijiProtocol.Pb.KillReportDTO killReport_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			Io.Dranonix.ChijiProtocol.Pb.KillReportDTO result = new Io.Dranonix.ChijiProtocol.Pb.KillReportDTO();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
				}
			}
			return result;
		}
		
		private Io.Dranonix.ChijiProtocol.Pb.HitDTO hit_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			Io.Dranonix.ChijiProtocol.Pb.HitDTO result = new Io.Dranonix.ChijiProtocol.Pb.HitDTO();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
				}
			}
			return result;
		}
		
		private Io.Dranonix.ChijiProtocol.Pb.BombZoneDTO bombZoneStep_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			Io.Dranonix.ChijiProtocol.Pb.BombZoneDTO result = new Io.Dranonix.ChijiProtocol.Pb.BombZoneDTO();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
				}
			}
			return result;
		}
		
		private Io.Dranonix.ChijiProtocol.Pb.BombDamageEventDTO bombDamageEvent_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			Io.Dranonix.ChijiProtocol.Pb.BombDamageEventDTO result = new Io.Dranonix.ChijiProtocol.Pb.BombDamageEventDTO();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
				}
			}
			return result;
		}
		
		/// <summary>
		/// Builds one parcel and its items. Items are keyed by their own uid (22083), so two items
		/// in one parcel with the same uid make Dictionary.Add throw.
		/// </summary>
		private SpawnParcelPM spawnParcels_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			SpawnParcelPM result = new SpawnParcelPM();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
					case 22080:
						result.uid = pms.Value.VInt;
						break;
					case 22081:
						result.rid = pms.Value.VInt;
						break;
					case 22082:
						ParcelItemPM itemsItem = spawnParcels_items_blood(pms.Value.Data);
						result.items.Add(itemsItem.uid, itemsItem);
						break;
					case 22086:
						result.pos = pms.Value.VBytes.ToByteArray();
						break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Leaf parser for a parcel item: uid, rid and count, with other indexes ignored.
		/// </summary>
		private ParcelItemPM spawnParcels_items_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			ParcelItemPM result = new ParcelItemPM();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
					case 22083:
						result.uid = pms.Value.VInt;
						break;
					case 22084:
						result.rid = pms.Value.VInt;
						break;
					case 22085:
						result.count = pms.Value.VInt;
						break;
				}
			}
			return result;
		}
		
		private Io.Dranonix.ChijiProtocol.Pb.AirDropEventDTO airDropEvent_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			Io.Dranonix.ChijiProtocol.Pb.AirDropEventDTO result = new Io.Dranonix.ChijiProtocol.Pb.AirDropEventDTO();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
				}
			}
			return result;
		}
		
		private Io.Dranonix.ChijiProtocol.Pb.PlayerMarkDTO mark_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			Io.Dranonix.ChijiProtocol.Pb.PlayerMarkDTO result = new Io.Dranonix.ChijiProtocol.Pb.PlayerMarkDTO();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
				}
			}
			return result;
		}
		
		/// <summary>
		/// Builds one thrown grenade. pos and dir are both raw byte copies of their payloads.
		/// </summary>
		private GrenadePM throwGrenades_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			GrenadePM result = new GrenadePM();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
					case 22090:
						result.uid = pms.Value.VInt;
						break;
					case 22091:
						result.rid = pms.Value.VInt;
						break;
					case 22092:
						result.seq = pms.Value.VInt;
						break;
					case 22093:
						result.ownerUid = pms.Value.VInt;
						break;
					case 22094:
						result.pos = pms.Value.VBytes.ToByteArray();
						break;
					case 22095:
						result.dir = pms.Value.VBytes.ToByteArray();
						break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Builds one explosion point from uid, rid and raw pos bytes.
		/// </summary>
		private GrenadeExplosionPM grenadesExplosionPoints_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			GrenadeExplosionPM result = new GrenadeExplosionPM();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
					case 22097:
						result.uid = pms.Value.VInt;
						break;
					case 22098:
						result.rid = pms.Value.VInt;
						break;
					case 22099:
						result.pos = pms.Value.VBytes.ToByteArray();
						break;
				}
			}
			return result;
		}
		
		private Io.Dranonix.ChijiProtocol.Pb.BattleConfDTO battleConf_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			Io.Dranonix.ChijiProtocol.Pb.BattleConfDTO result = new Io.Dranonix.ChijiProtocol.Pb.BattleConfDTO();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
				}
			}
			return result;
		}
		
		private Io.Dranonix.ChijiProtocol.Pb.FightAmendResultDTO resultAmend_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			Io.Dranonix.ChijiProtocol.Pb.FightAmendResultDTO result = new Io.Dranonix.ChijiProtocol.Pb.FightAmendResultDTO();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
				}
			}
			return result;
		}
		
		/// <summary>
		/// Builds one vehicle with its passengers and weapon slots. Passengers are keyed by seat
		/// uid, while vehicle weapons are keyed by slotIndex rather than a uid or slotType.
		/// </summary>
		private FightVehiclePM vehicles_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			FightVehiclePM result = new FightVehiclePM();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
					case 22108:
						result.uid = pms.Value.VInt;
						break;
					case 22109:
						result.rid = pms.Value.VInt;
						break;
					case 22110:
						result.hp = pms.Value.VInt;
						break;
					case 22111:
						result.vehicleState = pms.Value.VInt;
						break;
					case 22112:
						result.gasAmount = pms.Value.VInt;
						break;
					case 22113:
						result.driverUId = pms.Value.VInt;
						break;
					case 22114:
						FightVehicleSeatPM passengersItem = vehicles_passengers_blood(pms.Value.Data);
						result.passengers.Add(passengersItem.uid, passengersItem);
						break;
					case 22118:
						result.pos = pms.Value.VBytes.ToByteArray();
						break;
					case 22119:
						result.dir = pms.Value.VInt;
						break;
					case 22120:
						result.recentOwnerUId = pms.Value.VInt;
						break;
					case 22121:
						result.shield = pms.Value.VInt;
						break;
					case 22122:
						FightVehicleWeaponPM weaponSlotItem = vehicles_weaponSlot_blood(pms.Value.Data);
						// slotIndex is the key, so update's vehicle weapon sub-fields expect a
						// slotIndex in Curs[1].
						result.weaponSlot.Add(weaponSlotItem.slotIndex, weaponSlotItem);
						break;
					case 22128:
						result.activeWeapon = pms.Value.VInt;
						break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Leaf parser for a vehicle seat: uid, seatState and ownerUId.
		/// </summary>
		private FightVehicleSeatPM vehicles_passengers_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			FightVehicleSeatPM result = new FightVehicleSeatPM();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
					case 22115:
						result.uid = pms.Value.VInt;
						break;
					case 22116:
						result.seatState = pms.Value.VInt;
						break;
					case 22117:
						result.ownerUId = pms.Value.VInt;
						break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Leaf parser for a vehicle weapon. slotIndex (22123) must be present for the caller to
		/// key it as intended.
		/// </summary>
		private FightVehicleWeaponPM vehicles_weaponSlot_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			FightVehicleWeaponPM result = new FightVehicleWeaponPM();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
					case 22123:
						result.slotIndex = pms.Value.VInt;
						break;
					case 22124:
						result.rid = pms.Value.VInt;
						break;
					case 22125:
						result.uid = pms.Value.VInt;
						break;
					case 22126:
						result.curAmmo = pms.Value.VInt;
						break;
					case 22127:
						result.shootNotify = pms.Value.VInt;
						break;
				}
			}
			return result;
		}
		
		private Io.Dranonix.ChijiProtocol.Pb.SpawnBulletsDTO spawnBullets_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			Io.Dranonix.ChijiProtocol.Pb.SpawnBulletsDTO result = new Io.Dranonix.ChijiProtocol.Pb.SpawnBulletsDTO();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
				}
			}
			return result;
		}
		
		private Io.Dranonix.ChijiProtocol.Pb.SafeZoneDTO interceptSafeZone_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			Io.Dranonix.ChijiProtocol.Pb.SafeZoneDTO result = new Io.Dranonix.ChijiProtocol.Pb.SafeZoneDTO();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
				}
			}
			return result;
		}
		
		private Io.Dranonix.ChijiProtocol.Pb.TitanFightResultDTO titanResult_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			Io.Dranonix.ChijiProtocol.Pb.TitanFightResultDTO result = new Io.Dranonix.ChijiProtocol.Pb.TitanFightResultDTO();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
				}
			}
			return result;
		}
		
		private Io.Dranonix.ChijiProtocol.Pb.SceneItemAutoPickDTO sceneItemAutoPickTrigger_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
		{
			Io.Dranonix.ChijiProtocol.Pb.SceneItemAutoPickDTO result = new Io.Dranonix.ChijiProtocol.Pb.SceneItemAutoPickDTO();
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
				}
			}
			return result;
		}
		/// <summary>
		/// Applies incremental entries one at a time and bubbles one event per entry before reading
		/// the next. A listener therefore sees earlier entries of the batch applied and later ones
		/// not yet. Each event carries the field index as eventType plus the entry's Way and Curs,
		/// and scalar fields also put the new value in Value. For nested fields, Curs is the key
		/// path: Curs[0] picks the top-level element, and Curs[1] and Curs[2] go deeper. Unknown
		/// indexes are ignored and raise no event.
		/// </summary>
		public void update(RepeatedField<PMUpdatePackDTO.Types.PMUpdateDTO> data)
		{
			for(int i = 0, count = data.Count; i < count; i++)
			{
				var pms = data[i];
				switch(pms.FieldIndex)
				{
					case 22002:
						// Top-level scalar pattern: assign the field, then fill the event.
						// updateObj receives a boxed copy of the int, so a listener that changes
						// it does not touch sceneUId.
						ProxyModelUpdateEvent evt = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.sceneUId = pms.Value.VInt;
						evt.Value = pms.Value.VInt;
						evt.eventType = pms.FieldIndex;
						evt.updateWay = pms.Way;
						evt.curs = pms.Curs;
						evt.updateObj = this.sceneUId;
						eventHandlers[evt.eventType].Bubble(evt);
					    evt.Release();
						break;
					case 22003:
						ProxyModelUpdateEvent evt2 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.currentFrame = pms.Value.VInt;
						evt2.Value = pms.Value.VInt;
						evt2.eventType = pms.FieldIndex;
						evt2.updateWay = pms.Way;
						evt2.curs = pms.Curs;
						evt2.updateObj = this.currentFrame;
						eventHandlers[evt2.eventType].Bubble(evt2);
					    evt2.Release();
						break;
					case 22004:
						ProxyModelUpdateEvent evt3 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.currentServerTime = pms.Value.VInt;
						evt3.Value = pms.Value.VInt;
						evt3.eventType = pms.FieldIndex;
						evt3.updateWay = pms.Way;
						evt3.curs = pms.Curs;
						evt3.updateObj = this.currentServerTime;
						eventHandlers[evt3.eventType].Bubble(evt3);
					    evt3.Release();
						break;
					case 22005:
						ProxyModelUpdateEvent evt4 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// List and message fields get no Value; listeners read the new content
						// from updateObj, which is the stored reference itself.
						this.aoi = pms.Value.VInts;
						evt4.eventType = pms.FieldIndex;
						evt4.updateWay = pms.Way;
						evt4.curs = pms.Curs;
						evt4.updateObj = this.aoi;
						eventHandlers[evt4.eventType].Bubble(evt4);
					    evt4.Release();
						break;
					case 22006:
						ProxyModelUpdateEvent evt5 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Collections use a three-way pattern on Way. Add parses one element and
						// replaces any element with the same uid. Remove deletes the key held in
						// the last Curs element. Update clears the dictionary and rebuilds it from
						// every entry in Data2. Any other Way changes nothing but still bubbles
						// the event. updateObj is the whole dictionary, so listeners use Way and
						// Curs to find what changed.
						if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add)
						{
							RemoteFightPlayerPM remotePlayersItem5 = remotePlayers_blood(pms.Value.Data);
							// Remove-then-Add replaces the stored instance rather than updating it
							// in place. References to the old RemoteFightPlayerPM held elsewhere
							// keep the old state.
							if(this.remotePlayers.ContainsKey((int)remotePlayersItem5.uid))
							{
								this.remotePlayers.Remove(remotePlayersItem5.uid);
							}
							this.remotePlayers.Add(remotePlayersItem5.uid, remotePlayersItem5);
						}
						else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove)
						{
							// Dictionary.Remove returns false and changes nothing when the key is
							// absent, so removing an unknown player is silent. An empty Curs,
							// however, makes the index -1 and the RepeatedField indexer throws.
							this.remotePlayers.Remove(pms.Curs[pms.Curs.Count - 1]);
						}
						else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update)
						{
							// Clear runs before any parsing. If a Data2 element fails to parse or
							// two elements share a uid (Dictionary.Add throws), the dictionary is
							// left holding only the elements added before the failure.
							this.remotePlayers.Clear();
							for(int j5 = 0; j5 < pms.Value.Data2.Count; j5++)
							{
								RemoteFightPlayerPM remotePlayersItem5 = remotePlayers_blood(pms.Value.Data2[j5].Data);
								this.remotePlayers.Add(remotePlayersItem5.uid, remotePlayersItem5);
							}
						}
						evt5.eventType = pms.FieldIndex;
						evt5.updateWay = pms.Way;
						evt5.curs = pms.Curs;
						evt5.updateObj = this.remotePlayers;
						eventHandlers[evt5.eventType].Bubble(evt5);
					    evt5.Release();
						break;
					case 22007:
						ProxyModelUpdateEvent evt6 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Player sub-fields find the player by Curs[0]. If that key is absent the
						// write is skipped, but the event still bubbles with Value set and with no
						// updateObj assigned by this case. For example, Curs [7] with VInt 3 sets
						// remotePlayers[7].uid to 3 while the dictionary key stays 7.
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].uid = pms.Value.VInt;
						}
						evt6.Value = pms.Value.VInt;
						evt6.eventType = pms.FieldIndex;
						evt6.updateWay = pms.Way;
						evt6.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt6.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt6.eventType].Bubble(evt6);
					    evt6.Release();
						break;
					case 22008:
						ProxyModelUpdateEvent evt7 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].rid = pms.Value.VInt;
						}
						evt7.Value = pms.Value.VInt;
						evt7.eventType = pms.FieldIndex;
						evt7.updateWay = pms.Way;
						evt7.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt7.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt7.eventType].Bubble(evt7);
					    evt7.Release();
						break;
					case 22009:
						ProxyModelUpdateEvent evt8 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							// Same pattern as the other player sub-fields: the whole player goes
							// out as updateObj, and the motion state value travels separately in
							// Value.
							this.remotePlayers[pms.Curs[0]].playerMotionState = pms.Value.VInt;
						}
						evt8.Value = pms.Value.VInt;
						evt8.eventType = pms.FieldIndex;
						evt8.updateWay = pms.Way;
						evt8.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt8.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt8.eventType].Bubble(evt8);
					    evt8.Release();
						break;
					case 22010:
						ProxyModelUpdateEvent evt9 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].playerState = pms.Value.VInt;
						}
						evt9.Value = pms.Value.VInt;
						evt9.eventType = pms.FieldIndex;
						evt9.updateWay = pms.Way;
						evt9.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt9.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt9.eventType].Bubble(evt9);
					    evt9.Release();
						break;
					case 22011:
						ProxyModelUpdateEvent evt10 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							// Curs[0] picks the player, and Way applies to that player's
							// equipmentSlot. For Remove the slot key is the last Curs element, so
							// Curs [7, 3] removes slot 3 from player 7. If the player is missing,
							// nothing changes and the event still goes out.
							if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add)
							{
								EquipmentPM equipmentSlotItem10 = remotePlayers_equipmentSlot_blood(pms.Value.Data);
								// On Add, a slot with the same slotType is dropped first, so a
								// resent slot replaces the old one instead of making
								// Dictionary.Add throw.
								if(this.remotePlayers[pms.Curs[0]].equipmentSlot.ContainsKey((int)equipmentSlotItem10.slotType))
								{
									this.remotePlayers[pms.Curs[0]].equipmentSlot.Remove(equipmentSlotItem10.slotType);
								}
								this.remotePlayers[pms.Curs[0]].equipmentSlot.Add(equipmentSlotItem10.slotType, equipmentSlotItem10);
							}
							else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove)
							{
								this.remotePlayers[pms.Curs[0]].equipmentSlot.Remove(pms.Curs[pms.Curs.Count - 1]);
							}
							else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update)
							{
								// A full equipment Update rebuilds only this player's slots; other
								// players and this player's other fields are untouched.
								this.remotePlayers[pms.Curs[0]].equipmentSlot.Clear();
								for(int j10 = 0; j10 < pms.Value.Data2.Count; j10++)
								{
									EquipmentPM equipmentSlotItem10 = remotePlayers_equipmentSlot_blood(pms.Value.Data2[j10].Data);
									this.remotePlayers[pms.Curs[0]].equipmentSlot.Add(equipmentSlotItem10.slotType, equipmentSlotItem10);
								}
							}
						}
						evt10.eventType = pms.FieldIndex;
						evt10.updateWay = pms.Way;
						evt10.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt10.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt10.eventType].Bubble(evt10);
					    evt10.Release();
						break;
					case 22012:
						ProxyModelUpdateEvent evt11 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Equipment slot fields need two keys, Curs[0] for the player and Curs[1]
						// for the slot. The && checks short-circuit, so the slot lookup only runs
						// after the player is found and a missing player cannot throw here.
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]) && this.remotePlayers[pms.Curs[0]].equipmentSlot.ContainsKey((int)pms.Curs[1]))
						{
							// Writing slotType changes the object's field only. The slot stays in
							// equipmentSlot under its old key Curs[1], so the key and the field
							// can differ afterwards.
							this.remotePlayers[pms.Curs[0]].equipmentSlot[pms.Curs[1]].slotType = pms.Value.VInt;
						}
						evt11.Value = pms.Value.VInt;
						evt11.eventType = pms.FieldIndex;
						evt11.updateWay = pms.Way;
						evt11.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]) && this.remotePlayers[pms.Curs[0]].equipmentSlot.ContainsKey((int)pms.Curs[1]))
						{
							evt11.updateObj = this.remotePlayers[pms.Curs[0]].equipmentSlot[pms.Curs[1]];
						}
						eventHandlers[evt11.eventType].Bubble(evt11);
					    evt11.Release();
						break;
					case 22013:
						ProxyModelUpdateEvent evt12 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]) && this.remotePlayers[pms.Curs[0]].equipmentSlot.ContainsKey((int)pms.Curs[1]))
						{
							// Example: Curs [7, 2] with VInt 15 sets
							// remotePlayers[7].equipmentSlot[2].rid to 15, and updateObj is that
							// slot rather than the player.
							this.remotePlayers[pms.Curs[0]].equipmentSlot[pms.Curs[1]].rid = pms.Value.VInt;
						}
						evt12.Value = pms.Value.VInt;
						evt12.eventType = pms.FieldIndex;
						evt12.updateWay = pms.Way;
						evt12.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]) && this.remotePlayers[pms.Curs[0]].equipmentSlot.ContainsKey((int)pms.Curs[1]))
						{
							evt12.updateObj = this.remotePlayers[pms.Curs[0]].equipmentSlot[pms.Curs[1]];
						}
						eventHandlers[evt12.eventType].Bubble(evt12);
					    evt12.Release();
						break;
					case 22014:
						ProxyModelUpdateEvent evt13 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].activeWeaponSlot = pms.Value.VInt;
						}
						evt13.Value = pms.Value.VInt;
						evt13.eventType = pms.FieldIndex;
						evt13.updateWay = pms.Way;
						evt13.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt13.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt13.eventType].Bubble(evt13);
					    evt13.Release();
						break;
					case 22015:
						ProxyModelUpdateEvent evt14 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							// The weapon slot collection uses the same Add, Remove and Update
							// rules as equipment, keyed by the weapon's slotType. updateObj is the
							// player.
							if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add)
							{
								WeaponPM weaponSlotItem14 = remotePlayers_weaponSlot_blood(pms.Value.Data);
								if(this.remotePlayers[pms.Curs[0]].weaponSlot.ContainsKey((int)weaponSlotItem14.slotType))
								{
									this.remotePlayers[pms.Curs[0]].weaponSlot.Remove(weaponSlotItem14.slotType);
								}
								this.remotePlayers[pms.Curs[0]].weaponSlot.Add(weaponSlotItem14.slotType, weaponSlotItem14);
							}
							else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove)
							{
								this.remotePlayers[pms.Curs[0]].weaponSlot.Remove(pms.Curs[pms.Curs.Count - 1]);
							}
							else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update)
							{
								this.remotePlayers[pms.Curs[0]].weaponSlot.Clear();
								for(int j14 = 0; j14 < pms.Value.Data2.Count; j14++)
								{
									WeaponPM weaponSlotItem14 = remotePlayers_weaponSlot_blood(pms.Value.Data2[j14].Data);
									this.remotePlayers[pms.Curs[0]].weaponSlot.Add(weaponSlotItem14.slotType, weaponSlotItem14);
								}
							}
						}
						evt14.eventType = pms.FieldIndex;
						evt14.updateWay = pms.Way;
						evt14.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt14.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt14.eventType].Bubble(evt14);
					    evt14.Release();
						break;
					case 22016:
						ProxyModelUpdateEvent evt15 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Weapon fields address the weapon with Curs[1] under the player in
						// Curs[0]. As with equipment, a slotType write does not rekey the
						// dictionary.
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]) && this.remotePlayers[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]))
						{
							this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]].slotType = pms.Value.VInt;
						}
						evt15.Value = pms.Value.VInt;
						evt15.eventType = pms.FieldIndex;
						evt15.updateWay = pms.Way;
						evt15.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]) && this.remotePlayers[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]))
						{
							evt15.updateObj = this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]];
						}
						eventHandlers[evt15.eventType].Bubble(evt15);
					    evt15.Release();
						break;
					case 22017:
						ProxyModelUpdateEvent evt16 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]) && this.remotePlayers[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]))
						{
							this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]].uid = pms.Value.VInt;
						}
						evt16.Value = pms.Value.VInt;
						evt16.eventType = pms.FieldIndex;
						evt16.updateWay = pms.Way;
						evt16.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]) && this.remotePlayers[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]))
						{
							evt16.updateObj = this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]];
						}
						eventHandlers[evt16.eventType].Bubble(evt16);
					    evt16.Release();
						break;
					case 22018:
						ProxyModelUpdateEvent evt17 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]) && this.remotePlayers[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]))
						{
							this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]].rid = pms.Value.VInt;
						}
						evt17.Value = pms.Value.VInt;
						evt17.eventType = pms.FieldIndex;
						evt17.updateWay = pms.Way;
						evt17.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]) && this.remotePlayers[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]))
						{
							evt17.updateObj = this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]];
						}
						eventHandlers[evt17.eventType].Bubble(evt17);
					    evt17.Release();
						break;
					case 22019:
						ProxyModelUpdateEvent evt18 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]) && this.remotePlayers[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]))
						{
							// rest_ammo is forwarded as a plain int in Value; this class does no
							// range checking on ammo counts.
							this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]].rest_ammo = pms.Value.VInt;
						}
						evt18.Value = pms.Value.VInt;
						evt18.eventType = pms.FieldIndex;
						evt18.updateWay = pms.Way;
						evt18.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]) && this.remotePlayers[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]))
						{
							evt18.updateObj = this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]];
						}
						eventHandlers[evt18.eventType].Bubble(evt18);
					    evt18.Release();
						break;
					case 22020:
						ProxyModelUpdateEvent evt19 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Accessory collections sit two levels down. Curs[0] is the player and
						// Curs[1] the weapon slot, and for Remove the last Curs element is the
						// accessory key. updateObj here is the weapon, not the player.
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]) && this.remotePlayers[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]))
						{
							if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add)
							{
								WeaponAccessoriesPM slotsItem19 = remotePlayers_weaponSlot_slots_blood(pms.Value.Data);
								if(this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]].slots.ContainsKey((int)slotsItem19.slotType))
								{
									this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]].slots.Remove(slotsItem19.slotType);
								}
								this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]].slots.Add(slotsItem19.slotType, slotsItem19);
							}
							else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove)
							{
								this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]].slots.Remove(pms.Curs[pms.Curs.Count - 1]);
							}
							else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update)
							{
								this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]].slots.Clear();
								for(int j19 = 0; j19 < pms.Value.Data2.Count; j19++)
								{
									WeaponAccessoriesPM slotsItem19 = remotePlayers_weaponSlot_slots_blood(pms.Value.Data2[j19].Data);
									this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]].slots.Add(slotsItem19.slotType, slotsItem19);
								}
							}
						}
						evt19.eventType = pms.FieldIndex;
						evt19.updateWay = pms.Way;
						evt19.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]) && this.remotePlayers[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]))
						{
							evt19.updateObj = this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]];
						}
						eventHandlers[evt19.eventType].Bubble(evt19);
					    evt19.Release();
						break;
					case 22021:
						ProxyModelUpdateEvent evt20 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Accessory fields need three keys. Example: Curs [7, 2, 5] with VInt 9
						// for 22022 sets remotePlayers[7].weaponSlot[2].slots[5].rid to 9. Each
						// lookup runs only after the previous one succeeds.
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]) && this.remotePlayers[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]) && this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]].slots.ContainsKey((int)pms.Curs[2]))
						{
							this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]].slots[pms.Curs[2]].slotType = pms.Value.VInt;
						}
						evt20.Value = pms.Value.VInt;
						evt20.eventType = pms.FieldIndex;
						evt20.updateWay = pms.Way;
						evt20.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]) && this.remotePlayers[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]) && this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]].slots.ContainsKey((int)pms.Curs[2]))
						{
							evt20.updateObj = this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]].slots[pms.Curs[2]];
						}
						eventHandlers[evt20.eventType].Bubble(evt20);
					    evt20.Release();
						break;
					case 22022:
						ProxyModelUpdateEvent evt21 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]) && this.remotePlayers[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]) && this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]].slots.ContainsKey((int)pms.Curs[2]))
						{
							this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]].slots[pms.Curs[2]].rid = pms.Value.VInt;
						}
						evt21.Value = pms.Value.VInt;
						evt21.eventType = pms.FieldIndex;
						evt21.updateWay = pms.Way;
						evt21.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]) && this.remotePlayers[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]) && this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]].slots.ContainsKey((int)pms.Curs[2]))
						{
							evt21.updateObj = this.remotePlayers[pms.Curs[0]].weaponSlot[pms.Curs[1]].slots[pms.Curs[2]];
						}
						eventHandlers[evt21.eventType].Bubble(evt21);
					    evt21.Release();
						break;
					case 22023:
						ProxyModelUpdateEvent evt22 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							// The only string sub-field of a player; Value carries the string
							// itself.
							this.remotePlayers[pms.Curs[0]].nickname = pms.Value.VString;
						}
						evt22.Value = pms.Value.VString;
						evt22.eventType = pms.FieldIndex;
						evt22.updateWay = pms.Way;
						evt22.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt22.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt22.eventType].Bubble(evt22);
					    evt22.Release();
						break;
					case 22024:
						ProxyModelUpdateEvent evt23 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].hp = pms.Value.VInt;
						}
						evt23.Value = pms.Value.VInt;
						evt23.eventType = pms.FieldIndex;
						evt23.updateWay = pms.Way;
						evt23.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt23.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt23.eventType].Bubble(evt23);
					    evt23.Release();
						break;
					case 22025:
						ProxyModelUpdateEvent evt24 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].nation = pms.Value.VInt;
						}
						evt24.Value = pms.Value.VInt;
						evt24.eventType = pms.FieldIndex;
						evt24.updateWay = pms.Way;
						evt24.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt24.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt24.eventType].Bubble(evt24);
					    evt24.Release();
						break;
					case 22026:
						ProxyModelUpdateEvent evt25 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].hatRId = pms.Value.VInt;
						}
						evt25.Value = pms.Value.VInt;
						evt25.eventType = pms.FieldIndex;
						evt25.updateWay = pms.Way;
						evt25.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt25.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt25.eventType].Bubble(evt25);
					    evt25.Release();
						break;
					case 22027:
						ProxyModelUpdateEvent evt26 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].backpackRId = pms.Value.VInt;
						}
						evt26.Value = pms.Value.VInt;
						evt26.eventType = pms.FieldIndex;
						evt26.updateWay = pms.Way;
						evt26.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt26.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt26.eventType].Bubble(evt26);
					    evt26.Release();
						break;
					case 22028:
						ProxyModelUpdateEvent evt27 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].parachuteRId = pms.Value.VInt;
						}
						evt27.Value = pms.Value.VInt;
						evt27.eventType = pms.FieldIndex;
						evt27.updateWay = pms.Way;
						evt27.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt27.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt27.eventType].Bubble(evt27);
					    evt27.Release();
						break;
					case 22029:
						ProxyModelUpdateEvent evt28 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].parachuteBaseRId = pms.Value.VInt;
						}
						evt28.Value = pms.Value.VInt;
						evt28.eventType = pms.FieldIndex;
						evt28.updateWay = pms.Way;
						evt28.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt28.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt28.eventType].Bubble(evt28);
					    evt28.Release();
						break;
					case 22030:
						ProxyModelUpdateEvent evt29 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].killCount = pms.Value.VInt;
						}
						evt29.Value = pms.Value.VInt;
						evt29.eventType = pms.FieldIndex;
						evt29.updateWay = pms.Way;
						evt29.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt29.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt29.eventType].Bubble(evt29);
					    evt29.Release();
						break;
					case 22031:
						ProxyModelUpdateEvent evt30 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].vehicleState = pms.Value.VInt;
						}
						evt30.Value = pms.Value.VInt;
						evt30.eventType = pms.FieldIndex;
						evt30.updateWay = pms.Way;
						evt30.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt30.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt30.eventType].Bubble(evt30);
					    evt30.Release();
						break;
					case 22032:
						ProxyModelUpdateEvent evt31 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].vehicleUId = pms.Value.VInt;
						}
						evt31.Value = pms.Value.VInt;
						evt31.eventType = pms.FieldIndex;
						evt31.updateWay = pms.Way;
						evt31.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt31.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt31.eventType].Bubble(evt31);
					    evt31.Release();
						break;
					case 22033:
						ProxyModelUpdateEvent evt32 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].gameStatus = pms.Value.VInt;
						}
						evt32.Value = pms.Value.VInt;
						evt32.eventType = pms.FieldIndex;
						evt32.updateWay = pms.Way;
						evt32.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt32.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt32.eventType].Bubble(evt32);
					    evt32.Release();
						break;
					case 22034:
						ProxyModelUpdateEvent evt33 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].clientAction = pms.Value.VInt;
						}
						evt33.Value = pms.Value.VInt;
						evt33.eventType = pms.FieldIndex;
						evt33.updateWay = pms.Way;
						evt33.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt33.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt33.eventType].Bubble(evt33);
					    evt33.Release();
						break;
					case 22035:
						ProxyModelUpdateEvent evt34 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].carriedSkillRId = pms.Value.VInt;
						}
						evt34.Value = pms.Value.VInt;
						evt34.eventType = pms.FieldIndex;
						evt34.updateWay = pms.Way;
						evt34.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt34.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt34.eventType].Bubble(evt34);
					    evt34.Release();
						break;
					case 22036:
						ProxyModelUpdateEvent evt35 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							// Buffs are upserted, keyed by the last Curs element. Curs [7, 12]
							// with VInt 3 sets buff 12 of player 7 to 3, adding it if it is new.
							// The value is narrowed to byte the same way as in blood.
							int key36 = pms.Curs[pms.Curs.Count - 1];
							if(this.remotePlayers[pms.Curs[0]].attachedBuffEffects.ContainsKey(key36))
							{
								this.remotePlayers[pms.Curs[0]].attachedBuffEffects[key36] = (byte)pms.Value.VInt;
							}
							else
							{
								this.remotePlayers[pms.Curs[0]].attachedBuffEffects.Add(key36, (byte)pms.Value.VInt);
							}
						}
						// No Value is set for buffs; listeners read the changed entry from the
						// player's attachedBuffEffects using the last Curs key.
						evt35.eventType = pms.FieldIndex;
						evt35.updateWay = pms.Way;
						evt35.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt35.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt35.eventType].Bubble(evt35);
					    evt35.Release();
						break;
					case 22037:
						ProxyModelUpdateEvent evt36 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].castSkill_RemainTime = pms.Value.VInt;
						}
						evt36.Value = pms.Value.VInt;
						evt36.eventType = pms.FieldIndex;
						evt36.updateWay = pms.Way;
						evt36.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt36.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt36.eventType].Bubble(evt36);
					    evt36.Release();
						break;
					case 22038:
						ProxyModelUpdateEvent evt37 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							// VFloat is both stored and boxed into Value, so listeners of 22038
							// must unbox a float rather than an int.
							this.remotePlayers[pms.Curs[0]].footstep_VolumeModifier = pms.Value.VFloat;
						}
						evt37.Value = pms.Value.VFloat;
						evt37.eventType = pms.FieldIndex;
						evt37.updateWay = pms.Way;
						evt37.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt37.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt37.eventType].Bubble(evt37);
					    evt37.Release();
						break;
					case 22039:
						ProxyModelUpdateEvent evt38 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							// Positions get a fresh array copy and no Value, so listeners read the
							// bytes from the player in updateObj.
							this.remotePlayers[pms.Curs[0]].pos = pms.Value.VBytes.ToByteArray();
						}
						evt38.eventType = pms.FieldIndex;
						evt38.updateWay = pms.Way;
						evt38.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt38.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt38.eventType].Bubble(evt38);
					    evt38.Release();
						break;
					case 22040:
						ProxyModelUpdateEvent evt39 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].quat = pms.Value.VInt;
						}
						evt39.Value = pms.Value.VInt;
						evt39.eventType = pms.FieldIndex;
						evt39.updateWay = pms.Way;
						evt39.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt39.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt39.eventType].Bubble(evt39);
					    evt39.Release();
						break;
					case 22041:
						ProxyModelUpdateEvent evt40 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].titanEnergy = pms.Value.VInt;
						}
						evt40.Value = pms.Value.VInt;
						evt40.eventType = pms.FieldIndex;
						evt40.updateWay = pms.Way;
						evt40.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt40.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt40.eventType].Bubble(evt40);
					    evt40.Release();
						break;
					case 22042:
						ProxyModelUpdateEvent evt41 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].score = pms.Value.VInt;
						}
						evt41.Value = pms.Value.VInt;
						evt41.eventType = pms.FieldIndex;
						evt41.updateWay = pms.Way;
						evt41.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt41.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt41.eventType].Bubble(evt41);
					    evt41.Release();
						break;
					case 22043:
						ProxyModelUpdateEvent evt42 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							// A new TitanPM replaces the old one entirely. Listeners holding the
							// old titan keep stale data, and fields missing from the entry fall
							// back to defaults.
							this.remotePlayers[pms.Curs[0]].spawnTitan = remotePlayers_spawnTitan_blood(pms.Value.Data);
						}
						evt42.eventType = pms.FieldIndex;
						evt42.updateWay = pms.Way;
						evt42.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt42.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt42.eventType].Bubble(evt42);
					    evt42.Release();
						break;
					case 22044:
						ProxyModelUpdateEvent evt43 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							// Titan fields address only the player, through Curs[0], because each
							// player holds one spawnTitan. The event's updateObj is the titan
							// itself, not the player.
							this.remotePlayers[pms.Curs[0]].spawnTitan.uid = pms.Value.VInt;
						}
						evt43.Value = pms.Value.VInt;
						evt43.eventType = pms.FieldIndex;
						evt43.updateWay = pms.Way;
						evt43.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt43.updateObj = this.remotePlayers[pms.Curs[0]].spawnTitan;
						}
						eventHandlers[evt43.eventType].Bubble(evt43);
					    evt43.Release();
						break;
					case 22045:
						ProxyModelUpdateEvent evt44 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].spawnTitan.rid = pms.Value.VInt;
						}
						evt44.Value = pms.Value.VInt;
						evt44.eventType = pms.FieldIndex;
						evt44.updateWay = pms.Way;
						evt44.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt44.updateObj = this.remotePlayers[pms.Curs[0]].spawnTitan;
						}
						eventHandlers[evt44.eventType].Bubble(evt44);
					    evt44.Release();
						break;
					case 22046:
						ProxyModelUpdateEvent evt45 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].spawnTitan.hp = pms.Value.VInt;
						}
						evt45.Value = pms.Value.VInt;
						evt45.eventType = pms.FieldIndex;
						evt45.updateWay = pms.Way;
						evt45.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt45.updateObj = this.remotePlayers[pms.Curs[0]].spawnTitan;
						}
						eventHandlers[evt45.eventType].Bubble(evt45);
					    evt45.Release();
						break;
					case 22047:
						ProxyModelUpdateEvent evt46 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].spawnTitan.shield = pms.Value.VInt;
						}
						evt46.Value = pms.Value.VInt;
						evt46.eventType = pms.FieldIndex;
						evt46.updateWay = pms.Way;
						evt46.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt46.updateObj = this.remotePlayers[pms.Curs[0]].spawnTitan;
						}
						eventHandlers[evt46.eventType].Bubble(evt46);
					    evt46.Release();
						break;
					case 22048:
						ProxyModelUpdateEvent evt47 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							// Like the other list fields, it stores the entry's RepeatedField by
							// reference and sends no Value.
							this.remotePlayers[pms.Curs[0]].spawnTitan.weaponModules = pms.Value.VInts;
						}
						evt47.eventType = pms.FieldIndex;
						evt47.updateWay = pms.Way;
						evt47.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt47.updateObj = this.remotePlayers[pms.Curs[0]].spawnTitan;
						}
						eventHandlers[evt47.eventType].Bubble(evt47);
					    evt47.Release();
						break;
					case 22049:
						ProxyModelUpdateEvent evt48 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].spawnTitan.pos = pms.Value.VBytes.ToByteArray();
						}
						evt48.eventType = pms.FieldIndex;
						evt48.updateWay = pms.Way;
						evt48.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt48.updateObj = this.remotePlayers[pms.Curs[0]].spawnTitan;
						}
						eventHandlers[evt48.eventType].Bubble(evt48);
					    evt48.Release();
						break;
					case 22050:
						ProxyModelUpdateEvent evt49 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].spawnTitan.quat = pms.Value.VInt;
						}
						evt49.Value = pms.Value.VInt;
						evt49.eventType = pms.FieldIndex;
						evt49.updateWay = pms.Way;
						evt49.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt49.updateObj = this.remotePlayers[pms.Curs[0]].spawnTitan;
						}
						eventHandlers[evt49.eventType].Bubble(evt49);
					    evt49.Release();
						break;
					case 22051:
						ProxyModelUpdateEvent evt50 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].spawnTitan.isActive = pms.Value.VBool;
						}
						evt50.Value = pms.Value.VBool;
						evt50.eventType = pms.FieldIndex;
						evt50.updateWay = pms.Way;
						evt50.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt50.updateObj = this.remotePlayers[pms.Curs[0]].spawnTitan;
						}
						eventHandlers[evt50.eventType].Bubble(evt50);
					    evt50.Release();
						break;
					case 22052:
						ProxyModelUpdateEvent evt51 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							// Although its index follows the titan fields, this count belongs to
							// the player, and updateObj is the player.
							this.remotePlayers[pms.Curs[0]].killTitanCount = pms.Value.VInt;
						}
						evt51.Value = pms.Value.VInt;
						evt51.eventType = pms.FieldIndex;
						evt51.updateWay = pms.Way;
						evt51.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt51.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt51.eventType].Bubble(evt51);
					    evt51.Release();
						break;
					case 22053:
						ProxyModelUpdateEvent evt52 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							this.remotePlayers[pms.Curs[0]].myTeamIndex = pms.Value.VInt;
						}
						evt52.Value = pms.Value.VInt;
						evt52.eventType = pms.FieldIndex;
						evt52.updateWay = pms.Way;
						evt52.curs = pms.Curs;
						if(this.remotePlayers.ContainsKey((int)pms.Curs[0]))
						{
							evt52.updateObj = this.remotePlayers[pms.Curs[0]];
						}
						eventHandlers[evt52.eventType].Bubble(evt52);
					    evt52.Release();
						break;
					case 22054:
						ProxyModelUpdateEvent evt53 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Message fields are parsed and replaced. A malformed payload throws from
						// ParseFrom, the exception is not caught, and the rest of the batch stays
						// unapplied.
						this.result = Io.Dranonix.ChijiProtocol.Pb.FightResultDTO.Parser.ParseFrom(pms.Value.VBytes);
						evt53.eventType = pms.FieldIndex;
						evt53.updateWay = pms.Way;
						evt53.curs = pms.Curs;
						evt53.updateObj = this.result;
						eventHandlers[evt53.eventType].Bubble(evt53);
					    evt53.Release();
						break;
					case 22055:
						ProxyModelUpdateEvent evt54 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Spawned items follow the same collection pattern as players, keyed by
						// item uid, with the whole spawnItems dictionary as updateObj.
						if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add)
						{
							SpawnItemPM spawnItemsItem54 = spawnItems_blood(pms.Value.Data);
							if(this.spawnItems.ContainsKey((int)spawnItemsItem54.uid))
							{
								this.spawnItems.Remove(spawnItemsItem54.uid);
							}
							this.spawnItems.Add(spawnItemsItem54.uid, spawnItemsItem54);
						}
						else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove)
						{
							this.spawnItems.Remove(pms.Curs[pms.Curs.Count - 1]);
						}
						else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update)
						{
							this.spawnItems.Clear();
							for(int j54 = 0; j54 < pms.Value.Data2.Count; j54++)
							{
								SpawnItemPM spawnItemsItem54 = spawnItems_blood(pms.Value.Data2[j54].Data);
								this.spawnItems.Add(spawnItemsItem54.uid, spawnItemsItem54);
							}
						}
						evt54.eventType = pms.FieldIndex;
						evt54.updateWay = pms.Way;
						evt54.curs = pms.Curs;
						evt54.updateObj = this.spawnItems;
						eventHandlers[evt54.eventType].Bubble(evt54);
					    evt54.Release();
						break;
					case 22056:
						ProxyModelUpdateEvent evt55 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Item fields find the item by Curs[0]. If the key is absent the write and
						// updateObj are skipped but the event still bubbles.
						if(this.spawnItems.ContainsKey((int)pms.Curs[0]))
						{
							this.spawnItems[pms.Curs[0]].uid = pms.Value.VInt;
						}
						evt55.Value = pms.Value.VInt;
						evt55.eventType = pms.FieldIndex;
						evt55.updateWay = pms.Way;
						evt55.curs = pms.Curs;
						if(this.spawnItems.ContainsKey((int)pms.Curs[0]))
						{
							evt55.updateObj = this.spawnItems[pms.Curs[0]];
						}
						eventHandlers[evt55.eventType].Bubble(evt55);
					    evt55.Release();
						break;
					case 22057:
						ProxyModelUpdateEvent evt56 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.spawnItems.ContainsKey((int)pms.Curs[0]))
						{
							this.spawnItems[pms.Curs[0]].rid = pms.Value.VInt;
						}
						evt56.Value = pms.Value.VInt;
						evt56.eventType = pms.FieldIndex;
						evt56.updateWay = pms.Way;
						evt56.curs = pms.Curs;
						if(this.spawnItems.ContainsKey((int)pms.Curs[0]))
						{
							evt56.updateObj = this.spawnItems[pms.Curs[0]];
						}
						eventHandlers[evt56.eventType].Bubble(evt56);
					    evt56.Release();
						break;
					case 22058:
						ProxyModelUpdateEvent evt57 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.spawnItems.ContainsKey((int)pms.Curs[0]))
						{
							this.spawnItems[pms.Curs[0]].count = pms.Value.VInt;
						}
						evt57.Value = pms.Value.VInt;
						evt57.eventType = pms.FieldIndex;
						evt57.updateWay = pms.Way;
						evt57.curs = pms.Curs;
						if(this.spawnItems.ContainsKey((int)pms.Curs[0]))
						{
							evt57.updateObj = this.spawnItems[pms.Curs[0]];
						}
						eventHandlers[evt57.eventType].Bubble(evt57);
					    evt57.Release();
						break;
					case 22059:
						ProxyModelUpdateEvent evt58 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.spawnItems.ContainsKey((int)pms.Curs[0]))
						{
							this.spawnItems[pms.Curs[0]].pos = pms.Value.VBytes.ToByteArray();
						}
						evt58.eventType = pms.FieldIndex;
						evt58.updateWay = pms.Way;
						evt58.curs = pms.Curs;
						if(this.spawnItems.ContainsKey((int)pms.Curs[0]))
						{
							evt58.updateObj = this.spawnItems[pms.Curs[0]];
						}
						eventHandlers[evt58.eventType].Bubble(evt58);
					    evt58.Release();
						break;
					case 22060:
						ProxyModelUpdateEvent evt59 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.spawnItems.ContainsKey((int)pms.Curs[0]))
						{
							// Stores the entry's int list by reference; no Value is sent.
							this.spawnItems[pms.Curs[0]].bulletUIds = pms.Value.VInts;
						}
						evt59.eventType = pms.FieldIndex;
						evt59.updateWay = pms.Way;
						evt59.curs = pms.Curs;
						if(this.spawnItems.ContainsKey((int)pms.Curs[0]))
						{
							evt59.updateObj = this.spawnItems[pms.Curs[0]];
						}
						eventHandlers[evt59.eventType].Bubble(evt59);
					    evt59.Release();
						break;
					case 22061:
						ProxyModelUpdateEvent evt60 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// The safe-zone messages (22061, 22063, 22064, and 22133 for
						// interceptSafeZone) are each replaced separately, so one update can
						// change one of them while the others keep their earlier values.
						this.safeZone = Io.Dranonix.ChijiProtocol.Pb.SafeZoneDTO.Parser.ParseFrom(pms.Value.VBytes);
						evt60.eventType = pms.FieldIndex;
						evt60.updateWay = pms.Way;
						evt60.curs = pms.Curs;
						evt60.updateObj = this.safeZone;
						eventHandlers[evt60.eventType].Bubble(evt60);
					    evt60.Release();
						break;
					case 22062:
						ProxyModelUpdateEvent evt61 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Bool fields box the flag into both Value and updateObj.
						this.safeZoneShrinkStart = pms.Value.VBool;
						evt61.Value = pms.Value.VBool;
						evt61.eventType = pms.FieldIndex;
						evt61.updateWay = pms.Way;
						evt61.curs = pms.Curs;
						evt61.updateObj = this.safeZoneShrinkStart;
						eventHandlers[evt61.eventType].Bubble(evt61);
					    evt61.Release();
						break;
					case 22063:
						ProxyModelUpdateEvent evt62 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.safeZoneStep = Io.Dranonix.ChijiProtocol.Pb.SafeZoneStepDTO.Parser.ParseFrom(pms.Value.VBytes);
						evt62.eventType = pms.FieldIndex;
						evt62.updateWay = pms.Way;
						evt62.curs = pms.Curs;
						evt62.updateObj = this.safeZoneStep;
						eventHandlers[evt62.eventType].Bubble(evt62);
					    evt62.Release();
						break;
					case 22064:
						ProxyModelUpdateEvent evt63 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.safeZoneSync = Io.Dranonix.ChijiProtocol.Pb.SafeZoneSyncDTO.Parser.ParseFrom(pms.Value.VBytes);
						evt63.eventType = pms.FieldIndex;
						evt63.updateWay = pms.Way;
						evt63.curs = pms.Curs;
						evt63.updateObj = this.safeZoneSync;
						eventHandlers[evt63.eventType].Bubble(evt63);
					    evt63.Release();
						break;
					case 22065:
						ProxyModelUpdateEvent evt64 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// The door key is the last Curs element and the value is VInt, inserted or
						// overwritten. Example: Curs [4] with VInt 1 sets doors[4] to 1. No Value
						// is sent, and updateObj is the whole doors dictionary.
						int key = pms.Curs[pms.Curs.Count - 1];
						if(this.doors.ContainsKey((int)key))
						{
							this.doors[key] = (int)pms.Value.VInt;
						}
						else
						{
							this.doors.Add(key, (int)pms.Value.VInt);
						}
						evt64.eventType = pms.FieldIndex;
						evt64.updateWay = pms.Way;
						evt64.curs = pms.Curs;
						evt64.updateObj = this.doors;
						eventHandlers[evt64.eventType].Bubble(evt64);
					    evt64.Release();
						break;
					case 22066:
						ProxyModelUpdateEvent evt65 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Each position array is replaced by a new copy, and the event's updateObj
						// is that array itself.
						this.playerSpawnPoint = pms.Value.VBytes.ToByteArray();
						evt65.eventType = pms.FieldIndex;
						evt65.updateWay = pms.Way;
						evt65.curs = pms.Curs;
						evt65.updateObj = this.playerSpawnPoint;
						eventHandlers[evt65.eventType].Bubble(evt65);
					    evt65.Release();
						break;
					case 22067:
						ProxyModelUpdateEvent evt66 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.planeStartPos = pms.Value.VBytes.ToByteArray();
						evt66.eventType = pms.FieldIndex;
						evt66.updateWay = pms.Way;
						evt66.curs = pms.Curs;
						evt66.updateObj = this.planeStartPos;
						eventHandlers[evt66.eventType].Bubble(evt66);
					    evt66.Release();
						break;
					case 22068:
						ProxyModelUpdateEvent evt67 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.planeEndPos = pms.Value.VBytes.ToByteArray();
						evt67.eventType = pms.FieldIndex;
						evt67.updateWay = pms.Way;
						evt67.curs = pms.Curs;
						evt67.updateObj = this.planeEndPos;
						eventHandlers[evt67.eventType].Bubble(evt67);
					    evt67.Release();
						break;
					case 22069:
						ProxyModelUpdateEvent evt68 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.planeCurrentPos = pms.Value.VBytes.ToByteArray();
						evt68.eventType = pms.FieldIndex;
						evt68.updateWay = pms.Way;
						evt68.curs = pms.Curs;
						evt68.updateObj = this.planeCurrentPos;
						eventHandlers[evt68.eventType].Bubble(evt68);
					    evt68.Release();
						break;
					case 22070:
						ProxyModelUpdateEvent evt69 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.forceParachutePos = pms.Value.VBytes.ToByteArray();
						evt69.eventType = pms.FieldIndex;
						evt69.updateWay = pms.Way;
						evt69.curs = pms.Curs;
						evt69.updateObj = this.forceParachutePos;
						eventHandlers[evt69.eventType].Bubble(evt69);
					    evt69.Release();
						break;
					case 22071:
						ProxyModelUpdateEvent evt70 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.recommendParachutePos = pms.Value.VBytes.ToByteArray();
						evt70.eventType = pms.FieldIndex;
						evt70.updateWay = pms.Way;
						evt70.curs = pms.Curs;
						evt70.updateObj = this.recommendParachutePos;
						eventHandlers[evt70.eventType].Bubble(evt70);
					    evt70.Release();
						break;
					case 22072:
						ProxyModelUpdateEvent evt71 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.killReport = Io.Dranonix.ChijiProtocol.Pb.KillReportDTO.Parser.ParseFrom(pms.Value.VBytes);
						evt71.eventType = pms.FieldIndex;
						evt71.updateWay = pms.Way;
						evt71.curs = pms.Curs;
						evt71.updateObj = this.killReport;
						eventHandlers[evt71.eventType].Bubble(evt71);
					    evt71.Release();
						break;
					case 22073:
						ProxyModelUpdateEvent evt72 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.sceneStatus = pms.Value.VInt;
						// The new value goes out both in Value and, boxed separately, in
						// updateObj.
						evt72.Value = pms.Value.VInt;
						evt72.eventType = pms.FieldIndex;
						evt72.updateWay = pms.Way;
						evt72.curs = pms.Curs;
						evt72.updateObj = this.sceneStatus;
						eventHandlers[evt72.eventType].Bubble(evt72);
					    evt72.Release();
						break;
					case 22074:
						ProxyModelUpdateEvent evt73 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.loadingEndPlayerCount = pms.Value.VInt;
						evt73.Value = pms.Value.VInt;
						evt73.eventType = pms.FieldIndex;
						evt73.updateWay = pms.Way;
						evt73.curs = pms.Curs;
						evt73.updateObj = this.loadingEndPlayerCount;
						eventHandlers[evt73.eventType].Bubble(evt73);
					    evt73.Release();
						break;
					case 22075:
						ProxyModelUpdateEvent evt74 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.hit = Io.Dranonix.ChijiProtocol.Pb.HitDTO.Parser.ParseFrom(pms.Value.VBytes);
						evt74.eventType = pms.FieldIndex;
						evt74.updateWay = pms.Way;
						evt74.curs = pms.Curs;
						evt74.updateObj = this.hit;
						eventHandlers[evt74.eventType].Bubble(evt74);
					    evt74.Release();
						break;
					case 22076:
						ProxyModelUpdateEvent evt75 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.allowParachute = pms.Value.VBool;
						evt75.Value = pms.Value.VBool;
						evt75.eventType = pms.FieldIndex;
						evt75.updateWay = pms.Way;
						evt75.curs = pms.Curs;
						evt75.updateObj = this.allowParachute;
						eventHandlers[evt75.eventType].Bubble(evt75);
					    evt75.Release();
						break;
					case 22077:
						ProxyModelUpdateEvent evt76 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.bombZoneStep = Io.Dranonix.ChijiProtocol.Pb.BombZoneDTO.Parser.ParseFrom(pms.Value.VBytes);
						evt76.eventType = pms.FieldIndex;
						evt76.updateWay = pms.Way;
						evt76.curs = pms.Curs;
						evt76.updateObj = this.bombZoneStep;
						eventHandlers[evt76.eventType].Bubble(evt76);
					    evt76.Release();
						break;
					case 22078:
						ProxyModelUpdateEvent evt77 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.bombDamageEvent = Io.Dranonix.ChijiProtocol.Pb.BombDamageEventDTO.Parser.ParseFrom(pms.Value.VBytes);
						evt77.eventType = pms.FieldIndex;
						evt77.updateWay = pms.Way;
						evt77.curs = pms.Curs;
						evt77.updateObj = this.bombDamageEvent;
						eventHandlers[evt77.eventType].Bubble(evt77);
					    evt77.Release();
						break;
					case 22079:
						ProxyModelUpdateEvent evt78 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Parcels follow the collection pattern keyed by parcel uid. An Add
						// replaces the parcel together with all its items.
						if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add)
						{
							SpawnParcelPM spawnParcelsItem78 = spawnParcels_blood(pms.Value.Data);
							if(this.spawnParcels.ContainsKey((int)spawnParcelsItem78.uid))
							{
								this.spawnParcels.Remove(spawnParcelsItem78.uid);
							}
							this.spawnParcels.Add(spawnParcelsItem78.uid, spawnParcelsItem78);
						}
						else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove)
						{
							this.spawnParcels.Remove(pms.Curs[pms.Curs.Count - 1]);
						}
						else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update)
						{
							this.spawnParcels.Clear();
							for(int j78 = 0; j78 < pms.Value.Data2.Count; j78++)
							{
								SpawnParcelPM spawnParcelsItem78 = spawnParcels_blood(pms.Value.Data2[j78].Data);
								this.spawnParcels.Add(spawnParcelsItem78.uid, spawnParcelsItem78);
							}
						}
						evt78.eventType = pms.FieldIndex;
						evt78.updateWay = pms.Way;
						evt78.curs = pms.Curs;
						evt78.updateObj = this.spawnParcels;
						eventHandlers[evt78.eventType].Bubble(evt78);
					    evt78.Release();
						break;
					case 22080:
						ProxyModelUpdateEvent evt79 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.spawnParcels.ContainsKey((int)pms.Curs[0]))
						{
							this.spawnParcels[pms.Curs[0]].uid = pms.Value.VInt;
						}
						evt79.Value = pms.Value.VInt;
						evt79.eventType = pms.FieldIndex;
						evt79.updateWay = pms.Way;
						evt79.curs = pms.Curs;
						if(this.spawnParcels.ContainsKey((int)pms.Curs[0]))
						{
							evt79.updateObj = this.spawnParcels[pms.Curs[0]];
						}
						eventHandlers[evt79.eventType].Bubble(evt79);
					    evt79.Release();
						break;
					case 22081:
						ProxyModelUpdateEvent evt80 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.spawnParcels.ContainsKey((int)pms.Curs[0]))
						{
							this.spawnParcels[pms.Curs[0]].rid = pms.Value.VInt;
						}
						evt80.Value = pms.Value.VInt;
						evt80.eventType = pms.FieldIndex;
						evt80.updateWay = pms.Way;
						evt80.curs = pms.Curs;
						if(this.spawnParcels.ContainsKey((int)pms.Curs[0]))
						{
							evt80.updateObj = this.spawnParcels[pms.Curs[0]];
						}
						eventHandlers[evt80.eventType].Bubble(evt80);
					    evt80.Release();
						break;
					case 22082:
						ProxyModelUpdateEvent evt81 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Parcel items are a nested collection. Curs[0] is the parcel, and for
						// Remove the last Curs element is the item uid. updateObj is the parcel.
						if(this.spawnParcels.ContainsKey((int)pms.Curs[0]))
						{
							if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add)
							{
								ParcelItemPM itemsItem81 = spawnParcels_items_blood(pms.Value.Data);
								if(this.spawnParcels[pms.Curs[0]].items.ContainsKey((int)itemsItem81.uid))
								{
									this.spawnParcels[pms.Curs[0]].items.Remove(itemsItem81.uid);
								}
								this.spawnParcels[pms.Curs[0]].items.Add(itemsItem81.uid, itemsItem81);
							}
							else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove)
							{
								this.spawnParcels[pms.Curs[0]].items.Remove(pms.Curs[pms.Curs.Count - 1]);
							}
							else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update)
							{
								this.spawnParcels[pms.Curs[0]].items.Clear();
								for(int j81 = 0; j81 < pms.Value.Data2.Count; j81++)
								{
									ParcelItemPM itemsItem81 = spawnParcels_items_blood(pms.Value.Data2[j81].Data);
									this.spawnParcels[pms.Curs[0]].items.Add(itemsItem81.uid, itemsItem81);
								}
							}
						}
						evt81.eventType = pms.FieldIndex;
						evt81.updateWay = pms.Way;
						evt81.curs = pms.Curs;
						if(this.spawnParcels.ContainsKey((int)pms.Curs[0]))
						{
							evt81.updateObj = this.spawnParcels[pms.Curs[0]];
						}
						eventHandlers[evt81.eventType].Bubble(evt81);
					    evt81.Release();
						break;
					case 22083:
						ProxyModelUpdateEvent evt82 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Item fields inside a parcel need Curs [parcelUid, itemUid]. Curs [30, 8]
						// with VInt 2 for 22085 sets spawnParcels[30].items[8].count to 2.
						if(this.spawnParcels.ContainsKey((int)pms.Curs[0]) && this.spawnParcels[pms.Curs[0]].items.ContainsKey((int)pms.Curs[1]))
						{
							this.spawnParcels[pms.Curs[0]].items[pms.Curs[1]].uid = pms.Value.VInt;
						}
						evt82.Value = pms.Value.VInt;
						evt82.eventType = pms.FieldIndex;
						evt82.updateWay = pms.Way;
						evt82.curs = pms.Curs;
						if(this.spawnParcels.ContainsKey((int)pms.Curs[0]) && this.spawnParcels[pms.Curs[0]].items.ContainsKey((int)pms.Curs[1]))
						{
							evt82.updateObj = this.spawnParcels[pms.Curs[0]].items[pms.Curs[1]];
						}
						eventHandlers[evt82.eventType].Bubble(evt82);
					    evt82.Release();
						break;
					case 22084:
						ProxyModelUpdateEvent evt83 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.spawnParcels.ContainsKey((int)pms.Curs[0]) && this.spawnParcels[pms.Curs[0]].items.ContainsKey((int)pms.Curs[1]))
						{
							this.spawnParcels[pms.Curs[0]].items[pms.Curs[1]].rid = pms.Value.VInt;
						}
						evt83.Value = pms.Value.VInt;
						evt83.eventType = pms.FieldIndex;
						evt83.updateWay = pms.Way;
						evt83.curs = pms.Curs;
						if(this.spawnParcels.ContainsKey((int)pms.Curs[0]) && this.spawnParcels[pms.Curs[0]].items.ContainsKey((int)pms.Curs[1]))
						{
							evt83.updateObj = this.spawnParcels[pms.Curs[0]].items[pms.Curs[1]];
						}
						eventHandlers[evt83.eventType].Bubble(evt83);
					    evt83.Release();
						break;
					case 22085:
						ProxyModelUpdateEvent evt84 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.spawnParcels.ContainsKey((int)pms.Curs[0]) && this.spawnParcels[pms.Curs[0]].items.ContainsKey((int)pms.Curs[1]))
						{
							this.spawnParcels[pms.Curs[0]].items[pms.Curs[1]].count = pms.Value.VInt;
						}
						evt84.Value = pms.Value.VInt;
						evt84.eventType = pms.FieldIndex;
						evt84.updateWay = pms.Way;
						evt84.curs = pms.Curs;
						if(this.spawnParcels.ContainsKey((int)pms.Curs[0]) && this.spawnParcels[pms.Curs[0]].items.ContainsKey((int)pms.Curs[1]))
						{
							evt84.updateObj = this.spawnParcels[pms.Curs[0]].items[pms.Curs[1]];
						}
						eventHandlers[evt84.eventType].Bubble(evt84);
					    evt84.Release();
						break;
					case 22086:
						ProxyModelUpdateEvent evt85 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.spawnParcels.ContainsKey((int)pms.Curs[0]))
						{
							// Parcel position is a fresh byte copy, and no Value is sent.
							this.spawnParcels[pms.Curs[0]].pos = pms.Value.VBytes.ToByteArray();
						}
						evt85.eventType = pms.FieldIndex;
						evt85.updateWay = pms.Way;
						evt85.curs = pms.Curs;
						if(this.spawnParcels.ContainsKey((int)pms.Curs[0]))
						{
							evt85.updateObj = this.spawnParcels[pms.Curs[0]];
						}
						eventHandlers[evt85.eventType].Bubble(evt85);
					    evt85.Release();
						break;
					case 22087:
						ProxyModelUpdateEvent evt86 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.airDropEvent = Io.Dranonix.ChijiProtocol.Pb.AirDropEventDTO.Parser.ParseFrom(pms.Value.VBytes);
						evt86.eventType = pms.FieldIndex;
						evt86.updateWay = pms.Way;
						evt86.curs = pms.Curs;
						evt86.updateObj = this.airDropEvent;
						eventHandlers[evt86.eventType].Bubble(evt86);
					    evt86.Release();
						break;
					case 22088:
						ProxyModelUpdateEvent evt87 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.mark = Io.Dranonix.ChijiProtocol.Pb.PlayerMarkDTO.Parser.ParseFrom(pms.Value.VBytes);
						evt87.eventType = pms.FieldIndex;
						evt87.updateWay = pms.Way;
						evt87.curs = pms.Curs;
						evt87.updateObj = this.mark;
						eventHandlers[evt87.eventType].Bubble(evt87);
					    evt87.Release();
						break;
					case 22089:
						ProxyModelUpdateEvent evt88 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Grenades follow the collection pattern keyed by grenade uid, with the
						// whole throwGrenades dictionary as updateObj.
						if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add)
						{
							GrenadePM throwGrenadesItem88 = throwGrenades_blood(pms.Value.Data);
							if(this.throwGrenades.ContainsKey((int)throwGrenadesItem88.uid))
							{
								this.throwGrenades.Remove(throwGrenadesItem88.uid);
							}
							this.throwGrenades.Add(throwGrenadesItem88.uid, throwGrenadesItem88);
						}
						else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove)
						{
							this.throwGrenades.Remove(pms.Curs[pms.Curs.Count - 1]);
						}
						else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update)
						{
							this.throwGrenades.Clear();
							for(int j88 = 0; j88 < pms.Value.Data2.Count; j88++)
							{
								GrenadePM throwGrenadesItem88 = throwGrenades_blood(pms.Value.Data2[j88].Data);
								this.throwGrenades.Add(throwGrenadesItem88.uid, throwGrenadesItem88);
							}
						}
						evt88.eventType = pms.FieldIndex;
						evt88.updateWay = pms.Way;
						evt88.curs = pms.Curs;
						evt88.updateObj = this.throwGrenades;
						eventHandlers[evt88.eventType].Bubble(evt88);
					    evt88.Release();
						break;
					case 22090:
						ProxyModelUpdateEvent evt89 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Grenade fields find the grenade by Curs[0]. Changing uid here leaves the
						// dictionary key as it was.
						if(this.throwGrenades.ContainsKey((int)pms.Curs[0]))
						{
							this.throwGrenades[pms.Curs[0]].uid = pms.Value.VInt;
						}
						evt89.Value = pms.Value.VInt;
						evt89.eventType = pms.FieldIndex;
						evt89.updateWay = pms.Way;
						evt89.curs = pms.Curs;
						if(this.throwGrenades.ContainsKey((int)pms.Curs[0]))
						{
							evt89.updateObj = this.throwGrenades[pms.Curs[0]];
						}
						eventHandlers[evt89.eventType].Bubble(evt89);
					    evt89.Release();
						break;
					case 22091:
						ProxyModelUpdateEvent evt90 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.throwGrenades.ContainsKey((int)pms.Curs[0]))
						{
							this.throwGrenades[pms.Curs[0]].rid = pms.Value.VInt;
						}
						evt90.Value = pms.Value.VInt;
						evt90.eventType = pms.FieldIndex;
						evt90.updateWay = pms.Way;
						evt90.curs = pms.Curs;
						if(this.throwGrenades.ContainsKey((int)pms.Curs[0]))
						{
							evt90.updateObj = this.throwGrenades[pms.Curs[0]];
						}
						eventHandlers[evt90.eventType].Bubble(evt90);
					    evt90.Release();
						break;
					case 22092:
						ProxyModelUpdateEvent evt91 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.throwGrenades.ContainsKey((int)pms.Curs[0]))
						{
							this.throwGrenades[pms.Curs[0]].seq = pms.Value.VInt;
						}
						evt91.Value = pms.Value.VInt;
						evt91.eventType = pms.FieldIndex;
						evt91.updateWay = pms.Way;
						evt91.curs = pms.Curs;
						if(this.throwGrenades.ContainsKey((int)pms.Curs[0]))
						{
							evt91.updateObj = this.throwGrenades[pms.Curs[0]];
						}
						eventHandlers[evt91.eventType].Bubble(evt91);
					    evt91.Release();
						break;
					case 22093:
						ProxyModelUpdateEvent evt92 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.throwGrenades.ContainsKey((int)pms.Curs[0]))
						{
							this.throwGrenades[pms.Curs[0]].ownerUid = pms.Value.VInt;
						}
						evt92.Value = pms.Value.VInt;
						evt92.eventType = pms.FieldIndex;
						evt92.updateWay = pms.Way;
						evt92.curs = pms.Curs;
						if(this.throwGrenades.ContainsKey((int)pms.Curs[0]))
						{
							evt92.updateObj = this.throwGrenades[pms.Curs[0]];
						}
						eventHandlers[evt92.eventType].Bubble(evt92);
					    evt92.Release();
						break;
					case 22094:
						ProxyModelUpdateEvent evt93 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.throwGrenades.ContainsKey((int)pms.Curs[0]))
						{
							this.throwGrenades[pms.Curs[0]].pos = pms.Value.VBytes.ToByteArray();
						}
						evt93.eventType = pms.FieldIndex;
						evt93.updateWay = pms.Way;
						evt93.curs = pms.Curs;
						if(this.throwGrenades.ContainsKey((int)pms.Curs[0]))
						{
							evt93.updateObj = this.throwGrenades[pms.Curs[0]];
						}
						eventHandlers[evt93.eventType].Bubble(evt93);
					    evt93.Release();
						break;
					case 22095:
						ProxyModelUpdateEvent evt94 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.throwGrenades.ContainsKey((int)pms.Curs[0]))
						{
							// A grenade's dir is raw bytes, unlike a vehicle's dir, which is an
							// int; listeners must read each in its own form.
							this.throwGrenades[pms.Curs[0]].dir = pms.Value.VBytes.ToByteArray();
						}
						evt94.eventType = pms.FieldIndex;
						evt94.updateWay = pms.Way;
						evt94.curs = pms.Curs;
						if(this.throwGrenades.ContainsKey((int)pms.Curs[0]))
						{
							evt94.updateObj = this.throwGrenades[pms.Curs[0]];
						}
						eventHandlers[evt94.eventType].Bubble(evt94);
					    evt94.Release();
						break;
					case 22096:
						ProxyModelUpdateEvent evt95 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Explosion points follow the same collection pattern, keyed by uid.
						if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add)
						{
							GrenadeExplosionPM grenadesExplosionPointsItem95 = grenadesExplosionPoints_blood(pms.Value.Data);
							if(this.grenadesExplosionPoints.ContainsKey((int)grenadesExplosionPointsItem95.uid))
							{
								this.grenadesExplosionPoints.Remove(grenadesExplosionPointsItem95.uid);
							}
							this.grenadesExplosionPoints.Add(grenadesExplosionPointsItem95.uid, grenadesExplosionPointsItem95);
						}
						else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove)
						{
							this.grenadesExplosionPoints.Remove(pms.Curs[pms.Curs.Count - 1]);
						}
						else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update)
						{
							this.grenadesExplosionPoints.Clear();
							for(int j95 = 0; j95 < pms.Value.Data2.Count; j95++)
							{
								GrenadeExplosionPM grenadesExplosionPointsItem95 = grenadesExplosionPoints_blood(pms.Value.Data2[j95].Data);
								this.grenadesExplosionPoints.Add(grenadesExplosionPointsItem95.uid, grenadesExplosionPointsItem95);
							}
						}
						evt95.eventType = pms.FieldIndex;
						evt95.updateWay = pms.Way;
						evt95.curs = pms.Curs;
						evt95.updateObj = this.grenadesExplosionPoints;
						eventHandlers[evt95.eventType].Bubble(evt95);
					    evt95.Release();
						break;
					case 22097:
						ProxyModelUpdateEvent evt96 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Explosion fields find the point by Curs[0] and are skipped when the
						// point is absent.
						if(this.grenadesExplosionPoints.ContainsKey((int)pms.Curs[0]))
						{
							this.grenadesExplosionPoints[pms.Curs[0]].uid = pms.Value.VInt;
						}
						evt96.Value = pms.Value.VInt;
						evt96.eventType = pms.FieldIndex;
						evt96.updateWay = pms.Way;
						evt96.curs = pms.Curs;
						if(this.grenadesExplosionPoints.ContainsKey((int)pms.Curs[0]))
						{
							evt96.updateObj = this.grenadesExplosionPoints[pms.Curs[0]];
						}
						eventHandlers[evt96.eventType].Bubble(evt96);
					    evt96.Release();
						break;
					case 22098:
						ProxyModelUpdateEvent evt97 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.grenadesExplosionPoints.ContainsKey((int)pms.Curs[0]))
						{
							this.grenadesExplosionPoints[pms.Curs[0]].rid = pms.Value.VInt;
						}
						evt97.Value = pms.Value.VInt;
						evt97.eventType = pms.FieldIndex;
						evt97.updateWay = pms.Way;
						evt97.curs = pms.Curs;
						if(this.grenadesExplosionPoints.ContainsKey((int)pms.Curs[0]))
						{
							evt97.updateObj = this.grenadesExplosionPoints[pms.Curs[0]];
						}
						eventHandlers[evt97.eventType].Bubble(evt97);
					    evt97.Release();
						break;
					case 22099:
						ProxyModelUpdateEvent evt98 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.grenadesExplosionPoints.ContainsKey((int)pms.Curs[0]))
						{
							this.grenadesExplosionPoints[pms.Curs[0]].pos = pms.Value.VBytes.ToByteArray();
						}
						evt98.eventType = pms.FieldIndex;
						evt98.updateWay = pms.Way;
						evt98.curs = pms.Curs;
						if(this.grenadesExplosionPoints.ContainsKey((int)pms.Curs[0]))
						{
							evt98.updateObj = this.grenadesExplosionPoints[pms.Curs[0]];
						}
						eventHandlers[evt98.eventType].Bubble(evt98);
					    evt98.Release();
						break;
					case 22100:
						ProxyModelUpdateEvent evt99 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Match-wide ints such as fightMode and remainPlayer are stored as-is;
						// this class never checks their range.
						this.fightMode = pms.Value.VInt;
						evt99.Value = pms.Value.VInt;
						evt99.eventType = pms.FieldIndex;
						evt99.updateWay = pms.Way;
						evt99.curs = pms.Curs;
						evt99.updateObj = this.fightMode;
						eventHandlers[evt99.eventType].Bubble(evt99);
					    evt99.Release();
						break;
					case 22101:
						ProxyModelUpdateEvent evt100 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.remainPlayer = pms.Value.VInt;
						evt100.Value = pms.Value.VInt;
						evt100.eventType = pms.FieldIndex;
						evt100.updateWay = pms.Way;
						evt100.curs = pms.Curs;
						evt100.updateObj = this.remainPlayer;
						eventHandlers[evt100.eventType].Bubble(evt100);
					    evt100.Release();
						break;
					case 22102:
						ProxyModelUpdateEvent evt101 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.battleConf = Io.Dranonix.ChijiProtocol.Pb.BattleConfDTO.Parser.ParseFrom(pms.Value.VBytes);
						evt101.eventType = pms.FieldIndex;
						evt101.updateWay = pms.Way;
						evt101.curs = pms.Curs;
						evt101.updateObj = this.battleConf;
						eventHandlers[evt101.eventType].Bubble(evt101);
					    evt101.Release();
						break;
					case 22103:
						ProxyModelUpdateEvent evt102 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// The new string goes into both Value and updateObj.
						this.sceneUUId = pms.Value.VString;
						evt102.Value = pms.Value.VString;
						evt102.eventType = pms.FieldIndex;
						evt102.updateWay = pms.Way;
						evt102.curs = pms.Curs;
						evt102.updateObj = this.sceneUUId;
						eventHandlers[evt102.eventType].Bubble(evt102);
					    evt102.Release();
						break;
					case 22104:
						ProxyModelUpdateEvent evt103 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.totalRank = pms.Value.VInt;
						evt103.Value = pms.Value.VInt;
						evt103.eventType = pms.FieldIndex;
						evt103.updateWay = pms.Way;
						evt103.curs = pms.Curs;
						evt103.updateObj = this.totalRank;
						eventHandlers[evt103.eventType].Bubble(evt103);
					    evt103.Release();
						break;
					case 22105:
						ProxyModelUpdateEvent evt104 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.isHostPlayerSpawned = pms.Value.VBool;
						evt104.Value = pms.Value.VBool;
						evt104.eventType = pms.FieldIndex;
						evt104.updateWay = pms.Way;
						evt104.curs = pms.Curs;
						evt104.updateObj = this.isHostPlayerSpawned;
						eventHandlers[evt104.eventType].Bubble(evt104);
					    evt104.Release();
						break;
					case 22106:
						ProxyModelUpdateEvent evt105 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.resultAmend = Io.Dranonix.ChijiProtocol.Pb.FightAmendResultDTO.Parser.ParseFrom(pms.Value.VBytes);
						evt105.eventType = pms.FieldIndex;
						evt105.updateWay = pms.Way;
						evt105.curs = pms.Curs;
						evt105.updateObj = this.resultAmend;
						eventHandlers[evt105.eventType].Bubble(evt105);
					    evt105.Release();
						break;
					case 22107:
						ProxyModelUpdateEvent evt106 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Vehicles follow the collection pattern keyed by vehicle uid. An Add
						// replaces the vehicle together with its passengers and weapons.
						if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add)
						{
							FightVehiclePM vehiclesItem106 = vehicles_blood(pms.Value.Data);
							if(this.vehicles.ContainsKey((int)vehiclesItem106.uid))
							{
								this.vehicles.Remove(vehiclesItem106.uid);
							}
							this.vehicles.Add(vehiclesItem106.uid, vehiclesItem106);
						}
						else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove)
						{
							this.vehicles.Remove(pms.Curs[pms.Curs.Count - 1]);
						}
						else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update)
						{
							this.vehicles.Clear();
							for(int j106 = 0; j106 < pms.Value.Data2.Count; j106++)
							{
								FightVehiclePM vehiclesItem106 = vehicles_blood(pms.Value.Data2[j106].Data);
								this.vehicles.Add(vehiclesItem106.uid, vehiclesItem106);
							}
						}
						evt106.eventType = pms.FieldIndex;
						evt106.updateWay = pms.Way;
						evt106.curs = pms.Curs;
						evt106.updateObj = this.vehicles;
						eventHandlers[evt106.eventType].Bubble(evt106);
					    evt106.Release();
						break;
					case 22108:
						ProxyModelUpdateEvent evt107 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Vehicle fields find the vehicle by Curs[0]; when it is absent the write
						// and updateObj are skipped but the event still bubbles.
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							this.vehicles[pms.Curs[0]].uid = pms.Value.VInt;
						}
						evt107.Value = pms.Value.VInt;
						evt107.eventType = pms.FieldIndex;
						evt107.updateWay = pms.Way;
						evt107.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							evt107.updateObj = this.vehicles[pms.Curs[0]];
						}
						eventHandlers[evt107.eventType].Bubble(evt107);
					    evt107.Release();
						break;
					case 22109:
						ProxyModelUpdateEvent evt108 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							this.vehicles[pms.Curs[0]].rid = pms.Value.VInt;
						}
						evt108.Value = pms.Value.VInt;
						evt108.eventType = pms.FieldIndex;
						evt108.updateWay = pms.Way;
						evt108.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							evt108.updateObj = this.vehicles[pms.Curs[0]];
						}
						eventHandlers[evt108.eventType].Bubble(evt108);
					    evt108.Release();
						break;
					case 22110:
						ProxyModelUpdateEvent evt109 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							this.vehicles[pms.Curs[0]].hp = pms.Value.VInt;
						}
						evt109.Value = pms.Value.VInt;
						evt109.eventType = pms.FieldIndex;
						evt109.updateWay = pms.Way;
						evt109.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							evt109.updateObj = this.vehicles[pms.Curs[0]];
						}
						eventHandlers[evt109.eventType].Bubble(evt109);
					    evt109.Release();
						break;
					case 22111:
						ProxyModelUpdateEvent evt110 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							this.vehicles[pms.Curs[0]].vehicleState = pms.Value.VInt;
						}
						evt110.Value = pms.Value.VInt;
						evt110.eventType = pms.FieldIndex;
						evt110.updateWay = pms.Way;
						evt110.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							evt110.updateObj = this.vehicles[pms.Curs[0]];
						}
						eventHandlers[evt110.eventType].Bubble(evt110);
					    evt110.Release();
						break;
					case 22112:
						ProxyModelUpdateEvent evt111 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							this.vehicles[pms.Curs[0]].gasAmount = pms.Value.VInt;
						}
						evt111.Value = pms.Value.VInt;
						evt111.eventType = pms.FieldIndex;
						evt111.updateWay = pms.Way;
						evt111.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							evt111.updateObj = this.vehicles[pms.Curs[0]];
						}
						eventHandlers[evt111.eventType].Bubble(evt111);
					    evt111.Release();
						break;
					case 22113:
						ProxyModelUpdateEvent evt112 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							this.vehicles[pms.Curs[0]].driverUId = pms.Value.VInt;
						}
						evt112.Value = pms.Value.VInt;
						evt112.eventType = pms.FieldIndex;
						evt112.updateWay = pms.Way;
						evt112.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							evt112.updateObj = this.vehicles[pms.Curs[0]];
						}
						eventHandlers[evt112.eventType].Bubble(evt112);
					    evt112.Release();
						break;
					case 22114:
						ProxyModelUpdateEvent evt113 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							// Passengers are nested under the vehicle in Curs[0], keyed by seat
							// uid, and for Remove the last Curs element is the seat uid. updateObj
							// is the vehicle.
							if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add)
							{
								FightVehicleSeatPM passengersItem113 = vehicles_passengers_blood(pms.Value.Data);
								if(this.vehicles[pms.Curs[0]].passengers.ContainsKey((int)passengersItem113.uid))
								{
									this.vehicles[pms.Curs[0]].passengers.Remove(passengersItem113.uid);
								}
								this.vehicles[pms.Curs[0]].passengers.Add(passengersItem113.uid, passengersItem113);
							}
							else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove)
							{
								this.vehicles[pms.Curs[0]].passengers.Remove(pms.Curs[pms.Curs.Count - 1]);
							}
							else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update)
							{
								this.vehicles[pms.Curs[0]].passengers.Clear();
								for(int j113 = 0; j113 < pms.Value.Data2.Count; j113++)
								{
									FightVehicleSeatPM passengersItem113 = vehicles_passengers_blood(pms.Value.Data2[j113].Data);
									this.vehicles[pms.Curs[0]].passengers.Add(passengersItem113.uid, passengersItem113);
								}
							}
						}
						evt113.eventType = pms.FieldIndex;
						evt113.updateWay = pms.Way;
						evt113.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							evt113.updateObj = this.vehicles[pms.Curs[0]];
						}
						eventHandlers[evt113.eventType].Bubble(evt113);
					    evt113.Release();
						break;
					case 22115:
						ProxyModelUpdateEvent evt114 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Seat fields need Curs [vehicleUid, seatUid]; the seat lookup only runs
						// after the vehicle is found.
						if(this.vehicles.ContainsKey((int)pms.Curs[0]) && this.vehicles[pms.Curs[0]].passengers.ContainsKey((int)pms.Curs[1]))
						{
							this.vehicles[pms.Curs[0]].passengers[pms.Curs[1]].uid = pms.Value.VInt;
						}
						evt114.Value = pms.Value.VInt;
						evt114.eventType = pms.FieldIndex;
						evt114.updateWay = pms.Way;
						evt114.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]) && this.vehicles[pms.Curs[0]].passengers.ContainsKey((int)pms.Curs[1]))
						{
							evt114.updateObj = this.vehicles[pms.Curs[0]].passengers[pms.Curs[1]];
						}
						eventHandlers[evt114.eventType].Bubble(evt114);
					    evt114.Release();
						break;
					case 22116:
						ProxyModelUpdateEvent evt115 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.vehicles.ContainsKey((int)pms.Curs[0]) && this.vehicles[pms.Curs[0]].passengers.ContainsKey((int)pms.Curs[1]))
						{
							this.vehicles[pms.Curs[0]].passengers[pms.Curs[1]].seatState = pms.Value.VInt;
						}
						evt115.Value = pms.Value.VInt;
						evt115.eventType = pms.FieldIndex;
						evt115.updateWay = pms.Way;
						evt115.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]) && this.vehicles[pms.Curs[0]].passengers.ContainsKey((int)pms.Curs[1]))
						{
							evt115.updateObj = this.vehicles[pms.Curs[0]].passengers[pms.Curs[1]];
						}
						eventHandlers[evt115.eventType].Bubble(evt115);
					    evt115.Release();
						break;
					case 22117:
						ProxyModelUpdateEvent evt116 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.vehicles.ContainsKey((int)pms.Curs[0]) && this.vehicles[pms.Curs[0]].passengers.ContainsKey((int)pms.Curs[1]))
						{
							this.vehicles[pms.Curs[0]].passengers[pms.Curs[1]].ownerUId = pms.Value.VInt;
						}
						evt116.Value = pms.Value.VInt;
						evt116.eventType = pms.FieldIndex;
						evt116.updateWay = pms.Way;
						evt116.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]) && this.vehicles[pms.Curs[0]].passengers.ContainsKey((int)pms.Curs[1]))
						{
							evt116.updateObj = this.vehicles[pms.Curs[0]].passengers[pms.Curs[1]];
						}
						eventHandlers[evt116.eventType].Bubble(evt116);
					    evt116.Release();
						break;
					case 22118:
						ProxyModelUpdateEvent evt117 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							this.vehicles[pms.Curs[0]].pos = pms.Value.VBytes.ToByteArray();
						}
						evt117.eventType = pms.FieldIndex;
						evt117.updateWay = pms.Way;
						evt117.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							evt117.updateObj = this.vehicles[pms.Curs[0]];
						}
						eventHandlers[evt117.eventType].Bubble(evt117);
					    evt117.Release();
						break;
					case 22119:
						ProxyModelUpdateEvent evt118 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							// A vehicle's dir is a single int in Value, unlike the byte-array dir
							// of grenades.
							this.vehicles[pms.Curs[0]].dir = pms.Value.VInt;
						}
						evt118.Value = pms.Value.VInt;
						evt118.eventType = pms.FieldIndex;
						evt118.updateWay = pms.Way;
						evt118.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							evt118.updateObj = this.vehicles[pms.Curs[0]];
						}
						eventHandlers[evt118.eventType].Bubble(evt118);
					    evt118.Release();
						break;
					case 22120:
						ProxyModelUpdateEvent evt119 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							this.vehicles[pms.Curs[0]].recentOwnerUId = pms.Value.VInt;
						}
						evt119.Value = pms.Value.VInt;
						evt119.eventType = pms.FieldIndex;
						evt119.updateWay = pms.Way;
						evt119.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							evt119.updateObj = this.vehicles[pms.Curs[0]];
						}
						eventHandlers[evt119.eventType].Bubble(evt119);
					    evt119.Release();
						break;
					case 22121:
						ProxyModelUpdateEvent evt120 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							this.vehicles[pms.Curs[0]].shield = pms.Value.VInt;
						}
						evt120.Value = pms.Value.VInt;
						evt120.eventType = pms.FieldIndex;
						evt120.updateWay = pms.Way;
						evt120.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							evt120.updateObj = this.vehicles[pms.Curs[0]];
						}
						eventHandlers[evt120.eventType].Bubble(evt120);
					    evt120.Release();
						break;
					case 22122:
						ProxyModelUpdateEvent evt121 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							// Vehicle weapons are keyed by slotIndex. An Add with an existing
							// slotIndex replaces that weapon, and Remove takes the slotIndex from
							// the last Curs element.
							if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add)
							{
								FightVehicleWeaponPM weaponSlotItem121 = vehicles_weaponSlot_blood(pms.Value.Data);
								if(this.vehicles[pms.Curs[0]].weaponSlot.ContainsKey((int)weaponSlotItem121.slotIndex))
								{
									this.vehicles[pms.Curs[0]].weaponSlot.Remove(weaponSlotItem121.slotIndex);
								}
								this.vehicles[pms.Curs[0]].weaponSlot.Add(weaponSlotItem121.slotIndex, weaponSlotItem121);
							}
							else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove)
							{
								this.vehicles[pms.Curs[0]].weaponSlot.Remove(pms.Curs[pms.Curs.Count - 1]);
							}
							else if(pms.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update)
							{
								this.vehicles[pms.Curs[0]].weaponSlot.Clear();
								for(int j121 = 0; j121 < pms.Value.Data2.Count; j121++)
								{
									FightVehicleWeaponPM weaponSlotItem121 = vehicles_weaponSlot_blood(pms.Value.Data2[j121].Data);
									this.vehicles[pms.Curs[0]].weaponSlot.Add(weaponSlotItem121.slotIndex, weaponSlotItem121);
								}
							}
						}
						evt121.eventType = pms.FieldIndex;
						evt121.updateWay = pms.Way;
						evt121.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							evt121.updateObj = this.vehicles[pms.Curs[0]];
						}
						eventHandlers[evt121.eventType].Bubble(evt121);
					    evt121.Release();
						break;
					case 22123:
						ProxyModelUpdateEvent evt122 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Vehicle weapon fields need Curs [vehicleUid, slotIndex]. Curs [40, 1]
						// with VInt 20 for 22126 sets vehicles[40].weaponSlot[1].curAmmo to 20.
						if(this.vehicles.ContainsKey((int)pms.Curs[0]) && this.vehicles[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]))
						{
							this.vehicles[pms.Curs[0]].weaponSlot[pms.Curs[1]].slotIndex = pms.Value.VInt;
						}
						evt122.Value = pms.Value.VInt;
						evt122.eventType = pms.FieldIndex;
						evt122.updateWay = pms.Way;
						evt122.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]) && this.vehicles[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]))
						{
							evt122.updateObj = this.vehicles[pms.Curs[0]].weaponSlot[pms.Curs[1]];
						}
						eventHandlers[evt122.eventType].Bubble(evt122);
					    evt122.Release();
						break;
					case 22124:
						ProxyModelUpdateEvent evt123 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.vehicles.ContainsKey((int)pms.Curs[0]) && this.vehicles[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]))
						{
							this.vehicles[pms.Curs[0]].weaponSlot[pms.Curs[1]].rid = pms.Value.VInt;
						}
						evt123.Value = pms.Value.VInt;
						evt123.eventType = pms.FieldIndex;
						evt123.updateWay = pms.Way;
						evt123.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]) && this.vehicles[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]))
						{
							evt123.updateObj = this.vehicles[pms.Curs[0]].weaponSlot[pms.Curs[1]];
						}
						eventHandlers[evt123.eventType].Bubble(evt123);
					    evt123.Release();
						break;
					case 22125:
						ProxyModelUpdateEvent evt124 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.vehicles.ContainsKey((int)pms.Curs[0]) && this.vehicles[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]))
						{
							this.vehicles[pms.Curs[0]].weaponSlot[pms.Curs[1]].uid = pms.Value.VInt;
						}
						evt124.Value = pms.Value.VInt;
						evt124.eventType = pms.FieldIndex;
						evt124.updateWay = pms.Way;
						evt124.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]) && this.vehicles[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]))
						{
							evt124.updateObj = this.vehicles[pms.Curs[0]].weaponSlot[pms.Curs[1]];
						}
						eventHandlers[evt124.eventType].Bubble(evt124);
					    evt124.Release();
						break;
					case 22126:
						ProxyModelUpdateEvent evt125 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.vehicles.ContainsKey((int)pms.Curs[0]) && this.vehicles[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]))
						{
							this.vehicles[pms.Curs[0]].weaponSlot[pms.Curs[1]].curAmmo = pms.Value.VInt;
						}
						evt125.Value = pms.Value.VInt;
						evt125.eventType = pms.FieldIndex;
						evt125.updateWay = pms.Way;
						evt125.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]) && this.vehicles[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]))
						{
							evt125.updateObj = this.vehicles[pms.Curs[0]].weaponSlot[pms.Curs[1]];
						}
						eventHandlers[evt125.eventType].Bubble(evt125);
					    evt125.Release();
						break;
					case 22127:
						ProxyModelUpdateEvent evt126 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.vehicles.ContainsKey((int)pms.Curs[0]) && this.vehicles[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]))
						{
							this.vehicles[pms.Curs[0]].weaponSlot[pms.Curs[1]].shootNotify = pms.Value.VInt;
						}
						evt126.Value = pms.Value.VInt;
						evt126.eventType = pms.FieldIndex;
						evt126.updateWay = pms.Way;
						evt126.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]) && this.vehicles[pms.Curs[0]].weaponSlot.ContainsKey((int)pms.Curs[1]))
						{
							evt126.updateObj = this.vehicles[pms.Curs[0]].weaponSlot[pms.Curs[1]];
						}
						eventHandlers[evt126.eventType].Bubble(evt126);
					    evt126.Release();
						break;
					case 22128:
						ProxyModelUpdateEvent evt127 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							// activeWeapon is stored as a plain int; nothing here checks that it
							// matches a key in weaponSlot.
							this.vehicles[pms.Curs[0]].activeWeapon = pms.Value.VInt;
						}
						evt127.Value = pms.Value.VInt;
						evt127.eventType = pms.FieldIndex;
						evt127.updateWay = pms.Way;
						evt127.curs = pms.Curs;
						if(this.vehicles.ContainsKey((int)pms.Curs[0]))
						{
							evt127.updateObj = this.vehicles[pms.Curs[0]];
						}
						eventHandlers[evt127.eventType].Bubble(evt127);
					    evt127.Release();
						break;
					case 22129:
						ProxyModelUpdateEvent evt128 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Stored and forwarded as a plain int; this class does not interpret it.
						this.magicPos = pms.Value.VInt;
						evt128.Value = pms.Value.VInt;
						evt128.eventType = pms.FieldIndex;
						evt128.updateWay = pms.Way;
						evt128.curs = pms.Curs;
						evt128.updateObj = this.magicPos;
						eventHandlers[evt128.eventType].Bubble(evt128);
					    evt128.Release();
						break;
					case 22130:
						ProxyModelUpdateEvent evt129 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.voiceChatToggle = pms.Value.VBool;
						evt129.Value = pms.Value.VBool;
						evt129.eventType = pms.FieldIndex;
						evt129.updateWay = pms.Way;
						evt129.curs = pms.Curs;
						evt129.updateObj = this.voiceChatToggle;
						eventHandlers[evt129.eventType].Bubble(evt129);
					    evt129.Release();
						break;
					case 22131:
						ProxyModelUpdateEvent evt130 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Replaced wholesale like the other message fields, with the new message
						// as updateObj.
						this.spawnBullets = Io.Dranonix.ChijiProtocol.Pb.SpawnBulletsDTO.Parser.ParseFrom(pms.Value.VBytes);
						evt130.eventType = pms.FieldIndex;
						evt130.updateWay = pms.Way;
						evt130.curs = pms.Curs;
						evt130.updateObj = this.spawnBullets;
						eventHandlers[evt130.eventType].Bubble(evt130);
					    evt130.Release();
						break;
					case 22132:
						ProxyModelUpdateEvent evt131 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.fightCountdown = pms.Value.VInt;
						evt131.Value = pms.Value.VInt;
						evt131.eventType = pms.FieldIndex;
						evt131.updateWay = pms.Way;
						evt131.curs = pms.Curs;
						evt131.updateObj = this.fightCountdown;
						eventHandlers[evt131.eventType].Bubble(evt131);
					    evt131.Release();
						break;
					case 22133:
						ProxyModelUpdateEvent evt132 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.interceptSafeZone = Io.Dranonix.ChijiProtocol.Pb.SafeZoneDTO.Parser.ParseFrom(pms.Value.VBytes);
						evt132.eventType = pms.FieldIndex;
						evt132.updateWay = pms.Way;
						evt132.curs = pms.Curs;
						evt132.updateObj = this.interceptSafeZone;
						eventHandlers[evt132.eventType].Bubble(evt132);
					    evt132.Release();
						break;
					case 22134:
						ProxyModelUpdateEvent evt133 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.titanResult = Io.Dranonix.ChijiProtocol.Pb.TitanFightResultDTO.Parser.ParseFrom(pms.Value.VBytes);
						evt133.eventType = pms.FieldIndex;
						evt133.updateWay = pms.Way;
						evt133.curs = pms.Curs;
						evt133.updateObj = this.titanResult;
						eventHandlers[evt133.eventType].Bubble(evt133);
					    evt133.Release();
						break;
					case 22135:
						ProxyModelUpdateEvent evt134 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						this.sceneItemAutoPickTrigger = Io.Dranonix.ChijiProtocol.Pb.SceneItemAutoPickDTO.Parser.ParseFrom(pms.Value.VBytes);
						evt134.eventType = pms.FieldIndex;
						evt134.updateWay = pms.Way;
						evt134.curs = pms.Curs;
						evt134.updateObj = this.sceneItemAutoPickTrigger;
						eventHandlers[evt134.eventType].Bubble(evt134);
					    evt134.Release();
						break;
					case 22136:
						ProxyModelUpdateEvent evt135 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
						// Stored and forwarded as a plain int in Value and updateObj, the same as
						// the other top-level scalars.
						this.winTeam = pms.Value.VInt;
						evt135.Value = pms.Value.VInt;
						evt135.eventType = pms.FieldIndex;
						evt135.updateWay = pms.Way;
						evt135.curs = pms.Curs;
						evt135.updateObj = this.winTeam;
						eventHandlers[evt135.eventType].Bubble(evt135);
					    evt135.Release();
						break;
				}
			}
		}
	}
}
