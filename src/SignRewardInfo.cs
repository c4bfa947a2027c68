/*
 * Turns a sign-in reward record into display data: count, name text id, drop id, icon sprite and
 * the bSolid flag. The two public Adapt overloads run the same logic on NewSignReward and
 * SignReward. With more than one chest or probability drop, they use the reward's own name and
 * icon and a count of 1. Otherwise they take the first drop's type, count and id and pass them to
 * the private Adapt, which looks up the name and icon in the static table for that drop type.
 * Fields a path does not set keep their earlier values.
 */
using Chiji.Game.Data;
using io.dranonix.chiji.fbs;
using UnityEngine;

public class SignRewardInfo
{
    /// <summary>
    /// The amount shown for the reward, set to 1 when the reward bundles several drops.
    /// </summary>
    public int count;
    public int nameId;
    public int dropId;
    /// <summary>
    /// Set true only for parachute and parachute base rewards, and false for the other found table
    /// entries and bundled rewards.
    /// </summary>
    public bool bSolid;
    public Sprite iconSprite;
    
    //---适配 NewSignReward
    public void Adapt(NewSignReward reward)
    {
        int newSignReward_ChestDropLength = reward.ChestDropLength;
        int newSignReward_ProbDropLength = reward.ProbDropLength;
        // Chest and probability drops are counted together, so 1 chest drop plus 1 probability
        // drop gives 2 and takes the bundled path.
        if (newSignReward_ChestDropLength + newSignReward_ProbDropLength > 1)
        {
            //有多个 走特殊处理
            count = 1;
            this.nameId = reward.Name;
            this.bSolid = false;
            this.iconSprite = UISpriteUtility.GetSprite(reward.Icon);
        }
        else
        {
            // With no drops at all, itemType stays Dropnone and the private Adapt's default case
            // clears nameId and the icon, while dropId and count keep their previous values.
            Io.Dranonix.ChijiProtocol.Pb.DropItemType itemType = Io.Dranonix.ChijiProtocol.Pb.DropItemType.Dropnone;
            if (newSignReward_ChestDropLength > 0)
            {
                // Chest drops are checked before probability drops. Only index 0 is read, and the
                // length check makes it the sole drop.
                var drop = reward.ChestDrop(0).Value; //取第0个物品信息
                itemType = (Io.Dranonix.ChijiProtocol.Pb.DropItemType)drop.DropType;
                this.count = drop.Count;
                this.dropId = drop.DropID;
            }
            else if (newSignReward_ProbDropLength > 0)
            {
                var drop = reward.ProbDrop(0).Value; //取第0个物品信息
                // Probability drops carry their type in RewardType rather than DropType.
                itemType = (Io.Dranonix.ChijiProtocol.Pb.DropItemType)drop.RewardType;
                this.count = drop.Count;
                this.dropId = drop.DropID;
            }
            this.Adapt(dropId, itemType);
        }
        
    }
    
    //---适配 SignReward
    public void Adapt(SignReward reward)
    {
        int newSignReward_ChestDropLength = reward.ChestDropLength;
        int newSignReward_ProbDropLength = reward.ProbDropLength;
        // Same branching as the NewSignReward overload, reading the same fields from SignReward.
        if (newSignReward_ChestDropLength + newSignReward_ProbDropLength > 1)
        {
            //有多个 走特殊处理
            count = 1;
            this.nameId = reward.Name;
            this.bSolid = false;
            this.iconSprite = UISpriteUtility.GetSprite(reward.Icon);
        }
        else
        {
            Io.Dranonix.ChijiProtocol.Pb.DropItemType itemType = Io.Dranonix.ChijiProtocol.Pb.DropItemType.Dropnone;
            if (newSignReward_ChestDropLength > 0)
            {
                var drop = reward.ChestDrop(0).Value; //取第0个物品信息
                itemType = (Io.Dranonix.ChijiProtocol.Pb.DropItemType)drop.DropType;
                this.count = drop.Count;
                this.dropId = drop.DropID;
            }
            else if (newSignReward_ProbDropLength > 0)
            {
                var drop = reward.ProbDrop(0).Value; //取第0个物品信息
                itemType = (Io.Dranonix.ChijiProtocol.Pb.DropItemType)drop.RewardType;
                this.count = drop.Count;
                this.dropId = drop.DropID;
            }
            this.Adapt(dropId, itemType);
        }
    }

    //---适配
    private void Adapt(int id, Io.Dranonix.ChijiProtocol.Pb.DropItemType itemType)
    {
        // Cash and chip drops share the cash item table. The parachute tables are read as fields,
        // and the others through getter methods.
        switch (itemType)
        {
            case Io.Dranonix.ChijiProtocol.Pb.DropItemType.Dropbackpack:
                BackpackInfo backPack;
                // If the id is absent from the table, nameId, the icon and bSolid keep their
                // previous values.
                if (Singleton<StaticDataManager>.instance.GetBackPackInfoMap().TryGetValue(id, out backPack))
                {
                    this.nameId = backPack.Title;
                    this.iconSprite = UISpriteUtility.GetSprite(backPack.Art.Value.Icon);
                    this.bSolid = false;
                }
                break;
            case Io.Dranonix.ChijiProtocol.Pb.DropItemType.Dropcash:
            case Io.Dranonix.ChijiProtocol.Pb.DropItemType.Dropchip:
                CashItem cat;
                if (Singleton<StaticDataManager>.instance.GetCashItemMap().TryGetValue(id, out cat))
                {
                    this.nameId = cat.Name;
                    this.iconSprite = UISpriteUtility.GetSprite(cat.Icon);
                    this.bSolid = false;
                }
                break;
            case Io.Dranonix.ChijiProtocol.Pb.DropItemType.Drophat:
                HatInfo hat;
                if (Singleton<StaticDataManager>.instance.GetHatInfoMap().TryGetValue(id, out hat))
                {
                    this.nameId = hat.Title;
                    this.iconSprite = UISpriteUtility.GetSprite(hat.Art.Value.Icon);
                    this.bSolid = false;
                }
                break;
            case Io.Dranonix.ChijiProtocol.Pb.DropItemType.Dropparachute:
                ParachuteInfo parachute;
                if (Singleton<StaticDataManager>.instance.parachuteInfoMap.TryGetValue(id, out parachute))
                {
                    this.nameId = parachute.Title;
                    this.iconSprite = UISpriteUtility.GetSprite(parachute.Art.Value.Icon);
                    this.bSolid = true;
                }
                break;
            case Io.Dranonix.ChijiProtocol.Pb.DropItemType.Dropparachutebase:
                ParachuteBaseInfo parachuteBase;
                if (Singleton<StaticDataManager>.instance.parachuteBaseInfoMap.TryGetValue(id, out parachuteBase))
                {
                    this.nameId = parachuteBase.Title;
                    this.iconSprite = UISpriteUtility.GetSprite(parachuteBase.Art.Value.Icon);
                    this.bSolid = true;
                }
                break;
            // Unknown types clear nameId and the icon but leave bSolid as it was.
            default:
                this.nameId = 0;
                this.iconSprite = null;
                break;
        }
    }

}
