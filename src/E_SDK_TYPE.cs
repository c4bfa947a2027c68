/// <summary>Account SDK a player signs in with; sent as the SDKTYPE login header and in SDK bind requests.</summary>
public enum E_SDK_TYPE
{
    E_NONE = 0,
    E_FACEBOOK = 1,
    E_GOOGLE = 2,
}
