/*
 * Stores and reads typed values in an order's external data as compact JSON wrapped in
 * OrderExternalData<T>. TrySetExternalData runs a chain of fallbacks around the private
 * SetExternalData, which reloads the order, opens an edit session and submits the JSON under the
 * key. It tries first with the caller's service, then with the plugin's default service if
 * remoting fails, and finally through TryEditCurrentOrder when the order stays locked.
 * GetExternalData reads the same wrapper back.
 */
using System;
using Plugin.ObneDex.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Serilog;
using Polly;

namespace Plugin.ObneDex.App.Extensions.Order
{
    public static class OrderExternalDataExtensions
    {
        /// <summary>
        /// Устанавливает внешние данные заказа с повторными попытками при блокировке редактирования заказа
        /// </summary>
        public static IOrder TrySetExternalData<T>(this IOrder order, string key, T data, IOperationService operationService = null)
        {
            if (order is null)
            {
                return order;
            }

            // Captured by the local function and the lambdas so the logs can show what was
            // written; it stays null if no attempt succeeded.
            OrderExternalData<T> externalData = null;

            void SetExternalDataToCurrentOrder()
            {
                try
                {
                    // Writes through the currently open order editor, using the operation service
                    // that this call supplies instead of the caller's one.
                    PluginContext.Operations.TryEditCurrentOrder(arg =>
                    {
                        externalData = order.SetExternalData(key, data, arg.OperationService);
                    });
                }
                catch (NotSupportedException e)
                {
                    // A NotSupportedException on this last path is logged as information and
                    // swallowed, so TrySetExternalData still returns normally.
                    Log.Information("External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}: {ErrorMessage}",
                        order.Number, order.Id, key, externalData, e.Message);
                }
                catch (Exception e)
                {
                    Log.Error(e, "External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}: {ErrorMessage}",
                        order.Number, order.Id, key, externalData, e.Message);
                    throw;
                }
            }

            // Retries only EntityAlreadyInUseException, up to 5 more times with zero delay, so one
            // Execute makes at most 6 attempts before the lock error is rethrown.
            var policyExternal = Policy
                 .Handle<EntityAlreadyInUseException>()
                .WaitAndRetry(5, item => TimeSpan.Zero,
                    (ex, timeSpan, retryNumber, context) =>
                    {
                        Log.Information("Set external data failed. ErrorType={ErrorType}. ErrorMessage={ErrorMessage}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}.", ex.GetType(), ex.Message, timeSpan, retryNumber);
                    });

            try
            {
                policyExternal.Execute(() =>
                {
                    externalData = order.SetExternalData(key, data, operationService);
                });
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                try
                {
                    // This second round passes no service, so SetExternalData falls back to
                    // PluginContext.Operations. Exceptions other than the lock error thrown here
                    // are not caught by the sibling catch clauses below and go straight to the
                    // caller.
                    policyExternal.Execute(() =>
                    {
                        externalData = order.SetExternalData(key, data);
                    });
                }
                catch (EntityAlreadyInUseException)
                {
                    SetExternalDataToCurrentOrder();
                }
            }
            catch (EntityAlreadyInUseException)
            {
                SetExternalDataToCurrentOrder();
            }
            catch (Exception e)
            {
                Log.Error(e, "External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}: {ErrorMessage}",
                    order.Number, order.Id, key, externalData, e.Message);
                throw;
            }
            // Returns the reference that was passed in, not the reloaded order used for the write.
            return order;
        }

        private static OrderExternalData<T> SetExternalData<T>(this IOrder order, string key, T data, IOperationService operationService = null)
        {
            if (order == null) return null;

            operationService = operationService ?? PluginContext.Operations;

            // Writes against the latest version of the order fetched by id, not the possibly older
            // instance passed in.
            order = order.GetCurrentVersion();

            var orderExternalData = new OrderExternalData<T>
            {
                Data = data
            };
            var json = orderExternalData.ToJson(Newtonsoft.Json.Formatting.None);
            var session = operationService.CreateEditSession();
            session.AddOrderExternalData(key, json, true, order);
            session.SubmitChanges(operationService);

            Log.Information("Set external data to order {OrderNum}:{OrderId} key:{Key} data:{@Data}", order.Number, order.Id, key, orderExternalData);

            return orderExternalData;
        }

        public static T GetExternalData<T>(this IOrder order, string key)
        {
            // A missing key is read as the JSON "{}", giving a wrapper whose Data was never set
            // from stored JSON.
            return (PluginContext.Operations.TryGetOrderExternalDataByKey(order, key) ?? "{}").FromJson<OrderExternalData<T>>().Data;
        }
    }
}
