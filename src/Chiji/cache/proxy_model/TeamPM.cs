/*
 * Keeps a client-side copy of one team's state (uid, leader, a member table and two trigger flags)
 * and rebuilds it from field lists pushed by the server. A full snapshot goes through blood, which
 * fills the fields, stores this instance in the handler's shared caches dictionary under cacheId,
 * and bubbles one event carrying the whole object. Later deltas go through update, which switches
 * on each entry's field index, changes the matching field or member, and bubbles a per-field event
 * with the new value, the update way and the cursor path. Each event is fetched from
 * SmartReferencePool and released right after its Bubble call.
 */
using System.Collections.Generic;
using Io.Dranonix.CommonProtocol.Pb;
using Io.Dranonix.ChijiProtocol.Pb;
using Google.Protobuf.Collections;
using Chiji.Network;

namespace Chiji.cache.proxy_model
{
    public class TeamPM : ProxyCache
    {
        /// <summary>
        /// Serves two roles: the key under which this instance is stored in caches, and the
        /// eventType of the event blood bubbles.
        /// </summary>
        private const int cacheId = ProxyModelIndex.TeamPM;
        public int uid;
        public int leader;
        /// <summary>
        /// Keyed by member uid. blood and the Add and Update ways use each parsed element's uid as
        /// the key, while the Remove way and the per-member field updates look members up by cursor
        /// values.
        /// </summary>
        public Dictionary<int, TeamMemberPM> member = new Dictionary<int, TeamMemberPM>();
        public bool teamInvitationTrigger;
        public bool teamInvitationResultTrigger;
        
        /// <summary>
        /// Reference to the handler's listener table, keyed by field index or cacheId; each Bubble
        /// call indexes it directly, so a listener must be registered for every index that arrives,
        /// or the lookup throws KeyNotFoundException.
        /// </summary>
        private Dictionary<int, ProxyModelUpdateListener> eventHandlers;
        /// <summary>
        /// Shares the handler's dictionary object rather than holding a copy, so blood's
        /// registration is visible to every user of pmHandler.caches.
        /// </summary>
        private Dictionary<int, ProxyCache> caches;
        private ProxyModelHandler handler;
        public TeamPM(ProxyModelHandler pmHandler)
        {
            this.eventHandlers = pmHandler.eventHandlers;
            this.caches = pmHandler.caches;
            this.handler = pmHandler;
        }
        
        /// <summary>
        /// Reads every entry of a full snapshot, then registers and announces this instance.
        /// Entries with unknown field indexes are skipped. Scalar fields are overwritten, but
        /// member entries are only added, so a member left from an earlier call stays unless the
        /// snapshot repeats its uid.
        /// </summary>
        public void blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
        {
            for (int i = 0; i < data.Count; ++i)
            {
              PMPackDTO.Types.PMDTO pmDTO = data[i];
              switch (pmDTO.FieldIndex)
              {
                case ProxyModelIndex.TeamPM_uid:
                    this.uid = pmDTO.Value.VInt;
                    break;
                case ProxyModelIndex.TeamPM_leader:
                    this.leader = pmDTO.Value.VInt;
                    break;
                case ProxyModelIndex.TeamPM_member:
                    // The nested entry list of a member is turned into a TeamMemberPM by
                    // member_blood.
                    TeamMemberPM element = this.member_blood(pmDTO.Value.Data);
                    // Dictionary.Add throws ArgumentException on a key that is already present, so
                    // every member uid may appear only once in a snapshot, and must not already be
                    // in member from an earlier fill.
                    this.member.Add(element.uid, element);
                    break;
                case ProxyModelIndex.TeamPM_teamInvitationTrigger:
                    this.teamInvitationTrigger = pmDTO.Value.VBool;
                    break;
                case ProxyModelIndex.TeamPM_teamInvitationResultTrigger:
                    this.teamInvitationResultTrigger = pmDTO.Value.VBool;
                    break;
                default:
                    break;
              }
            }
            // Any earlier entry under cacheId is removed before Add, because Add would throw on an
            // existing key. After this, caches holds this instance under cacheId.
            if (this.caches.ContainsKey(cacheId))
            {
                this.caches.Remove(cacheId);
            }
            this.caches.Add(cacheId, this);
            // The event comes from a shared pool, so it is released after Bubble and not kept.
            // This event carries the whole TeamPM as updateObj rather than a single value.
            var updateEvent = SmartReferencePool.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
            updateEvent.updateObj = this;
            updateEvent.eventType = cacheId;
            this.eventHandlers[updateEvent.eventType].Bubble(updateEvent);
            updateEvent.Release();
        }
        
        /// <summary>
        /// Builds a fresh member from its nested field list. Fields whose index does not appear
        /// keep their defaults, so a list carrying only uid 5 gives a member with uid 5, isReady
        /// false and every equip value 0.
        /// </summary>
        private TeamMemberPM member_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
        {
            TeamMemberPM inst = new TeamMemberPM();
            for (int i = 0; i < data.Count; ++i)
            {
              PMPackDTO.Types.PMDTO pmDTO = data[i];
              switch (pmDTO.FieldIndex)
              {
                case ProxyModelIndex.TeamPM_member_uid:
                    inst.uid = pmDTO.Value.VInt;
                    break;
                case ProxyModelIndex.TeamPM_member_data:
                    // data arrives as raw bytes and is parsed as a protobuf TeamMemberDTO.
                    // Malformed bytes make ParseFrom throw, which stops the whole snapshot or
                    // update being processed.
                    inst.data = TeamMemberDTO.Parser.ParseFrom(pmDTO.Value.VBytes);
                    break;
                case ProxyModelIndex.TeamPM_member_isReady:
                    inst.isReady = pmDTO.Value.VBool;
                    break;
                case ProxyModelIndex.TeamPM_member_equipHat:
                    inst.equipHat = pmDTO.Value.VInt;
                    break;
                case ProxyModelIndex.TeamPM_member_equipBackpack:
                    inst.equipBackpack = pmDTO.Value.VInt;
                    break;
                case ProxyModelIndex.TeamPM_member_equipAgent:
                    inst.equipAgent = pmDTO.Value.VInt;
                    break;
                default:
                    break;
              }
            }
            return inst;
        }
        /// <summary>
        /// Every field index falls to the default case, so the result is always a new TeamMemberDTO
        /// with no field set from data.
        /// </summary>
        private TeamMemberDTO member_data_blood(RepeatedField<PMPackDTO.Types.PMDTO> data)
        {
            TeamMemberDTO inst = new TeamMemberDTO();
            for (int i = 0; i < data.Count; ++i)
            {
              PMPackDTO.Types.PMDTO pmDTO = data[i];
              switch (pmDTO.FieldIndex)
              {
                default:
                    break;
              }
            }
            return inst;
        }
        
        /// <summary>
        /// Applies a batch of deltas in order. Each entry changes state and then bubbles its own
        /// event to the listener registered under its field index, so listeners see the model after
        /// that entry is applied but before any later entry in the batch. Unknown field indexes are
        /// ignored without an event.
        /// </summary>
        public void update(RepeatedField<PMUpdatePackDTO.Types.PMUpdateDTO> data)
        {
            for (int i = 0; i < data.Count; ++i)
            {
              PMUpdatePackDTO.Types.PMUpdateDTO pmUpdateDTO = data[i];
              switch (pmUpdateDTO.FieldIndex)
              {
                case ProxyModelIndex.TeamPM_uid:
                    var uidUpdateEvent = SmartReferencePool.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    this.uid = pmUpdateDTO.Value.VInt;
                    uidUpdateEvent.Value = pmUpdateDTO.Value.VInt;
                    uidUpdateEvent.eventType = pmUpdateDTO.FieldIndex;
                    uidUpdateEvent.updateWay = pmUpdateDTO.Way;
                    uidUpdateEvent.curs = pmUpdateDTO.Curs;
                    // updateObj receives the new value itself, which is the same as Value for
                    // scalar fields of the team.
                    uidUpdateEvent.updateObj = this.uid;
                    this.eventHandlers[uidUpdateEvent.eventType].Bubble(uidUpdateEvent);
                    uidUpdateEvent.Release();
                    break;
                case ProxyModelIndex.TeamPM_leader:
                    var leaderUpdateEvent = SmartReferencePool.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    this.leader = pmUpdateDTO.Value.VInt;
                    leaderUpdateEvent.Value = pmUpdateDTO.Value.VInt;
                    leaderUpdateEvent.eventType = pmUpdateDTO.FieldIndex;
                    leaderUpdateEvent.updateWay = pmUpdateDTO.Way;
                    leaderUpdateEvent.curs = pmUpdateDTO.Curs;
                    leaderUpdateEvent.updateObj = this.leader;
                    this.eventHandlers[leaderUpdateEvent.eventType].Bubble(leaderUpdateEvent);
                    leaderUpdateEvent.Release();
                    break;
                case ProxyModelIndex.TeamPM_member:
                    var memberUpdateEvent = SmartReferencePool.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    // The member field is a collection, so Way picks one of three operations. Any
                    // other Way changes nothing, but the event is still bubbled.
                    if (pmUpdateDTO.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add)
                    {
                        TeamMemberPM memberElement = this.member_blood(pmUpdateDTO.Value.Data);
                        // Unlike blood, an Add for a uid that is already present replaces that
                        // member instead of throwing.
                        if (this.member.ContainsKey(memberElement.uid))
                        {
                            this.member.Remove(memberElement.uid);
                        }
                        this.member.Add(memberElement.uid, memberElement);
                    }
                    else if (pmUpdateDTO.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove)
                    {
                        // The member key is the last cursor entry. For example, Curs [42] removes
                        // member 42. Removing a missing key is a no-op, but an empty Curs makes
                        // the index -1 and throws.
                        this.member.Remove(pmUpdateDTO.Curs[pmUpdateDTO.Curs.Count - 1]);
                    }
                    else if (pmUpdateDTO.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update)
                    {
                        // Update replaces the whole table: it is cleared, then rebuilt from each
                        // Data2 element's nested list. A uid repeated within Data2 makes Add throw
                        // and leaves the table partly filled.
                        this.member.Clear();
                        for(int j = 0; j < pmUpdateDTO.Value.Data2.Count; ++j)
                        {
                            TeamMemberPM memberElement = this.member_blood(pmUpdateDTO.Value.Data2[j].Data);
                            this.member.Add(memberElement.uid, memberElement);
                        }
                    }
                    memberUpdateEvent.eventType = pmUpdateDTO.FieldIndex;
                    memberUpdateEvent.updateWay = pmUpdateDTO.Way;
                    memberUpdateEvent.curs = pmUpdateDTO.Curs;
                    // Listeners get the dictionary itself after the change, and the way and cursor
                    // tell them which operation ran.
                    memberUpdateEvent.updateObj = this.member;
                    this.eventHandlers[memberUpdateEvent.eventType].Bubble(memberUpdateEvent);
                    memberUpdateEvent.Release();
                    break;
                // Member-level fields are addressed by Curs[0], the key of the member in the
                // table. For example, Curs [42] with VInt 7 sets equipHat of member 42 to 7 when
                // the equipHat index arrives.
                case ProxyModelIndex.TeamPM_member_uid:
                    var member_uidUpdateEvent = SmartReferencePool.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    if (this.member.ContainsKey(pmUpdateDTO.Curs[0]))
                    {
                        // Only the member's uid field changes. The dictionary entry stays under
                        // the old key Curs[0], so later lookups still use that key.
                        this.member[pmUpdateDTO.Curs[0]].uid = pmUpdateDTO.Value.VInt;
                    }
                    member_uidUpdateEvent.Value = pmUpdateDTO.Value.VInt;
                    member_uidUpdateEvent.eventType = pmUpdateDTO.FieldIndex;
                    member_uidUpdateEvent.updateWay = pmUpdateDTO.Way;
                    member_uidUpdateEvent.curs = pmUpdateDTO.Curs;
                    // When no member matches Curs[0], the model is left unchanged, yet the event
                    // is still bubbled, with updateObj not set here.
                    if (this.member.ContainsKey(pmUpdateDTO.Curs[0]))
                    {
                       member_uidUpdateEvent.updateObj = this.member[pmUpdateDTO.Curs[0]];
                    }
                    this.eventHandlers[member_uidUpdateEvent.eventType].Bubble(member_uidUpdateEvent);
                    member_uidUpdateEvent.Release();
                    break;
                case ProxyModelIndex.TeamPM_member_data:
                    var member_dataUpdateEvent = SmartReferencePool.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    if (this.member.ContainsKey(pmUpdateDTO.Curs[0]))
                    {
                        // The member's data is replaced by a freshly parsed message. No Value is
                        // set on this event, so listeners read the new data through updateObj.
                        this.member[pmUpdateDTO.Curs[0]].data = TeamMemberDTO.Parser.ParseFrom(pmUpdateDTO.Value.VBytes);
                    }
                    member_dataUpdateEvent.eventType = pmUpdateDTO.FieldIndex;
                    member_dataUpdateEvent.updateWay = pmUpdateDTO.Way;
                    member_dataUpdateEvent.curs = pmUpdateDTO.Curs;
                    if (this.member.ContainsKey(pmUpdateDTO.Curs[0]))
                    {
                       member_dataUpdateEvent.updateObj = this.member[pmUpdateDTO.Curs[0]];
                    }
                    this.eventHandlers[member_dataUpdateEvent.eventType].Bubble(member_dataUpdateEvent);
                    member_dataUpdateEvent.Release();
                    break;
                case ProxyModelIndex.TeamPM_member_isReady:
                    var member_isReadyUpdateEvent = SmartReferencePool.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    if (this.member.ContainsKey(pmUpdateDTO.Curs[0]))
                    {
                        // The same lookup, change and bubble pattern repeats for isReady and the
                        // three equip fields, differing only in the field written and in whether
                        // Value is a bool or an int.
                        this.member[pmUpdateDTO.Curs[0]].isReady = pmUpdateDTO.Value.VBool;
                    }
                    member_isReadyUpdateEvent.Value = pmUpdateDTO.Value.VBool;
                    member_isReadyUpdateEvent.eventType = pmUpdateDTO.FieldIndex;
                    member_isReadyUpdateEvent.updateWay = pmUpdateDTO.Way;
                    member_isReadyUpdateEvent.curs = pmUpdateDTO.Curs;
                    if (this.member.ContainsKey(pmUpdateDTO.Curs[0]))
                    {
                       member_isReadyUpdateEvent.updateObj = this.member[pmUpdateDTO.Curs[0]];
                    }
                    this.eventHandlers[member_isReadyUpdateEvent.eventType].Bubble(member_isReadyUpdateEvent);
                    member_isReadyUpdateEvent.Release();
                    break;
                case ProxyModelIndex.TeamPM_member_equipHat:
                    var member_equipHatUpdateEvent = SmartReferencePool.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    if (this.member.ContainsKey(pmUpdateDTO.Curs[0]))
                    {
                        this.member[pmUpdateDTO.Curs[0]].equipHat = pmUpdateDTO.Value.VInt;
                    }
                    member_equipHatUpdateEvent.Value = pmUpdateDTO.Value.VInt;
                    member_equipHatUpdateEvent.eventType = pmUpdateDTO.FieldIndex;
                    member_equipHatUpdateEvent.updateWay = pmUpdateDTO.Way;
                    member_equipHatUpdateEvent.curs = pmUpdateDTO.Curs;
                    if (this.member.ContainsKey(pmUpdateDTO.Curs[0]))
                    {
                       member_equipHatUpdateEvent.updateObj = this.member[pmUpdateDTO.Curs[0]];
                    }
                    this.eventHandlers[member_equipHatUpdateEvent.eventType].Bubble(member_equipHatUpdateEvent);
                    member_equipHatUpdateEvent.Release();
                    break;
                case ProxyModelIndex.TeamPM_member_equipBackpack:
                    var member_equipBackpackUpdateEvent = SmartReferencePool.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    if (this.member.ContainsKey(pmUpdateDTO.Curs[0]))
                    {
                        this.member[pmUpdateDTO.Curs[0]].equipBackpack = pmUpdateDTO.Value.VInt;
                    }
                    member_equipBackpackUpdateEvent.Value = pmUpdateDTO.Value.VInt;
                    member_equipBackpackUpdateEvent.eventType = pmUpdateDTO.FieldIndex;
                    member_equipBackpackUpdateEvent.updateWay = pmUpdateDTO.Way;
                    member_equipBackpackUpdateEvent.curs = pmUpdateDTO.Curs;
                    if (this.member.ContainsKey(pmUpdateDTO.Curs[0]))
                    {
                       member_equipBackpackUpdateEvent.updateObj = this.member[pmUpdateDTO.Curs[0]];
                    }
                    this.eventHandlers[member_equipBackpackUpdateEvent.eventType].Bubble(member_equipBackpackUpdateEvent);
                    member_equipBackpackUpdateEvent.Release();
                    break;
                case ProxyModelIndex.TeamPM_member_equipAgent:
                    var member_equipAgentUpdateEvent = SmartReferencePool.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    if (this.member.ContainsKey(pmUpdateDTO.Curs[0]))
                    {
                        this.member[pmUpdateDTO.Curs[0]].equipAgent = pmUpdateDTO.Value.VInt;
                    }
                    member_equipAgentUpdateEvent.Value = pmUpdateDTO.Value.VInt;
                    member_equipAgentUpdateEvent.eventType = pmUpdateDTO.FieldIndex;
                    member_equipAgentUpdateEvent.updateWay = pmUpdateDTO.Way;
                    member_equipAgentUpdateEvent.curs = pmUpdateDTO.Curs;
                    if (this.member.ContainsKey(pmUpdateDTO.Curs[0]))
                    {
                       member_equipAgentUpdateEvent.updateObj = this.member[pmUpdateDTO.Curs[0]];
                    }
                    this.eventHandlers[member_equipAgentUpdateEvent.eventType].Bubble(member_equipAgentUpdateEvent);
                    member_equipAgentUpdateEvent.Release();
                    break;
                case ProxyModelIndex.TeamPM_teamInvitationTrigger:
                    var teamInvitationTriggerUpdateEvent = SmartReferencePool.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    // The trigger flags carry extra payload: besides the flag, the event gets
                    // attachData parsed from Attach. Empty Attach bytes parse to a default
                    // TeamInvitationDTO.
                    this.teamInvitationTrigger = pmUpdateDTO.Value.VBool;
                    teamInvitationTriggerUpdateEvent.Value = pmUpdateDTO.Value.VBool;
                    teamInvitationTriggerUpdateEvent.eventType = pmUpdateDTO.FieldIndex;
                    teamInvitationTriggerUpdateEvent.updateWay = pmUpdateDTO.Way;
                    teamInvitationTriggerUpdateEvent.curs = pmUpdateDTO.Curs;
                    teamInvitationTriggerUpdateEvent.updateObj = this.teamInvitationTrigger;
                    teamInvitationTriggerUpdateEvent.attachData = TeamInvitationDTO.Parser.ParseFrom(pmUpdateDTO.Attach);
                    this.eventHandlers[teamInvitationTriggerUpdateEvent.eventType].Bubble(teamInvitationTriggerUpdateEvent);
                    teamInvitationTriggerUpdateEvent.Release();
                    break;
                case ProxyModelIndex.TeamPM_teamInvitationResultTrigger:
                    var teamInvitationResultTriggerUpdateEvent = SmartReferencePool.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    this.teamInvitationResultTrigger = pmUpdateDTO.Value.VBool;
                    teamInvitationResultTriggerUpdateEvent.Value = pmUpdateDTO.Value.VBool;
                    teamInvitationResultTriggerUpdateEvent.eventType = pmUpdateDTO.FieldIndex;
                    teamInvitationResultTriggerUpdateEvent.updateWay = pmUpdateDTO.Way;
                    teamInvitationResultTriggerUpdateEvent.curs = pmUpdateDTO.Curs;
                    teamInvitationResultTriggerUpdateEvent.updateObj = this.teamInvitationResultTrigger;
                    // The result trigger parses its Attach bytes as TeamInvitationResultDTO rather
                    // than TeamInvitationDTO, so the two trigger indexes must not be swapped.
                    teamInvitationResultTriggerUpdateEvent.attachData = TeamInvitationResultDTO.Parser.ParseFrom(pmUpdateDTO.Attach);
                    this.eventHandlers[teamInvitationResultTriggerUpdateEvent.eventType].Bubble(teamInvitationResultTriggerUpdateEvent);
                    teamInvitationResultTriggerUpdateEvent.Release();
                    break;
                default:
                    break;
              }
            }
        }
    }
}
