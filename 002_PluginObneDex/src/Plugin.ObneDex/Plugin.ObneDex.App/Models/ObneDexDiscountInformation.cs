using Clients.ObneDex.ResponceContent;

using Plugin.ObneDex.App.Helpers;

using System;

namespace Plugin.ObneDex.App.Models
{
    public class ObneDexDiscountInformation
    {
        public PremiumStatusProperties PremiumStatus { get; set; }

        public Guid ParentOrderId { get; set; }

        public PerfomanceType? Type { get; set; }
    }
}
