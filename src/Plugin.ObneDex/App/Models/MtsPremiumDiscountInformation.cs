/*
 * Describes a premium preference applied to an order. ObneDexHelper stores it as order external
 * data, and Type stays null when no discount was added.
 */
using Clients.MtsPremium.ResponceContent;

using Plugin.ObneDex.App.Helpers;

using System;

namespace Plugin.ObneDex.App.Models
{
    public class MtsPremiumDiscountInformation
    {
        public PremiumStatusProperties PremiumStatus { get; set; }

        public Guid ParentOrderId { get; set; }

        public PerfomanceType? Type { get; set; }
    }
}
