using Chiji.Network;
using Io.Dranonix.ChijiProtocol.Pb;
using io.dranonix.chiji_protocol;

/// <summary>
/// Account-SDK requests to the lobby: binding the player to a Facebook or Google account (bind, unbind, switch)
/// and claiming the one-time reward for a bound account. The lobby answers both on E_SDK_BIND with an
/// SDKBindResultDTO and updates PlayerPM's facebookBind / googleBind / sdkReward.
/// </summary>
public static class RechargeUtil
{
    public static void SendBindSDK(string token, string sdkId, E_SDK_TYPE type, E_BIND_OP op)
    {
        SDKBindParam param = new SDKBindParam();
        param.Token = token ?? string.Empty;
        param.SdkID = sdkId ?? string.Empty;
        param.Type = (int)type;
        param.Op = (int)op;
        CtiLobbyClient.instance.Send(Packet.New((ushort)ChijiChannel.E_SDK_BIND, param));
    }

    public static void FetchSDKReward()
    {
        SendBindSDK(string.Empty, string.Empty, E_SDK_TYPE.E_NONE, E_BIND_OP.E_REWARD);
    }
}
