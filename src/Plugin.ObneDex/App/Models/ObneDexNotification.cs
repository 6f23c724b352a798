/*
 * Holds the result of a preference attempt, which the notification service shows to the cashier.
 */
namespace Plugin.ObneDex.App.Models
{
    public class ObneDexNotification
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; }
    }
}
