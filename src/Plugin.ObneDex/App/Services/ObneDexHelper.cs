/*
 * Applies a premium preference to an order. It asks the premium client for the guest's status and,
 * when the subscription is active, tries three order discounts in turn. It stores the outcome on
 * the order and queues it for the preference service. Config and client are replaced together
 * whenever the configuration service publishes a new MtsConfig. The cashier sees a notification
 * for an inactive subscription and for success, while a non-OK HTTP status produces neither a
 * notification nor any change.
 */
using Clients.MtsPremium.Interfaces;

using Ninject;

using Plugin.Extension;
using Plugin.ObneDex.App.Extensions.Order;
using Plugin.ObneDex.App.Helpers;
using Plugin.ObneDex.App.Interfaces;
using Plugin.ObneDex.App.Models;

using Resto.Front.Api.Data.Assortment;

using Serilog;

using System;
using System.Linq;

namespace Plugin.ObneDex.App.Services
{
    public class ObneDexHelper : IMtsPremiumHelper
    {
        private IPremiumClient _client;
        private readonly IMtsPremiumNotificationService _notification;
        private IMtsConfig _config;

        public ObneDexHelper(IPremiumClient client,
                                IMtsPremiumNotificationService notification,
                                IConfigurationService configurationService)

        {
            _client = client;
            _notification = notification;
            _config = configurationService.GetMtsConfig();

            // For each published config, the client is resolved again from the Ninject kernel, so
            // the helper stops using the client injected at construction.
            configurationService.MtsConfigObserver.Subscribe(config =>
                                {
                                    _config = config;
                                    _client = PluginContext.Kernel.Get<IPremiumClient>();
                                });
        }

        public void AddPreference(AddedDiscountInformation value)
        {
            // UserId takes precedence, and UserNumber is sent only when UserId is null.
            var response = value.UserId.HasValue ? _client.GetPremiumStatus(_config.LocationId, value.Order.Id, value.UserId.Value)
                                                 : _client.GetPremiumStatus(_config.LocationId, value.Order.Id, value.UserNumber);

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                if (response.Data.Status == Clients.MtsPremium.Enum.PremiumStatus.NotActive)
                {
                    _notification.ShowPreferenceNotify(new ObneDexNotification()
                    {
                        IsSuccess = false,
                        Message = "Привилегия недоступна, подписка PELTEMEX Premium не активна"
                    });
                }
                else
                {
                    try
                    {
                        var obneDexDiscountInformation = new MtsPremiumDiscountInformation()
                        {
                            ParentOrderId = value.Order.Id,
                            PremiumStatus = response.Data.Properties
                        };

                        // The three discounts are tried in order, and the first one AddDiscount
                        // reports as added sets Type, which blocks the later attempts. For
                        // example, if the first returns false and the second returns true, Type
                        // becomes Gift and the third is never tried.
                        if (!obneDexDiscountInformation.Type.HasValue && value.Order.AddDiscount(Consts.NameDiscounts[1], value.OperationService))
                        {
                            obneDexDiscountInformation.Type = PerfomanceType.Discount;
                        }

                        if (!obneDexDiscountInformation.Type.HasValue && value.Order.AddDiscount(Consts.NameDiscounts[2], value.OperationService))
                        {
                            obneDexDiscountInformation.Type = PerfomanceType.Gift;
                            // The gift category is the first whose name contains the second
                            // discount name, compared case-insensitively. The gift product is the
                            // first product in that category. Both lookups yield null when nothing
                            // matches.
                            var discountCategory = value.OperationService
                                                        .GetProductCategories()
                                                        .FirstOrDefault(q => q.Name.ToLower()
                                                                                   .Contains(Consts.NameDiscounts[2].ToLower()));

                            var giftProduct = value.OperationService
                                                    .GetAllProducts()
                                                    .FirstOrDefault(q => q.Category != null && discountCategory != null && q.Category.Id == discountCategory.Id);

                            // The gift is added at most once: if a product item with the same
                            // product id is already on the order, nothing is added.
                            if (giftProduct != null && !value.Order.Items.OfType<Resto.Front.Api.Data.Orders.IOrderProductItem>()
                                                                          .Any(q => q.Product.Id == giftProduct.Id))
                            {
                                try
                                {
                                    var editSession = value.OperationService.CreateEditSession();
                                    var orderVer = value.Order.GetCurrentVersion();

                                    // Adds one unit to the current order version for its first
                                    // guest, or passes null when the version has no guests.
                                    editSession.AddOrderProductItem(1, giftProduct, orderVer, orderVer.Guests.FirstOrDefault(), null);

                                    value.OperationService.SubmitChanges(PluginContext.Credentials, editSession);
                                }
                                catch (Exception ex)
                                {
                                    // A failed gift insert is logged, but Type stays Gift and the
                                    // flow goes on to store the data and notify.
                                    Log.Error(ex, "При добавлении подарка для заказа %'{0}', произошел сбой: {1}", value.Order.Number, ex.Message);
                                }
                            }
                        }

                        if (!obneDexDiscountInformation.Type.HasValue &&
                                value.Order.AddDiscount(Consts.NameDiscounts[3], value.OperationService))
                        {
                            obneDexDiscountInformation.Type = PerfomanceType.DiscountPosition;
                        }

                        // The discount information is stored on the order under this key even when
                        // Type is still null.
                        value.Order.TrySetExternalData("MtsPremiumPlugin", obneDexDiscountInformation, value.OperationService);
                        // A null Properties in the response makes this line throw; the catch below
                        // logs it and the success notice is skipped.
                        PluginContext.MtsPremiumPreference.AddToQueue(value.Order.Id, null, obneDexDiscountInformation.PremiumStatus.Guid);

                        _notification.ShowPreferenceNotify(new ObneDexNotification()
                        {
                            IsSuccess = true,
                            Message = "Привилегия PELTEMEX Pass успешно добавлена в заказ"
                        });
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "При добавлении информации о госте произошел сбой: {0}", ex.Message);
                    }
                }
            }
        }
    }
}
