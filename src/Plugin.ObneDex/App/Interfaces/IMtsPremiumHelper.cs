/*
 * Accepts information about an added discount through a single AddPreference call.
 */
using Plugin.ObneDex.App.Models;

namespace Plugin.ObneDex.App.Interfaces
{
    public interface IMtsPremiumHelper
    {
        void AddPreference(AddedDiscountInformation value);
    }
}
