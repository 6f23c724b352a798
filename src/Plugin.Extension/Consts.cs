/*
 * Holds fixed values the plugin reads: a license module id, a user pin, keys and display names for
 * two mts premium systems, a reporting endpoint and a service URL. It also holds release and
 * project labels and a table of discount-type names.
 */
using System.Collections.Generic;

namespace Plugin.Extension
{
    public static class Consts
    {
        public const int PluginLicenseModuleId = 21016318;

        #region IIKO

        public const string IikoUserPin = "<iiko-user-pin>";

        #endregion

        #region mts

        public const string MtsPremiumDiscountSystemKey = "mts_premium_discount";
        public const string MtsPremiumDiscountSystemName = "mts premium discount";

        public const string MtsPremiumGiftSystemKey = "mts_premium_gift";
        public const string MtsPremiumGiftSystemName = "mts premium gift";

        #endregion

        #region Sentry

        public const string SentryDsn = "https://<sentry-key>@sentry.vendor.example/46";

        #endregion

        #region Elk

        public const string ElkUrl = "https://crm4rest.elk.vendor.example";

        #endregion

        public const string ReleaseVersion = "0.3.6";
        public const string ReleaseType = "dev";
        public const string ProjectName = "iiko-mts-premium";
        public const string SourceName = "plugin";
        public const string PluginName = "MtsPremiumPlugin";

        /// <summary>
        /// This is static readonly because a dictionary cannot be a compile-time constant. Looking
        /// up a code other than 1, 2 or 3 through the indexer throws KeyNotFoundException, so use
        /// TryGetValue when a code may fall outside that range.
        /// </summary>
        public static readonly Dictionary<int, string> NameDiscounts = new Dictionary<int, string>()
        {
            {1, "Скидка на чек"},
            {2, "Подарок"},
            {3, "Скидка на позицию"}
        };
    }
}
