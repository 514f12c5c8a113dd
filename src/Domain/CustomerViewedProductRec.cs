/*
 * Entity for one recorded product view, linking customer, product, store and view type with the
 * visitor's IP address and UTC creation time.
 */
using Nop.Core;
using System;

namespace MelveVo.Plugin.Misc.CustomerInterests.Domain
{
    public class CustomerViewedProductRec : BaseEntity
    {
        public int CustomerId { get; set; }
        public int CustomerViewedTypeId { get; set; }
        public int ProductId { get; set; }
        public int StoreId { get; set; }
        public string LastIpAddress { get; set; }
        public DateTime CreatedOnUtc { get; set; }

    }
}
