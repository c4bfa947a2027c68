/*
 * Specializes UIGridContainer for Friend items in FriendAllOrDeleteCell cells, with a fixed event
 * field.
 */
using UnityEngine;

public class FriendAllOrDeleteContainerPanel : UIGridContainer<Friend, FriendAllOrDeleteCell> {

    protected override void SetEventID(EventID id)
    {
        // The field is set to FriendDataChange before the base call, but the base still receives
        // the caller's id.
        this.id = EventID.FriendDataChange;
        base.SetEventID(id);
    }
}
