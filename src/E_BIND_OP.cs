/// <summary>What an SDK bind request asks for: bind the account, unbind it, switch to the SDK's account, or claim the binding reward.</summary>
public enum E_BIND_OP
{
    E_BIND = 0,
    E_UNBIND = 1,
    E_SWITCH = 2,
    E_REWARD = 3,
}
