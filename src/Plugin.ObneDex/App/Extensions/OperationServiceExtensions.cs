/*
 * Wraps the operation service's on-screen error, notification and warning messages so callers can
 * fire them without guarding. Each wrapper fills in a default display time and skips the call when
 * the service is missing or the message is blank. It tags the message with the fixed source
 * MtsPremium and logs any exception instead of letting it escape.
 */
using System;
using Resto.Front.Api;
using Serilog;

namespace Plugin.ObneDex.App.Extensions
{
    public static class OperationServiceExtensions
    {
        public static void AddErrorMessage(this IOperationService operationService, string message, TimeSpan? timeout = null)
        {
            try
            {
                // The default display time is 8 seconds for errors, against 2 for notifications
                // and 4 for warnings.
                timeout = timeout ?? TimeSpan.FromSeconds(8);

                if (operationService == null)
                {
                    return;
                }

                // Null, empty or whitespace-only text shows nothing and logs nothing.
                if (string.IsNullOrWhiteSpace(message))
                {
                    return;
                }

                operationService.AddErrorMessage(message, "MtsPremium", timeout);

            }
            catch (Exception e)
            {
                // Any failure while showing the message ends here: it is logged and swallowed, so
                // the caller never sees an exception.
                Log.Error(e, "Failed to display message {Message} on screen due to error: {ErrorMessage}", message, e.Message);
            }

        }

        public static void AddNotificationMessage(this IOperationService operationService, string message, TimeSpan? timeout = null)
        {
            try
            {
                timeout = timeout ?? TimeSpan.FromSeconds(2);

                if (operationService == null)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(message))
                {
                    return;
                }

                operationService.AddNotificationMessage(message, "MtsPremium", timeout);

            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to display message {Message} on screen due to error: {ErrorMessage}", message, e.Message);
            }

        }

        public static void AddWarningMessage(this IOperationService operationService, string message, TimeSpan? timeout = null)
        {
            try
            {
                timeout = timeout ?? TimeSpan.FromSeconds(4);

                if (operationService == null)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(message))
                {
                    return;
                }

                operationService.AddWarningMessage(message, "MtsPremium", timeout);

            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to display message {Message} on screen due to error: {ErrorMessage}", message, e.Message);
            }
        }
    }
}
