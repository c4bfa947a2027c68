namespace Chiji.Game.Player
{
    /// <summary>
    /// Client events that CtiCommoncmd submits for the host player's movement and stance; each id is the
    /// EventType.ProcessEvent_* (and EventID.EVT_*) id of the same action.
    /// </summary>
    public enum EClientEventType
    {
        EVT_ELAPSED_TIME_CMD_MOVE = EventType.ProcessEvent_Move,
        EVT_ELAPSED_TIME_CMD_MOVE_SQUAT = EventType.ProcessEvent_Crouch,
        EVT_ELAPSED_TIME_CMD_MOVE_GROVEL = EventType.ProcessEvent_Grovel,
        EVT_ELAPSED_TIME_CMD_MOVE_STAND = EventType.ProcessEvent_Stand,
        EVT_ELAPSED_TIME_CMD_MOVE_WALK = EventType.ProcessEvent_Walk,
        EVT_ELAPSED_TIME_CMD_MOVE_RUN = EventType.ProcessEvent_Run,
        EVT_ELAPSED_TIME_CMD_MOVE_SPRINT = EventType.ProcessEvent_Sprint,
        EVT_ELAPSED_TIME_CHANGE_AIM = EventType.ProcessEvent_Aim,
        EVT_ELAPSED_TIME_CHANGE_AIM_SCOPE = EventType.ProcessEvent_AimScope,
        EVT_ELAPSED_TIME_CHANGE_PHY_SCOPE = EventType.ProcessEvent_PhyScope,
        EVT_ELAPSED_TIME_CHANGE_PARACHUTING = EventType.ProcessEvent_Parachuting,
    }
}
