namespace Chiji.StaticData.Model
{
    /// <summary>
    /// The battle's contextual function buttons (door, pick up, revive, get on or off a vehicle) that the host's
    /// collider collector shows or hides on Battle_Widget_HideFlag; they share that event's id space with the
    /// host-state flags and the fixed widget ids, so they take ids of their own (18 and up) that no other flag uses.
    /// </summary>
    public enum FunctionButtonType
    {
        FUNC_BUTTON_TYPE_DOOR = 18,
        FUNC_BUTTON_TYPE_AID = 19,
        FUNC_BUTTON_TYPE_WAIT_FOR_AID = 20,
        FUNC_BUTTON_TYPE_GET_OFF_VEHICLE = 21,
        FUNC_BUTTON_TYPE_GET_ON_VEHICLE_1 = 22,
    }
}
