// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity): Facebook sign-in is not available here, so
// every sign-in answers "not available" through the callback it is given.
using System;

namespace Facebook.Unity
{
    public static class FacebookSignIn
    {
        public const string NotAvailable = "Facebook sign-in is not available";

        // done(ok, user id, error): here always (false, "", NotAvailable).
        public static void LogIn(Action<bool, string, string> done)
        {
            if (done != null)
                done(false, string.Empty, NotAvailable);
        }

        // No one is ever signed in, so there is nothing to sign out.
        public static void LogOut()
        {
        }
    }
}
