/*
 * Shows a preference notification built from one notification model instance.
 */
using Plugin.ObneDex.App.Models;

namespace Plugin.ObneDex.App.Interfaces
{
    public interface IMtsPremiumNotificationService
    {
        void ShowPreferenceNotify(ObneDexNotification value);
    }
}
