/*
 * Keeps a client-side copy of the mail model, which arrives as numbered field records: blood loads
 * a full snapshot, update applies changes, and each record's FieldIndex chooses what it writes.
 * Mails live in a dictionary keyed by uid, and their fields 26003–26005 can be edited in place
 * through the Curs path. unread and four protobuf messages (reward mail MD5s, reward mails,
 * not-gained reward mails and a gain trigger pack) are whole values, replaced by each record that
 * carries them. After a snapshot the instance registers itself in the handler's shared caches
 * under 26001 and announces itself with one event. Every handled update record raises its own
 * pooled event keyed by the field index, which is fetched, filled, bubbled and released in that
 * order.
 */
using System.Collections.Generic;
using Chiji.Network;
using Io.Dranonix.ChijiProtocol.Pb;


namespace Chiji.cache.proxy_model
{
  public class MailDataPM: ProxyCache
  {
    /// <summary>
    /// Cache key and event type of the snapshot event; this model's field indices run from 26002
    /// upward.
    /// </summary>
    private const int cacheId = 26001;
    /// <summary>
    /// Mails keyed by the uid taken from each mail's 26003 record when it is built; edits to one
    /// mail find it by Curs[0].
    /// </summary>
    public Dictionary<int, MailPM> mails = new Dictionary<int, MailPM>();
    public int unread;
    /// <summary>
    /// The four message fields start as empty instances, so they are non-null before any snapshot
    /// arrives. blood and update assign a freshly parsed instance rather than merging into the
    /// existing one.
    /// </summary>
    public global::Io.Dranonix.ChijiProtocol.Pb.RewardMails_MD5_DTO rewardMailDataMD5 = new global::Io.Dranonix.ChijiProtocol.Pb.RewardMails_MD5_DTO();
    public global::Io.Dranonix.ChijiProtocol.Pb.RewardMailsDTO rewardMailData = new global::Io.Dranonix.ChijiProtocol.Pb.RewardMailsDTO();
    public global::Io.Dranonix.ChijiProtocol.Pb.NotGainRewardMailsDTO notGainedRewardMails = new global::Io.Dranonix.ChijiProtocol.Pb.NotGainRewardMailsDTO();
    public global::Io.Dranonix.ChijiProtocol.Pb.GoodsExchangePackDTO mailGainTrigger = new global::Io.Dranonix.ChijiProtocol.Pb.GoodsExchangePackDTO();

    /// <summary>
    /// Shared with the handler passed to the constructor; every Bubble call looks its listener up
    /// here by event type.
    /// </summary>
    private Dictionary<int, ProxyModelUpdateListener> eventHandlers;
    private Dictionary<int, ProxyCache> caches;
    private ProxyModelHandler handler;

    public MailDataPM (ProxyModelHandler pmHandler)
    {
      eventHandlers = pmHandler.eventHandlers;
      caches = pmHandler.caches;
      handler = pmHandler;
    }

    /// <summary>
    /// Loads a snapshot. Each 26002 record is one mail, so four mails arrive as four 26002 records.
    /// Mails are added to the existing dictionary, and Dictionary.Add throws on a repeated uid.
    /// Message fields 26007–26010 are parsed from VBytes and replace the current instance; unknown
    /// indices are ignored.
    /// </summary>
    public void blood(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO> data)
    {
      for (var i = 0; i < data.Count; i++)
      {
        var item = data[i];
        switch (item.FieldIndex)
        {
          case 26002:
            var itemmails = mails_blood(item.Value.Data);
            mails.Add(itemmails.uid, itemmails);
          break;
          case 26006:
            unread = item.Value.VInt; 
          break;
          case 26007:
            rewardMailDataMD5 = global::Io.Dranonix.ChijiProtocol.Pb.RewardMails_MD5_DTO.Parser.ParseFrom(item.Value.VBytes);
          break;
          case 26008:
            rewardMailData = global::Io.Dranonix.ChijiProtocol.Pb.RewardMailsDTO.Parser.ParseFrom(item.Value.VBytes);
          break;
          case 26009:
            notGainedRewardMails = global::Io.Dranonix.ChijiProtocol.Pb.NotGainRewardMailsDTO.Parser.ParseFrom(item.Value.VBytes);
          break;
          case 26010:
            mailGainTrigger = global::Io.Dranonix.ChijiProtocol.Pb.GoodsExchangePackDTO.Parser.ParseFrom(item.Value.VBytes);
          break;
        }
      }

      // Replaces any instance already registered under 26001; Add alone would throw on a key that
      // is already present.
      if (caches.ContainsKey (cacheId)) {
        caches.Remove (cacheId);
      }
      caches.Add (cacheId, this);

      // The snapshot event carries this instance as updateObj under event type 26001, and a
      // listener must be registered for 26001 or the indexer throws KeyNotFoundException. The
      // event is released as soon as Bubble returns.
      var evt = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>( SmartPoolKey.PROXY_MODEL_UPDATE_EVENT, 4);
      evt.updateObj = this;
      evt.eventType = cacheId;
      eventHandlers[evt.eventType].Bubble (evt);
      evt.Release();
    }

    /// <summary>
    /// Builds one MailPM from nested records: 26003 gives the uid, 26004 the status, and 26005 the
    /// MailDTO parsed from bytes. Record order does not matter because each index writes its own
    /// field; a repeated index keeps the last value.
    /// </summary>
    MailPM mails_blood(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO> data)
    {
      var dto = new MailPM();
      
      for (var i = 0; i < data.Count; i++)
      {
        var item = data[i];
        switch (item.FieldIndex)
        {
          case 26003:
            dto.uid = item.Value.VInt;
          break;
          case 26004:
            dto.status = item.Value.VInt;
          break;
          case 26005:
            dto.data = global::Io.Dranonix.ChijiProtocol.Pb.MailDTO.Parser.ParseFrom(item.Value.VBytes);
          break;
        }
    }
      return dto;
    }
    global::Io.Dranonix.ChijiProtocol.Pb.MailDTO mails_data_blood(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO> data)
    {
      var dto = new global::Io.Dranonix.ChijiProtocol.Pb.MailDTO();
      
      for (var i = 0; i < data.Count; i++)
      {
        var item = data[i];
        switch (item.FieldIndex)
        {
        }
    }
      return dto;
    }
    global::Io.Dranonix.ChijiProtocol.Pb.RewardMails_MD5_DTO rewardMailDataMD5_blood(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO> data)
    {
      var dto = new global::Io.Dranonix.ChijiProtocol.Pb.RewardMails_MD5_DTO();
      
      for (var i = 0; i < data.Count; i++)
      {
        var item = data[i];
        switch (item.FieldIndex)
        {
        }
    }
      return dto;
    }
    global::Io.Dranonix.ChijiProtocol.Pb.RewardMailsDTO rewardMailData_blood(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO> data)
    {
      var dto = new global::Io.Dranonix.ChijiProtocol.Pb.RewardMailsDTO();
      
      for (var i = 0; i < data.Count; i++)
      {
        var item = data[i];
        switch (item.FieldIndex)
        {
        }
    }
      return dto;
    }
    global::Io.Dranonix.ChijiProtocol.Pb.NotGainRewardMailsDTO notGainedRewardMails_blood(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO> data)
    {
      var dto = new global::Io.Dranonix.ChijiProtocol.Pb.NotGainRewardMailsDTO();
      
      for (var i = 0; i < data.Count; i++)
      {
        var item = data[i];
        switch (item.FieldIndex)
        {
        }
    }
      return dto;
    }
    global::Io.Dranonix.ChijiProtocol.Pb.GoodsExchangePackDTO mailGainTrigger_blood(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO> data)
    {
      var dto = new global::Io.Dranonix.ChijiProtocol.Pb.GoodsExchangePackDTO();
      
      for (var i = 0; i < data.Count; i++)
      {
        var item = data[i];
        switch (item.FieldIndex)
        {
        }
    }
      return dto;
    }
    /// <summary>
    /// Applies change records in order, bubbling one event per handled record to the listener keyed
    /// by its FieldIndex. Records with other indices are skipped without any event. A listener must
    /// exist for every handled index that arrives, or the indexer throws.
    /// </summary>
    public void update(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMUpdatePackDTO.Types.PMUpdateDTO> data) {
      for (var _i = 0; _i < data.Count; _i++)
      {
        var _item = data[_i];
        switch (_item.FieldIndex)
        {
          case 26002:
            var _evt0 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(SmartPoolKey.PROXY_MODEL_UPDATE_EVENT, 4);
            // Way chooses how the mail collection changes. Add builds the mail and replaces any
            // mail with the same uid, and Update clears all mails and rebuilds them from Data2, so
            // an Update with an empty Data2 leaves no mails. Any other Way changes nothing but
            // still raises the event.
            if(_item.Way == global::Io.Dranonix.CommonProtocol.Pb.PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add){
              var itemmails = mails_blood(_item.Value.Data);
              if (mails.ContainsKey(itemmails.uid)) {
                mails.Remove(itemmails.uid);
              }
              mails.Add(itemmails.uid, itemmails);
            }else if(_item.Way == global::Io.Dranonix.CommonProtocol.Pb.PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove){
              // The last entry of Curs is the uid, so Curs = [42] removes mail 42.
              // Dictionary.Remove on an absent uid does nothing.
              mails.Remove(_item.Curs[_item.Curs.Count-1]);
            }else if(_item.Way == global::Io.Dranonix.CommonProtocol.Pb.PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update){
              mails.Clear();
              for (var this_subcounter = 0; this_subcounter < _item.Value.Data2.Count; this_subcounter++)
              {
                var this_subdata = _item.Value.Data2[this_subcounter];
              var itemmails = mails_blood(this_subdata.Data);
              mails.Add(itemmails.uid, itemmails);
              }
            }
            _evt0.eventType = _item.FieldIndex; _evt0.updateWay = _item.Way; _evt0.curs = _item.Curs;
            // Listeners get the whole mails dictionary plus Way and Curs, not the single mail that
            // changed.
            _evt0.updateObj = mails;
            eventHandlers[_evt0.eventType].Bubble (_evt0);
            _evt0.Release();
          break;
          case 26003:
            var _evt1 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(SmartPoolKey.PROXY_MODEL_UPDATE_EVENT, 4);
            // Per-mail edits use Curs[0] as the uid of the target mail. With Curs = [42] and VInt
            // 43, the mail's uid field becomes 43 while it stays stored under key 42, so later
            // lookups still use 42.
            if (mails.ContainsKey (_item.Curs[0])){
              mails[_item.Curs[0]].uid = _item.Value.VInt;
            }
            _evt1.Value = _item.Value.VInt; _evt1.eventType = _item.FieldIndex; _evt1.updateWay = _item.Way; _evt1.curs = _item.Curs;
            // The event carries the edited mail only when Curs[0] names one. Otherwise it still
            // bubbles, without updateObj being set here.
            if (mails.ContainsKey (_item.Curs[0])){
              _evt1.updateObj = mails[_item.Curs[0]];
            }
            eventHandlers[_evt1.eventType].Bubble (_evt1);
            _evt1.Release();
          break;
          case 26004:
            var _evt2 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(SmartPoolKey.PROXY_MODEL_UPDATE_EVENT, 4);
            // The new status is stored on the mail and also put in Value, so listeners can read it
            // from either place.
            if (mails.ContainsKey (_item.Curs[0])){
              mails[_item.Curs[0]].status = _item.Value.VInt;
            }
            _evt2.Value = _item.Value.VInt; _evt2.eventType = _item.FieldIndex; _evt2.updateWay = _item.Way; _evt2.curs = _item.Curs;
            if (mails.ContainsKey (_item.Curs[0])){
              _evt2.updateObj = mails[_item.Curs[0]];
            }
            eventHandlers[_evt2.eventType].Bubble (_evt2);
            _evt2.Release();
          break;
          case 26005:
            var _evt3 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(SmartPoolKey.PROXY_MODEL_UPDATE_EVENT, 4);
            // Replaces the mail's MailDTO with one parsed from VBytes. Value is not assigned for
            // message fields, so listeners read the parsed object through updateObj.
            if (mails.ContainsKey (_item.Curs[0])){
              mails[_item.Curs[0]].data = global::Io.Dranonix.ChijiProtocol.Pb.MailDTO.Parser.ParseFrom(_item.Value.VBytes);
            }
            _evt3.eventType = _item.FieldIndex; _evt3.updateWay = _item.Way; _evt3.curs = _item.Curs;
            if (mails.ContainsKey (_item.Curs[0])){
              _evt3.updateObj = mails[_item.Curs[0]];
            }
            eventHandlers[_evt3.eventType].Bubble (_evt3);
            _evt3.Release();
          break;
          case 26006:
            var _evt4 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(SmartPoolKey.PROXY_MODEL_UPDATE_EVENT, 4);
            // The new count is handed to listeners twice, as Value and as updateObj.
            unread = _item.Value.VInt;
            _evt4.Value = _item.Value.VInt; _evt4.eventType = _item.FieldIndex; _evt4.updateWay = _item.Way; _evt4.curs = _item.Curs;
            _evt4.updateObj = unread;
            eventHandlers[_evt4.eventType].Bubble (_evt4);
            _evt4.Release();
          break;
          case 26007:
            var _evt5 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(SmartPoolKey.PROXY_MODEL_UPDATE_EVENT, 4);
            // Whole-message fields 26007–26010 are replaced by a fresh parse on every record,
            // without Curs or Way handling, and Value is not assigned here.
            rewardMailDataMD5 = global::Io.Dranonix.ChijiProtocol.Pb.RewardMails_MD5_DTO.Parser.ParseFrom(_item.Value.VBytes);
            _evt5.eventType = _item.FieldIndex; _evt5.updateWay = _item.Way; _evt5.curs = _item.Curs;
            _evt5.updateObj = rewardMailDataMD5;
            eventHandlers[_evt5.eventType].Bubble (_evt5);
            _evt5.Release();
          break;
          case 26008:
            var _evt6 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(SmartPoolKey.PROXY_MODEL_UPDATE_EVENT, 4);
            rewardMailData = global::Io.Dranonix.ChijiProtocol.Pb.RewardMailsDTO.Parser.ParseFrom(_item.Value.VBytes);
            _evt6.eventType = _item.FieldIndex; _evt6.updateWay = _item.Way; _evt6.curs = _item.Curs;
            _evt6.updateObj = rewardMailData;
            eventHandlers[_evt6.eventType].Bubble (_evt6);
            _evt6.Release();
          break;
          case 26009:
            var _evt7 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(SmartPoolKey.PROXY_MODEL_UPDATE_EVENT, 4);
            notGainedRewardMails = global::Io.Dranonix.ChijiProtocol.Pb.NotGainRewardMailsDTO.Parser.ParseFrom(_item.Value.VBytes);
            _evt7.eventType = _item.FieldIndex; _evt7.updateWay = _item.Way; _evt7.curs = _item.Curs;
            _evt7.updateObj = notGainedRewardMails;
            eventHandlers[_evt7.eventType].Bubble (_evt7);
            _evt7.Release();
          break;
          case 26010:
            var _evt8 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(SmartPoolKey.PROXY_MODEL_UPDATE_EVENT, 4);
            // The gain trigger is kept as model state: the parsed pack stays in mailGainTrigger
            // after the event, and Attach is not read.
            mailGainTrigger = global::Io.Dranonix.ChijiProtocol.Pb.GoodsExchangePackDTO.Parser.ParseFrom(_item.Value.VBytes);
            _evt8.eventType = _item.FieldIndex; _evt8.updateWay = _item.Way; _evt8.curs = _item.Curs;
            _evt8.updateObj = mailGainTrigger;
            eventHandlers[_evt8.eventType].Bubble (_evt8);
            _evt8.Release();
          break;
        }
      }
    }
  }
}
