/*
 * Subscription state from a status lookup; NotActive is the enum's default value.
 */
namespace Clients.MtsPremium.Enum
{
    public enum PremiumStatus
    {
        NotActive,
        Active
    }
}
