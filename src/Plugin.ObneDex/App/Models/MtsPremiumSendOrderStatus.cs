/*
 * Plain data shapes for a parent order's premium state: an optional premium id, a sent-preference
 * flag, and child orders that each carry a bill flag, an optional bill time and a parent id.
 */
using System;
using System.Collections.Generic;

namespace Plugin.ObneDex.App.Models
{
    public class MtsPremiumSendOrderStatus
    {
        public Guid ParentOrder { get; set; }
        public Guid? MtsPremiumId { get; set; }
        public List<MtsPremiumSendOrderStatusChildOrders> ChildOrders { get; set; }
        public bool IsSendPreference { get; set; }
    }

    public class MtsPremiumSendOrderStatusChildOrders
    {
        public Guid ChildOrderId { get; set; }
        public bool IsOrderBill { get; set; }
        public DateTime? BillTime { get; set; }
        public Guid ParentOrderId { get; set; }  
    }
}
