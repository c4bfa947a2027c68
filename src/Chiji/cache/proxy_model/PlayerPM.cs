/*
 * Keeps a client-side copy of one player's state, filled from server protobuf lists in which each
 * entry names a field by a numeric index (20002 to 20055) and carries its value. blood applies a
 * full snapshot, registers the object in the shared caches dictionary under 20001 and bubbles one
 * event carrying the whole object. update applies field-level changes and bubbles one pooled event
 * per change to the listener registered for that field's index. Daily tasks are nested objects
 * with their own indexes (20027 to 20029), built by dailyTasks_blood. Both entry points use the
 * eventHandlers and caches dictionaries borrowed from the ProxyModelHandler passed to the
 * constructor.
 */
namespace Chiji.cache.proxy_model
{
/// <summary>
/// Holds the player's fields as public members so UI and game code can read them directly. Writes
/// come from blood and update, and listeners learn of each write through the event dispatch in
/// those methods.
/// </summary>
public class PlayerPM : Chiji.Network.ProxyCache
{
	/// <summary>
	/// 主体ID
	/// </summary>
	private const int cacheId = 20001;
	/// <summary>
	/// 角色Id
	/// </summary>
	public int uid;
	/// <summary>
	/// 角色昵称
	/// </summary>
	public string nickname = string.Empty;
	/// <summary>
	/// 性别
	/// </summary>
	public int gender;
	/// <summary>
	/// 点券
	/// </summary>
	public int cash1;
	/// <summary>
	/// 元宝
	/// </summary>
	public int cash2;
	/// <summary>
	/// 当前头部装备对应的服装ID
	/// </summary>
	public int equipHat;
	/// <summary>
	/// 当前背部装备对应的服装ID
	/// </summary>
	public int equipBackpack;
	/// <summary>
	/// 拥有的头部对应的服装ID、等级
	/// </summary>
	public System.Collections.Generic.Dictionary<int, int> ownedHat = new System.Collections.Generic.Dictionary<int, int>();
	/// <summary>
	/// 拥有的背部对应的服装ID、等级
	/// </summary>
	public System.Collections.Generic.Dictionary<int, int> ownedBackpack = new System.Collections.Generic.Dictionary<int, int>();
	/// <summary>
	/// 当前头部装备皮肤
	/// </summary>
	public int bestHat;
	/// <summary>
	/// 当前背部装备皮肤
	/// </summary>
	public int bestBackpack;
	/// <summary>
	/// 当前角色等级
	/// </summary>
	public int level;
	/// <summary>
	/// 当前角色经验值
	/// </summary>
	public int exp;
	/// <summary>
	/// 当前头部升级次数
	/// </summary>
	public int hatLevel;
	/// <summary>
	/// 当前背部升级次数
	/// </summary>
	public int backpackLevel;
	/// <summary>
	/// 碎片key：物品id，value：拥有物品数量
	/// </summary>
	public System.Collections.Generic.Dictionary<int, int> chipMap = new System.Collections.Generic.Dictionary<int, int>();
	/// <summary>
	/// 签到奖励：最近刷新时间
	/// </summary>
	public int signRewardFreshTime;
	/// <summary>
	/// 每月签到领取情况
	/// </summary>
	public int signRewardRecord;
	/// <summary>
	/// 是否可以领取每日签到奖励
	/// </summary>
	public bool signGetItemTrigger;
	/// <summary>
	/// 每日任务：最近刷新时间
	/// </summary>
	public int dailyFreshTime;
	/// <summary>
	/// 每周活跃度奖励领取情况
	/// </summary>
	public Google.Protobuf.Collections.RepeatedField<int> weeklyRewards = new Google.Protobuf.Collections.RepeatedField<int>();
	/// <summary>
	/// 每周活跃度
	/// </summary>
	public int weeklyActivity;
	/// <summary>
	/// 每日活跃度奖励领取情况
	/// </summary>
	public Google.Protobuf.Collections.RepeatedField<int> dailyRewards = new Google.Protobuf.Collections.RepeatedField<int>();
	/// <summary>
	/// 每日活跃度
	/// </summary>
	public int dailyActivity;
	/// <summary>
	/// 每日任务：key：任务模板id，value：每日任务信息
	/// </summary>
	public System.Collections.Generic.Dictionary<int, DailyTaskPM> dailyTasks = new System.Collections.Generic.Dictionary<int, DailyTaskPM>();
	/// <summary>
	/// 每日任务是否领取
	/// </summary>
	public bool dailyTaskGetItemTrigger;
	/// <summary>
	/// 玩家拥有的拾荒者
	/// </summary>
	public Google.Protobuf.Collections.RepeatedField<int> agents = new Google.Protobuf.Collections.RepeatedField<int>();
	/// <summary>
	/// 玩家装备的拾荒者
	/// </summary>
	public int equipAgent;
	/// <summary>
	/// 玩家拥有的技能
	/// </summary>
	public Google.Protobuf.Collections.RepeatedField<int> skills = new Google.Protobuf.Collections.RepeatedField<int>();
	/// <summary>
	/// 玩家装备的主动技能
	/// </summary>
	public int equipSkill;
	/// <summary>
	/// 玩家装备的被动技能
	/// </summary>
	public int equipPassiveSkill;
	/// <summary>
	/// 玩家购买月卡情况
	/// </summary>
	public Google.Protobuf.Collections.RepeatedField<int> rechargeRecord = new Google.Protobuf.Collections.RepeatedField<int>();
	/// <summary>
	/// 玩家月卡剩余天数
	/// </summary>
	public int mvpDiscountRemainTime;
	/// <summary>
	/// 玩家月卡额外奖励次数
	/// </summary>
	public int mvpRewardCount;
	/// <summary>
	/// 玩家所在服务器状态
	/// </summary>
	public int status;
	/// <summary>
	/// 是否创建角色
	/// </summary>
	public bool createCharacterTrigger;
	/// <summary>
	/// 重定向的战斗服务器信息
	/// </summary>
	public Io.Dranonix.ChijiProtocol.Pb.FightStartDTO redirectFightServer = new Io.Dranonix.ChijiProtocol.Pb.FightStartDTO();
	/// <summary>
	/// 玩家装备的降落伞信息
	/// </summary>
	public Io.Dranonix.ChijiProtocol.Pb.EquipParachuteDTO equipParachute = new Io.Dranonix.ChijiProtocol.Pb.EquipParachuteDTO();
	/// <summary>
	/// 玩家拥有的普通降落伞ID和数量
	/// </summary>
	public System.Collections.Generic.Dictionary<int, int> playerOwnedParachuteBase = new System.Collections.Generic.Dictionary<int, int>();
	/// <summary>
	/// 玩家拥有的高级降落伞ID和数量
	/// </summary>
	public System.Collections.Generic.Dictionary<int, int> playerOwnedParachute = new System.Collections.Generic.Dictionary<int, int>();
	/// <summary>
	/// 玩家国家
	/// </summary>
	public int nation;
	/// <summary>
	/// 玩家每周获得的元宝数
	/// </summary>
	public int weeklyEarnCash2;
	/// <summary>
	/// 玩家是否绑定了facebook
	/// </summary>
	public bool facebookBind;
	/// <summary>
	/// 玩家是否绑定了google
	/// </summary>
	public bool googleBind;
	/// <summary>
	/// 玩家所在分区
	/// </summary>
	public int zone;
	/// <summary>
	/// 玩家是否领取了sdk奖励
	/// </summary>
	public bool sdkReward;
	/// <summary>
	/// 玩家solo模式数据
	/// </summary>
	public Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO soloStat = new Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO();
	/// <summary>
	/// 玩家2人模式数据
	/// </summary>
	public Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO team2Stat = new Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO();
	/// <summary>
	/// 玩家4人模式数据
	/// </summary>
	public Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO team4Stat = new Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO();
	/// <summary>
	/// 玩家遗留模式数据
	/// </summary>
	public Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO oldStat = new Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO();
	/// <summary>
	/// 每日登录可以领取的宝箱免费一次
	/// </summary>
	public bool hasFreeChest;

	/// <summary>
	/// Same dictionary instance as the handler's, not a copy: the indexer lookups below throw
	/// KeyNotFoundException for any field index that has no registered listener.
	/// </summary>
	private System.Collections.Generic.Dictionary<int, Chiji.Network.ProxyModelUpdateListener> eventHandlers;
	/// <summary>
	/// Shared with the handler, so the entry blood writes under cacheId can be seen by every holder
	/// of that dictionary.
	/// </summary>
	private System.Collections.Generic.Dictionary<int, Chiji.Network.ProxyCache> caches;
	private ProxyModelHandler handler;
	
	/// <summary>
	/// 类构造函数，传入代理类处理器
	/// </summary>
	public PlayerPM(ProxyModelHandler pmHandler)
	{
		// All three assignments copy references, so later changes the handler makes to its
		// dictionaries are seen here and the reverse.
		this.eventHandlers = pmHandler.eventHandlers;
		this.caches = pmHandler.caches;
		this.handler = pmHandler;
	}
	
	/// <summary>
	/// 根据返回数据，覆盖类所有属性信息
	/// </summary>
	public void blood(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO> data)
	{
		// Entries are applied in list order, so if one index appears twice, a scalar field keeps
		// the later value. Indexes with no matching case fall through the switch and are skipped;
		// fields not named in data keep their current values.
		for (int i = 0; i < data.Count; i++) {
			Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO dto = data[i];
			switch (dto.FieldIndex) {
			case 20002:
				// Scalar cases read the typed slot of the value (VInt, VString or VBool) that
				// matches the field's type. Reading the wrong slot does not throw; it returns that
				// slot's protobuf default.
				this.uid = dto.Value.VInt;
			break;
			case 20003:
				// nickname takes VString, which for a protobuf string field is empty rather than
				// null when unset, so the initial string.Empty stays valid.
				this.nickname = dto.Value.VString;
			break;
			case 20004:
				this.gender = dto.Value.VInt;
			break;
			case 20005:
				this.cash1 = dto.Value.VInt;
			break;
			case 20006:
				this.cash2 = dto.Value.VInt;
			break;
			case 20007:
				this.equipHat = dto.Value.VInt;
			break;
			case 20008:
				this.equipBackpack = dto.Value.VInt;
			break;
			case 20009:
				// Map entries arrive one pair per entry: VInts[0] is the key and VInts[1] the
				// value, so VInts = [301, 2] gives ownedHat[301] = 2. Fewer than two ints throws
				// ArgumentOutOfRangeException. Dictionary.Add also throws ArgumentException if the
				// key is already there, so a second blood on the same instance with the same keys
				// fails here.
				this.ownedHat.Add(dto.Value.VInts[0], dto.Value.VInts[1]);
			break;
			case 20010:
				this.ownedBackpack.Add(dto.Value.VInts[0], dto.Value.VInts[1]);
			break;
			case 20011:
				this.bestHat = dto.Value.VInt;
			break;
			case 20012:
				this.bestBackpack = dto.Value.VInt;
			break;
			case 20013:
				this.level = dto.Value.VInt;
			break;
			case 20014:
				this.exp = dto.Value.VInt;
			break;
			case 20015:
				this.hatLevel = dto.Value.VInt;
			break;
			case 20016:
				this.backpackLevel = dto.Value.VInt;
			break;
			case 20017:
				// Same pair layout as the other maps: VInts = [4, 12] records 12 of item 4. Since
				// it is Add rather than assignment, the collection is expected to start without
				// that key.
				this.chipMap.Add(dto.Value.VInts[0], dto.Value.VInts[1]);
			break;
			case 20018:
				this.signRewardFreshTime = dto.Value.VInt;
			break;
			case 20019:
				this.signRewardRecord = dto.Value.VInt;
			break;
			case 20020:
				this.signGetItemTrigger = dto.Value.VBool;
			break;
			case 20021:
				this.dailyFreshTime = dto.Value.VInt;
			break;
			case 20022:
				// The field now holds the RepeatedField from the incoming dto itself, replacing
				// the initial empty list; the dto's list and this field are the same object from
				// here on.
				this.weeklyRewards = dto.Value.VInts;
			break;
			case 20023:
				this.weeklyActivity = dto.Value.VInt;
			break;
			case 20024:
				this.dailyRewards = dto.Value.VInts;
			break;
			case 20025:
				this.dailyActivity = dto.Value.VInt;
			break;
			case 20026:
				// The task's fields come from a nested entry list in Value.Data, parsed by
				// dailyTasks_blood.
				DailyTaskPM dailyTasks_vp_1 = dailyTasks_blood(dto.Value.Data);
				// The dictionary key is whatever taskRId the nested entries set; if they lack
				// index 20027, the key is the value a new DailyTaskPM starts with, and two such
				// tasks collide on Add.
				this.dailyTasks.Add(dailyTasks_vp_1.taskRId, dailyTasks_vp_1);
			break;
			case 20030:
				this.dailyTaskGetItemTrigger = dto.Value.VBool;
			break;
			case 20031:
				this.agents = dto.Value.VInts;
			break;
			case 20032:
				this.equipAgent = dto.Value.VInt;
			break;
			case 20033:
				this.skills = dto.Value.VInts;
			break;
			case 20034:
				this.equipSkill = dto.Value.VInt;
			break;
			case 20035:
				this.equipPassiveSkill = dto.Value.VInt;
			break;
			case 20036:
				this.rechargeRecord = dto.Value.VInts;
			break;
			case 20037:
				this.mvpDiscountRemainTime = dto.Value.VInt;
			break;
			case 20038:
				this.mvpRewardCount = dto.Value.VInt;
			break;
			case 20039:
				this.status = dto.Value.VInt;
			break;
			case 20040:
				this.createCharacterTrigger = dto.Value.VBool;
			break;
			case 20041:
				// Message fields arrive serialized in VBytes and are parsed into a fresh object;
				// malformed bytes make ParseFrom throw InvalidProtocolBufferException, which stops
				// the loop with earlier entries already applied.
				this.redirectFightServer = Io.Dranonix.ChijiProtocol.Pb.FightStartDTO.Parser.ParseFrom(dto.Value.VBytes);
			break;
			case 20042:
				this.equipParachute = Io.Dranonix.ChijiProtocol.Pb.EquipParachuteDTO.Parser.ParseFrom(dto.Value.VBytes);
			break;
			case 20043:
				// Key is the parachute ID and value the count, read from the same two-int VInts
				// layout as the other maps.
				this.playerOwnedParachuteBase.Add(dto.Value.VInts[0], dto.Value.VInts[1]);
			break;
			case 20044:
				this.playerOwnedParachute.Add(dto.Value.VInts[0], dto.Value.VInts[1]);
			break;
			case 20045:
				this.nation = dto.Value.VInt;
			break;
			case 20046:
				this.weeklyEarnCash2 = dto.Value.VInt;
			break;
			case 20047:
				this.facebookBind = dto.Value.VBool;
			break;
			case 20048:
				this.googleBind = dto.Value.VBool;
			break;
			case 20049:
				this.zone = dto.Value.VInt;
			break;
			case 20050:
				this.sdkReward = dto.Value.VBool;
			break;
			case 20051:
				// Each stat slot is a separate message object parsed from its own bytes, so the
				// four modes never share an instance.
				this.soloStat = Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO.Parser.ParseFrom(dto.Value.VBytes);
			break;
			case 20052:
				this.team2Stat = Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO.Parser.ParseFrom(dto.Value.VBytes);
			break;
			case 20053:
				this.team4Stat = Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO.Parser.ParseFrom(dto.Value.VBytes);
			break;
			case 20054:
				this.oldStat = Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO.Parser.ParseFrom(dto.Value.VBytes);
			break;
			case 20055:
				this.hasFreeChest = dto.Value.VBool;
			break;
			}
		
		}
		
		// Removing any earlier entry before Add keeps Add from throwing ArgumentException when
		// blood runs again, and leaves this instance as the one stored under cacheId.
		if (caches.ContainsKey(cacheId)) {
			caches.Remove(cacheId); 
		}
		caches.Add(cacheId, this);
		// The event object comes from a pool and is returned by Release after Bubble, so handlers
		// should read what they need during Bubble instead of keeping the event.
		Chiji.Network.ProxyModelUpdateEvent updateEvent = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
		// The snapshot event carries the whole object as updateObj; unlike the events in update,
		// it sets no Value, updateWay or curs.
		updateEvent.updateObj = this;
		updateEvent.eventType = cacheId;
		// Bubbling happens after the loop and the cache write, so a handler sees every field from
		// the snapshot and can already find this object in caches.
		this.eventHandlers[updateEvent.eventType].Bubble(updateEvent);
		updateEvent.Release();
	}
	
	/// <summary>
	/// Builds a new DailyTaskPM from one task's nested entries. Indexes 20027 to 20029 map to
	/// taskRId, count and status; any other index is skipped, and a field with no entry keeps the
	/// value a new DailyTaskPM starts with.
	/// </summary>
	private DailyTaskPM dailyTasks_blood(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO> data)
	{
		DailyTaskPM pm = new DailyTaskPM();
		// With nested entries [20027→12, 20028→3], the result has taskRId 12 and count 3, and
		// status is left untouched.
		for (int i = 0; i < data.Count; i++) {
			Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO dto = data[i];
			switch (dto.FieldIndex) {
			case 20027:
				pm.taskRId = dto.Value.VInt;
			break;
			case 20028:
				pm.count = dto.Value.VInt;
			break;
			case 20029:
				pm.status = dto.Value.VInt;
			break;
			}
		}
		return pm;
	}
	
	private Io.Dranonix.ChijiProtocol.Pb.FightStartDTO redirectFightServer_blood(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO> data)
	{
		Io.Dranonix.ChijiProtocol.Pb.FightStartDTO pm = new Io.Dranonix.ChijiProtocol.Pb.FightStartDTO();
		for (int i = 0; i < data.Count; i++) {
			Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO dto = data[i];
			switch (dto.FieldIndex) {
			}
		}
		return pm;
	}
	
	private Io.Dranonix.ChijiProtocol.Pb.EquipParachuteDTO equipParachute_blood(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO> data)
	{
		Io.Dranonix.ChijiProtocol.Pb.EquipParachuteDTO pm = new Io.Dranonix.ChijiProtocol.Pb.EquipParachuteDTO();
		for (int i = 0; i < data.Count; i++) {
			Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO dto = data[i];
			switch (dto.FieldIndex) {
			}
		}
		return pm;
	}
	
	private Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO soloStat_blood(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO> data)
	{
		Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO pm = new Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO();
		for (int i = 0; i < data.Count; i++) {
			Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO dto = data[i];
			switch (dto.FieldIndex) {
			}
		}
		return pm;
	}
	
	private Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO team2Stat_blood(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO> data)
	{
		Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO pm = new Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO();
		for (int i = 0; i < data.Count; i++) {
			Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO dto = data[i];
			switch (dto.FieldIndex) {
			}
		}
		return pm;
	}
	
	private Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO team4Stat_blood(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO> data)
	{
		Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO pm = new Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO();
		for (int i = 0; i < data.Count; i++) {
			Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO dto = data[i];
			switch (dto.FieldIndex) {
			}
		}
		return pm;
	}
	
	private Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO oldStat_blood(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO> data)
	{
		Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO pm = new Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO();
		for (int i = 0; i < data.Count; i++) {
			Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO dto = data[i];
			switch (dto.FieldIndex) {
			}
		}
		return pm;
	}
	
	/// <summary>
	/// 根据改变的数据局部刷新类属性信息
	/// </summary>
	public void update(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMUpdatePackDTO.Types.PMUpdateDTO> data)
	{
		// Each entry changes one field and fires its own event right away, so with two entries,
		// the listener for the first runs before the second field is written.
		for (int i = 0; i < data.Count; i++) {
			Io.Dranonix.CommonProtocol.Pb.PMUpdatePackDTO.Types.PMUpdateDTO dto = data[i];
			// Every case fetches a pooled event, writes the field, fills eventType with the
			// entry's field index, copies Way and Curs, sets updateObj, bubbles to eventHandlers
			// under that index, then releases the event. An index with no case is skipped without
			// an event.
			switch (dto.FieldIndex) {
			case 20002:
				// The event is fetched before the field is written; if an exception follows,
				// Release is not reached for this event.
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_1 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// For scalar fields, Value and updateObj both carry the new value: for VInt 7,
				// Value is 7 and updateObj is the boxed copy of uid, not a reference to the field.
				this.uid = dto.Value.VInt;
				updateEvent_vp_1.Value = dto.Value.VInt;
				updateEvent_vp_1.eventType = dto.FieldIndex;
				updateEvent_vp_1.updateWay = dto.Way;
				updateEvent_vp_1.curs = dto.Curs;
				updateEvent_vp_1.updateObj = this.uid;
				this.eventHandlers[updateEvent_vp_1.eventType].Bubble(updateEvent_vp_1);
				updateEvent_vp_1.Release();
			break;
			case 20003:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_2 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// Bubbling comes after the assignment, so a listener reading nickname from the
				// model sees the new name.
				this.nickname = dto.Value.VString;
				updateEvent_vp_2.Value = dto.Value.VString;
				updateEvent_vp_2.eventType = dto.FieldIndex;
				updateEvent_vp_2.updateWay = dto.Way;
				updateEvent_vp_2.curs = dto.Curs;
				updateEvent_vp_2.updateObj = this.nickname;
				this.eventHandlers[updateEvent_vp_2.eventType].Bubble(updateEvent_vp_2);
				updateEvent_vp_2.Release();
			break;
			case 20004:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_3 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.gender = dto.Value.VInt;
				updateEvent_vp_3.Value = dto.Value.VInt;
				updateEvent_vp_3.eventType = dto.FieldIndex;
				updateEvent_vp_3.updateWay = dto.Way;
				updateEvent_vp_3.curs = dto.Curs;
				updateEvent_vp_3.updateObj = this.gender;
				this.eventHandlers[updateEvent_vp_3.eventType].Bubble(updateEvent_vp_3);
				updateEvent_vp_3.Release();
			break;
			case 20005:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_4 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.cash1 = dto.Value.VInt;
				updateEvent_vp_4.Value = dto.Value.VInt;
				updateEvent_vp_4.eventType = dto.FieldIndex;
				updateEvent_vp_4.updateWay = dto.Way;
				updateEvent_vp_4.curs = dto.Curs;
				updateEvent_vp_4.updateObj = this.cash1;
				this.eventHandlers[updateEvent_vp_4.eventType].Bubble(updateEvent_vp_4);
				updateEvent_vp_4.Release();
			break;
			case 20006:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_5 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.cash2 = dto.Value.VInt;
				updateEvent_vp_5.Value = dto.Value.VInt;
				updateEvent_vp_5.eventType = dto.FieldIndex;
				updateEvent_vp_5.updateWay = dto.Way;
				updateEvent_vp_5.curs = dto.Curs;
				updateEvent_vp_5.updateObj = this.cash2;
				this.eventHandlers[updateEvent_vp_5.eventType].Bubble(updateEvent_vp_5);
				updateEvent_vp_5.Release();
			break;
			case 20007:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_6 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.equipHat = dto.Value.VInt;
				updateEvent_vp_6.Value = dto.Value.VInt;
				updateEvent_vp_6.eventType = dto.FieldIndex;
				updateEvent_vp_6.updateWay = dto.Way;
				updateEvent_vp_6.curs = dto.Curs;
				updateEvent_vp_6.updateObj = this.equipHat;
				this.eventHandlers[updateEvent_vp_6.eventType].Bubble(updateEvent_vp_6);
				updateEvent_vp_6.Release();
			break;
			case 20008:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_7 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.equipBackpack = dto.Value.VInt;
				updateEvent_vp_7.Value = dto.Value.VInt;
				updateEvent_vp_7.eventType = dto.FieldIndex;
				updateEvent_vp_7.updateWay = dto.Way;
				updateEvent_vp_7.curs = dto.Curs;
				updateEvent_vp_7.updateObj = this.equipBackpack;
				this.eventHandlers[updateEvent_vp_7.eventType].Bubble(updateEvent_vp_7);
				updateEvent_vp_7.Release();
			break;
			case 20009:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_8 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// For map fields, the key is the last element of Curs and the new value is VInt:
				// Curs = [7] with VInt 3 sets ownedHat[7] = 3, adding the key if absent. An empty
				// Curs gives index -1 and throws ArgumentOutOfRangeException.
				int ownedHat_vp_1 = dto.Curs[dto.Curs.Count - 1];
				if (this.ownedHat.ContainsKey(ownedHat_vp_1)) {
					this.ownedHat[ownedHat_vp_1] = dto.Value.VInt;
				}else {
				    this.ownedHat.Add(ownedHat_vp_1, dto.Value.VInt);
				}
				// The same upsert runs whatever dto.Way is. Value is not set for map fields, so
				// listeners find the changed key in curs and read the dictionary passed as
				// updateObj.
				updateEvent_vp_8.eventType = dto.FieldIndex;
				updateEvent_vp_8.updateWay = dto.Way;
				updateEvent_vp_8.curs = dto.Curs;
				updateEvent_vp_8.updateObj = this.ownedHat;
				this.eventHandlers[updateEvent_vp_8.eventType].Bubble(updateEvent_vp_8);
				updateEvent_vp_8.Release();
			break;
			case 20010:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_9 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// ownedBackpack follows the same upsert as ownedHat: Curs = [2, 9] with VInt 1
				// uses key 9, because only the last cursor element is read.
				int ownedBackpack_vp_1 = dto.Curs[dto.Curs.Count - 1];
				if (this.ownedBackpack.ContainsKey(ownedBackpack_vp_1)) {
					this.ownedBackpack[ownedBackpack_vp_1] = dto.Value.VInt;
				}else {
				    this.ownedBackpack.Add(ownedBackpack_vp_1, dto.Value.VInt);
				}
				updateEvent_vp_9.eventType = dto.FieldIndex;
				updateEvent_vp_9.updateWay = dto.Way;
				updateEvent_vp_9.curs = dto.Curs;
				updateEvent_vp_9.updateObj = this.ownedBackpack;
				this.eventHandlers[updateEvent_vp_9.eventType].Bubble(updateEvent_vp_9);
				updateEvent_vp_9.Release();
			break;
			case 20011:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_10 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.bestHat = dto.Value.VInt;
				updateEvent_vp_10.Value = dto.Value.VInt;
				updateEvent_vp_10.eventType = dto.FieldIndex;
				updateEvent_vp_10.updateWay = dto.Way;
				updateEvent_vp_10.curs = dto.Curs;
				updateEvent_vp_10.updateObj = this.bestHat;
				this.eventHandlers[updateEvent_vp_10.eventType].Bubble(updateEvent_vp_10);
				updateEvent_vp_10.Release();
			break;
			case 20012:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_11 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.bestBackpack = dto.Value.VInt;
				updateEvent_vp_11.Value = dto.Value.VInt;
				updateEvent_vp_11.eventType = dto.FieldIndex;
				updateEvent_vp_11.updateWay = dto.Way;
				updateEvent_vp_11.curs = dto.Curs;
				updateEvent_vp_11.updateObj = this.bestBackpack;
				this.eventHandlers[updateEvent_vp_11.eventType].Bubble(updateEvent_vp_11);
				updateEvent_vp_11.Release();
			break;
			case 20013:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_12 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.level = dto.Value.VInt;
				updateEvent_vp_12.Value = dto.Value.VInt;
				updateEvent_vp_12.eventType = dto.FieldIndex;
				updateEvent_vp_12.updateWay = dto.Way;
				updateEvent_vp_12.curs = dto.Curs;
				updateEvent_vp_12.updateObj = this.level;
				this.eventHandlers[updateEvent_vp_12.eventType].Bubble(updateEvent_vp_12);
				updateEvent_vp_12.Release();
			break;
			case 20014:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_13 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.exp = dto.Value.VInt;
				updateEvent_vp_13.Value = dto.Value.VInt;
				updateEvent_vp_13.eventType = dto.FieldIndex;
				updateEvent_vp_13.updateWay = dto.Way;
				updateEvent_vp_13.curs = dto.Curs;
				updateEvent_vp_13.updateObj = this.exp;
				this.eventHandlers[updateEvent_vp_13.eventType].Bubble(updateEvent_vp_13);
				updateEvent_vp_13.Release();
			break;
			case 20015:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_14 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.hatLevel = dto.Value.VInt;
				updateEvent_vp_14.Value = dto.Value.VInt;
				updateEvent_vp_14.eventType = dto.FieldIndex;
				updateEvent_vp_14.updateWay = dto.Way;
				updateEvent_vp_14.curs = dto.Curs;
				updateEvent_vp_14.updateObj = this.hatLevel;
				this.eventHandlers[updateEvent_vp_14.eventType].Bubble(updateEvent_vp_14);
				updateEvent_vp_14.Release();
			break;
			case 20016:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_15 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.backpackLevel = dto.Value.VInt;
				updateEvent_vp_15.Value = dto.Value.VInt;
				updateEvent_vp_15.eventType = dto.FieldIndex;
				updateEvent_vp_15.updateWay = dto.Way;
				updateEvent_vp_15.curs = dto.Curs;
				updateEvent_vp_15.updateObj = this.backpackLevel;
				this.eventHandlers[updateEvent_vp_15.eventType].Bubble(updateEvent_vp_15);
				updateEvent_vp_15.Release();
			break;
			case 20017:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_16 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// Curs = [4] with VInt 12 records 12 of item 4; a later entry with Curs = [4] and
				// VInt 0 keeps key 4 with value 0 rather than deleting it.
				int chipMap_vp_1 = dto.Curs[dto.Curs.Count - 1];
				if (this.chipMap.ContainsKey(chipMap_vp_1)) {
					this.chipMap[chipMap_vp_1] = dto.Value.VInt;
				}else {
				    this.chipMap.Add(chipMap_vp_1, dto.Value.VInt);
				}
				updateEvent_vp_16.eventType = dto.FieldIndex;
				updateEvent_vp_16.updateWay = dto.Way;
				updateEvent_vp_16.curs = dto.Curs;
				updateEvent_vp_16.updateObj = this.chipMap;
				this.eventHandlers[updateEvent_vp_16.eventType].Bubble(updateEvent_vp_16);
				updateEvent_vp_16.Release();
			break;
			case 20018:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_17 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.signRewardFreshTime = dto.Value.VInt;
				updateEvent_vp_17.Value = dto.Value.VInt;
				updateEvent_vp_17.eventType = dto.FieldIndex;
				updateEvent_vp_17.updateWay = dto.Way;
				updateEvent_vp_17.curs = dto.Curs;
				updateEvent_vp_17.updateObj = this.signRewardFreshTime;
				this.eventHandlers[updateEvent_vp_17.eventType].Bubble(updateEvent_vp_17);
				updateEvent_vp_17.Release();
			break;
			case 20019:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_18 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.signRewardRecord = dto.Value.VInt;
				updateEvent_vp_18.Value = dto.Value.VInt;
				updateEvent_vp_18.eventType = dto.FieldIndex;
				updateEvent_vp_18.updateWay = dto.Way;
				updateEvent_vp_18.curs = dto.Curs;
				updateEvent_vp_18.updateObj = this.signRewardRecord;
				this.eventHandlers[updateEvent_vp_18.eventType].Bubble(updateEvent_vp_18);
				updateEvent_vp_18.Release();
			break;
			case 20020:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_19 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.signGetItemTrigger = dto.Value.VBool;
				updateEvent_vp_19.Value = dto.Value.VBool;
				updateEvent_vp_19.eventType = dto.FieldIndex;
				updateEvent_vp_19.updateWay = dto.Way;
				updateEvent_vp_19.curs = dto.Curs;
				updateEvent_vp_19.updateObj = this.signGetItemTrigger;
				// The attached bytes are parsed only for this field and 20030. The field is
				// already written when the parse runs, so a parse failure leaves
				// signGetItemTrigger changed while no event is bubbled.
				updateEvent_vp_19.attachData = Io.Dranonix.ChijiProtocol.Pb.GoodsExchangePackDTO.Parser.ParseFrom(dto.Attach);
				this.eventHandlers[updateEvent_vp_19.eventType].Bubble(updateEvent_vp_19);
				updateEvent_vp_19.Release();
			break;
			case 20021:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_20 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.dailyFreshTime = dto.Value.VInt;
				updateEvent_vp_20.Value = dto.Value.VInt;
				updateEvent_vp_20.eventType = dto.FieldIndex;
				updateEvent_vp_20.updateWay = dto.Way;
				updateEvent_vp_20.curs = dto.Curs;
				updateEvent_vp_20.updateObj = this.dailyFreshTime;
				this.eventHandlers[updateEvent_vp_20.eventType].Bubble(updateEvent_vp_20);
				updateEvent_vp_20.Release();
			break;
			case 20022:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_21 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// Whatever dto.Way says, the whole list is replaced by the dto's RepeatedField and
				// no elements are merged, so updateObj is the new list instance.
				this.weeklyRewards = dto.Value.VInts;
				updateEvent_vp_21.eventType = dto.FieldIndex;
				updateEvent_vp_21.updateWay = dto.Way;
				updateEvent_vp_21.curs = dto.Curs;
				updateEvent_vp_21.updateObj = this.weeklyRewards;
				this.eventHandlers[updateEvent_vp_21.eventType].Bubble(updateEvent_vp_21);
				updateEvent_vp_21.Release();
			break;
			case 20023:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_22 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.weeklyActivity = dto.Value.VInt;
				updateEvent_vp_22.Value = dto.Value.VInt;
				updateEvent_vp_22.eventType = dto.FieldIndex;
				updateEvent_vp_22.updateWay = dto.Way;
				updateEvent_vp_22.curs = dto.Curs;
				updateEvent_vp_22.updateObj = this.weeklyActivity;
				this.eventHandlers[updateEvent_vp_22.eventType].Bubble(updateEvent_vp_22);
				updateEvent_vp_22.Release();
			break;
			case 20024:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_23 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.dailyRewards = dto.Value.VInts;
				updateEvent_vp_23.eventType = dto.FieldIndex;
				updateEvent_vp_23.updateWay = dto.Way;
				updateEvent_vp_23.curs = dto.Curs;
				updateEvent_vp_23.updateObj = this.dailyRewards;
				this.eventHandlers[updateEvent_vp_23.eventType].Bubble(updateEvent_vp_23);
				updateEvent_vp_23.Release();
			break;
			case 20025:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_24 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.dailyActivity = dto.Value.VInt;
				updateEvent_vp_24.Value = dto.Value.VInt;
				updateEvent_vp_24.eventType = dto.FieldIndex;
				updateEvent_vp_24.updateWay = dto.Way;
				updateEvent_vp_24.curs = dto.Curs;
				updateEvent_vp_24.updateObj = this.dailyActivity;
				this.eventHandlers[updateEvent_vp_24.eventType].Bubble(updateEvent_vp_24);
				updateEvent_vp_24.Release();
			break;
			case 20026:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_25 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// Only this collection branches on Way. Add builds one task from Value.Data and
				// replaces any task already stored under its taskRId.
				if (dto.Way == Io.Dranonix.CommonProtocol.Pb.PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add) {
					DailyTaskPM dailyTasks_vp_2 = dailyTasks_blood(dto.Value.Data);
					if (this.dailyTasks.ContainsKey(dailyTasks_vp_2.taskRId)) {
					    this.dailyTasks.Remove(dailyTasks_vp_2.taskRId);
					}
					this.dailyTasks.Add(dailyTasks_vp_2.taskRId, dailyTasks_vp_2);
				}else if (dto.Way == Io.Dranonix.CommonProtocol.Pb.PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove) {
					// Remove takes the task key from the last cursor element; Dictionary.Remove
					// returns false without throwing when the key is absent.
					this.dailyTasks.Remove(dto.Curs[dto.Curs.Count - 1]);
				}else if (dto.Way == Io.Dranonix.CommonProtocol.Pb.PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update) {
					// Update rebuilds the whole dictionary from the Data2 list; two entries with
					// the same taskRId make Add throw partway, leaving only the tasks added so
					// far. Any other Way value leaves dailyTasks as it was, but the event is still
					// bubbled.
					this.dailyTasks.Clear();
					for (int dailyTasks_vp_3 = 0; dailyTasks_vp_3 < dto.Value.Data2.Count; dailyTasks_vp_3++) {
						var dailyTasks_vp_4 = dto.Value.Data2[dailyTasks_vp_3];
						DailyTaskPM dailyTasks_vp_5 = dailyTasks_blood(dailyTasks_vp_4.Data);
						this.dailyTasks.Add(dailyTasks_vp_5.taskRId, dailyTasks_vp_5);
					}
				}
				updateEvent_vp_25.eventType = dto.FieldIndex;
				updateEvent_vp_25.updateWay = dto.Way;
				updateEvent_vp_25.curs = dto.Curs;
				updateEvent_vp_25.updateObj = this.dailyTasks;
				this.eventHandlers[updateEvent_vp_25.eventType].Bubble(updateEvent_vp_25);
				updateEvent_vp_25.Release();
			break;
			case 20027:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_26 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// Task sub-fields use Curs[0] as the key of the task they belong to. Curs = [12]
				// with VInt 15 sets dailyTasks[12].taskRId to 15, yet the task stays stored under
				// key 12.
				if (this.dailyTasks.ContainsKey(dto.Curs[0])) {
					this.dailyTasks[dto.Curs[0]].taskRId = dto.Value.VInt;
				}
				// Value is set even when no task matches; in that case updateObj is not assigned
				// by this case, so listeners should check the key in curs before using updateObj.
				updateEvent_vp_26.Value = dto.Value.VInt;
				updateEvent_vp_26.eventType = dto.FieldIndex;
				updateEvent_vp_26.updateWay = dto.Way;
				updateEvent_vp_26.curs = dto.Curs;
				if (this.dailyTasks.ContainsKey(dto.Curs[0])) {
					updateEvent_vp_26.updateObj = this.dailyTasks[dto.Curs[0]];
				}
				this.eventHandlers[updateEvent_vp_26.eventType].Bubble(updateEvent_vp_26);
				updateEvent_vp_26.Release();
			break;
			case 20028:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_27 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// count changes in place on the stored DailyTaskPM, so any code holding that task
				// object sees the new count without a fresh lookup.
				if (this.dailyTasks.ContainsKey(dto.Curs[0])) {
					this.dailyTasks[dto.Curs[0]].count = dto.Value.VInt;
				}
				updateEvent_vp_27.Value = dto.Value.VInt;
				updateEvent_vp_27.eventType = dto.FieldIndex;
				updateEvent_vp_27.updateWay = dto.Way;
				updateEvent_vp_27.curs = dto.Curs;
				if (this.dailyTasks.ContainsKey(dto.Curs[0])) {
					updateEvent_vp_27.updateObj = this.dailyTasks[dto.Curs[0]];
				}
				this.eventHandlers[updateEvent_vp_27.eventType].Bubble(updateEvent_vp_27);
				updateEvent_vp_27.Release();
			break;
			case 20029:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_28 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// A missing key skips the write but still bubbles the event, so listeners for
				// 20029 can be called for a task the model does not hold.
				if (this.dailyTasks.ContainsKey(dto.Curs[0])) {
					this.dailyTasks[dto.Curs[0]].status = dto.Value.VInt;
				}
				updateEvent_vp_28.Value = dto.Value.VInt;
				updateEvent_vp_28.eventType = dto.FieldIndex;
				updateEvent_vp_28.updateWay = dto.Way;
				updateEvent_vp_28.curs = dto.Curs;
				if (this.dailyTasks.ContainsKey(dto.Curs[0])) {
					updateEvent_vp_28.updateObj = this.dailyTasks[dto.Curs[0]];
				}
				this.eventHandlers[updateEvent_vp_28.eventType].Bubble(updateEvent_vp_28);
				updateEvent_vp_28.Release();
			break;
			case 20030:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_29 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.dailyTaskGetItemTrigger = dto.Value.VBool;
				updateEvent_vp_29.Value = dto.Value.VBool;
				updateEvent_vp_29.eventType = dto.FieldIndex;
				updateEvent_vp_29.updateWay = dto.Way;
				updateEvent_vp_29.curs = dto.Curs;
				updateEvent_vp_29.updateObj = this.dailyTaskGetItemTrigger;
				// Same pattern as 20020: the attachment is parsed after the flag is written and
				// before Bubble, so the listener receives both the new flag and the parsed pack.
				updateEvent_vp_29.attachData = Io.Dranonix.ChijiProtocol.Pb.GoodsExchangePackDTO.Parser.ParseFrom(dto.Attach);
				this.eventHandlers[updateEvent_vp_29.eventType].Bubble(updateEvent_vp_29);
				updateEvent_vp_29.Release();
			break;
			case 20031:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_30 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// The list of agents is swapped whole for the dto's RepeatedField; code that kept
				// the previous list instance keeps the old contents.
				this.agents = dto.Value.VInts;
				updateEvent_vp_30.eventType = dto.FieldIndex;
				updateEvent_vp_30.updateWay = dto.Way;
				updateEvent_vp_30.curs = dto.Curs;
				updateEvent_vp_30.updateObj = this.agents;
				this.eventHandlers[updateEvent_vp_30.eventType].Bubble(updateEvent_vp_30);
				updateEvent_vp_30.Release();
			break;
			case 20032:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_31 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.equipAgent = dto.Value.VInt;
				updateEvent_vp_31.Value = dto.Value.VInt;
				updateEvent_vp_31.eventType = dto.FieldIndex;
				updateEvent_vp_31.updateWay = dto.Way;
				updateEvent_vp_31.curs = dto.Curs;
				updateEvent_vp_31.updateObj = this.equipAgent;
				this.eventHandlers[updateEvent_vp_31.eventType].Bubble(updateEvent_vp_31);
				updateEvent_vp_31.Release();
			break;
			case 20033:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_32 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// skills is replaced the same way, so equipSkill and equipPassiveSkill, sent as
				// separate entries, are not checked against this list here.
				this.skills = dto.Value.VInts;
				updateEvent_vp_32.eventType = dto.FieldIndex;
				updateEvent_vp_32.updateWay = dto.Way;
				updateEvent_vp_32.curs = dto.Curs;
				updateEvent_vp_32.updateObj = this.skills;
				this.eventHandlers[updateEvent_vp_32.eventType].Bubble(updateEvent_vp_32);
				updateEvent_vp_32.Release();
			break;
			case 20034:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_33 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.equipSkill = dto.Value.VInt;
				updateEvent_vp_33.Value = dto.Value.VInt;
				updateEvent_vp_33.eventType = dto.FieldIndex;
				updateEvent_vp_33.updateWay = dto.Way;
				updateEvent_vp_33.curs = dto.Curs;
				updateEvent_vp_33.updateObj = this.equipSkill;
				this.eventHandlers[updateEvent_vp_33.eventType].Bubble(updateEvent_vp_33);
				updateEvent_vp_33.Release();
			break;
			case 20035:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_34 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.equipPassiveSkill = dto.Value.VInt;
				updateEvent_vp_34.Value = dto.Value.VInt;
				updateEvent_vp_34.eventType = dto.FieldIndex;
				updateEvent_vp_34.updateWay = dto.Way;
				updateEvent_vp_34.curs = dto.Curs;
				updateEvent_vp_34.updateObj = this.equipPassiveSkill;
				this.eventHandlers[updateEvent_vp_34.eventType].Bubble(updateEvent_vp_34);
				updateEvent_vp_34.Release();
			break;
			case 20036:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_35 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// Also a whole-list replacement; an empty VInts from the server leaves
				// rechargeRecord as an empty list, not null.
				this.rechargeRecord = dto.Value.VInts;
				updateEvent_vp_35.eventType = dto.FieldIndex;
				updateEvent_vp_35.updateWay = dto.Way;
				updateEvent_vp_35.curs = dto.Curs;
				updateEvent_vp_35.updateObj = this.rechargeRecord;
				this.eventHandlers[updateEvent_vp_35.eventType].Bubble(updateEvent_vp_35);
				updateEvent_vp_35.Release();
			break;
			case 20037:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_36 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.mvpDiscountRemainTime = dto.Value.VInt;
				updateEvent_vp_36.Value = dto.Value.VInt;
				updateEvent_vp_36.eventType = dto.FieldIndex;
				updateEvent_vp_36.updateWay = dto.Way;
				updateEvent_vp_36.curs = dto.Curs;
				updateEvent_vp_36.updateObj = this.mvpDiscountRemainTime;
				this.eventHandlers[updateEvent_vp_36.eventType].Bubble(updateEvent_vp_36);
				updateEvent_vp_36.Release();
			break;
			case 20038:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_37 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.mvpRewardCount = dto.Value.VInt;
				updateEvent_vp_37.Value = dto.Value.VInt;
				updateEvent_vp_37.eventType = dto.FieldIndex;
				updateEvent_vp_37.updateWay = dto.Way;
				updateEvent_vp_37.curs = dto.Curs;
				updateEvent_vp_37.updateObj = this.mvpRewardCount;
				this.eventHandlers[updateEvent_vp_37.eventType].Bubble(updateEvent_vp_37);
				updateEvent_vp_37.Release();
			break;
			case 20039:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_38 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// status here is the player's own field, not the status of a daily task, which is
				// written through index 20029.
				this.status = dto.Value.VInt;
				updateEvent_vp_38.Value = dto.Value.VInt;
				updateEvent_vp_38.eventType = dto.FieldIndex;
				updateEvent_vp_38.updateWay = dto.Way;
				updateEvent_vp_38.curs = dto.Curs;
				updateEvent_vp_38.updateObj = this.status;
				this.eventHandlers[updateEvent_vp_38.eventType].Bubble(updateEvent_vp_38);
				updateEvent_vp_38.Release();
			break;
			case 20040:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_39 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.createCharacterTrigger = dto.Value.VBool;
				updateEvent_vp_39.Value = dto.Value.VBool;
				updateEvent_vp_39.eventType = dto.FieldIndex;
				updateEvent_vp_39.updateWay = dto.Way;
				updateEvent_vp_39.curs = dto.Curs;
				updateEvent_vp_39.updateObj = this.createCharacterTrigger;
				this.eventHandlers[updateEvent_vp_39.eventType].Bubble(updateEvent_vp_39);
				updateEvent_vp_39.Release();
			break;
			case 20041:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_40 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// A new message object replaces the old one, so references taken before this
				// update still point to the previous object.
				this.redirectFightServer = Io.Dranonix.ChijiProtocol.Pb.FightStartDTO.Parser.ParseFrom(dto.Value.VBytes);
				updateEvent_vp_40.eventType = dto.FieldIndex;
				updateEvent_vp_40.updateWay = dto.Way;
				updateEvent_vp_40.curs = dto.Curs;
				updateEvent_vp_40.updateObj = this.redirectFightServer;
				this.eventHandlers[updateEvent_vp_40.eventType].Bubble(updateEvent_vp_40);
				updateEvent_vp_40.Release();
			break;
			case 20042:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_41 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// Parsed from VBytes like the snapshot in blood; updateObj is the freshly parsed
				// instance, and no Value is set.
				this.equipParachute = Io.Dranonix.ChijiProtocol.Pb.EquipParachuteDTO.Parser.ParseFrom(dto.Value.VBytes);
				updateEvent_vp_41.eventType = dto.FieldIndex;
				updateEvent_vp_41.updateWay = dto.Way;
				updateEvent_vp_41.curs = dto.Curs;
				updateEvent_vp_41.updateObj = this.equipParachute;
				this.eventHandlers[updateEvent_vp_41.eventType].Bubble(updateEvent_vp_41);
				updateEvent_vp_41.Release();
			break;
			case 20043:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_42 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// Same last-cursor upsert as the other maps: Curs = [5] with VInt 2 sets
				// playerOwnedParachuteBase[5] = 2.
				int playerOwnedParachuteBase_vp_1 = dto.Curs[dto.Curs.Count - 1];
				if (this.playerOwnedParachuteBase.ContainsKey(playerOwnedParachuteBase_vp_1)) {
					this.playerOwnedParachuteBase[playerOwnedParachuteBase_vp_1] = dto.Value.VInt;
				}else {
				    this.playerOwnedParachuteBase.Add(playerOwnedParachuteBase_vp_1, dto.Value.VInt);
				}
				updateEvent_vp_42.eventType = dto.FieldIndex;
				updateEvent_vp_42.updateWay = dto.Way;
				updateEvent_vp_42.curs = dto.Curs;
				updateEvent_vp_42.updateObj = this.playerOwnedParachuteBase;
				this.eventHandlers[updateEvent_vp_42.eventType].Bubble(updateEvent_vp_42);
				updateEvent_vp_42.Release();
			break;
			case 20044:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_43 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// Kept apart from playerOwnedParachuteBase; the same ID can exist in both
				// dictionaries with different counts.
				int playerOwnedParachute_vp_1 = dto.Curs[dto.Curs.Count - 1];
				if (this.playerOwnedParachute.ContainsKey(playerOwnedParachute_vp_1)) {
					this.playerOwnedParachute[playerOwnedParachute_vp_1] = dto.Value.VInt;
				}else {
				    this.playerOwnedParachute.Add(playerOwnedParachute_vp_1, dto.Value.VInt);
				}
				updateEvent_vp_43.eventType = dto.FieldIndex;
				updateEvent_vp_43.updateWay = dto.Way;
				updateEvent_vp_43.curs = dto.Curs;
				updateEvent_vp_43.updateObj = this.playerOwnedParachute;
				this.eventHandlers[updateEvent_vp_43.eventType].Bubble(updateEvent_vp_43);
				updateEvent_vp_43.Release();
			break;
			case 20045:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_44 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.nation = dto.Value.VInt;
				updateEvent_vp_44.Value = dto.Value.VInt;
				updateEvent_vp_44.eventType = dto.FieldIndex;
				updateEvent_vp_44.updateWay = dto.Way;
				updateEvent_vp_44.curs = dto.Curs;
				updateEvent_vp_44.updateObj = this.nation;
				this.eventHandlers[updateEvent_vp_44.eventType].Bubble(updateEvent_vp_44);
				updateEvent_vp_44.Release();
			break;
			case 20046:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_45 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.weeklyEarnCash2 = dto.Value.VInt;
				updateEvent_vp_45.Value = dto.Value.VInt;
				updateEvent_vp_45.eventType = dto.FieldIndex;
				updateEvent_vp_45.updateWay = dto.Way;
				updateEvent_vp_45.curs = dto.Curs;
				updateEvent_vp_45.updateObj = this.weeklyEarnCash2;
				this.eventHandlers[updateEvent_vp_45.eventType].Bubble(updateEvent_vp_45);
				updateEvent_vp_45.Release();
			break;
			case 20047:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_46 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// Boolean cases read VBool; an entry that carries no bool yields false, which
				// clears the flag.
				this.facebookBind = dto.Value.VBool;
				updateEvent_vp_46.Value = dto.Value.VBool;
				updateEvent_vp_46.eventType = dto.FieldIndex;
				updateEvent_vp_46.updateWay = dto.Way;
				updateEvent_vp_46.curs = dto.Curs;
				updateEvent_vp_46.updateObj = this.facebookBind;
				this.eventHandlers[updateEvent_vp_46.eventType].Bubble(updateEvent_vp_46);
				updateEvent_vp_46.Release();
			break;
			case 20048:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_47 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.googleBind = dto.Value.VBool;
				updateEvent_vp_47.Value = dto.Value.VBool;
				updateEvent_vp_47.eventType = dto.FieldIndex;
				updateEvent_vp_47.updateWay = dto.Way;
				updateEvent_vp_47.curs = dto.Curs;
				updateEvent_vp_47.updateObj = this.googleBind;
				this.eventHandlers[updateEvent_vp_47.eventType].Bubble(updateEvent_vp_47);
				updateEvent_vp_47.Release();
			break;
			case 20049:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_48 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.zone = dto.Value.VInt;
				updateEvent_vp_48.Value = dto.Value.VInt;
				updateEvent_vp_48.eventType = dto.FieldIndex;
				updateEvent_vp_48.updateWay = dto.Way;
				updateEvent_vp_48.curs = dto.Curs;
				updateEvent_vp_48.updateObj = this.zone;
				this.eventHandlers[updateEvent_vp_48.eventType].Bubble(updateEvent_vp_48);
				updateEvent_vp_48.Release();
			break;
			case 20050:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_49 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.sdkReward = dto.Value.VBool;
				updateEvent_vp_49.Value = dto.Value.VBool;
				updateEvent_vp_49.eventType = dto.FieldIndex;
				updateEvent_vp_49.updateWay = dto.Way;
				updateEvent_vp_49.curs = dto.Curs;
				updateEvent_vp_49.updateObj = this.sdkReward;
				this.eventHandlers[updateEvent_vp_49.eventType].Bubble(updateEvent_vp_49);
				updateEvent_vp_49.Release();
			break;
			case 20051:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_50 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// Each mode's stats message is replaced as a whole from bytes, so a partial update
				// still has to carry the full serialized message.
				this.soloStat = Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO.Parser.ParseFrom(dto.Value.VBytes);
				updateEvent_vp_50.eventType = dto.FieldIndex;
				updateEvent_vp_50.updateWay = dto.Way;
				updateEvent_vp_50.curs = dto.Curs;
				updateEvent_vp_50.updateObj = this.soloStat;
				this.eventHandlers[updateEvent_vp_50.eventType].Bubble(updateEvent_vp_50);
				updateEvent_vp_50.Release();
			break;
			case 20052:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_51 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.team2Stat = Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO.Parser.ParseFrom(dto.Value.VBytes);
				updateEvent_vp_51.eventType = dto.FieldIndex;
				updateEvent_vp_51.updateWay = dto.Way;
				updateEvent_vp_51.curs = dto.Curs;
				updateEvent_vp_51.updateObj = this.team2Stat;
				this.eventHandlers[updateEvent_vp_51.eventType].Bubble(updateEvent_vp_51);
				updateEvent_vp_51.Release();
			break;
			case 20053:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_52 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				this.team4Stat = Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO.Parser.ParseFrom(dto.Value.VBytes);
				updateEvent_vp_52.eventType = dto.FieldIndex;
				updateEvent_vp_52.updateWay = dto.Way;
				updateEvent_vp_52.curs = dto.Curs;
				updateEvent_vp_52.updateObj = this.team4Stat;
				this.eventHandlers[updateEvent_vp_52.eventType].Bubble(updateEvent_vp_52);
				updateEvent_vp_52.Release();
			break;
			case 20054:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_53 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// The oldStat message is parsed and bubbled independently of the other three stat
				// messages, so updating one mode leaves the others untouched.
				this.oldStat = Io.Dranonix.ChijiProtocol.Pb.PlayerTotalStatDTO.Parser.ParseFrom(dto.Value.VBytes);
				updateEvent_vp_53.eventType = dto.FieldIndex;
				updateEvent_vp_53.updateWay = dto.Way;
				updateEvent_vp_53.curs = dto.Curs;
				updateEvent_vp_53.updateObj = this.oldStat;
				this.eventHandlers[updateEvent_vp_53.eventType].Bubble(updateEvent_vp_53);
				updateEvent_vp_53.Release();
			break;
			case 20055:
				Chiji.Network.ProxyModelUpdateEvent updateEvent_vp_54 = Singleton<SmartReferencePool>.instance.Fetch<Chiji.Network.ProxyModelUpdateEvent>(32, 4);
				// Last case of the switch: entries with an index above 20055 match no case and
				// pass without any change or event.
				this.hasFreeChest = dto.Value.VBool;
				updateEvent_vp_54.Value = dto.Value.VBool;
				updateEvent_vp_54.eventType = dto.FieldIndex;
				updateEvent_vp_54.updateWay = dto.Way;
				updateEvent_vp_54.curs = dto.Curs;
				updateEvent_vp_54.updateObj = this.hasFreeChest;
				this.eventHandlers[updateEvent_vp_54.eventType].Bubble(updateEvent_vp_54);
				updateEvent_vp_54.Release();
			break;
			}
		}
	}
}
}
