/*
 * Adds a named discount to a whole order through an edit session. It finds the active discount
 * type by a case-insensitive partial name match and does nothing when the order already carries
 * that type.
 */
using System;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;
using Plugin.Extension;

namespace Plugin.ObneDex.App.Extensions.Order
{
    public static class OrderAddDiscountExtension
    {
        private static IOperationService _operationService;

        /// <summary>
        /// Метод для добавления скидки к полному заказу
        /// </summary>
        /// <param name="operationService">Сервис операций</param>
        /// <param name="nameDiscount">Название скидки</param>
        public static bool AddDiscount(this IOrder order,string nameDiscount, IOperationService operationService = null)
        {
            try
            {
                // The service is kept in a static field, so all calls share it and each call
                // overwrites it.
                _operationService = operationService ?? PluginContext.Operations;

                // The lambda ignores q, so this only checks whether nameDiscount is missing from
                // Consts.NameDiscounts, and only when the order has at least one discount; an
                // order with no discounts always passes.
                if (order.Discounts.Any(q =>
                    !Consts.NameDiscounts.Select(s => s.Value.ToLower()).ToList().Contains(nameDiscount.ToLower())))
                {
                    return false;
                }

                var session = _operationService.CreateEditSession();
                var discount = _operationService.GetDiscountTypes().FirstOrDefault(q => q.IsActive &&
                    q.Name.ToLower().Contains(nameDiscount.ToLower())) ?? throw new ArgumentNullException("discount", "Не удалось найти скидку с именем: " + nameDiscount);

                if (order.Discounts.Any(q => q.DiscountType.Id == discount.Id))
                {
                    return true;
                }

                session.AddDiscount(discount, order);

                session.SubmitChanges(_operationService);
                return true;
            }
            catch (ArgumentNullException e)
            {
                // Only the not-found lookup is caught and turned into false; other exceptions
                // reach the caller.
                Log.Error(e, e.Message);
                return false;
            }
        }
    }
}
