using System;
using System.Collections.Generic;

namespace Plugin.ObneDex.App.Models
{
    public class ObneDexSendOrderStatus
    {
        public Guid ParentOrder { get; set; }
        public Guid? ObneDexId { get; set; }
        public List<ObneDexSendOrderStatusChildOrders> ChildOrders { get; set; }
        public bool IsSendPreference { get; set; }
    }

    public class ObneDexSendOrderStatusChildOrders
    {
        public Guid ChildOrderId { get; set; }
        public bool IsOrderBill { get; set; }
        public DateTime? BillTime { get; set; }
        public Guid ParentOrderId { get; set; }  
    }
}
