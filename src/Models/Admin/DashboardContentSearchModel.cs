/*
 * Holds the filter values and dropdown options for an admin search over customer interest records,
 * on top of the nopCommerce paged search model base. The constructor starts every list property as
 * an empty list rather than null. The Available lists hold the choices offered, and the matching
 * Search or Selected properties hold what was picked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomerInterests.Models.Admin;

public record DashboardContentSearchModel : BaseSearchModel, IAclSupportedModel
{
    #region Ctor

    public DashboardContentSearchModel()
    {
        AvailableStores = new List<SelectListItem>();
        AvailableVendors = new List<SelectListItem>();
        SelectedCustomerRoleIds = new List<int>();
        AvailableCustomerRoles = new List<SelectListItem>();
        AvailableCustomerViewedTypes = new List<SelectListItem>();
    }

    #endregion

    #region Properties

    public int CustomerId { get; set; }

    public int ProductId { get; set; }

    /// <summary>
    /// Nullable so the DateNullable editor can leave the bound empty; the resource key names it a
    /// UTC start date.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.StartDateTimeUtc")]
    [UIHint("DateNullable")]
    public DateTime? SearchStartDate { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.EndDateTimeUtc")]
    [UIHint("DateNullable")]
    public DateTime? SearchEndDate { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.CustomerEmail")]
    public string SearchCustomerEmail { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.SearchProductSKU")]
    public string SearchProductSKU { get; set; }

    [NopResourceDisplayName("Admin.Catalog.Products.List.SearchStore")]
    public int SearchStoreId { get; set; }

    public IList<SelectListItem> AvailableStores { get; set; }

    /// <summary>
    /// Paired with AvailableStores so a view can hide the store filter while keeping SearchStoreId.
    /// </summary>
    public bool HideStoresList { get; set; }

    [NopResourceDisplayName("Admin.Catalog.Products.List.SearchVendor")]
    public int SearchVendorId { get; set; }

    public IList<SelectListItem> AvailableVendors { get; set; }

    public bool HideVendorsList { get; set; }

    /// <summary>
    /// Holds several chosen role ids at once, unlike the single-id store, vendor and type filters.
    /// </summary>
    [NopResourceDisplayName("Admin.Customers.Customers.List.CustomerRoles")]
    public IList<int> SelectedCustomerRoleIds { get; set; }

    public IList<SelectListItem> AvailableCustomerRoles { get; set; }

    /// <summary>
    /// Single type id picked from AvailableCustomerViewedTypes below.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.SearchType")]
    public int SearchCustomerViewedTypeId { get; set; }

    public IList<SelectListItem> AvailableCustomerViewedTypes { get; set; }

    #endregion
}
