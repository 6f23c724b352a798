/*
 * A message window that shows the text of the notification it is built with; its OK handler only
 * closes it, so it returns no result.
 */
using Plugin.ObneDex.App.Models;
using System.Windows;
#pragma warning disable 1591

namespace Plugin.ObneDex.App.Wpf.View
{
    public partial class PopUpPrivilegeAvailebleView
    {
        public PopUpPrivilegeAvailebleView(ObneDexNotification notification)
        {
            InitializeComponent();
            MessageValue.Text = notification.Message;
        }

        private void Ok(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
