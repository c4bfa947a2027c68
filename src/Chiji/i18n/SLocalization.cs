namespace Chiji.i18n
{
    /// <summary>Text ids (TextResConfig uid) of fixed words that the code shows, e.g. the currency names in price questions.</summary>
    public static class SLocalization
    {
        /// <summary>"Gold": the name of the Cash1 currency (cash item 36001).</summary>
        public const int COIN_CODE = 50089;

        /// <summary>"Silver": the name of the Cash2 currency (cash item 36002).</summary>
        public const int IvoryCOin_CODE = 50090;
    }
}
