/*
 * Builds the admin view models for a customer-interest dashboard. It fills search models with
 * store, vendor, customer-role and viewed-type choices, and turns service query results into paged
 * grid models. Both report methods resolve their filters the same way: an explicit customer or
 * product id wins, otherwise an email or SKU is looked up, and local dates become UTC with the end
 * date moved one day later. Each returned row is then enriched through separate service calls per
 * row. A private logging helper writes only when a debug flag, read from settings at construction,
 * is set.
 */
using MelveVo.Plugin.Misc.CustomerInterests.Domain;
using MelveVo.Plugin.Misc.CustomerInterests.Logger;
using MelveVo.Plugin.Misc.CustomerInterests.Models.Admin;
using MelveVo.Plugin.Misc.CustomerInterests.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Stores;
using Nop.Services.Vendors;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Extensions;
using Nop.Web.Framework.Factories;
using Nop.Web.Framework.Models.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.CustomerInterests.Factories.Admin
{
    public class CustomerInterestFactory : ICustomerInterestFactory
    {
        private readonly IBaseAdminModelFactory _baseAdminModelFactory;
        private readonly IAclSupportedModelFactory _aclSupportedModelFactory;
        private readonly ICustomerInterestsService _customerInterestsService;
        private readonly IProductService _productService;
        private readonly IStoreService _storeService;
        private readonly IVendorService _vendorService;
        private readonly ILocalizationService _localizationService;
        private readonly ICustomerService _customerService;
        private readonly IGeoLookupService _geoLookupService;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly IWorkContext _workContext;
        private readonly CatalogSettings _catalogSettings;
        private readonly CustomerInterestsSettings _customerInterestsSettings;
        private readonly ZENDATRALogger _logger;
        /// <summary>
        /// Copied once from the settings in the constructor, so later changes to the settings
        /// instance are not seen by this factory or its logger.
        /// </summary>
        private bool _isDebugMode;

        #region Ctor

        public CustomerInterestFactory(
           IBaseAdminModelFactory baseAdminModelFactory,
           IAclSupportedModelFactory aclSupportedModelFactory,
           ICustomerInterestsService customerInterestsService,
           IProductService productService,
           IStoreService storeService,
           IVendorService vendorService,
           ILocalizationService localizationService,
           ICustomerService customerService,
           IGeoLookupService geoLookupService,
           IDateTimeHelper dateTimeHelper,
           IWorkContext workContext,
           CatalogSettings catalogSettings,
           CustomerInterestsSettings customerInterestsSettings)
        {
            _baseAdminModelFactory = baseAdminModelFactory;
            _aclSupportedModelFactory = aclSupportedModelFactory;
            _customerInterestsService = customerInterestsService;
            _productService = productService;
            _storeService = storeService;
            _vendorService = vendorService;
            _localizationService = localizationService;
            _customerService = customerService;
            _geoLookupService = geoLookupService;
            _dateTimeHelper = dateTimeHelper;
            _workContext = workContext;
            _catalogSettings = catalogSettings;
            _customerInterestsSettings = customerInterestsSettings;
            // The flag must be read before the logger is built, because the logger is created with
            // it.
            _isDebugMode = _customerInterestsSettings.showDebugInfo;
            _logger = new ZENDATRALogger(_isDebugMode);
        }

        #endregion

        #region Private methods
        private async Task LogMessageAsync(string message)
        {
            // When the flag is off, the logger is not called at all, so no message is passed on.
            if (_isDebugMode)
                await _logger.LogMessageAsync(message);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fills the dashboard filter dropdowns in place and returns the same instance. Unlike the
        /// viewed-type search method, it has no null check.
        /// </summary>
        public virtual async Task<DashboardContentSearchModel> PrepareDashboardContentSearchModelAsync(DashboardContentSearchModel searchModel)
        {
            await _baseAdminModelFactory.PrepareStoresAsync(searchModel.AvailableStores);
            // The store list is hidden either when the catalog ignores store limitations or when
            // the list offers no real choice. The vendor list below uses only the second test.
            searchModel.HideStoresList = _catalogSettings.IgnoreStoreLimitations || searchModel.AvailableStores.SelectionIsNotPossible();
            await _baseAdminModelFactory.PrepareVendorsAsync(searchModel.AvailableVendors);
            searchModel.HideVendorsList = searchModel.AvailableVendors.SelectionIsNotPossible();
            await _aclSupportedModelFactory.PrepareModelCustomerRolesAsync(searchModel);

            searchModel.SetGridPageSize();
            // The "All" entry goes in at index 0 with value "0" before the loop appends the types,
            // so it stays first and selecting it posts 0 as the type id.
            searchModel.AvailableCustomerViewedTypes.Insert(0, new SelectListItem { Text = await _localizationService.GetResourceAsync("Admin.Common.All"), Value = "0" });                    
            foreach (var type in await _customerInterestsService.GetAllCustomerViewedTypesAsync())
            {
                searchModel.AvailableCustomerViewedTypes.Add(new SelectListItem
                {
                    Text = type.Name,
                    Value = type.Id.ToString()
                });
            }

            return searchModel;
        }

        /// <summary>
        /// Nothing here awaits a service, so the completed result is wrapped in a task.
        /// </summary>
        public virtual Task<CustomerViewedTypeSearchModel> PrepareCustomerViewedTypeSearchModelAsync(CustomerViewedTypeSearchModel searchModel)
        {
            if (searchModel == null)
                throw new ArgumentNullException(nameof(searchModel));

            searchModel.SetGridPageSize();

            return Task.FromResult(searchModel);
        }

        /// <summary>
        /// Loads every viewed type and pages the list in memory, using the page and page size from
        /// the search model. The grid callback maps only the items on the current page.
        /// </summary>
        public virtual async Task<CustomerViewedTypeListModel> PrepareCustomerViewedTypeListModelAsync(CustomerViewedTypeSearchModel searchModel)
        {
            var allcustomerViewedTypes = await _customerInterestsService.GetAllCustomerViewedTypesAsync();
            var customerViewedTypes = allcustomerViewedTypes.ToPagedList(searchModel);

            return new CustomerViewedTypeListModel().PrepareToGrid(searchModel, customerViewedTypes, () =>
            {
                return customerViewedTypes.Select(x =>
                {
                    return new CustomerViewedTypeModel
                    {
                        Id = x.Id,
                        Name = x.Name,
                    };
                });
            });
        }

        public virtual async Task<BestsellersReportByQuantityListModel> PrepareBestsellersReportByQuantityListModelAsync(DashboardContentSearchModel searchModel)
        {
            //get parameters to filter the report
            int? customerId = null;
            // An explicit customer id takes precedence over the email box. If an email is given
            // but no customer matches, the id becomes 0 rather than null, so the filter is still
            // passed as a value instead of being dropped.
            if (searchModel.CustomerId != 0)
                customerId = searchModel.CustomerId;
            else if (!string.IsNullOrWhiteSpace(searchModel.SearchCustomerEmail))
                customerId = (await _customerService.GetCustomerByEmailAsync(searchModel.SearchCustomerEmail.Trim()))?.Id ?? 0;
            int? productId = null;
            // Same precedence for the product: an explicit id first, then a trimmed SKU lookup. An
            // unknown SKU yields 0.
            if (searchModel.ProductId != 0)
                productId = searchModel.ProductId;
            else if (!string.IsNullOrWhiteSpace(searchModel.SearchProductSKU))
                productId = (await _productService.GetProductBySkuAsync(searchModel.SearchProductSKU.Trim()))?.Id ?? 0;
            // Entered dates are in the current user's time zone and are converted to UTC before
            // they reach the service.
            var startDateValue = !searchModel.SearchStartDate.HasValue ? null
                : (DateTime?)_dateTimeHelper.ConvertToUtcTime(searchModel.SearchStartDate.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync());
            // One day is added to the converted end date so that the whole selected end day lies
            // before the bound. For example, an end date of the 10th becomes midnight of the 11th.
            var endDateValue = !searchModel.SearchEndDate.HasValue ? null
                : (DateTime?)_dateTimeHelper.ConvertToUtcTime(searchModel.SearchEndDate.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync()).AddDays(1);

            //get report
            var report = await _customerInterestsService.BestSellersReportAsync(
                customerId: customerId,
                customerRoleIds: searchModel.SelectedCustomerRoleIds.ToArray(),
                vendorId: searchModel.SearchVendorId,
                productId: productId,
                storeId: searchModel.SearchStoreId,
                customerViewedTypeId: searchModel.SearchCustomerViewedTypeId,
                createdFromUtc: startDateValue,
                createdToUtc: endDateValue,
                pageIndex: searchModel.Page - 1,
                pageSize: searchModel.PageSize);

            // A missing product filter is turned into 0 so the row mapping below has only two
            // cases.
            if (productId.HasValue == false)
                productId = 0;
            // Types are loaded once and looked up per row by id. A row whose type is not found
            // gets a null event name.
            var allevents = await _customerInterestsService.GetAllCustomerViewedTypesAsync();

            return await new BestsellersReportByQuantityListModel().PrepareToGridAsync(searchModel, report, () =>
            {
                return report.SelectAwait(async x =>
                {
                    //fill in model values from the entity
                    var m = new BestsellersReportLineModel
                    {
                        CustomerId = productId > 0 ? x.EntityId : 0,
                        ProductId = productId == 0 ? x.EntityId : 0,
                        TypeEventId = x.TypeEventId,
                        NameEvent = allevents.FirstOrDefault(e => e.Id == x.TypeEventId)?.Name,
                        TotalQuantity = x.TotalQuantity
                    };

                    //fill in additional values (not existing in the entity)
                    if (m.ProductId > 0)
                    {
                        // Uses product.Name directly, unlike the localized name used in
                        // PrepareCustomerViewedProductModelAsync. A product that cannot be loaded
                        // leaves ProductName unset.
                        var product = await _productService.GetProductByIdAsync(m.ProductId);
                        if (product is not null)
                            m.ProductName = product.Name;
                    }

                    if (m.CustomerId > 0)
                    {
                        var customer = await _customerService.GetCustomerByIdAsync(m.CustomerId);
                        // Registered customers are shown by email. Unregistered and missing
                        // customers both show the localized guest text.
                        m.CustomerInfo = customer != null
                            ? (await _customerService.IsRegisteredAsync(customer) ? customer.Email : await _localizationService.GetResourceAsync("Admin.Customers.Guest"))
                            : await _localizationService.GetResourceAsync("Admin.Customers.Guest");
                    }

                    return m;
                });
            });
        }

        /// <summary>
        /// Resolves filters exactly as the bestsellers report does and passes them to the record
        /// query with the same zero-based page index.
        /// </summary>
        public virtual async Task<CustomerViewedProductListModel> PrepareCustomerViewedProductListModelAsync(DashboardContentSearchModel searchModel)
        {
            //get parameters to filter the records
            int? customerId = null;
            if (searchModel.CustomerId != 0)
                customerId = searchModel.CustomerId;
            else if (!string.IsNullOrWhiteSpace(searchModel.SearchCustomerEmail))
                customerId = (await _customerService.GetCustomerByEmailAsync(searchModel.SearchCustomerEmail.Trim()))?.Id ?? 0;
            int? productId = null;
            if (searchModel.ProductId != 0)
                productId = searchModel.ProductId;
            else if (!string.IsNullOrWhiteSpace(searchModel.SearchProductSKU))
                productId = (await _productService.GetProductBySkuAsync(searchModel.SearchProductSKU.Trim()))?.Id ?? 0;
            var startDateValue = !searchModel.SearchStartDate.HasValue ? null
                : (DateTime?)_dateTimeHelper.ConvertToUtcTime(searchModel.SearchStartDate.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync());
            var endDateValue = !searchModel.SearchEndDate.HasValue ? null
                : (DateTime?)_dateTimeHelper.ConvertToUtcTime(searchModel.SearchEndDate.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync()).AddDays(1);

            //get records
            var customerViewedProducts = await _customerInterestsService.GetAllCustomerViewedProductsRecAsync(customerId,
                searchModel.SelectedCustomerRoleIds.ToArray(),
                searchModel.SearchVendorId,
                productId,
                storeId: searchModel.SearchStoreId,
                customerViewedTypeId: searchModel.SearchCustomerViewedTypeId,
                createdFromUtc: startDateValue,
                createdToUtc: endDateValue,
                pageIndex: searchModel.Page - 1,
                pageSize: searchModel.PageSize);

            return await new CustomerViewedProductListModel().PrepareToGridAsync(searchModel, customerViewedProducts, () =>
            {
                // Each row goes through PrepareCustomerViewedProductModelAsync, which makes
                // several lookups per row (customer, type, product, vendor and store).
                return customerViewedProducts.SelectAwait(async x => { return await PrepareCustomerViewedProductModelAsync(x); });
            });
        }

        /// <summary>
        /// Turns one stored view record into a grid row. CreatedOn is converted from UTC to the
        /// current user's time.
        /// </summary>
        public virtual async Task<CustomerViewedProductModel> PrepareCustomerViewedProductModelAsync(CustomerViewedProductRec customerViewedProductsRec)
        {
            if (customerViewedProductsRec == null)
                throw new ArgumentNullException(nameof(customerViewedProductsRec));

            var m = new CustomerViewedProductModel
            {
                CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(customerViewedProductsRec.CreatedOnUtc, DateTimeKind.Utc),
                ProductId = customerViewedProductsRec.ProductId,
                CustomerId = customerViewedProductsRec.CustomerId
            };

            // Same customer display rule as the bestsellers rows: email if registered, otherwise
            // the guest text, including when the customer cannot be loaded.
            var customer = await _customerService.GetCustomerByIdAsync(customerViewedProductsRec.CustomerId);
            if (customer != null)
                m.CustomerInfo = (await _customerService.IsRegisteredAsync(customer))
                    ? customer.Email
                    : await _localizationService.GetResourceAsync("Admin.Customers.Guest");
            else
                m.CustomerInfo = await _localizationService.GetResourceAsync("Admin.Customers.Guest");

            if (!string.IsNullOrWhiteSpace(customerViewedProductsRec.LastIpAddress))
            {
                var country = _geoLookupService.LookupCountryName(customerViewedProductsRec.LastIpAddress);
                if (!string.IsNullOrWhiteSpace(country))
                    m.Location = string.Format("{0} ({1})", customerViewedProductsRec.LastIpAddress, country);
                else
                    m.Location = customerViewedProductsRec.LastIpAddress;
            }

            // An unknown type id shows "N/A" instead of failing.
            var customerViewedType = await _customerInterestsService.GetCustomerViewedTypeByIdAsync(customerViewedProductsRec.CustomerViewedTypeId);
            m.NameType = customerViewedType != null ? customerViewedType.Name : "N/A";
            // Product and vendor names start as empty strings, so they are never null even when
            // the record has no product id.
            m.ProductName = "";
            m.VendorName = "";
            if (customerViewedProductsRec.ProductId > 0)
            {
                var product = await _productService.GetProductByIdAsync(customerViewedProductsRec.ProductId);
                if (product is not null)
                {
                    m.ProductName = await _localizationService.GetLocalizedAsync(product, x => x.Name);
                    // The vendor is looked up through the product's VendorId. A vendor that cannot
                    // be found gives an empty name.
                    var vendor = await _vendorService.GetVendorByIdAsync(product.VendorId);
                    m.VendorName = vendor?.Name ?? "";
                }
                else
                {
                    // A product id that no longer loads is shown with a placeholder text instead
                    // of a blank name.
                    m.ProductName = "[Product cannot be loaded]";
                }
            }
            m.StoreId = customerViewedProductsRec.StoreId;
            // The store name falls back to a placeholder when the store id cannot be loaded, while
            // StoreId keeps the raw value.
            var store = await _storeService.GetStoreByIdAsync(customerViewedProductsRec.StoreId);
            if (store != null)
                m.StoreName = store.Name;
            else
                m.StoreName = "[Store cannot be loaded]";

            return m;
        }

        #endregion
    }
}
