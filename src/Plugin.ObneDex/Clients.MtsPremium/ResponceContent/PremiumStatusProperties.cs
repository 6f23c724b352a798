using System;

namespace Clients.MtsPremium.ResponceContent
{
    /// <summary>
    /// Filled from the properties object of a premium-status response.
    /// </summary>
    public class PremiumStatusProperties
    {
        /// <summary>
        /// Идентификатор подписки МТС Premium
        /// </summary>
        public Guid Guid { get; set; }
    }
}
