/*
 * Filter model for the customer-interests dashboard search. Each selectable filter is an int or id
 * list paired with a list of SelectListItem options. The Hide flags let the view suppress the
 * store and vendor pickers. Dates are nullable, and the text filters take an email and a SKU.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MelveVo.Plugin.Misc.CustomerInterests.Models
{
    public record DashboardContentModel : BaseNopModel, IAclSupportedModel
    {
        /// <summary>
        /// Every option list and the selected role list start empty, so a view can enumerate them
        /// without null checks even when the controller fills none of them.
        /// </summary>
        public DashboardContentModel()
        {
            AvailableStores = new List<SelectListItem>();
            AvailableVendors = new List<SelectListItem>();
            SelectedCustomerRoleIds = new List<int>();
            AvailableCustomerRoles = new List<SelectListItem>();
            AvailableCustomerViewedTypes = new List<SelectListItem>();
            AvailableCustomerAttributeValues = new List<SelectListItem>();
        }

        /// <summary>
        /// CustomerId and ProductId have no label attribute and are not tied to any option list.
        /// </summary>
        public int CustomerId { get; set; }

        public int ProductId { get; set; }



        /// <summary>
        /// A null date leaves that end of the range open, and the DateNullable hint selects the
        /// editor template that allows an empty value.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.StartDateTimeUtc")]
        [UIHint("DateNullable")]
        public DateTime? StartDate { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.EndDateTimeUtc")]
        [UIHint("DateNullable")]
        public DateTime? EndDate { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.CustomerEmail")]
        public string CustomerEmail { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.SearchProductSKU")]
        public string SearchProductSKU { get; set; }

        [NopResourceDisplayName("Admin.Catalog.Products.List.SearchStore")]
        public int StoreId { get; set; }

        public IList<SelectListItem> AvailableStores { get; set; }

        public bool HideStoresList { get; set; }

        [NopResourceDisplayName("Admin.Catalog.Products.List.SearchVendor")]
        public int VendorId { get; set; }

        public IList<SelectListItem> AvailableVendors { get; set; }

        public bool HideVendorsList { get; set; }

        /// <summary>
        /// SelectedCustomerRoleIds and AvailableCustomerRoles are the members IAclSupportedModel
        /// requires.
        /// </summary>
        [NopResourceDisplayName("Admin.Customers.Customers.List.CustomerRoles")]
        public IList<int> SelectedCustomerRoleIds { get; set; }

        public IList<SelectListItem> AvailableCustomerRoles { get; set; }


        /// <summary>
        /// The chosen id is expected to be one of the values listed in
        /// AvailableCustomerViewedTypes.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.SearchType")]
        public int CustomerViewedTypeId { get; set; }

        public IList<SelectListItem> AvailableCustomerViewedTypes { get; set; }


        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.SearchCustomerAttribute")]
        public int SearchCustomerAttributeValueId { get; set; }

        public IList<SelectListItem> AvailableCustomerAttributeValues { get; set; }
    }
}
