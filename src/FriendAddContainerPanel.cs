/*
 * A grid of FriendAddCell rows that refreshes on InvitationDataChange, the event FriendContainer
 * sends with the pending-request list.
 */
using UnityEngine;

public class FriendAddContainerPanel : UIGridContainer<Friend, FriendAddCell> {

    /// <summary>
    /// this.id is always set to InvitationDataChange, whatever id the caller passes.
    /// </summary>
    protected override void SetEventID(EventID id)
    {
        this.id = EventID.InvitationDataChange;
        base.SetEventID(id);
    }
}
