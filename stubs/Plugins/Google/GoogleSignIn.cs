// Stand-in for the Google sign-in SDK: Google sign-in is not available here, so every sign-in answers
// "not available" through the callback it is given.
using System;

namespace Google.SignIn
{
    public static class GoogleAccount
    {
        public const string NotAvailable = "Google sign-in is not available";

        // done(ok, user id, error): here always (false, "", NotAvailable), silent or not.
        public static void SignIn(bool silent, Action<bool, string, string> done)
        {
            if (done != null)
                done(false, string.Empty, NotAvailable);
        }

        // No one is ever signed in, so there is nothing to sign out.
        public static void SignOut()
        {
        }
    }
}
