/*
 * Receives animation event callbacks on a character and rebroadcasts them through EventManager,
 * tagged with the id given to Init. Land, aim start, equip and unequip each send
 * Actor_AnimEvent_Notified with a distinct integer code. Skill stay start and stop send
 * Actor_StayMask_Update with 0 and true or false. ItemUsed and Splash do nothing.
 */
using UnityEngine;
using Chiji.Gameplay.Utilities;

public class CtiAnimEventNotifier : MonoBehaviour {
    private int playerId;

	// Use this for initialization
	public void Init (int playerId) {
        // Until Init runs, every broadcast carries playerId 0.
        this.playerId = playerId;
    }
    public void ExecuteEvent(string eventName)
    {
        // Only the exact, case-sensitive name "OnAnimatorLand" is forwarded; any other name does
        // nothing.
        if( eventName.Equals("OnAnimatorLand") )
        {
            EventManager.instance.BroadCast<int, int>(EventID.Actor_AnimEvent_Notified, playerId, 1);
        }
    }
    public void ItemUsed(string eventName)
    {}

    public void StartAim(string eventName)
    {
        EventManager.instance.BroadCast<int, int>(EventID.Actor_AnimEvent_Notified, playerId, 2);
    }
    
    
    public void Splash( int eventId )
    {}

    public void EquipWeapon()
    {
        EventManager.instance.BroadCast<int, int>(EventID.Actor_AnimEvent_Notified, playerId, 3);
    }
    
    public void UnEquipWeapon()
    {
        EventManager.instance.BroadCast<int, int>(EventID.Actor_AnimEvent_Notified, playerId, 4);
    }
    public void StartSkillStay()
    {
        EventManager.instance.BroadCast<int, int, bool>(EventID.Actor_StayMask_Update, playerId, 0, true);
    }

    public void StopSkillStay()
    {
        EventManager.instance.BroadCast<int, int, bool>(EventID.Actor_StayMask_Update, playerId, 0, false);
    }
}
