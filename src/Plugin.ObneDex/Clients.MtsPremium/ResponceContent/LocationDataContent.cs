/*
 * Body of a location lookup; callers read only the address from it.
 */
namespace Clients.MtsPremium.ResponceContent
{
    public class LocationDataContent
    {
        public string Address { get; set; }
    }
}
