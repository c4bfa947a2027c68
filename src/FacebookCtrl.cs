using System;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// Facebook sign-in, used to bind or switch the game account: asks the Facebook SDK and reports its answer
/// through loginCB(ok, Facebook user id).
/// </summary>
public class FacebookCtrl : MonoSingleton<FacebookCtrl>
{
    public Action<bool, string> loginCB;

    public void Login()
    {
        FacebookSignIn.LogIn(OnLogIn);
    }

    public void Logout()
    {
        FacebookSignIn.LogOut();
    }

    private void OnLogIn(bool ok, string userId, string error)
    {
        if (!ok)
        {
            Debug.LogWarning("[FacebookCtrl] sign-in failed: " + error);
        }
        if (loginCB != null)
        {
            loginCB(ok, ok ? userId : string.Empty);
        }
    }
}
