namespace Chiji.Game.Player
{
    /// <summary>
    /// Client events a player's activity handles (CtiTPCPlayerActivity.ProcessEvent). The ids are those of
    /// EventID.EVT_* and EClientEventType: one number names one action in all three.
    /// </summary>
    public enum EventType : byte
    {
        /// <summary>Spawn at the event's "pos"/"rot".</summary>
        ProcessEvent_Revive = 0,
        /// <summary>Move along the event's "dir" (= EventID.EVT_MOVE).</summary>
        ProcessEvent_Move = 1,
        ProcessEvent_Crouch = 3,
        ProcessEvent_Grovel = 4,
        ProcessEvent_Stand = 5,
        ProcessEvent_Walk = 6,
        ProcessEvent_Run = 7,
        ProcessEvent_Sprint = 8,
        ProcessEvent_Jump = 9,
        ProcessEvent_Suicide = 10,
        /// <summary>Face the event's "forward".</summary>
        ProcessEvent_LookAt = 11,
        ProcessEvent_Shoot = 12,
        ProcessEvent_Aim = 13,
        ProcessEvent_AimScope = 14,
        ProcessEvent_PhyScope = 15,
        ProcessEvent_Parachuting = 16,
        /// <summary>Spawn where the player stands.</summary>
        ProcessEvent_ReviveDirect = 17,
    }
}
