/// <summary>What an SDK bind request asks for: bind the account, unbind it, or switch to the SDK's account.</summary>
public enum E_BIND_OP
{
    E_BIND = 0,
    E_UNBIND = 1,
    E_SWITCH = 2,
}
