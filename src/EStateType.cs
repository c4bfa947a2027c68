/*
 * Gives callers Type handles for the four State classes, keyed by field name.
 */
using System;
using UnityEngine;

/// <summary>
/// 建议不同的State类名为LobbyState
/// </summary>
public static class EStateType
{
    public static Type LobbyState = typeof(LobbyState);
    public static Type BattleState = typeof(BattleState);
	public static Type LoginState = typeof(LoginState);
    public static Type CreateCharaState = typeof(CreateCharaState);
}
