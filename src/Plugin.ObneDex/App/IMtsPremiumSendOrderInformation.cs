/*
 * Queues a main order with its child orders and an optional premium id, and starts or stops the
 * processing.
 */
using System;

namespace Plugin.ObneDex.App
{
    public interface IMtsPremiumSendOrderInformation
    {
        void AddToQueue(Guid mainOrderId, Guid[] childOrders, Guid? mtsPremiumId = null);
        void Start();
        void Stop();
    }
}
