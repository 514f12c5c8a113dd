/*
 * View model for one row of the viewed-products list. It pairs a customer, product, store and
 * vendor with a timestamp and a viewed-type name. Most labels reuse core admin resource keys, and
 * the rest use plugin keys. Id comes from BaseNopEntityModel.
 */
using System;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomerInterests.Models.Admin
{
    public record CustomerViewedProductModel : BaseNopEntityModel
    {
        [NopResourceDisplayName("Admin.Customers.OnlineCustomers.Fields.CustomerInfo")]
        public string CustomerInfo { get; set; }

        /// <summary>
        /// CustomerId, ProductId and StoreId have no display name attribute, so they carry the raw
        /// ids next to the text fields.
        /// </summary>
        public int CustomerId { get; set; }

        [NopResourceDisplayName("Admin.Customers.OnlineCustomers.Fields.Location")]
        public string Location { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.CreatedOn")]
        public DateTime CreatedOn { get; set; }

        [NopResourceDisplayName("Admin.Catalog.Products.Fields.Name")]
        public string ProductName { get; set; }

        public int ProductId { get; set; }

        [NopResourceDisplayName("Admin.Catalog.Products.Fields.Vendor")]
        public string VendorName { get; set; }

        [NopResourceDisplayName("Admin.Configuration.Stores.Fields.Name")]
        public string StoreName { get; set; }

        public int StoreId { get; set; }

        /// <summary>
        /// Uses the same resource key as CustomerViewedTypeModel.Name, so both show the same label.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.CustomerViewedType.Fields.Name")]
        public string NameType { get; set; }
    }
}
