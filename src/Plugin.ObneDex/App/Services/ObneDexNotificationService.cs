/*
 * Logs each notification as indented JSON and then shows it in a modal popup. Dispatcher.Invoke
 * runs the window on the WPF UI thread and blocks the caller until the popup closes, so
 * AddPreference waits for the cashier.
 */
using Newtonsoft.Json;

using Plugin.ObneDex.App.Extensions;
using Plugin.ObneDex.App.Interfaces;
using Plugin.ObneDex.App.Models;
using Plugin.ObneDex.App.Wpf.View;

using Serilog;

using System.Windows;

namespace Plugin.ObneDex.App.Services
{
    public class ObneDexNotificationService : IMtsPremiumNotificationService
    {
        public void ShowPreferenceNotify(ObneDexNotification value)
        {
            Log.Information(value.ToJson(Formatting.Indented));
            Application.Current.Dispatcher.Invoke(delegate
            {
                PopUpPrivilegeAvailebleView popUpPrivilegeAvailebleView = new PopUpPrivilegeAvailebleView(value);
                popUpPrivilegeAvailebleView.ShowDialog();
            });
        }
    }
}
