namespace Chiji.Game.View
{
    /// <summary>
    /// Client events (CtiClientEvent.eventID) that the views submit for the host player's shadow, in the one
    /// client-event numbering of EventID (below 100; 0-35 are taken there).
    /// </summary>
    public enum GameEvent
    {
        /// <summary>The auto-parachute rest countdown is over ("flag" false): the player left the plane.</summary>
        GAME_EVENT_UPDATE_RESTING_CSND = 36,
    }
}
