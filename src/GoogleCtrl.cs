using System;
using Google.SignIn;
using UnityEngine;

/// <summary>
/// Google sign-in, used to bind or switch the game account: asks the Google sign-in SDK and reports its answer
/// through loginCB(ok, Google user id).
/// </summary>
public class GoogleCtrl : MonoSingleton<GoogleCtrl>
{
    public Action<bool, string> loginCB;

    public void SignIn(bool silent)
    {
        GoogleAccount.SignIn(silent, OnSignIn);
    }

    public void SignOut()
    {
        GoogleAccount.SignOut();
    }

    private void OnSignIn(bool ok, string userId, string error)
    {
        if (!ok)
        {
            Debug.LogWarning("[GoogleCtrl] sign-in failed: " + error);
        }
        if (loginCB != null)
        {
            loginCB(ok, ok ? userId : string.Empty);
        }
    }
}
