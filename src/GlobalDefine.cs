using Chiji.Game.Player;
using UnityEngine;

/// <summary>Game-wide constants and settings shared by the battle and its maps.</summary>
public static class GlobalDefine
{
    /// <summary>Length of the default physics ray queries.</summary>
    public const float GLOBAL_RAYCAST_LEN = 1000f;

    /// <summary>Layers hit by the default physics ray queries: all but "Ignore Raycast" (layer 2).</summary>
    public const int GLOBAL_RAYMASK = ~(1 << 2);

    /// <summary>Size (x, z) of the current battle ground, set when a battle scene is chosen.</summary>
    public static Vector2 SceneLandSize = new Vector2(3000, 3000);

    /// <summary>State of a player who has not left the airplane yet.</summary>
    public const EPlayerGameState kPlayerInitState = EPlayerGameState.E_PLAYER_GS_NOT_SPAWNED;

    /// <summary>Played with a mouse instead of touches (no target locking).</summary>
    public static bool isMouseMode = false;

    /// <summary>Text colour of the host player's own lines in lists.</summary>
    public static readonly Color HostTextColor = new Color(1f, 0.85f, 0.2f, 1f);

    /// <summary>Marker colour of enemies on the maps.</summary>
    public static readonly Color EnemyColor = new Color(0.9f, 0.2f, 0.2f, 1f);

    /// <summary>Marker colours of the team members, by team index.</summary>
    public static readonly Color[] TeamMemberColor = new Color[]
    {
        new Color(0.98f, 0.82f, 0.16f, 1f),
        new Color(0.27f, 0.78f, 0.34f, 1f),
        new Color(0.24f, 0.6f, 0.98f, 1f),
        new Color(0.93f, 0.45f, 0.13f, 1f),
    };
}
