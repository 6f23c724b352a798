/*
 * Reloads an order by its id from the plugin's operation service; a null order is looked up with
 * Guid.Empty.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.ObneDex.App.Extensions.Order
{
    public static class OrderExtensions
    {
        public static IOrder GetCurrentVersion(this IOrder order)
        {
            return PluginContext.Operations.GetOrderById(order?.Id ?? Guid.Empty);
        }
    }
}
