/*
 * Report row pairing a customer and a product with a total quantity. The ids have no labels, while
 * the text fields and total use resource keys. It derives from BaseNopModel, so it has no Id of
 * its own.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomerInterests.Models
{
    public record BestsellersReportLineModel : BaseNopModel
    {
        public int CustomerId { get; set; }

        [NopResourceDisplayName("Admin.Customers.OnlineCustomers.Fields.CustomerInfo")]
        public string CustomerInfo { get; set; }

        public int ProductId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.Bestsellers.Fields.Name")]
        public string ProductName { get; set; }

        /// <summary>
        /// The total is an int, so each row holds a whole-number count.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.Bestsellers.Fields.TotalQuantity")]
        public int TotalQuantity { get; set; }
    }
}
