// Stand-in for the AdMob rewarded-video SDK: no ads are served here, so a requested video never loads and none
// is ever ready to show.
namespace Admob
{
    public static class RewardVideoAd
    {
        public static bool isLoaded
        {
            get { return false; }
        }

        // The request is made, but no video ever arrives.
        public static void Load()
        {
        }

        // Nothing is loaded, so nothing is shown and no reward is earned.
        public static void Show()
        {
        }
    }
}
