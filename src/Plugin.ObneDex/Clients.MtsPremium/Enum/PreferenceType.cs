/*
 * Kinds of preference; Preference writes these member names verbatim as its JSON type string.
 */
namespace Clients.MtsPremium.Enum
{
    public enum PreferenceType
    {
        discount,
        gift
    }
}
