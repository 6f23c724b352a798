namespace Clients.MtsPremium.Interfaces
{
    public interface IMtsConfig
    {
        /// <summary>
        /// Sent as the Authorization header of every PremiumClient request.
        /// </summary>
        string AuthorizationToken { get; }

        string LocationId { get; }

        /// <summary>
        /// Адрес сервиса МТС Premium
        /// </summary>
        string ServiceUrl { get; }
    }
}
