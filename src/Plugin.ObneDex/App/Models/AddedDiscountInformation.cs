/*
 * Carries what ObneDexHelper.AddPreference needs: the order, its operation service, and a guest
 * identified by UserId when it is set, otherwise by UserNumber.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

using System;
using System.ComponentModel.DataAnnotations;

namespace Plugin.ObneDex.App.Models
{
    public class AddedDiscountInformation
    {
        public Guid? UserId { get; set; }
        public string UserNumber { get; set; }

        [Required]
        public IOrder Order { get; set; }

        [Required]
        public IOperationService OperationService { get; set; }
    }
}
