/*
 * A RestSharp client for the premium service; every request goes to the configured service URL
 * with the token as the Authorization header. The two status lookups share one private builder
 * that differs only in the query key. Location lookups are cached in the shared LazyCache store,
 * and history items are posted as a JSON body.
 */
using System;
using Clients.MtsPremium.Interfaces;
using Clients.MtsPremium.Models;
using Clients.MtsPremium.ResponceContent;
using LazyCache;
using Newtonsoft.Json;
using RestSharp;

namespace Clients.MtsPremium.Clients
{
    public class PremiumClient : IPremiumClient
    {
        private readonly IMtsConfig _config;
        private readonly IAppCache _cache;
        private readonly RestClient _client;

        public PremiumClient(IMtsConfig config, IAppCache cache)
        {
            _config = config;
            _cache = cache;
            _client = new RestClient(config.ServiceUrl);
            // A null token becomes an empty Authorization header rather than a missing one.
            _client.AddDefaultHeader("Authorization", config.AuthorizationToken ?? string.Empty);
        }

        public IRestResponse<PremiumStatusContent> GetPremiumStatus(string locationId, Guid orderId, Guid userId)
        {
            return GetPremiumStatus(locationId, orderId, "userId", userId.ToString());
        }

        public IRestResponse<PremiumStatusContent> GetPremiumStatus(string locationId, Guid orderId, string userNumber)
        {
            return GetPremiumStatus(locationId, orderId, "userNumber", userNumber);
        }

        /// <summary>
        /// For example, the userNumber overload sends GET
        /// locations/{locationId}/premium-status?orderId=...&amp;userNumber=..., while the Guid
        /// overload sends userId in Guid.ToString's lowercase hyphenated form.
        /// </summary>
        private IRestResponse<PremiumStatusContent> GetPremiumStatus(string locationId, Guid orderId, string userKey, string userValue)
        {
            var request = new RestRequest("locations/{locationId}/premium-status", Method.GET)
                .AddUrlSegment("locationId", locationId)
                .AddQueryParameter("orderId", orderId.ToString())
                .AddQueryParameter(userKey, userValue);

            return _client.Execute<PremiumStatusContent>(request);
        }

        /// <summary>
        /// Данные точки; удачный ответ хранится в кэше несколько минут
        /// </summary>
        public IRestResponse<LocationDataContent> GetLocationData(string locationId)
        {
            // The key includes the URL and the token, so after either one changes, an answer
            // fetched with the old values is not reused.
            var cacheKey = $"MtsLocation:{_config.ServiceUrl}:{_config.AuthorizationToken}:{locationId}";
            var cached = _cache.Get<IRestResponse<LocationDataContent>>(cacheKey);
            // This method adds only successful responses, so failed lookups reach the service
            // again on the next call.
            if (cached != null)
            {
                return cached;
            }

            var request = new RestRequest("locations/{locationId}", Method.GET)
                .AddUrlSegment("locationId", locationId);
            var response = _client.Execute<LocationDataContent>(request);

            if (response.IsSuccessful)
            {
                // The expiry is absolute, five minutes after the fetch, however often the entry is
                // read.
                _cache.Add(cacheKey, response, DateTimeOffset.Now.AddMinutes(5));
            }

            return response;
        }

        public IRestResponse SetHistoryItem(Guid premiumId, string locationId, Guid orderId, DateTime billTime, Preference[] preferences)
        {
            var request = new RestRequest("premiums/{premiumId}/history", Method.POST)
                .AddUrlSegment("premiumId", premiumId.ToString());
            // The anonymous object serialises under the parameter names locationId, orderId,
            // billTime and preferences, and each Preference uses its own JsonProperty names.
            request.AddParameter("application/json", JsonConvert.SerializeObject(new
            {
                locationId,
                orderId,
                billTime,
                preferences
            }), ParameterType.RequestBody);

            // The non-generic Execute returns the raw response; the caller has to check its
            // status.
            return _client.Execute(request);
        }
    }
}
