/*
 * Loads flatbuffer tables of static game data from files in a staticdata folder, decrypts and
 * decompresses each one, and copies its rows into dictionaries that the public getters read. Init
 * fixes the base path once and calls LoadLocalData, which reads every file named by
 * StaticDataManifest one after another and then marks the manager ready. A second path works from
 * a remote file list: it compares MD5 hashes with saved .md5 files, loads unchanged files from
 * disk and queues download tasks for changed or unreadable ones. Download callbacks load, save and
 * hash each file, and the state becomes ready when the download list empties. Failures on that
 * path stop every task and reset the state through Cleanup, while _cached_objects keeps one root
 * table per type for CalculateCRC.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Chiji.Network;
using Google.FlatBuffers;
using Io.Dranonix.CommonProtocol.Pb;
using io.dranonix.chiji.fbs;
using Chiji.Game.Data;

namespace Chiji.Game.Data
{
	using Sound = io.dranonix.chiji.fbs.Sound;
	/// <summary>
	/// StaticDataManager: 用于管理静态数据。
	/// 静态数据试比较神奇的玩意，原本是有服务器来下发的，后面考虑到SDK的原因，
	/// 就变成了打入客户端包中的东西。可是，我们还是想对其进行热更新（在必要的情况下）。
	/// So, 我们还是要正确的处理这么一个东西（其实对于客户端来说它是直接写到代码里的）。
	/// 策略是：
	/// 1. 静态数据序列化成flat buffers，并随客户端版本发布， 客户端静态数据单件将其反序列化后直接访问；
	/// 2. 客户端启动后，后台与CDN做文件比对，下载新数据到本地；
	/// 3. 客户端再次启动后，第一步中的代码将优先访问本地数据。
	/// </summary>

	public class StaticDataManager : Singleton< StaticDataManager >
	{
		private const string staticdataBaseUrl = "http://cdn.example/static_model/chiji/{0}";
		/// <summary>
		/// Prefix put in front of each relative path from the file list when a download task is
		/// started. It starts empty, so the URL of a task is just the list entry's path unless
		/// something assigns this field first.
		/// </summary>
		private string staticdataUrl = string.Empty;
		/// <summary>
		/// Folder prefix ending in "/staticdata/", set once by Init. Every local data file, hash
		/// file and download target path is built by appending a bare file name to it, so it must
		/// keep its trailing slash.
		/// </summary>
		private string _basePath = null;
		/// <summary>
		/// 静态数据的状态
		/// </summary>
		private enum EState : int
		{
			/// <summary>
			/// UNINITIALIZED is the only state in which Init loads anything. INITIALIZING is the
			/// only state in which OnDataFileRetrieved acts. READY is what IsInitialized reports.
			/// Cleanup returns to UNINITIALIZED, so a later Init loads everything again.
			/// </summary>
			E_STATE_UNINITIALIZED	= 0,
			E_STATE_INITIALIZING	= 1,
			E_STATE_READY			= 2
		};

		/// <summary>
		/// 当前静态数据状态
		/// </summary>
		private EState _state = EState.E_STATE_UNINITIALIZED;

		/// <summary>
		/// 载入的静态数据对象，用于计算CRC。
		/// </summary>
		private System.Collections.Generic.List< IFlatbufferObject >	_cached_objects = new System.Collections.Generic.List< IFlatbufferObject >();

		/// <summary>
		/// Each of these holds the root table of the last loaded file of that type. Loading a file
		/// again replaces the reference, but the dictionaries filled from it only gain keys they
		/// lack, so rows already stored keep their old values.
		/// </summary>
		private EquipmentList_FBS _equipmentList = default(EquipmentList_FBS);
		private SupplyList_FBS _supplyList = default(SupplyList_FBS);
		private FirearmsList_FBS _firearmsList = default(FirearmsList_FBS);
		private BulletList_FBS _bulletList = default(BulletList_FBS);
		private PackageList_FBS _packageList = default(PackageList_FBS);
		private ParachuteInfoList_FBS _parachuteList = default(ParachuteInfoList_FBS);
		private TipTextList_FBS _tipTextList = default(TipTextList_FBS);
		private GrenadeList_FBS _grenadeList = default(GrenadeList_FBS);
		private ErrorInfoList_FBS _errorInfoList = default(ErrorInfoList_FBS);
		private CountryList_FBS _countryList = default(CountryList_FBS);
		private ShopItemList_FBS _shopItemList = default(ShopItemList_FBS);
		private MailTemplateList_FBS _mailTemplateList = default(MailTemplateList_FBS);
		private RechargeItemList_FBS _rechargeItemList = default(RechargeItemList_FBS);
		private SkillList_FBS _skillList = default(SkillList_FBS);
		private BuffWrapInfoList_FBS _buffWrapInfoList = default(BuffWrapInfoList_FBS);
		private AgentList_FBS _agentList = default(AgentList_FBS);
		private BuffArtInfoList_FBS _buffArtInfoList = default(BuffArtInfoList_FBS);
		private TitanInfoList_FBS _titanInfoList = default(TitanInfoList_FBS);
		private TitanFirearmList_FBS _titanFirearmList = default(TitanFirearmList_FBS);
		/// <summary>
		/// Filled from GameConfig and keyed by Rank. It is assigned through the indexer, so when
		/// two entries share a rank the later one wins, unlike the Rid maps, where the first row
		/// wins.
		/// </summary>
		private Dictionary<int, RankParachute> RankParachuteMap = new Dictionary<int, RankParachute>();
		/// <summary>
		/// Maps a shop row's ItemID to that row's Rid. An entry is added only when the Rid is new
		/// and the ItemID is new. For example, rows (Rid 5, ItemID 100) and (Rid 9, ItemID 100)
		/// leave 100 mapped to 5.
		/// </summary>
		public Dictionary<int, int> shopIdMap = new Dictionary<int, int>();
		
		/// <summary>
		/// These config tables stay at their default value until their file goes through
		/// LoadStruct. A later load of the same file replaces them as a whole.
		/// </summary>
		private FightConfig _fightSceneConfig = default(FightConfig);
		private GameConfig _gameConfig = default(GameConfig);
		private TitanFightConfig _titanFightConfig = default(TitanFightConfig);

		// Runtime内存对象
		public Dictionary< int, ParachuteInfo >			parachuteInfoMap = new Dictionary< int, ParachuteInfo >();
		/// <summary>
		/// Like the other public maps here, it is keyed by Rid and exposed as the live dictionary,
		/// so a caller's changes are seen by every other reader.
		/// </summary>
		public Dictionary< int, ParachuteBaseInfo >		parachuteBaseInfoMap = new Dictionary< int, ParachuteBaseInfo >();
		/// <summary>
		/// Rows are appended with no check for duplicates, so loading RecommendSpotList_FBS twice
		/// gives every spot twice.
		/// </summary>
		public List<RecommendSpot>               		_recommendSpotList = new List<RecommendSpot>();
		public Dictionary< int, Skill > _skillMap = new Dictionary<int, Skill> ();
		public Dictionary< int, BuffWrapInfo > _buffWrapInfoMap = new Dictionary<int, BuffWrapInfo> ();
		public Dictionary< int, Agent > _agentMap = new Dictionary<int, Agent> ();
		/// <summary>
		/// For the keyed maps from here on, LoadStruct adds a row only when its key is absent, so
		/// within one file the first row with a given Rid is kept and later duplicates are dropped
		/// without a message.
		/// </summary>
		public Dictionary< int, Equipment >	_equipmentSlots = new Dictionary< int, Equipment >();
		public Dictionary< int, Supply > _supplySlots = new Dictionary<int, Supply>();
		public Dictionary< int, Package > _packageSlots = new Dictionary<int, Package>();
		public Dictionary< int, FirearmsAccessories >	_firearmsAccessoriesesSlots = new Dictionary< int, FirearmsAccessories >();
		public Dictionary< int, Firearms > _firearmsSlots = new Dictionary<int, Firearms>();
		public Dictionary< int, Bullet > _bulletSlots = new Dictionary<int, Bullet>();
		//每日登录奖励静态数据容器
		public Dictionary< int, NewSignReward > newSignMap = new Dictionary<int, NewSignReward>();
		/// <summary>
		/// Sign-in maps are keyed by the row's Day, not by Rid.
		/// </summary>
		public Dictionary< int, SignReward > signMap = new Dictionary<int, SignReward>();
		/// <summary>
		/// Daily task and daily task reward maps are keyed by Rid.
		/// </summary>
		public Dictionary< int, DailyTask > dailyTaskMap = new Dictionary<int, DailyTask>();
		public Dictionary< int, DailyTaskReward > dailyTaskRewardMap = new Dictionary<int, DailyTaskReward>();
		public Dictionary< int, Grenade > _grenadeSlots = new Dictionary<int, Grenade>();
		public Dictionary< int, ErrorInfo > errorInfoMap = new Dictionary<int, ErrorInfo>();
		
		/// <summary>
		/// Key is a bit index of a tip's Type field and the value is the list of tip Ids that have
		/// that bit set. LoadStruct only checks bit 0, so 0 is the only key it ever creates.
		/// </summary>
		private Dictionary< int, List< int > > _tipTextMap = new Dictionary<int, List<int>>();
		/// <summary>
		/// Returns the live dictionary, not a copy.
		/// </summary>
		public Dictionary< int, List< int > > TipTextMap
		{
			get
			{
				return _tipTextMap;
			}
		}
		
		/// <summary>
		/// Outer key is a text Uid. The inner key is the language value (I18NType as int) and the
		/// inner value is the text for that language.
		/// </summary>
		private Dictionary< int, Dictionary< int, string > > _textResMap = new Dictionary<int, Dictionary<int, string>>();

		public Dictionary< int, NoticeInfo > noticeInfoMap = new Dictionary<int, NoticeInfo>();

		/// <summary>
		/// Most of the private maps below are read through one getter that does TryGetValue and
		/// returns the type's default on a miss. Another getter returns the whole dictionary.
		/// </summary>
		private Dictionary< int, Country > _countryMap = new Dictionary<int, Country>();
		private Dictionary< int, ShopItem > _shopItemMap = new Dictionary<int, ShopItem>();
		private Dictionary< int, MailTemplate > _mailTemplateMap = new Dictionary<int, MailTemplate>();
		private Dictionary< int, RewardMailHistory > _RewardMailMap = new Dictionary<int, RewardMailHistory>();
		private Dictionary< int , RechargeItem > _rechargeItemMap = new Dictionary<int, RechargeItem>();
		private Dictionary< int , TutorialInfo > _tutorialInfoMap = new Dictionary<int, TutorialInfo>();
		private Dictionary< int , ChestShopInfo > _chestShopInfoMap = new Dictionary<int, ChestShopInfo>();
		private Dictionary< int , CashItem > _cashItemMap = new Dictionary<int, CashItem>();
		private Dictionary< int , ChestInfo > _chestInfoMap = new Dictionary<int, ChestInfo>();
		/// <summary>
		/// Backpack level, hat level and player level maps are keyed by the row's Level, not by
		/// Rid.
		/// </summary>
		private Dictionary< int , BackpackLevelInfo > _backPackLevelInfoMap = new Dictionary<int, BackpackLevelInfo>();
		private Dictionary< int , BackpackInfo > _backPackInfoMap = new Dictionary<int, BackpackInfo>();
		private Dictionary< int , HatLevelInfo > _hatLevelInfoMap = new Dictionary<int, HatLevelInfo>();
		private Dictionary< int , HatInfo > _hatInfoMap = new Dictionary<int, HatInfo>();
		private Dictionary< int , PlayerLevelInfo > _playerLevelInfoMap = new Dictionary<int, PlayerLevelInfo>();
		private Dictionary< int , VehicleInfo > _vehicleInfoMap = new Dictionary<int, VehicleInfo>();
		private Dictionary< int , QuickChatInfo > _quickChatInfoMap = new Dictionary<int, QuickChatInfo>();
		private Dictionary< int , ShopSkill > _shopSkillMap = new Dictionary<int, ShopSkill>();
		private Dictionary< int , ShopAgent > _shopAgentMap = new Dictionary<int, ShopAgent>();
		private Dictionary<int , Mvp > _mvpMap = new Dictionary<int, Mvp>();
		/// <summary>
		/// Keyed by the sound row's Id field.
		/// </summary>
		private Dictionary< int, Sound > _soundMap = new Dictionary<int, Sound>();
		/// <summary>
		/// Titan maps are filled through the indexer, so for a repeated Rid the last row wins.
		/// </summary>
		private Dictionary< int , TitanInfo > _titanInfoMap = new Dictionary<int, TitanInfo>();
		public Dictionary< int , TitanFirearm > _titanFirearmMap = new Dictionary<int, TitanFirearm>();

		/// <summary>
		/// Read by GetGameStatusCode. The code shown here never adds an entry to it.
		/// </summary>
		private Dictionary< int, string > _statusCodeSlots = new Dictionary<int, string>();

		/// <summary>
		/// Joined with a file's base name to form the type name that LoadStruct resolves by
		/// reflection. For example, base name GameConfig becomes kPkgName + "GameConfig", whose
		/// static GetRootAsGameConfig builds the root object.
		/// </summary>
		const string kPkgName = "io.dranonix.chiji.fbs.";

		/// <summary>
		/// 当前正在从下载的列表
		/// </summary>
		private System.Collections.Generic.List< WWWTaskRoutine > _UrlsNeedDownload = new System.Collections.Generic.List< WWWTaskRoutine >();
		/// <summary>
		/// Buffer for the CRC calculation
		/// </summary>
		static byte[] raw = new byte[2*1024*1024];
		/// <summary>
		/// Hash algorithm for calculating a md5 hash
		/// </summary>
		private MD5CryptoServiceProvider _md5hasher = new MD5CryptoServiceProvider();

		/// <summary>
		/// Dictionary mapping a download task to his md5 hash
		/// </summary>
		private Dictionary< WWWTaskRoutine, string > _md5hashTbl = new Dictionary< WWWTaskRoutine, string >();

		/// <summary>
		/// Does no work itself: every collection comes from a field initializer, and loading begins
		/// only when Init is called.
		/// </summary>
		public	StaticDataManager()
		{
		}
		
		/// <summary>
		/// Uses the indexer, so an unknown id throws KeyNotFoundException instead of returning a
		/// default.
		/// </summary>
		public BuffWrapInfo GetBuffWrapInfo(int id)
		{
			return _buffWrapInfoMap[id];
		}

		/// <summary>
		/// Returns the default FightConfig until a FightConfig file has been loaded.
		/// </summary>
		public FightConfig GetFightSceneConfig()
		{
			return _fightSceneConfig;
		}

		public GameConfig GetGameConfig()
		{
			return _gameConfig;
		}

		/// <summary>
		/// Returns the default value until a TitanFightConfig file has been loaded.
		/// </summary>
		public TitanFightConfig GetTitanFightConfig() {
			return _titanFightConfig;
		}

		/// <summary>
		/// GetEquipment through GetGrenade use the indexer and throw KeyNotFoundException for an
		/// rid that was never loaded. Callers must be sure the id exists.
		/// </summary>
		public Equipment GetEquipment(int rid)
		{
			return _equipmentSlots[rid];
		}

		public Supply GetSupply(int rid)
		{
			return _supplySlots[rid];
		}

		public Package GetPackage(int rid)
		{
			return _packageSlots[rid];
		}

		public FirearmsAccessories GetFirearmsAccessories(int rid)
		{
			return _firearmsAccessoriesesSlots[rid];
		}

		public Firearms GetFirearms(int rid)
		{
			return _firearmsSlots[rid];
		}


		public Bullet GetBullet(int rid)
		{
			return _bulletSlots[rid];
		}

		public Grenade GetGrenade(int rid)
		{
			return _grenadeSlots[rid];
		}
		
		/// <summary>
		/// Returns default(Agent) on a miss instead of throwing. It behaves the same as getAgent
		/// below.
		/// </summary>
		public Agent GetAgent(int rid)
		{
			Agent agent = default(Agent);
			if(_agentMap.TryGetValue(rid,out agent))
			{
			   return agent;
			}
			return default(Agent);
		}

		public string GetLocalizationText(int uid)
		{
			// Uses the language currently set in GameSettings.
			return GetLocalizationText(uid, Singleton<GameSettings>.instance.Language);
		}

		/// <summary>
		/// Returns string.Empty when the uid is unknown or when that uid has no text for the given
		/// language. A caller cannot tell these two cases apart, and neither can it tell them from
		/// a real empty text.
		/// </summary>
		public string GetLocalizationText(int uid, I18NType tt)
		{
			Dictionary< int, string> d; string str;
			if( _textResMap.TryGetValue( uid, out d ) && d.TryGetValue( (int)tt, out str ) )
			{
				return str;
			}
			return string.Empty;
		}

		/// <summary>
		/// Indexer lookup: an unknown rid throws.
		/// </summary>
		public Country GetCountry(int rid)
		{
			return _countryMap[rid];
		}
		/// <summary>
		/// Returns the live dictionary, so edits by a caller change what every later lookup sees.
		/// </summary>
		public Dictionary< int, Country > GetCountryMap()
		{
			return _countryMap;
		}

		/// <summary>
		/// Returns false and a default item when rid is absent. Otherwise it returns true and the
		/// stored row.
		/// </summary>
		public bool TryGetShopItem(int rid, out ShopItem item)
		{
			item = default(ShopItem);
			if (_shopItemMap.ContainsKey(rid))
			{
				item = _shopItemMap[rid];
				return true;
			}
			return false;
		}

		public Dictionary<int , ShopItem> ShopItemMap
		{
			get
			{
				return _shopItemMap;
			}
		}
		
		/// <summary>
		/// Throws for an unknown rid. TryGetShopItem is the version that does not throw.
		/// </summary>
		public ShopItem GetShopItem(int rid)
		{
			return _shopItemMap[rid];
		}
		
		/// <summary>
		/// Indexer lookup that throws on a miss. The overload with no parameters returns the whole
		/// dictionary.
		/// </summary>
		public MailTemplate GetMailTemplate( int rid )
		{
			return _mailTemplateMap[rid];
		}
		
		public Dictionary< int, MailTemplate > GetMailTemplate()
		{
			return _mailTemplateMap;
		}

		/// <summary>
		/// Indexer lookup on _RewardMailMap: an rid that is not present throws.
		/// </summary>
		public RewardMailHistory GetRewardMail( int rid )
		{
			return _RewardMailMap[rid];
		}
		
		public Dictionary< int, RewardMailHistory > GetRewardMail()
		{
			return _RewardMailMap;
		}

		/// <summary>
		/// Throws for an unknown rid. The overload with no parameters returns the live map.
		/// </summary>
		public RechargeItem GetRechargeItem( int rid )
		{
			return _rechargeItemMap[rid];
		}
		public Dictionary< int, RechargeItem > GetRechargeItem()
		{
			return _rechargeItemMap;
		}

		/// <summary>
		/// From here on, the lowercase get methods return the type's default on a miss, so a
		/// missing row looks the same as a default one.
		/// </summary>
		public TutorialInfo getTutorialInfo( int rid )
		{
			TutorialInfo info = default(TutorialInfo);
			_tutorialInfoMap.TryGetValue( rid , out info );
			return info;
		}
		
        /// <summary>
        /// Returns default(ChestShopInfo) when rid is not present.
        /// </summary>
        public ChestShopInfo getChestShopInfo( int rid )
        {
            ChestShopInfo info = default(ChestShopInfo);
            _chestShopInfoMap.TryGetValue(rid, out info);
            return info;
        }

		public Dictionary< int , ChestShopInfo > GetChestShopInfoMap()
		{
			return _chestShopInfoMap;
		}

         /// <summary>
         /// Returns default(CashItem) when rid is not present.
         /// </summary>
         public CashItem getCashItem( int rid )
         {
            CashItem info = default(CashItem);
            _cashItemMap.TryGetValue(rid, out info);
            return info;
         }

         public Dictionary<int, CashItem> GetCashItemMap()
         {
             return _cashItemMap;
         }

		//获得宝箱信息：对应宝箱表
        public ChestInfo getChestInfo( int rid )
        {
            // Lookup in the chest table by rid, with default on a miss.
            ChestInfo info = default(ChestInfo);
            _chestInfoMap.TryGetValue(rid, out info);
            return info;
        }

        public Dictionary<int, ChestInfo> GetChestInfoMap()
        {
            return _chestInfoMap;
        }

		//获得战术背包等级序列：对应背包等级表
		public BackpackLevelInfo getBackPackLevelInfo( int level)
		{
			// The key is a backpack level, not a row id.
			BackpackLevelInfo info = default(BackpackLevelInfo);
			_backPackLevelInfoMap.TryGetValue(level, out info);
			return info;
		}
		
		public Dictionary<int , BackpackLevelInfo> GetBackPackLevelInfoMap()
		{
			return _backPackLevelInfoMap;
		}

		//获得战术背包信息，对应战术背包表
		public BackpackInfo getBackPackInfo( int rid)
		{
			// Keyed by the backpack's Rid. The matching row was also registered with
			// CtiAvatarPlayerManager when it was loaded.
			BackpackInfo info = default(BackpackInfo);
			_backPackInfoMap.TryGetValue(rid, out info);
			return info;
		}
		
		public Dictionary<int , BackpackInfo> GetBackPackInfoMap()
		{
			return _backPackInfoMap;
		}
		
		//获得头盔等级信息，对应头盔等级表
		public HatLevelInfo getHatLevelInfo( int level)
		{
			// The key is a helmet level.
			HatLevelInfo info = default(HatLevelInfo);
			_hatLevelInfoMap.TryGetValue(level, out info);
			return info;
		}
		
		public Dictionary<int , HatLevelInfo> GetHatLevelInfoMap()
		{
			return _hatLevelInfoMap;
		}

		//获得头盔信息，对应头盔表
		public HatInfo getHatInfo( int rid)
		{
			// Keyed by the helmet's Rid. Like backpacks, helmets were also registered with the
			// avatar manager at load time.
			HatInfo info = default(HatInfo);
			_hatInfoMap.TryGetValue(rid, out info);
			return info;
		}
		
		public Dictionary<int , HatInfo> GetHatInfoMap()
		{
			return _hatInfoMap;
		}

		//获得角色升级经验情况
		public PlayerLevelInfo getPlayerLevelInfo( int level)
		{
			// The key is the player level. A level with no row gives a default PlayerLevelInfo.
			PlayerLevelInfo info = default(PlayerLevelInfo);
			_playerLevelInfoMap.TryGetValue(level, out info);
			return info;
		}
		
		public Dictionary<int , PlayerLevelInfo> GetPlayerLevelInfoMap()
		{
			return _playerLevelInfoMap;
		}

		//载具信息静态数据文件
		public bool getVehicleInfo( int rid , out VehicleInfo vehicleInfo)
		{
            // The return value reports whether the rid was found. vehicleInfo is default when it
            // was not.
            vehicleInfo = default(VehicleInfo);
            return _vehicleInfoMap.TryGetValue(rid, out vehicleInfo);
		}
		
		public Dictionary< int , VehicleInfo> GetVehicleInfoMap()
		{
			return _vehicleInfoMap;
		}

		//快捷对话数据
		public QuickChatInfo getQuickChatInfo( int rid )
		{
			// Returns default(QuickChatInfo) when rid is not present.
			QuickChatInfo info = default(QuickChatInfo);
			_quickChatInfoMap.TryGetValue( rid, out info );
			return info;
		}

		public Dictionary< int , QuickChatInfo > GetQuickChatInfoMap()
		{
			return _quickChatInfoMap;
		}

		public Agent getAgent( int rid )
		{
			// Does the same lookup as GetAgent above.
			Agent info = default(Agent);
			_agentMap.TryGetValue( rid, out info );
			return info;
		}

		public Dictionary< int , Agent > getAgentMap()
		{
			return _agentMap;
		}
		
		public Skill getSkill( int rid )
		{
			// Returns default(Skill) when rid is not present.
			Skill info = default(Skill);
			_skillMap.TryGetValue( rid, out info );
			return info;
		}

		public Dictionary< int , Skill > getSkillMap()
		{
			return _skillMap;
		}
		
		public ShopSkill getShopSkill( int rid )
		{
			// Returns default(ShopSkill) when rid is not present.
			ShopSkill info = default(ShopSkill);
			_shopSkillMap.TryGetValue( rid, out info );
			return info;
		}

		public Dictionary< int , ShopSkill > getShopSkillMap()
		{
			return _shopSkillMap;
		}

		public ShopAgent getShopAgent( int rid )
		{
			// Returns default(ShopAgent) when rid is not present.
			ShopAgent info = default(ShopAgent);
			_shopAgentMap.TryGetValue( rid, out info );
			return info;
		}

		public Dictionary< int , ShopAgent > getShopAgentMap()
		{
			return _shopAgentMap;
		}

		public Mvp getMvp( int rid )
		{
			// Returns default(Mvp) when rid is not present.
			Mvp info = default(Mvp);
			_mvpMap.TryGetValue( rid , out info );
			return info;
		}

		public Dictionary< int , Mvp > getMvpMap()
		{
			return _mvpMap;
		}

		public bool getSound( int rid, out Sound info)
		{
			// The key is the sound's Id. The result is false with a default Sound when that Id is
			// absent.
			info = default(Sound);
			return _soundMap.TryGetValue( rid, out info );
		}
		
		public bool getTitanInfo( int rid , out TitanInfo info)
		{
			// Returns whether the rid exists. Titan rows were stored with last-row-wins.
			info = default(TitanInfo);
			return _titanInfoMap.TryGetValue( rid , out info );
		}
		
		public bool getTitanFirearm( int rid , out TitanFirearm firearmRef)
		{
			// Returns whether the rid exists. firearmRef is default otherwise.
			firearmRef = default(TitanFirearm);
			return _titanFirearmMap.TryGetValue( rid , out firearmRef );
		}
		public bool IsInitialized
		{
			get
			{
				// True only in READY. LoadLocalData sets READY even when some files failed to
				// load, so this does not mean every table is present.
				return ( _state == EState.E_STATE_READY );
			}
		}
		public bool IsDownloading
		{
			get
			{
				// True only in INITIALIZING, the state that OnDataFileRetrieved requires before it
				// handles a download.
				return ( _state == EState.E_STATE_INITIALIZING );
			}
		}

		public string GetGameStatusCode( int statusCode )
		{
			// Returns null, not an empty string, when the code has no entry.
			string s = null;
			if( _statusCodeSlots.ContainsKey( statusCode ) )
			{
				s = _statusCodeSlots[ statusCode ];
			}
			return s;
		}

		public RankParachute GetRankParachute(int rid)
		{
			// Returns default(RankParachute) for a rank that GameConfig did not list.
			if (RankParachuteMap.ContainsKey(rid))
				return RankParachuteMap [rid];
			else {
				return default(RankParachute);
			}
		}

		public override void Init()
		{
			// Only UNINITIALIZED triggers loading. After LoadLocalData sets READY, further calls
			// do nothing until Cleanup resets the state.
			switch( _state )
			{
				case EState.E_STATE_UNINITIALIZED:
					if( string.IsNullOrEmpty( _basePath ) )
					{
						// Changes backslashes to forward slashes and makes sure the path ends with
						// one slash before the folder name is added. For example, "C:\x\y" becomes
						// "C:/x/y/staticdata/".
						string s = SA.Common.FileSystem.s_ifsExtractPath.Replace( '\\', '/' );
						if( s[ s.Length - 1 ] != '/' )
						{
							s += '/';
						}
						s += "staticdata/";
						_basePath = s;
					}
					LoadLocalData();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Calculate an md5 hash from an array of bytes
		/// </summary>
		/// <param name="data">Bytes to hash</param>
		/// <returns>Hash string</returns>
		private string CalcMd5Hash(byte[] data)
		{
			// Compute the hash of the input bytes.
			byte[] hash = _md5hasher.ComputeHash(data);

			// Create a new Stringbuilder to collect the bytes
			// and create a string.
			StringBuilder sBuilder = new StringBuilder();

			// Loop through each byte of the hashed data 
			// and format each one as a hexadecimal string.
			for (int i = 0; i < hash.Length; i++)
			{
				// Uses "x2", which is lowercase hex with two digits per byte, so a 16-byte MD5
				// becomes 32 characters. Saved hashes are compared with this string exactly, so
				// case and length must match.
				sBuilder.Append(hash[i].ToString("x2"));
			}

			// Return the hexadecimal string.
			return sBuilder.ToString();
		}
				
		/// <summary>
		/// Scans the raw table in a line and returns the first row whose Rid matches. It returns
		/// null when no row matches or the table has no rows.
		/// </summary>
		public BuffArtInfo? GetBuffArtInfo( int rid )
		{
			if(_buffArtInfoList.DataListLength > 0)
			{
				for(int j = 0; j < _buffArtInfoList.DataListLength; ++j)
				{
					// DataList(j) gives a nullable struct, and .Value is read directly here, so
					// each row is expected to be present.
					if( _buffArtInfoList.DataList(j).Value.Rid == rid ){
						return _buffArtInfoList.DataList(j);
					}
				}
			}
			return null;
		}

		private void WriteHash(string path, string hash)
		{
			// File.Create replaces any existing file. GetBytes on the UTF8Encoding does not write
			// a byte order mark, so the file holds only the hash text that File.ReadAllText later
			// reads back for comparison.
			FileStream hashWriter = File.Create(path);
			byte[] info = new UTF8Encoding(true).GetBytes(hash);
			// Add data to the file
			hashWriter.Write(info, 0, info.Length);
			hashWriter.Close();		
		}

		/// <summary>
		/// The list bytes are UTF-8 entries separated by commas, each shaped as "path|hash". For
		/// the entry "a/b/X|h", the file name is "X", the saved hash file is _basePath + "X.md5",
		/// and the download URL is staticdataUrl + "a/b/X".
		/// </summary>
		private void OnDataFileListRetrieved(WWWTaskRoutine task, byte[] data)
		{
			// This one hash file covers the whole list, so a list that has not changed skips all
			// per-file hash checks below.
			string localHash = _basePath + "fileList.md5";
			bool isNewHash = true;
			string hash = CalcMd5Hash( data );

			try
			{
				// A read failure, such as on a first install with no saved hash, leaves isNewHash
				// true and treats the list as changed.
				string savedHash = File.ReadAllText(localHash);		

				if (hash == savedHash)
				{
					isNewHash = false;
				}
			}
			catch
			{
				//If it fails no hash is saved because of new install
			}

			// When its a new hash or no file exists we gotta save the file and redownload everything
			if (isNewHash)
			{
				// The new list hash is saved before any file download finishes. On the next start
				// the list counts as unchanged, and only files that fail to load from disk are
				// downloaded again.
				WriteHash(localHash, hash);

				// Splits the list into entries. Each entry's path part gives the local file name
				// and the download URL.
				string[] file = System.Text.Encoding.UTF8.GetString(data).Split(',');
				for (int i = 0; i < file.Length; ++i)
				{
					string[] fileInfo = file[i].Split('|');
					// Takes the text after the last '/' in the entry as the bare local file name.
					string fileName = fileInfo[0].Substring(file[i].LastIndexOf("/") + 1);
					string localfileHashFile = fileName + ".md5";
					string localfileHash = null;
					// Reset for each entry so that one file's result does not carry over to the
					// next.
					isNewHash = true;

					try
					{
						localfileHash = File.ReadAllText(_basePath + localfileHashFile);
						// An entry with no "|hash" part can never match, so it is always
						// downloaded.
						if (fileInfo.Length >= 2 && fileInfo[1] == localfileHash)
						{
							isNewHash = false;
						}
					}
					catch
					{
						//If it fails no hash is saved because of new install
					}

					if (isNewHash)
					{
						//Start downloading the data for the url
						var newtask = WWWTaskRoutine.StartTask(staticdataUrl + fileInfo[0], OnDataFileRetrieved, OnHttpInvokeFailure, true, 3000);
						// The task keeps the local target path in userdata, so that
						// OnHttpInvokeFailure can fall back to the copy already on disk.
						newtask.userdata = _basePath + fileName;

						//Store the tasks in the downloads list
						_UrlsNeedDownload.Add(newtask);
						//Store the hashes so we can store them after download
						_md5hashTbl.Add(newtask, (fileInfo.Length >= 2 ? fileInfo[1] : string.Empty));
					}
					else
					{
						//Try to load existing local data and when it fails download it
						try
						{
							// The hash matched, but reading or parsing can still fail. Such a file
							// is downloaded again with the failure handler that calls Cleanup,
							// because there is no usable local copy to fall back to.
							byte[] fileData = File.ReadAllBytes(_basePath + fileName);
							LoadStruct( fileName, fileData );
						}
						catch
						{			
							// This task does not set userdata, and its failure handler resets
							// everything instead of reading a local copy.
							var newtask = WWWTaskRoutine.StartTask(staticdataUrl + fileInfo[0], OnDataFileRetrieved, OnHttpInvokeFailureAndCleanup, true, 3000);

							//Store the tasks in the downloads list
							_UrlsNeedDownload.Add(newtask);
							//Store the hashes so we can store them after download
							_md5hashTbl.Add(newtask, (fileInfo.Length >= 2 ? fileInfo[1] : string.Empty));
						}
					}
				}
			}
			else
			{
				// List unchanged: every listed file is loaded from disk, and only files that
				// cannot be read or parsed are queued for download.
				string[] file = System.Text.Encoding.UTF8.GetString(data).Split(',');

				//Load all local files
				for (int i = 0; i < file.Length; ++i)
				{
					string[] fileInfo = file[i].Split('|');
					string fileName = fileInfo[0].Substring(file[i].LastIndexOf("/") + 1);

					//Try to load existing local data and when it fails download it
					try
					{
						byte[] fileData = File.ReadAllBytes(_basePath + fileName);
						LoadStruct( fileName, fileData );
					}
					catch
					{					
						// A failed download here ends in Cleanup, because the local copy is
						// already known to be broken.
						var newtask = WWWTaskRoutine.StartTask(staticdataUrl + fileInfo[0], OnDataFileRetrieved, OnHttpInvokeFailureAndCleanup, true, 3000);

						//Store the tasks in the downloads list
						_UrlsNeedDownload.Add(newtask);
						//Store the hashes so we can store them after download
						_md5hashTbl.Add(newtask, (fileInfo.Length >= 2 ? fileInfo[1] : string.Empty));
					}
				}
			}

			//Init has finished
			if (_UrlsNeedDownload.Count <= 0)
			{
				// Becomes ready at once when nothing was queued. Otherwise OnDataFileRetrieved
				// sets READY after the last queued task finishes.
				_state = EState.E_STATE_READY;
			}
		}

		private void LoadStruct( string filename, byte[] data )
		{
			// The name without its extension selects both the type resolved by reflection and the
			// branch below. For example, "SkillList_FBS" with an extension selects the
			// SkillList_FBS branch.
			string sname = SA.Common.FileSystem.EraseExtension( filename );
			string fullTypeName = kPkgName + sname;
			Type t = Type.GetType( fullTypeName );

			object vx = null;

			// EasyCrypt takes the array by ref, so working on a copy keeps the caller's bytes as
			// they were received. OnDataFileRetrieved later writes those same bytes to disk.
			byte[] _data = new byte[data.Length];
			System.Buffer.BlockCopy(data, 0, _data, 0, data.Length);
			SA.Common.FileSystem.EasyCrypt(ref _data);

			// The output buffer holds up to four times the input. For 1000 input bytes it has 4000
			// bytes of room, and if the decompressor reports 2500 bytes used, only those 2500 are
			// copied into decodedData.
			byte[] res = new byte[_data.Length * 4];
			int dataLen = Utility.SparseArray_Decompress( _data, _data.Length, ref res );

			byte[] decodedData = new byte[dataLen];
			System.Buffer.BlockCopy(res, 0, decodedData, 0, dataLen);

			// If the type name does not resolve, vx stays null. A branch below that casts null to
			// its struct type then throws, and callers such as LoadLocalData catch that and log
			// it. A name with no matching branch is only cached, or ignored.
			if( t != null )
			{
				// Finds the flatbuffers static factory, such as GetRootAsGameConfig(ByteBuffer),
				// and calls it with a null target because it is static.
				var mi = t.GetMethod( "GetRootAs" + sname, new Type[] { typeof(ByteBuffer) } );

				vx = mi.Invoke( null, new object[] { new ByteBuffer( decodedData ) } );
				// Drops any earlier root of the same type, so CalculateCRC sees one buffer per
				// table, with the newest load at the end of the list.
				_cached_objects.RemoveAll( o => o != null && o.GetType() == t );
				_cached_objects.Add( vx as IFlatbufferObject );
			}

			// Each list branch walks DataList and skips entries that have no value. Keyed maps
			// keep the first row for a key, so a new file does not overwrite rows that an earlier
			// load stored.
			if( sname.Equals( "EquipmentList_FBS" ) )
			{
				_equipmentList = (EquipmentList_FBS)vx;
				int n = _equipmentList.DataListLength;
				for( int j = 0; j < n; ++ j )
				{
					Equipment? ep = _equipmentList.DataList( j );
					if( ep.HasValue )
					{
						if( !_equipmentSlots.ContainsKey( ep.Value.Rid ) )
						{
							_equipmentSlots.Add(ep.Value.Rid,ep.Value);
						}
					}
				}
			}
			else if( sname.Equals( "FirearmsAccessoriesList_FBS" ) )
			{
				// Accessory rows are stored only in their map. The root table is not kept in a
				// field.
				FirearmsAccessoriesList_FBS list = (FirearmsAccessoriesList_FBS)vx;
				int n = list.DataListLength;
				for( int j = 0; j < n; ++ j )
				{
					FirearmsAccessories? ep = list.DataList( j );
					if( ep.HasValue )
					{
						if(!_firearmsAccessoriesesSlots.ContainsKey( ep.Value.Rid ))
						{
							_firearmsAccessoriesesSlots.Add(ep.Value.Rid, ep.Value);
						}
					}
				}
			}
			else if( sname.Equals( "FirearmsList_FBS" ) )
			{
				_firearmsList = (FirearmsList_FBS)vx;
				int n = _firearmsList.DataListLength;
				for( int j = 0; j < n; ++ j )
				{
					Firearms? ep = _firearmsList.DataList( j );
					if( ep.HasValue )
					{
						if( !_firearmsSlots.ContainsKey( ep.Value.Rid ) )
						{
							_firearmsSlots.Add(ep.Value.Rid,ep.Value);
						}
					}
				}
			}else if( sname.Equals( "SupplyList_FBS" ) )
			{
				_supplyList = (SupplyList_FBS)vx;
				int n = _supplyList.DataListLength;
				for( int j = 0; j < n; ++ j )
				{
					Supply? ep = _supplyList.DataList( j );
					if( ep.HasValue )
					{
						if( !_supplySlots.ContainsKey( ep.Value.Rid ) )
						{
							_supplySlots.Add(ep.Value.Rid,ep.Value);
						}
					}
				}
			}else if( sname.Equals( "PackageList_FBS" ) )
			{
				_packageList = (PackageList_FBS)vx;
				for( int j = 0; j < _packageList.DataListLength; ++ j )
				{
					Package? ep = _packageList.DataList( j );
					if( ep.HasValue )
					{
						if( !_packageSlots.ContainsKey( ep.Value.Rid ) )
						{
							_packageSlots.Add(ep.Value.Rid,ep.Value);
						}
					}
				}
			}else if( sname.Equals( "BulletList_FBS" ) )
			{
				_bulletList = (BulletList_FBS)vx;
				int n = _bulletList.DataListLength;
				for( int j = 0; j < n; ++ j )
				{
					Bullet? ep = _bulletList.DataList( j );
					if( ep.HasValue )
					{
						if( !_bulletSlots.ContainsKey( ep.Value.Rid ) )
						{
							_bulletSlots.Add(ep.Value.Rid,ep.Value);
						}
					}
				}
			}else if( sname.Equals( "GrenadeList_FBS" ) )
			{
				_grenadeList = (GrenadeList_FBS)vx;
				int n = _grenadeList.DataListLength;
				for( int j = 0; j < n; ++ j )
				{
					Grenade? ep = _grenadeList.DataList( j );
					if( ep.HasValue )
					{
						if( !_grenadeSlots.ContainsKey( ep.Value.Rid ) )
						{
							_grenadeSlots.Add(ep.Value.Rid,ep.Value);
						}
					}
				}
			}else if( sname.Equals( "NewSignRewardList_FBS" ) )
			{
				NewSignRewardList_FBS list = (NewSignRewardList_FBS)vx;
				int n = list.DataListLength;
				for( int j = 0; j < n; ++ j )
				{
					NewSignReward? ep = list.DataList( j );
					if( ep.HasValue )
					{
						// Keyed by Day. Two rows for the same day keep the first.
						if( !newSignMap.ContainsKey( ep.Value.Day ) )
						{
							newSignMap.Add(ep.Value.Day,ep.Value);
						}
					}
				}
			}
			else if( sname.Equals( "SignRewardList_FBS" ) )
			{
				SignRewardList_FBS list = (SignRewardList_FBS)vx;
				int n = list.DataListLength;
				for( int j = 0; j < n; ++ j )
				{
					SignReward? ep = list.DataList( j );
					if( ep.HasValue )
					{
						if( !signMap.ContainsKey( ep.Value.Day ) )
						{
							signMap.Add(ep.Value.Day,ep.Value);
						}
					}
				}
			}
			else if( sname.Equals( "DailyTaskList_FBS" ) )
			{
				DailyTaskList_FBS list = (DailyTaskList_FBS)vx;
				int n = list.DataListLength;
				for( int j = 0; j < n; ++ j )
				{
					DailyTask? ep = list.DataList( j );
					if( ep.HasValue )
					{
						if( !dailyTaskMap.ContainsKey( ep.Value.Rid ) )
						{
							dailyTaskMap.Add(ep.Value.Rid,ep.Value);
						}
					}
				}
			}else if( sname.Equals( "DailyTaskRewardList_FBS" ) )
			{
				DailyTaskRewardList_FBS list = (DailyTaskRewardList_FBS)vx;
				int n = list.DataListLength;
				for( int j = 0; j < n; ++ j )
				{
					DailyTaskReward? ep = list.DataList( j );
					if( ep.HasValue )
					{
						if( !dailyTaskRewardMap.ContainsKey( ep.Value.Rid ) )
						{
							dailyTaskRewardMap.Add(ep.Value.Rid,ep.Value);
						}
					}
				}
			}else if( sname.Equals( "FightConfig" ) )
			{
				// Config tables replace the stored value as a whole. They have no per-row merge.
				_fightSceneConfig = (FightConfig)vx;	
			}else if( sname.Equals( "GameConfig" ) )
			{
				_gameConfig = (GameConfig)vx;

				// Every present RankParachute entry is written into RankParachuteMap by rank,
				// overwriting an earlier entry with the same rank.
				for(int j = 0;j < _gameConfig.RankParachuteLength;j++)
				{
					if(_gameConfig.RankParachute(j).HasValue)
					{
						RankParachute rp = (RankParachute)_gameConfig.RankParachute(j);	
						RankParachuteMap[rp.Rank] = rp;
					}
				}
			}else if( sname.Equals( "TitanFightConfig" ) )
			{
				_titanFightConfig = (TitanFightConfig)vx;
			}else if( sname.Equals( "ErrorInfoList_FBS" ) )
			{
				_errorInfoList = (ErrorInfoList_FBS)vx;
				for(int j = 0; j < _errorInfoList.DataListLength ;++j)
				{
					ErrorInfo? ep = _errorInfoList.DataList(j);
					if( ep.HasValue )
					{
						if( !errorInfoMap.ContainsKey( ep.Value.Rid ) )
						{
							errorInfoMap.Add(ep.Value.Rid,ep.Value);
						}
					}
				}
			}else if( sname.Equals( "TextResConfig" ) )
			{
				// A repeated Uid logs an error but merges into the existing inner dictionary. A
				// repeated language within one Uid logs a warning and keeps the first text.
				var rtextList = (TextResConfig)vx;
				for(int i_text = 0; i_text < rtextList.TextResLength; ++i_text)
				{
					var rtext = rtextList.TextRes(i_text);
					if(rtext.HasValue)
					{
						Dictionary< int, string > dic;
						if(!_textResMap.TryGetValue( rtext.Value.Uid, out dic ))
						{
							dic = new Dictionary<int, string>();
							_textResMap.Add( rtext.Value.Uid, dic );
						}else
						{
							Debug.LogError( "SameKey In TextResConfig : UID " + rtext.Value.Uid );
						}

						for(int i_intn = 0; i_intn < rtext.Value.IntnLength; ++i_intn)
						{
							var inText = rtext.Value.Intn(i_intn);
							if(inText.HasValue)
							{
								if(!dic.ContainsKey( inText.Value.IntnType ))
								{
									dic.Add( inText.Value.IntnType, inText.Value.Text );
								}else
								{
									Debug.LogWarning( "SameKey In TextResConfig : UID " + rtext.Value.Uid 
									                 + ", Type " + inText.Value.IntnType );
								}
							}
						}
					}
				}
			}else if( sname.Equals( "NoticeInfoList_FBS" ) )
			{
				var noticeList = (NoticeInfoList_FBS)vx;
				for(int j = 0; j < noticeList.DataListLength; ++j)
				{
					var one = noticeList.DataList(j);
					if(one.HasValue)
					{
						if(!noticeInfoMap.ContainsKey( one.Value.Rid ))
						{
							noticeInfoMap.Add( one.Value.Rid, one.Value );
						}
					}
				}
			}else if( sname.Equals( "TipTextList_FBS" ) )
			{
				_tipTextList = (TipTextList_FBS)vx;
				for(int j = 0; j < _tipTextList.DataListLength; ++j)
				{
					TipText? ep = _tipTextList.DataList(j);
					if( ep.HasValue ) {
						int id = ep.Value.Id;
						int type = ep.Value.Type;
						// With bitLen at 1, only bit 0 of Type is tested. A tip with Type 3 goes
						// under key 0, and a tip with Type 2 is not stored at all.
						const int bitLen = 1;
						for(int i_bit = 0; i_bit < bitLen; ++i_bit){
							if( (type & (1 << i_bit)) > 0 ){
								List<int> textList;
								if( !_tipTextMap.TryGetValue( i_bit, out textList )){
									textList = new List<int>();
									_tipTextMap.Add( i_bit, textList );
								}
								textList.Add( id );
							}
						}
					}
				}
			}else if( sname.Equals( "ParachuteInfoList_FBS" ) )
			{
				_parachuteList = (ParachuteInfoList_FBS)vx;
				for(int j = 0; j < _parachuteList.DataListLength;++j)
				{
					ParachuteInfo? pp = _parachuteList.DataList(j);
					if( pp.HasValue )
					{
						if( !parachuteInfoMap.ContainsKey( pp.Value.Rid ) )
						{
							parachuteInfoMap.Add( pp.Value.Rid, pp.Value );
						}
					}
				}
			}else if( sname.Equals( "ParachuteBaseInfoList_FBS" ) )
			{
				var list = (ParachuteBaseInfoList_FBS)vx;
				for(int j = 0; j < list.DataListLength;++j)
				{
					ParachuteBaseInfo? pp = list.DataList(j);
					if( pp.HasValue )
					{
						if( !parachuteBaseInfoMap.ContainsKey( pp.Value.Rid ) )
						{
							parachuteBaseInfoMap.Add( pp.Value.Rid, pp.Value );
						}
					}
				}
			}else if( sname.Equals( "CountryList_FBS" ) )
			{
				_countryList = (CountryList_FBS)vx;
				for( int j = 0; j < _countryList.DataListLength; ++ j )
				{
					Country? ep = _countryList.DataList( j );
					if( ep.HasValue )
					{
						if( !_countryMap.ContainsKey( ep.Value.Rid ) )
						{
							_countryMap.Add( ep.Value.Rid, ep.Value );
						}
					}
				}
			}else if( sname.Equals( "ShopItemList_FBS" ) )
			{
				_shopItemList = (ShopItemList_FBS)vx;
				for( int j = 0; j < _shopItemList.DataListLength; ++ j )
				{
					ShopItem? ep = _shopItemList.DataList( j );
					if( ep.HasValue )
					{
						if( !_shopItemMap.ContainsKey( ep.Value.Rid ) )
						{
							_shopItemMap.Add( ep.Value.Rid, ep.Value );
							// ItemID is mapped only when it is seen for the first time, and only
							// for a shop row whose Rid was itself new.
							if(!shopIdMap.ContainsKey(ep.Value.ItemID))
							{
								shopIdMap.Add(ep.Value.ItemID,ep.Value.Rid);
							}
						}
					}
				}
			}else if( sname.Equals( "MailTemplateList_FBS" ) )
			{
				_mailTemplateList = (MailTemplateList_FBS)vx;
				for( int j = 0; j < _mailTemplateList.DataListLength; ++ j )
				{
					MailTemplate? ep = _mailTemplateList.DataList( j );
					if( ep.HasValue )
					{
						if( !_mailTemplateMap.ContainsKey( ep.Value.Rid ) )
						{
							_mailTemplateMap.Add( ep.Value.Rid, ep.Value );
						}
					}
				}
			}else if( sname.Equals( "RechargeItemList_FBS" ) )
			{
				_rechargeItemList = (RechargeItemList_FBS)vx;
				for( int j = 0; j < _rechargeItemList.DataListLength; ++ j )
				{
					RechargeItem? ep = _rechargeItemList.DataList( j );
					if( ep.HasValue )
					{
						if( !_rechargeItemMap.ContainsKey( ep.Value.Rid ) )
						{
							_rechargeItemMap.Add( ep.Value.Rid, ep.Value );
						}
					}
				}
			}else if( sname.Equals( "BuffWrapInfoList_FBS" ) )
			{
				_buffWrapInfoList = (BuffWrapInfoList_FBS)vx;
				for( int j = 0; j < _buffWrapInfoList.DataListLength; ++ j )
				{
					BuffWrapInfo? ep = _buffWrapInfoList.DataList( j );
					if( ep.HasValue )
					{
						if( !_buffWrapInfoMap.ContainsKey( ep.Value.Rid ) )
						{
							_buffWrapInfoMap.Add( ep.Value.Rid, ep.Value );
						}
					}
				}
			}else if( sname.Equals( "TutorialInfoList_FBS" ) )
			{
				TutorialInfoList_FBS tutorList = (TutorialInfoList_FBS)vx;
				for( int j = 0; j < tutorList.DataListLength; ++ j )
				{
					TutorialInfo? ep = tutorList.DataList( j );
					if( ep.HasValue )
					{
						if( !_tutorialInfoMap.ContainsKey( ep.Value.Rid ) )
						{
							_tutorialInfoMap.Add( ep.Value.Rid, ep.Value );
						}
					}
				}
			}else if( sname.Equals( "RecommendSpotList_FBS" ) )
			{
				RecommendSpotList_FBS tutorList = (RecommendSpotList_FBS)vx;
				for( int j = 0; j < tutorList.DataListLength; ++ j )
				{
					RecommendSpot? ep = tutorList.DataList( j );
					if( ep.HasValue )
					{
						// Appended with no key check, so a repeated load duplicates entries.
						_recommendSpotList.Add(ep.Value);
					}
				}
			}else if( sname.Equals( "ChestShopInfoList_FBS" ) )
			{
				ChestShopInfoList_FBS list = (ChestShopInfoList_FBS)vx;
				for( int j = 0; j < list.DataListLength; ++ j )
				{
					ChestShopInfo? ep = list.DataList( j );
					if( ep.HasValue )
					{
						if( !_chestShopInfoMap.ContainsKey( ep.Value.Rid ) )
						{
							_chestShopInfoMap.Add( ep.Value.Rid, ep.Value );
						}
					}
				}
			}else if( sname.Equals( "CashItemList_FBS" ) )
			{
				CashItemList_FBS list = (CashItemList_FBS)vx;
				for( int j = 0; j < list.DataListLength; ++ j )
				{
					CashItem? ep = list.DataList( j );
					if( ep.HasValue )
					{
						if( !_cashItemMap.ContainsKey( ep.Value.Rid ) )
						{
							_cashItemMap.Add( ep.Value.Rid, ep.Value );
						}
					}
				}
			}else if( sname.Equals( "ChestInfoList_FBS" ) )
			{
				ChestInfoList_FBS list = (ChestInfoList_FBS)vx;
				for( int j = 0; j < list.DataListLength; ++ j )
				{
					ChestInfo? ep = list.DataList( j );
					if( ep.HasValue )
					{
						if( !_chestInfoMap.ContainsKey( ep.Value.Rid ) )
						{
							_chestInfoMap.Add( ep.Value.Rid, ep.Value );
						}
					}
				}
			}else if( sname.Equals( "BackpackLevelInfoList_FBS" ) )
			{
				BackpackLevelInfoList_FBS list = (BackpackLevelInfoList_FBS)vx;
				for( int j = 0; j < list.DataListLength; ++ j )
				{
					BackpackLevelInfo? ep = list.DataList( j );
					if( ep.HasValue )
					{
						if( !_backPackLevelInfoMap.ContainsKey( ep.Value.Level ) )
						{
							_backPackLevelInfoMap.Add( ep.Value.Level, ep.Value );
						}
					}
				}
			}else if( sname.Equals( "BackpackInfoList_FBS" ) )
			{
				BackpackInfoList_FBS list = (BackpackInfoList_FBS)vx;
				for( int j = 0; j < list.DataListLength; ++ j )
				{
					BackpackInfo? ep = list.DataList( j );
					if( ep.HasValue )
					{
						if( !_backPackInfoMap.ContainsKey( ep.Value.Rid ) )
						{
							_backPackInfoMap.Add( ep.Value.Rid, ep.Value );
                            // Also registers Rid to Art with the avatar manager. Art.Value throws
                            // if the row has no Art, which stops the rest of this file's rows from
                            // loading.
                            Singleton<CtiAvatarPlayerManager>.instance.AddToRidMap(ep.Value.Rid , ep.Value.Art.Value);
						}
					}
				}
			}else if( sname.Equals( "HatLevelInfoList_FBS" ) )
			{
				HatLevelInfoList_FBS list = (HatLevelInfoList_FBS)vx;
				for( int j = 0; j < list.DataListLength; ++ j )
				{
					HatLevelInfo? ep = list.DataList( j );
					if( ep.HasValue )
					{
						if( !_hatLevelInfoMap.ContainsKey( ep.Value.Level ) )
						{
							_hatLevelInfoMap.Add( ep.Value.Level, ep.Value );
						}
					}
				}
			}else if( sname.Equals( "HatInfoList_FBS" ) )
			{
				HatInfoList_FBS list = (HatInfoList_FBS)vx;
				for( int j = 0; j < list.DataListLength; ++ j )
				{
					HatInfo? ep = list.DataList( j );
					if( ep.HasValue )
					{
						if( !_hatInfoMap.ContainsKey( ep.Value.Rid ) )
						{
							_hatInfoMap.Add( ep.Value.Rid, ep.Value );
                            // Helmets are registered with the avatar manager the same way, and Art
                            // must be present here too.
                            Singleton<CtiAvatarPlayerManager>.instance.AddToRidMap(ep.Value.Rid , ep.Value.Art.Value);
						}
					}
				}
			}else if( sname.Equals( "PlayerLevelInfoList_FBS" ) )
			{
				PlayerLevelInfoList_FBS list = (PlayerLevelInfoList_FBS)vx;
				for( int j = 0; j < list.DataListLength; ++ j )
				{
					PlayerLevelInfo? ep = list.DataList( j );
					if( ep.HasValue )
					{
						if( !_playerLevelInfoMap.ContainsKey( ep.Value.Level ) )
						{
							_playerLevelInfoMap.Add( ep.Value.Level, ep.Value );
						}
					}
				}
			}else if( sname.Equals( "VehicleInfoList_FBS" ) )
			{
				VehicleInfoList_FBS list = (VehicleInfoList_FBS)vx;
				for( int j = 0; j < list.DataListLength; ++ j )
				{
					VehicleInfo? ep = list.DataList( j );
					if( ep.HasValue )
					{
						if( !_vehicleInfoMap.ContainsKey( ep.Value.Rid ) )
						{
							_vehicleInfoMap.Add( ep.Value.Rid, ep.Value );
						}
					}
				}
			}else if( sname.Equals( "SoundList_FBS" ) )
			{
				SoundList_FBS list = (SoundList_FBS)vx;
				for( int j = 0; j < list.DataListLength; ++ j )
				{
					Sound? ep = list.DataList( j );
					if( ep.HasValue )
					{
						if( !_soundMap.ContainsKey( ep.Value.Id ) )
						{
							_soundMap.Add( ep.Value.Id, ep.Value );
						}
					}
				}
			}else if( sname.Equals( "ContrabandWordsList_FBS" ) )
			{
				ContrabandWordsList_FBS list = (ContrabandWordsList_FBS)vx;
				for( int j = 0; j < list.DataListLength; ++ j )
				{
					ContrabandWords? ep = list.DataList( j );
					if( ep.HasValue )
					{
						// Each row's language and word list are handed to PhraseUtility. Nothing
						// is kept in this class.
						PhraseUtility.AddLang(ep.Value.Language, ep.Value.Words);
					}
				}
			}else if( sname.Equals( "QuickChatInfoList_FBS" ) )
			{
				QuickChatInfoList_FBS list = (QuickChatInfoList_FBS)vx;
				for( int j = 0; j < list.DataListLength; ++ j )
				{
					QuickChatInfo? ep = list.DataList( j );
					if( ep.HasValue )
					{
						if( !_quickChatInfoMap.ContainsKey( ep.Value.Rid ) )
						{
							_quickChatInfoMap.Add( ep.Value.Rid, ep.Value );
						}
					}
				}
			}else if( sname.Equals( "AgentList_FBS" ) )
			{
				AgentList_FBS list = (AgentList_FBS)vx;
				for( int j = 0; j < list.DataListLength; ++ j )
				{
					Agent? ep = list.DataList( j );
					if( ep.HasValue )
					{
						if( !_agentMap.ContainsKey( ep.Value.Rid ) )
						{
							_agentMap.Add( ep.Value.Rid, ep.Value );
						}
					}
				}
			}else if( sname.Equals( "SkillList_FBS" ) )
			{
				SkillList_FBS list = (SkillList_FBS)vx;
				for( int j = 0; j < list.DataListLength; ++ j )
				{
					Skill? ep = list.DataList( j );
					if( ep.HasValue )
					{
						if( !_skillMap.ContainsKey( ep.Value.Rid ) )
						{
							_skillMap.Add( ep.Value.Rid, ep.Value );
						}
					}
				}
			}else if( sname.Equals( "ShopSkillList_FBS" ) )
			{
				ShopSkillList_FBS list = (ShopSkillList_FBS)vx;
				for( int j = 0; j < list.DataListLength; ++ j )
				{
					ShopSkill? ep = list.DataList( j );
					if( ep.HasValue )
					{
						if( !_shopSkillMap.ContainsKey( ep.Value.Rid ) )
						{
							_shopSkillMap.Add( ep.Value.Rid, ep.Value );
						}
					}
				}
			}else if( sname.Equals( "ShopAgentList_FBS" ) )
			{
				ShopAgentList_FBS list = (ShopAgentList_FBS)vx;
				for( int j = 0; j < list.DataListLength; ++ j )
				{
					ShopAgent? ep = list.DataList( j );
					if( ep.HasValue )
					{
						if( !_shopAgentMap.ContainsKey( ep.Value.Rid ) )
						{
							_shopAgentMap.Add( ep.Value.Rid, ep.Value );
						}
					}
				}
			}else if( sname.Equals( "MvpList_FBS" ) )
			{
				MvpList_FBS list = (MvpList_FBS)vx;
				for( int j = 0; j < list.DataListLength; ++ j )
				{
					Mvp? ep = list.DataList( j );
					if( ep.HasValue )
					{
						if( !_mvpMap.ContainsKey( ep.Value.Rid ) )
						{
							_mvpMap.Add( ep.Value.Rid, ep.Value );
						}
					}
				}
			}else if( sname.Equals( "BuffArtInfoList_FBS" ) )
			{
				// Stored only as the raw table. GetBuffArtInfo scans it on every lookup.
				_buffArtInfoList = (BuffArtInfoList_FBS)vx;				
			}else if( sname.Equals( "TitanInfoList_FBS" ) )
			{
				_titanInfoList = (TitanInfoList_FBS)vx;
				for(int j = 0; j < _titanInfoList.DataListLength;++j)
				{
					TitanInfo? tp = _titanInfoList.DataList(j);
					// Written through the indexer, so a repeated Rid ends with the last row's
					// data.
					if( tp.HasValue )
						_titanInfoMap[ tp.Value.Rid ] = tp.Value;
				}
			}else if( sname.Equals( "TitanFirearmList_FBS" ) )
			{
				_titanFirearmList = (TitanFirearmList_FBS)vx;
				for(int j = 0; j < _titanFirearmList.DataListLength;++j)
				{
					TitanFirearm? tp = _titanFirearmList.DataList(j);
					if( tp.HasValue )
						_titanFirearmMap[ tp.Value.Rid ] = tp.Value;
				}
			}
		}

		/// <summary>
		/// Handles a finished download: it loads the bytes, writes the expected hash and the file,
		/// and marks the manager ready once no downloads remain.
		/// </summary>
		private void OnDataFileRetrieved(WWWTaskRoutine task, byte[] data)
		{
			//Cancel when the state isn't initializing
			if (_state != EState.E_STATE_INITIALIZING)
			{
				// Results that arrive in any state other than INITIALIZING are ignored, including
				// those that arrive after Cleanup or LoadLocalData.
				return;
			}

			//Remove task from the downoad list
			if (_UrlsNeedDownload.Contains(task))
			{
				_UrlsNeedDownload.Remove(task);
			}

			try
			{
				// The last URL segment must be the same bare file name used when the task was
				// queued, so that the .md5 and data files line up with the list.
				string file = task.url.Substring(task.url.LastIndexOf("/") + 1);

				//Load the new file
				LoadStruct( file, data );

				//Store the file hash
				string localfileHash = _basePath + file + ".md5";
				// Throws KeyNotFoundException if the task has no stored hash. The catch below then
				// resets everything.
				string fileHash = _md5hashTbl[task];
				//Remove the task from the hashtable
				_md5hashTbl.Remove(task);
				WriteHash(localfileHash, fileHash);
				
				//Store the file
				File.WriteAllBytes(_basePath + file, data);	

				//If all data is downloaded we're finished busy
				if (_UrlsNeedDownload.Count == 0)
				{
					_state = EState.E_STATE_READY;
				}
			}
			catch (System.Exception e)
			{
				Debug.LogError("StaticDataManager: " + e.Message + Environment.NewLine + e.StackTrace);
				// Any failure stops all remaining tasks and returns the manager to UNINITIALIZED.
				Cleanup();
			}
		}

		/// <summary>
		/// Joins the buffers of the cached root tables into raw in list order, then takes CRC32
		/// over the bytes written. The same data loaded in a different order gives a different
		/// value.
		/// </summary>
		public int CalculateCRC()
		{
			int count=0;
			int crc = 0;
			// The MemoryStream wraps the fixed static 2 MiB buffer and cannot grow, so cached
			// tables whose total size is more than 2 MiB make Write throw.
			using(BinaryWriter bw = new BinaryWriter(new MemoryStream(raw,true)))
			{
				foreach(var data in _cached_objects)
				{			
					// Writes Length bytes starting at Position from each table's ByteBuffer, and
					// count adds up those lengths.
					bw.Write(data.ByteBuffer.Data,data.ByteBuffer.Position,data.ByteBuffer.Length);
					count += data.ByteBuffer.Length;
				}
				crc = (int)Utility.CRC32.Crc32(raw, count);
			}
			return crc;
		}
		/// <summary>
		/// Reads each manifest file in turn and parses it. Files that fail to read are logged and
		/// skipped, and the manager ends in READY whatever failed.
		/// </summary>
		public void LoadLocalData()
		{
			for( int i = 0; i < StaticDataManifest.fileListSize; ++ i )
			{
				var lpath = _basePath + StaticDataManifest.fileList[ i ];
				WWW reader = new WWW( lpath );
				// Spins until the WWW request completes, blocking the calling thread for every
				// file.
				while( !reader.isDone ) {;}
				if ( !string.IsNullOrEmpty( reader.error ) )
				{
					Debug.LogError( "====Error: "+ reader.error );
				}
				else
				{
					byte[] data = reader.bytes;
					// The path goes through GetFullName before LoadStruct, which takes the base
					// name that selects the table type from what this returns.
					lpath = SA.Common.FileSystem.GetFullName( lpath );
					try { LoadStruct( lpath, data ); }
					catch ( Exception e ) { Debug.LogError( "StaticDataManager: damaged data file " + lpath + ": " + e.Message ); }
				}
			}
			// Any download tasks still queued are stopped and forgotten, because the local load
			// now counts as final.
			for(int i=0;i<_UrlsNeedDownload.Count;i++)
			{
				_UrlsNeedDownload[i].Stop();
			}
			_UrlsNeedDownload.Clear();
			_md5hashTbl.Clear();
			_state = EState.E_STATE_READY;
		}
		
		private void OnFailedDownloadFilelist(WWWTaskRoutine task, string err)
		{
			// When the remote file list cannot be fetched, the manager falls back to loading the
			// local files.
			LoadLocalData();
		}

		private void OnHttpInvokeFailureAndCleanup(WWWTaskRoutine task, string err)
		{
			// Used when no usable local copy exists, so the only recovery left is a full reset.
			Debug.LogError(string.Format("StaticManager: Failed to restore data from URL '{0}' since the local data was broken.", task.url));
			Cleanup();
		}

		private void OnHttpInvokeFailure(WWWTaskRoutine task, string err)
		{
			//Remove the failed task from the list
			for (int i = 0; i < _UrlsNeedDownload.Count; ++i)
			{
				// Removes the failed task and its expected hash, so it no longer counts toward the
				// ready condition.
				if (task == _UrlsNeedDownload[i])
				{
					_UrlsNeedDownload.Remove(task);
					_md5hashTbl.Remove(task);
					break;
				}
			}

			try
			{
				// Reads the local copy at the path stored in userdata. If that fails, including
				// when userdata was never set, the catch resets everything.
				string filename = (string)task.userdata;
				byte[] data = File.ReadAllBytes(filename);
				string file = SA.Common.FileSystem.GetFullName(filename);
				LoadStruct( file, data );
			}
			catch (System.Exception e)
			{
				Debug.LogError("StaticDataManager: " + e.Message);
				Debug.LogError("StaticDataManager: " + e.StackTrace);

				Cleanup();
			}
		}

		private void Cleanup()
		{
			// Stops every queued task and clears the download list and hash table, so no stale
			// callback finds an entry. The state then returns to UNINITIALIZED, so Init can run
			// the load again.
			for (int i = 0; i < _UrlsNeedDownload.Count; ++i)
			{
				_UrlsNeedDownload[i].Stop();
			}
			_UrlsNeedDownload.Clear();
			_md5hashTbl.Clear();

			_state = EState.E_STATE_UNINITIALIZED;
		}
	}
}
