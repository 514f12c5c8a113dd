/*
 * Holds one row of an admin report: a customer, a product and an event type, each as a numeric id
 * plus display text, with a total quantity. The labels for the text columns and the total come
 * from localized resource keys.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomerInterests.Models.Admin
{
    /// <summary>
    /// Represents a common line report model.
    /// </summary>
    public record BestsellersReportLineModel : BaseNopModel
    {
        #region Properties

        public int CustomerId { get; set; }

        [NopResourceDisplayName("Admin.Customers.OnlineCustomers.Fields.CustomerInfo")]
        public string CustomerInfo { get; set; }

        public int ProductId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.Bestsellers.Fields.ProductName")]
        public string ProductName { get; set; }

        /// <summary>
        /// Id of the event type. Only NameEvent carries a display label for it.
        /// </summary>
        public int TypeEventId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.Bestsellers.Fields.NameEvent")]
        public string NameEvent { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.Bestsellers.Fields.TotalQuantity")]
        public int TotalQuantity { get; set; }
        #endregion
    }
}
