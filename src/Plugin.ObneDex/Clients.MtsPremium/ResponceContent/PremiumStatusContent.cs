/*
 * Body of a status lookup: the subscription state plus properties that carry its identifier.
 */
using Clients.MtsPremium.Enum;

namespace Clients.MtsPremium.ResponceContent
{
    public class PremiumStatusContent
    {
        public PremiumStatus Status { get; set; }

        public PremiumStatusProperties Properties { get; set; }
    }
}
