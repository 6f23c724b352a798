/*
 * A dialog that asks for a user number for the order it was opened with. On confirmation it closes
 * itself and passes the trimmed number, that order and its operation service to AddPreference of
 * the IMtsPremiumHelper resolved from the plugin's Ninject kernel.
 */
using Ninject;
using Plugin.ObneDex.App.Interfaces;
using Plugin.ObneDex.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using System.Windows;
#pragma warning disable 1591

namespace Plugin.ObneDex.App.Wpf.View
{
    public partial class ManualConfirmationPrivilegeView
    {
        private readonly IOrder _order;
        private readonly IOperationService _operationService;

        public ManualConfirmationPrivilegeView(IOrder order, IOperationService operationService)
        {
            InitializeComponent();
            _order = order;
            _operationService = operationService;
        }

        private void Confirm(object sender, RoutedEventArgs e)
        {
            // Blank or whitespace-only input keeps the dialog open and does nothing, so
            // AddPreference never receives an empty number.
            if (string.IsNullOrWhiteSpace(UserNumberValue.Text))
            {
                return;
            }

            // Close runs before AddPreference, so the dialog is already gone while that call
            // works.
            Close();
            PluginContext.Kernel.Get<IMtsPremiumHelper>().AddPreference(new AddedDiscountInformation
            {
                Order = _order,
                UserNumber = UserNumberValue.Text.Trim(),
                OperationService = _operationService
            });
        }
    }
}
