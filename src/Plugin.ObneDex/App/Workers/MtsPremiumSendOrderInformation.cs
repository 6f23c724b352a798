/*
 * Keeps a queue of orders whose discount details must be reported through IPremiumClient, and
 * sends each record once its orders are closed. The constructor links four filters on the
 * OrderChanged stream to the records not flagged IsSendPreference. A closing parent order is sent
 * at once, a closing child order is marked billed, and a deleted child or parent is dropped from
 * its record. Records with child orders are sent by the polling loop that Start runs, once every
 * child is billed. AddToQueue fills the queue, and a record leaves it after a successful
 * SetHistoryItem call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Clients.MtsPremium;
using Clients.MtsPremium.Enum;
using Clients.MtsPremium.Interfaces;
using Clients.MtsPremium.Models;
using DynamicData;
using Ninject;
using Plugin.ObneDex.App.Extensions;
using Plugin.ObneDex.App.Helpers;
using Plugin.ObneDex.App.Models;
using ReactiveUI;
using RestSharp;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.ObneDex.App.Workers
{
    /// <summary>
    /// Only _sourceList carries DataMember, so a data-contract serializer writes just the queue and
    /// none of the other fields.
    /// </summary>
    [DataContract]
    public class MtsPremiumSendOrderInformation : ReactiveObject, IMtsPremiumSendOrderInformation, IDisposable
    {
        /// <summary>
        /// Holds the Bind subscription and the four OrderChanged subscriptions made in the
        /// constructor; Dispose(true) releases them together.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// One token source is shared by Start, Stop and Dispose. A cancelled source stays
        /// cancelled, so after Stop or Dispose a new Start leaves the loop at its first check.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// The queue holds at most one record per ParentOrder, because AddToQueue replaces an
        /// existing record instead of adding a second. Records with IsSendPreference set are
        /// skipped by every filter and loop in this class.
        /// </summary>
        [DataMember] private readonly SourceList<MtsPremiumSendOrderStatus> _sourceList = new SourceList<MtsPremiumSendOrderStatus>();
        /// <summary>
        /// Live view of the queue without IsSendPreference records, kept current by the Bind
        /// subscription set up in the constructor.
        /// </summary>
        private readonly ReadOnlyObservableCollection<MtsPremiumSendOrderStatus> _ordersList;


        /// <summary>
        /// Replaced from the kernel each time a non-null configuration arrives, so later sends may
        /// use a different client than the injected one.
        /// </summary>
        private IPremiumClient _premiumClient;
        private IMtsConfig _mtsConfig;

        public MtsPremiumSendOrderInformation(IPremiumClient premiumClient)
        {
            // Starting value; the subscription below overwrites it with every non-null
            // configuration pushed later.
            _mtsConfig = PluginContext.Configuration.GetMtsConfig();
            PluginContext.Configuration.MtsConfigObserver.Where(q => q != null).Subscribe(conf =>
            {
                _mtsConfig = conf;
                _premiumClient = PluginContext.Kernel.Get<IPremiumClient>();
            });

            _premiumClient = premiumClient;
            // Each OrderChanged filter below builds a fresh list from _sourceList.Items when the
            // event arrives, so it sees the queue as it is at that moment. The close handlers also
            // require BillTime.HasValue, which SendOrderInformation relies on when it reads
            // BillTime.Value.
            _sourceList.Connect()
                .Filter(q => !q.IsSendPreference)
                .Bind(out _ordersList)
                .Subscribe()
                .DisposeWith(_disposables);

            // По закрытию заказа отправляем данные в МТС Премиум
            PluginContext.Notifications.OrderChanged
                .Where(q => q.Entity.Status == OrderStatus.Closed && q.Entity.BillTime.HasValue && _sourceList.Items.Where(o => !o.IsSendPreference).Select(s => s.ParentOrder).ToList()
                    .Contains(q.Entity.Id))
                .Subscribe((SendOrderInformation))
                .DisposeWith(_disposables);

            // По закрытию дочернего заказа обновляет информацию о нём в очереди
            PluginContext.Notifications.OrderChanged
                .Where(q => q.Entity.Status == OrderStatus.Closed && q.Entity.BillTime.HasValue && _sourceList.Items.Where(o => !o.IsSendPreference).Where(qe => qe.ChildOrders != null)
                    .SelectMany(s => s.ChildOrders.Select(c => c.ChildOrderId))
                    .ToList().Contains(q.Entity.Id))
                .Subscribe((UpdateSplitOrder))
                .DisposeWith(_disposables);

            // По удалению одного из дочерних заказов удаляет его из передачи информации по МТС Премиум
            PluginContext.Notifications.OrderChanged
                .Where(q => q.Entity.Status == OrderStatus.Deleted && _sourceList.Items.Where(o => !o.IsSendPreference).Where(qe => qe.ChildOrders != null)
                                                                   .SelectMany(s => s.ChildOrders.Select(c => c.ChildOrderId))
                                                                   .ToList().Contains(q.Entity.Id))
                .Subscribe((RemoveSplitOrder))
                .DisposeWith(_disposables);

            // По удалению родительского заказа удаляет его из очереди передачи информации по МТС Премиум
            PluginContext.Notifications.OrderChanged
                .Where(q => q.Entity.Status == OrderStatus.Deleted && _sourceList.Items.Where(o => !o.IsSendPreference).Select(s => s.ParentOrder).ToList()
                    .Contains(q.Entity.Id))
                .Subscribe((RemoveOrder))
                .DisposeWith(_disposables);
        }

        /// <summary>
        /// Reads the deleted child's external data under the "MtsPremiumPlugin" key to find its
        /// parent record. It then removes that child's entry from the record. For example, a record
        /// with children A and B keeps only A after B is deleted, and the loop then waits for A
        /// alone to be billed.
        /// </summary>
        private void RemoveSplitOrder(EntityChangedEventArgs<IOrder> changedOrderEntity)
        {
            try
            {
                var data = PluginContext.Operations.TryGetOrderExternalDataByKey(changedOrderEntity.Entity, "MtsPremiumPlugin");

                // With no external data, the deleted child stays in the record unchanged.
                if (data == null)
                    return;

                var premium = data.FromJson<OrderExternalData<MtsPremiumDiscountInformation>>().Data;

                // The ArgumentNullException serves as the not-found signal that the catch below
                // logs. Other exception types are not caught here.
                var item = _sourceList.Items.FirstOrDefault(q => q.ParentOrder == premium.ParentOrderId)
                           ?? throw new ArgumentNullException("position", "Не удалось найти родительский заказ");
                
                item.ChildOrders.Remove(
                    item.ChildOrders.FirstOrDefault(q => q.ChildOrderId == changedOrderEntity.Entity.Id));

                // The record was changed in place; Replace with the same instance makes the list
                // emit a change, so the bound view and subscribers see it.
                _sourceList.Replace(
                    _sourceList.Items.FirstOrDefault(q => q.ParentOrder == premium.ParentOrderId), item);
            }
            catch (ArgumentNullException e)
            {
                Log.Error(e, "При удалении заказа {number} из очереди отправки, произошел сбой: {message}", changedOrderEntity.Entity.Number, e.Message);
            }
        }

        /// <summary>
        /// Looks up the record by the deleted order's own Id and does nothing when none matches.
        /// </summary>
        private void RemoveOrder(EntityChangedEventArgs<IOrder> changedOrderEntity)
        {
            var item = _sourceList.Items.FirstOrDefault(q => q.ParentOrder == changedOrderEntity.Entity.Id);

            if (item != null)
                _sourceList.Remove(item);
        }

        /// <summary>
        /// Sets IsOrderBill and copies BillTime on the matching child entry. The polling loop
        /// counts these flags, and SendSplitOrderInformation uses these times to choose the
        /// reported order and time.
        /// </summary>
        private void UpdateSplitOrder(EntityChangedEventArgs<IOrder> changedOrderEntity)
        {
            try
            {
                var data = PluginContext.Operations.TryGetOrderExternalDataByKey(changedOrderEntity.Entity, "MtsPremiumPlugin");

                if (data == null)
                    return;

                var premium = data.FromJson<OrderExternalData<MtsPremiumDiscountInformation>>().Data;

                var item = _sourceList.Items.FirstOrDefault(q => q.ParentOrder == premium.ParentOrderId)
                           ?? throw new ArgumentNullException("position", "Не удалось найти родительский заказ");

                // Every child entry with the closed order's Id is updated, so duplicate ids are
                // all marked.
                item.ChildOrders.ForEach(co =>
                {
                    if (co.ChildOrderId == changedOrderEntity.Entity.Id)
                    {
                        co.IsOrderBill = true;
                        co.BillTime = changedOrderEntity.Entity.BillTime;
                    }
                });

                _sourceList.Replace(
                    _sourceList.Items.FirstOrDefault(q => q.ParentOrder == premium.ParentOrderId), item);
            }
            catch (ArgumentNullException e)
            {
                Log.Error(e, "При обновлении заказа {number} из очереди отправки, произошел сбой: {message}", changedOrderEntity.Entity.Number, e.Message);
            }
        }

        /// <summary>
        /// Handles a closing parent order. Nothing is sent when the order has no external data or
        /// no payment whose type has a DiscountType, and in those cases the record stays queued.
        /// The record is removed only when the client reports success.
        /// </summary>
        private void SendOrderInformation(EntityChangedEventArgs<IOrder> changedOrderEntity)
        {
            try
            {
                var data = PluginContext.Operations.TryGetOrderExternalDataByKey(changedOrderEntity.Entity, "MtsPremiumPlugin");

                if (data == null)
                    return;

                var premium = data.FromJson<OrderExternalData<MtsPremiumDiscountInformation>>().Data;

                // Used only as a gate here; GetPreference repeats the same lookup to build the
                // value.
                var premiumPayment = changedOrderEntity.Entity.Payments.FirstOrDefault(q => q.Type.DiscountType != null);
                
                if (premiumPayment != null)
                {
                    var preference = GetPreference(changedOrderEntity.Entity, premium)
                                     ?? throw new ArgumentNullException("preference",
                                         "Не удалось найти подходящий тип оплаты в заказе");

                    // Sends the status Guid from the order's own external data, the configured
                    // location, and the order's Id and bill time as a single preference.
                    if (_premiumClient.SetHistoryItem(premium.PremiumStatus.Guid, _mtsConfig.LocationId,
                        changedOrderEntity.Entity.Id, changedOrderEntity.Entity.BillTime.Value,
                        new Preference[] {preference}).IsSuccessful)
                    {
                        _sourceList.Remove(_sourceList.Items.FirstOrDefault(q =>
                            q.ParentOrder == changedOrderEntity.Entity.Id));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Не удалось отравить данные по Mts Premium: {ex}", ex.Message);
            }
        }
        
        /// <summary>
        /// Combines the children of one record into a single report. Children with no external data
        /// or no discount payment are skipped. Type and Percent come from the first contributing
        /// child, and the sizes are added. For example, if A has a discount of 100 and is billed
        /// before B with 50, the report gives Size 150 under B's Id and B's bill time.
        /// </summary>
        private void SendSplitOrderInformation(MtsPremiumSendOrderStatus orderStatus)
        {
            try
            {
                var preferences = new List<Preference>();

                // A return inside the lambda skips only the current child.
                orderStatus.ChildOrders.ForEach(childOrder =>
                {
                    var order = PluginContext.Operations.TryGetOrderById(childOrder.ChildOrderId);
                    var orderData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "MtsPremiumPlugin");

                    if (orderData == null)
                        return;

                    var childPremium = orderData.FromJson<OrderExternalData<MtsPremiumDiscountInformation>>().Data;

                    var premiumPayment = order.Payments.FirstOrDefault(q => q.Type.DiscountType != null);
                    
                    if (premiumPayment != null)
                    {
                        // A throw inside ForEach stops the whole pass; the outer catch logs it,
                        // and nothing is sent for this record.
                        var childPreference = GetPreference(order, childPremium)
                                              ?? throw new ArgumentNullException("childPreference",
                                                  "Не удалось найти подходящий тип оплаты в заказе");

                        preferences.Add(childPreference);
                    }
                });

                // If no child contributed, the record stays queued and is checked again on the
                // next cycle.
                if (preferences.Any())
                {
                    var preference = new Preference()
                    {
                        Type = preferences.FirstOrDefault().Type,
                        Percent = preferences.FirstOrDefault().Percent,
                        Size = preferences.Sum(q => q.Size)
                    };

                    // MtsPremiumId.Value throws when AddToQueue got no id, and the catch below
                    // logs that. Max over nullable times ignores nulls, and the loop calls this
                    // only after every child has been marked billed.
                    if (_premiumClient.SetHistoryItem(orderStatus.MtsPremiumId.Value, _mtsConfig.LocationId,
                        orderStatus.ChildOrders.FirstOrDefault(q => q.BillTime == orderStatus.ChildOrders.Max(m => m.BillTime)).ChildOrderId,
                        orderStatus.ChildOrders.Max(q => q.BillTime).Value, 
                        new Preference[] {preference}).IsSuccessful)
                    {
                        _sourceList.Remove(_sourceList.Items.FirstOrDefault(q =>
                            q.ParentOrder == orderStatus.ParentOrder));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Не удалось отравить данные по Mts Premium: {ex}", ex.Message);
            }
        }

        /// <summary>
        /// Type is discount for Discount and DiscountPosition and gift for any other type. Percent
        /// is 1 for Gift; otherwise it is the payment sum divided by FullSum, rounded to two
        /// places, e.g. 150 / 1000 gives 0.15. Returns null only when the order has no discount
        /// payment.
        /// </summary>
        private Preference GetPreference(in IOrder order, in MtsPremiumDiscountInformation premium)
        {
            var preferenceValue = order.Payments.FirstOrDefault(q => q.Type.DiscountType != null);

            if (preferenceValue != null)
            {
                var preference = new Preference()
                {
                    Type = premium.Type == PerfomanceType.Discount || premium.Type == PerfomanceType.DiscountPosition
                        ? PreferenceType.discount
                        : PreferenceType.gift,
                    Percent = premium.Type == PerfomanceType.Gift ? 1 : Math.Round(preferenceValue.Sum / order.FullSum, 2),
                    Size = preferenceValue.Sum
                };

                return preference;
            }

            return null;
        }

        /// <summary>
        /// Асинхронный метод, который опрашивает очередь чеков для отправки в МтсПреимум
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task BackgroundService(CancellationToken cancellationToken)
        {
            // Cancellation is checked only here and inside the parallel pass, so a stop can take
            // up to the 30-second pause to take effect.
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // At most two records are processed at once. After cancellation the thrown
                    // exception fails the filter on the catch below and ends the loop.
                    _sourceList.Items.Where(o => !o.IsSendPreference).AsParallel().WithDegreeOfParallelism(2).WithCancellation(cancellationToken).ForAll(item =>
                    {
                        if (item.ChildOrders != null)
                        {
                            // An empty child list also passes this check, but
                            // SendSplitOrderInformation then finds no preferences and sends
                            // nothing.
                            if (item.ChildOrders.Where(q => q.IsOrderBill).ToList().Count == item.ChildOrders.Count)
                            {
                                // Logs the whole record as a structured object before sending.
                                Log.Information("{@item}", item);
                                SendSplitOrderInformation(item);
                            }
                        }
                    });
                }
                catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
                {
                    Log.Error(ex, "Сбой при опросе очереди отправки данных по Mts Premium: {ex}", ex.Message);
                }

                // Очередь опрашивается раз в 30 секунд
                Thread.Sleep(TimeSpan.FromSeconds(30));
            }
        }

        /// <summary>
        /// Добавить заказ в очередь
        /// </summary>
        /// <param name="mainOrderId">Заказ</param>
        /// <param name="childOrders">Дочерние заказы</param>
        public void AddToQueue(Guid mainOrderId, Guid[] childOrders, Guid? mtsPremiumId = null)
        {
            // A new parent gets a record with every child unbilled. A null childOrders leaves
            // ChildOrders null, so only the parent's own close event sends that record.
            if (!_sourceList.Items.Any(q => q.ParentOrder == mainOrderId))
            {
                _sourceList.Add(new MtsPremiumSendOrderStatus
                {
                    ParentOrder = mainOrderId,
                    MtsPremiumId = mtsPremiumId,
                    ChildOrders = childOrders?.Select(s => new MtsPremiumSendOrderStatusChildOrders
                    {
                        ChildOrderId = s,
                        IsOrderBill = false,
                        ParentOrderId = mainOrderId
                    }).ToList(),
                    IsSendPreference = false
                });
            }
            else
            {
                // For a queued parent, the child list is rebuilt with every entry unbilled again.
                // MtsPremiumId keeps its earlier value, and the mtsPremiumId argument is not
                // applied.
                var order = _sourceList.Items.FirstOrDefault(q => q.ParentOrder == mainOrderId);
                order.ChildOrders = childOrders?.Select(s => new MtsPremiumSendOrderStatusChildOrders
                {
                    ChildOrderId = s,
                    IsOrderBill = false,
                    ParentOrderId = mainOrderId
                }).ToList();

                // Replace with the same mutated instance makes the list publish the change.
                _sourceList.Replace(_sourceList.Items.FirstOrDefault(q => q.ParentOrder == mainOrderId), order);
            }
        }

        /// <summary>
        /// The flag makes repeated calls do nothing. Subscriptions are released only on the
        /// disposing path, while both paths clear the queue and cancel the token.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _disposables?.Dispose();
                }

                _sourceList.Clear();
                _cancellationTokenSource.Cancel();

                disposedValue = true;
            }
        }

        ~MtsPremiumSendOrderInformation()
        {
            // Finalizer path: managed subscriptions are left alone here.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true); 
            // The finalizer would repeat the work Dispose(true) has already done, so it is
            // suppressed.
            GC.SuppressFinalize(this);
        }

        private bool disposedValue;

        /// <summary>
        /// Запустить фоновый процесс
        /// </summary>
        public void Start()
        {
            // Runs the polling loop on a thread-pool thread with the shared token.
            Task.Run(() => { BackgroundService(_cancellationTokenSource.Token); });
        }

        /// <summary>
        /// Остановить фоновый процесс
        /// </summary>
        public void Stop()
        {
            // Also reached through Dispose; because the source is shared, any later Start ends at
            // once.
            _cancellationTokenSource.Cancel();
        }
    }
}
