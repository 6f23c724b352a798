/*
 * The premium service calls: two status lookups that differ only in how the user is identified, a
 * location lookup, and posting a history item for a subscription.
 */
using System;
using Clients.MtsPremium.Models;
using Clients.MtsPremium.ResponceContent;
using RestSharp;

namespace Clients.MtsPremium.Interfaces
{
    public interface IPremiumClient
    {
        IRestResponse<PremiumStatusContent> GetPremiumStatus(string locationId, Guid orderId, Guid userId);

        IRestResponse<PremiumStatusContent> GetPremiumStatus(string locationId, Guid orderId, string userNumber);

        IRestResponse<LocationDataContent> GetLocationData(string locationId);

        IRestResponse SetHistoryItem(Guid premiumId, string locationId, Guid orderId, DateTime billTime, Preference[] preferences);
    }
}
