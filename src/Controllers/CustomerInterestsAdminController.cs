/*
 * Serves the admin pages and grid data for recorded customer product-view activity. The list,
 * product-tab and customer-tab actions build one filter model through PrepareModelEditStat and
 * render a plugin view whose path comes from GetTemplate. The grid endpoints take that model back,
 * turn local dates into UTC bounds, check permissions and vendor ownership, and query
 * ICustomerInterestsService either for raw records, shaped by
 * PrepareCustomerViewedProductsRecModel, or for the aggregated report. Separate actions manage the
 * list of activity types, clear the log and export records as CSV built in memory.
 */
using MelveVo.Plugin.Misc.CustomerInterests.Domain;
using MelveVo.Plugin.Misc.CustomerInterests.Logger;
using MelveVo.Plugin.Misc.CustomerInterests.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Core.Domain.Customers;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Models.Customers;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Extensions;
using Nop.Web.Framework.Factories;
using Nop.Web.Framework.Kendoui;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.Filters;
using MelveVo.Plugin.Misc.CustomerInterests.Services;
using Nop.Core.Domain.Stores;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Reflection;
using Nop.Services.Common;
using Nop.Services.Affiliates;
using Nop.Core.Infrastructure;
using Nop.Core.Domain.Orders;
using Nop.Services.Orders;
using System.IO;
using Nop.Services.Vendors;

namespace MelveVo.Plugin.Misc.CustomerInterests.Controllers
{
    /// <summary>
    /// Every public action checks a permission before doing any work, and the grid endpoints answer
    /// a failed check with Kendo JSON, not a view.
    /// </summary>
    public class CustomerInterestsAdminController : BaseAdminController
    {
        #region Fields

        private readonly IBaseAdminModelFactory _baseAdminModelFactory;
        private readonly IAclSupportedModelFactory _aclSupportedModelFactory;
        private readonly ICustomerInterestsService _customerInterestsService;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly ILocalizationService _localizationService;
        private readonly IPermissionService _permissionService;
        /// <summary>
        /// Besides being stored, this settings object is read once in the constructor, where it
        /// supplies the debug flag.
        /// </summary>
        private readonly CustomerInterestsSettings _customerInterestssettings;
        private readonly IStoreService _storeService;
        private readonly IVendorService _vendorService;
        private readonly IProductService _productService;
        private readonly ICustomerService _customerService;
        private readonly ICustomerAttributeService _customerAttributeService;
        private readonly IGeoLookupService _geoLookupService;
        private readonly IWorkContext _workContext;
        private readonly CatalogSettings _catalogSettings;
        /// <summary>
        /// Its IsExpired and IsRegisted flags decide which error notification CheckRegisted shows
        /// on the list page.
        /// </summary>
        private readonly TestDataPlugin _testDataPlugin;
        private readonly ZENDATRALogger _zendatraLogger;
        /// <summary>
        /// Copied from the settings when the controller is built, so it keeps the value it had at
        /// construction for the life of this instance.
        /// </summary>
        private bool _showDebugInfo;

        #endregion Fields

        #region Ctor

        public CustomerInterestsAdminController(IBaseAdminModelFactory baseAdminModelFactory,
            IAclSupportedModelFactory aclSupportedModelFactory,
            ICustomerInterestsService customerInterestsService,
            IDateTimeHelper dateTimeHelper,
            ILocalizationService localizationService,
            IPermissionService permissionService,
            CustomerInterestsSettings customerInterestssettings,
            IStoreService storeService,
            IVendorService vendorService,
            IProductService productService,
            ICustomerService customerService,
            ICustomerAttributeService customerAttributeService,
            IGeoLookupService geoLookupService,
            IWorkContext workContext,
            CatalogSettings catalogSettings,
            TestDataPlugin testDataPlugin)
        {
            this._baseAdminModelFactory = baseAdminModelFactory;
            this._aclSupportedModelFactory = aclSupportedModelFactory;
            this._customerInterestsService = customerInterestsService;
            this._dateTimeHelper = dateTimeHelper;
            this._localizationService = localizationService;
            this._permissionService = permissionService;
            this._customerInterestssettings = customerInterestssettings;
            this._storeService = storeService;
            this._vendorService = vendorService;
            this._productService = productService;
            this._customerService = customerService;
            this._customerAttributeService = customerAttributeService;
            this._geoLookupService = geoLookupService;
            this._workContext = workContext;
            this._catalogSettings = catalogSettings;
            this._testDataPlugin = testDataPlugin;
            _showDebugInfo = _customerInterestssettings.showDebugInfo;
            // The logger gets the same debug flag, so it starts out matching _showDebugInfo.
            _zendatraLogger = new ZENDATRALogger(_showDebugInfo);
        }

        #endregion Ctor

        #region Utilities

        private void LogMessage(string message)
        {
            if (_showDebugInfo)
            {
                _zendatraLogger.LogMessageAsync(message).Wait();
            }
        }

        /// <summary>
        /// Only the view name varies, so "CustomerInterests.ProductIcon" becomes
        /// "~/Plugins/Misc.CustomerInterests/Views/Admin/CustomerInterests.ProductIcon.cshtml".
        /// </summary>
        private string GetTemplate(string v)
        {
            return "~/Plugins/Misc.CustomerInterests/Views/Admin/" + v + ".cshtml";
        }

        /// <summary>
        /// Builds the filter model shared by the list page and both icon tabs; a customerId or
        /// productId of 0 leaves that filter open, and the option lists for stores, vendors, roles,
        /// activity types and customer group values are filled here.
        /// </summary>
        private DashboardContentModel PrepareModelEditStat(int customerId = 0, int productId = 0)
        {
            var model = new DashboardContentModel
            {
                CustomerId = customerId,
                ProductId = productId,
            };

            // A current customer who has a registered store and the Registered role sees only that
            // store, with the store list hidden; everyone else gets the full store list from the
            // factory.
            var store = _storeService.GetStoreById(_workContext.CurrentCustomer.RegisteredInStoreId);
            if (store != null && _workContext.CurrentCustomer.CustomerRoles.Any(r => r.Name.Equals(NopCustomerDefaults.RegisteredRoleName, StringComparison.InvariantCultureIgnoreCase)))
            {
                model.AvailableStores.Add(new SelectListItem
                {
                    Value = store.Id.ToString(),
                    Text = store.Name
                });
                model.HideStoresList = true;
            }
            else
            {
                _baseAdminModelFactory.PrepareStores(model.AvailableStores);
                // The list is hidden when store limitations are ignored in catalog settings or
                // when the prepared list leaves no real choice.
                model.HideStoresList = _catalogSettings.IgnoreStoreLimitations || model.AvailableStores.SelectionIsNotPossible();
            }

            //prepare available vendors
            _baseAdminModelFactory.PrepareVendors(model.AvailableVendors);
            model.HideVendorsList = model.AvailableVendors.SelectionIsNotPossible();

            //prepare available customer roles
            _aclSupportedModelFactory.PrepareModelCustomerRoles(model);

            // "-1" is the value of the "all" entry that heads both dropdowns; the real ids follow
            // it.
            model.AvailableCustomerViewedTypes.Add(new SelectListItem { Text = _localizationService.GetResource("Admin.Customers.Customers.List.Filter.AllRole"), Value = "-1" });

            foreach (var cvt in _customerInterestsService.GetAllCustomerViewedTypes())
            {
                model.AvailableCustomerViewedTypes.Add(new SelectListItem { Text = cvt.Name, Value = cvt.Id.ToString() });
            }

            model.AvailableCustomerAttributeValues.Add(new SelectListItem { Text = _localizationService.GetResource("Admin.Customers.Customers.List.Filter.AllRole"), Value = "-1" });
            // The match is a plain Equals on the name, so only an attribute named exactly
            // "CustomerGroup", with that case, supplies values; without it the list holds only the
            // "all" entry.
            var customerGroupAttribute = _customerAttributeService.GetAllCustomerAttributes().FirstOrDefault(cr => cr.Name.Equals("CustomerGroup"));
            if (customerGroupAttribute != null)
            {
                foreach (var cpa in _customerAttributeService.GetCustomerAttributeValues(customerGroupAttribute.Id))
                {
                    model.AvailableCustomerAttributeValues.Add(new SelectListItem { Text = cpa.Name, Value = cpa.Id.ToString() });
                }
            }

            return model;
        }

        /// <summary>
        /// Turns one stored record into a grid or CSV line, resolving customer, location, activity
        /// type, product, vendor and store, and filling fixed fallback text for each one that can't
        /// be found.
        /// </summary>
        private CustomerViewedProductsRecModel PrepareCustomerViewedProductsRecModel(CustomerViewedProductsRec record)
        {
            var model = new CustomerViewedProductsRecModel();
            model.CreatedOn = _dateTimeHelper.ConvertToUserTime(record.CreatedOnUtc, DateTimeKind.Utc);
            model.ProductId = record.ProductId;
            model.CustomerId = record.CustomerId;
            //customer info
            var customer = _customerService.GetCustomerById(record.CustomerId);
            if (customer != null)
            {
                // A customer who exists but isn't registered is shown as a guest, the same as a
                // customer that can't be found.
                model.CustomerInfo = customer.IsRegistered() ? customer.Email : _localizationService.GetResource("Admin.Customers.Guest");
            }
            else
            {
                model.CustomerInfo = _localizationService.GetResource("Admin.Customers.Guest");
            }

            //IP address
            if (!String.IsNullOrWhiteSpace(record.LastIpAddress))
            {
                // With a country found, an address is shown as "address (country)"; otherwise the
                // address alone, and with no address Location stays unset.
                var lastCountryName = _geoLookupService.LookupCountryName(record.LastIpAddress);
                if (!String.IsNullOrWhiteSpace(lastCountryName))
                    model.Location = string.Format("{0} ({1})", record.LastIpAddress, lastCountryName);
                else
                    model.Location = record.LastIpAddress;
            }

            var customerViewedType = _customerInterestsService.GetCustomerViewedTypeById(record.CustomerViewedTypeId);
            if (customerViewedType != null)
            {
                model.NameType = customerViewedType.Name;
            }
            else
            {
                // A record whose activity type id no longer resolves shows the literal text "Not
                // load".
                model.NameType = "Not load";
            }

            model.ProductName = "";
            model.VendorName = "";

            // A ProductId of 0 or less leaves both names empty; a positive id that no longer
            // resolves gives "Product deleted" and an empty vendor name.
            if (record.ProductId > 0)
            {
                var product = _productService.GetProductById(record.ProductId);
                if (product != null)
                {
                    model.ProductName = _localizationService.GetLocalized(product, x => x.Name);

                    var vendor = _vendorService.GetVendorById(product.VendorId);
                    model.VendorName = vendor?.Name ?? "";
                }
                else
                {
                    model.ProductName = "Product deleted";
                }
            }
            else
            {
                model.ProductName = "";
            }

            model.StoreId = record.StoreId;
            // The store id is copied even when the store is gone, and the name then reads "Store
            // deleted".
            var store = _storeService.GetStoreById(record.StoreId);
            if (store != null)
            {
                model.StoreName = store.Name;
            }
            else
            {
                model.StoreName = "Store deleted";
            }

            return model;
        }

        /// <summary>
        /// Only adds an error notification and never blocks the page; an expired state wins, and
        /// the missing-registration message appears only when not expired.
        /// </summary>
        private void CheckRegisted()
        {
            if (_testDataPlugin.IsExpired)
            {
                ErrorNotification(_localizationService.GetResource("Plugins.ZENDATRA.CustomerViewed.License.OutDate"));
            }
            else
            {
                if (!_testDataPlugin.IsRegisted)
                {
                    ErrorNotification(_localizationService.GetResource("Plugins.ZENDATRA.CustomerViewed.License.Missing"));
                }
            }
        }

        #endregion Utilities

        #region Methods

        public IActionResult Index()
        {
            return RedirectToAction("List");
        }

        // list
        public IActionResult List()
        {
            // The filter model is built with no customer or product, so the page starts over every
            // record.
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();

            //productId = 0 -> all product
            var model = PrepareModelEditStat();
            CheckRegisted();
            return View(GetTemplate("CustomerInterests"), model);
        }

        [HttpPost]
        public IActionResult ClearAll()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();

            // Deletes through the service, then sends the browser back to the list instead of
            // returning data.
            _customerInterestsService.ClearAllLog(true);

            return RedirectToAction("List");
        }

        public virtual IActionResult ActivityTypeList()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();

            return View(GetTemplate("CustomerInterests.ActivityTypeList"));
        }

        [HttpPost]
        public virtual IActionResult ActivityTypeListPost()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedKendoGridJson();

            // Every type is returned in one response; the grid request isn't read, so no paging or
            // total count is applied.
            var activityType = _customerInterestsService.GetAllCustomerViewedTypes();

            var gridModel = new DataSourceResult
            {
                Data = activityType.Select(x => new CustomerViewedTypeModel
                {
                    Id = x.Id,
                    Name = x.Name
                }),

            };
            return Json(gridModel);
        }

        [HttpPost]
        public virtual IActionResult ActivityTypeListUpdate(CustomerViewedTypeModel model)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();

            // Validation errors go back to the grid as a DataSourceResult so they show next to the
            // edited row.
            if (!ModelState.IsValid)
                return Json(new DataSourceResult { Errors = ModelState.SerializeErrors() });

            // An id with no matching type throws instead of returning a grid error.
            var activityType = _customerInterestsService.GetCustomerViewedTypeById(model.Id)
                ?? throw new ArgumentException("No activity type found with the specified id", nameof(model.Id));
            activityType.Name = model.Name;
            _customerInterestsService.UpdateCustomerViewedType(activityType);

            return new NullJsonResult();
        }

        [HttpPost]
        public virtual IActionResult ActivityTypeListAdd(CustomerViewedTypeModel model)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();

            if (!ModelState.IsValid)
                return Json(new DataSourceResult { Errors = ModelState.SerializeErrors() });

            var activityType = new CustomerViewedType
            {
                Name = model.Name
            };

            _customerInterestsService.InsertCustomerViewedType(activityType);

            return new NullJsonResult();
        }

        [HttpPost]
        public virtual IActionResult ActivityTypeListDelete(int id)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();

            // The lookup runs before the id check, so an unknown id throws even when it is 1.
            var activityType = _customerInterestsService.GetCustomerViewedTypeById(id)
                ?? throw new ArgumentException("No activity type found with the specified id", nameof(id));

            // The type with Id 1 is never deleted; for it the action still returns the same empty
            // JSON result as a real delete.
            if (id != 1)
                _customerInterestsService.DeleteCustomerViewedType(activityType);

            return new NullJsonResult();
        }

        // add render to product page
        public IActionResult ProductIconTabContent(int productId = 0)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageProducts))
                return AccessDeniedView();

            // Without a product id the tab renders nothing rather than a model over all products.
            if (productId == 0)
                return new EmptyResult();

            // A vendor user may only open the tab for their own product; a product that can't be
            // found isn't blocked here.
            if (_workContext.CurrentVendor != null)
            {
                var product = _productService.GetProductById(productId);
                if (product != null && product.VendorId != _workContext.CurrentVendor.Id)
                    return Content("This is not your product");
            }

            // The model carries the product id, so the grid on the tab is filtered to that
            // product.
            var model = PrepareModelEditStat(0, productId);
            return View(GetTemplate("CustomerInterests.ProductIcon"), model);
        }

        // add render to customer page
        public IActionResult CustomerIconTabContent(int customerId = 0)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();

            // Unlike the product tab, there is no vendor ownership check here, only the
            // ManageCustomers permission.
            if (customerId == 0)
                return new EmptyResult();

            //productId = 0 -> all product
            var model = PrepareModelEditStat(customerId, 0);
            return View(GetTemplate("CustomerInterests.CustomerIcon"), model);
        }

        /// <summary>
        /// Returns one page of the aggregated report, filtered like BriefReportList, with each line
        /// given the names of its product and customer.
        /// </summary>
        [AdminAntiForgery(false)]
        [HttpPost]
        public IActionResult BestsellersBriefReportByQuantityList(DataSourceRequest command, DashboardContentModel model)
        {
            // Local dates from the form are turned into UTC using the current time zone; an empty
            // date leaves that bound open.
            DateTime? startDateValue = (model.StartDate == null) ? null
                            : (DateTime?)_dateTimeHelper.ConvertToUtcTime(model.StartDate.Value, _dateTimeHelper.CurrentTimeZone);

            // One day is added so the upper bound lies at the start of the next day, covering the
            // whole picked end date rather than ending at its first moment.
            DateTime? endDateValue = (model.EndDate == null) ? null
                            : (DateTime?)_dateTimeHelper.ConvertToUtcTime(model.EndDate.Value, _dateTimeHelper.CurrentTimeZone).AddDays(1);

            // A query over every customer and product needs ManageCustomers; product-only queries
            // are checked below against ManageProducts instead.
            if (model.CustomerId == 0 && model.ProductId == 0 && !_permissionService.Authorize(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedKendoGridJson();

            // Null means no customer filter; an explicit id wins over the email search.
            int? customerId = null;
            if (model.CustomerId != 0)
            {
                if (!_permissionService.Authorize(StandardPermissionProvider.ManageCustomers))
                    return AccessDeniedKendoGridJson();

                customerId = model.CustomerId;
            }
            else if (!string.IsNullOrWhiteSpace(model.CustomerEmail))
            {
                // An email that matches no customer gives 0 instead of null, so the filter stays
                // in the query instead of being dropped.
                var customer = _customerService.GetCustomerByEmail(model.CustomerEmail.Trim());
                if (customer != null)
                    customerId = customer.Id;
                else
                    customerId = 0;
            }

            // Same rule as the customer filter: an explicit product id wins over the SKU search,
            // and an unknown SKU gives 0 rather than null.
            int? selectedProductId = null;
            if (model.ProductId != 0)
            {
                if (!_permissionService.Authorize(StandardPermissionProvider.ManageProducts))
                    return AccessDeniedKendoGridJson();

                selectedProductId = model.ProductId;

                // A vendor user asking for another vendor's product gets an access-denied grid
                // answer; a product that can't be found passes.
                if (_workContext.CurrentVendor != null)
                {
                    var product = _productService.GetProductById(model.ProductId);
                    if (product != null && product.VendorId != _workContext.CurrentVendor.Id)
                        return AccessDeniedKendoGridJson();
                }
            }
            else if (!string.IsNullOrWhiteSpace(model.SearchProductSKU))
            {
                var pro = _productService.GetProductBySku(model.SearchProductSKU.Trim());
                if (pro != null)
                    selectedProductId = pro.Id;
                else
                    selectedProductId = 0;
            }

            // The grid's page numbers start at 1 and the service's page index at 0, so page 1
            // becomes index 0.
            var items = _customerInterestsService.BestSellersReport(
                    customerId: customerId,
                    customerRoleIds: model.SelectedCustomerRoleIds.ToArray(),
                    vendorId: model.VendorId,
                    selectedProductId: selectedProductId,
                    storeId: model.StoreId,
                    customerViewedTypeId: model.CustomerViewedTypeId,
                    customerAttributeValueId: model.SearchCustomerAttributeValueId,
                    createdFromUtc: startDateValue,
                    createdToUtc: endDateValue,
                    pageIndex: command.Page - 1,
                    pageSize: command.PageSize);

            var gridModel = new DataSourceResult
            {
                Data = items.Select(x =>
                {
                    var m = new BestsellersReportLineModel()
                    {
                        CustomerId = x.CustomerId,
                        ProductId = x.ProductId,
                        TotalQuantity = x.TotalQuantity
                    };

                    if (x.ProductId > 0)
                    {
                        var product = _productService.GetProductById(x.ProductId);
                        if (product != null)
                        {
                            // The plain product name is used here, not the localized one the
                            // records grid shows.
                            m.ProductName = product.Name;
                        }
                    }

                    if (x.CustomerId > 0)
                    {
                        var customer = _customerService.GetCustomerById(x.CustomerId);
                        if (customer != null)
                        {
                            // An unregistered or missing customer shows the guest resource text;
                            // lines with CustomerId 0 keep CustomerInfo unset.
                            m.CustomerInfo = customer.IsRegistered() ? customer.Email : _localizationService.GetResource("Admin.Customers.Customers.Guest");
                        }
                        else
                        {
                            m.CustomerInfo = _localizationService.GetResource("Admin.Customers.Customers.Guest");
                        }
                    }

                    return m;
                }),

                Total = items.TotalCount
            };

            return Json(gridModel);
        }

        [AdminAntiForgery(false)]
        [HttpPost]
        public IActionResult BriefReportList(DataSourceRequest command, DashboardContentModel model)
        {
            DateTime? startDateValue = (model.StartDate == null) ? null
                            : (DateTime?)_dateTimeHelper.ConvertToUtcTime(model.StartDate.Value, _dateTimeHelper.CurrentTimeZone);

            DateTime? endDateValue = (model.EndDate == null) ? null
                            : (DateTime?)_dateTimeHelper.ConvertToUtcTime(model.EndDate.Value, _dateTimeHelper.CurrentTimeZone).AddDays(1);

            // Same permission, date and filter rules as the report above, but it returns raw
            // records, each one shaped by PrepareCustomerViewedProductsRecModel.
            if (model.CustomerId == 0 && model.ProductId == 0 && !_permissionService.Authorize(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedKendoGridJson();

            int? customerId = null;
            if (model.CustomerId != 0)
            {
                if (!_permissionService.Authorize(StandardPermissionProvider.ManageCustomers))
                    return AccessDeniedKendoGridJson();

                customerId = model.CustomerId;
            }
            else if (!string.IsNullOrWhiteSpace(model.CustomerEmail))
            {
                var customer = _customerService.GetCustomerByEmail(model.CustomerEmail.Trim());
                if (customer != null)
                    customerId = customer.Id;
                else
                    customerId = 0;
            }

            int? selectedProductId = null;
            if (model.ProductId != 0)
            {
                if (!_permissionService.Authorize(StandardPermissionProvider.ManageProducts))
                    return AccessDeniedKendoGridJson();

                // The ownership check happens before the product id is taken, so a refused request
                // never sets the filter.
                if (_workContext.CurrentVendor != null)
                {
                    var product = _productService.GetProductById(model.ProductId);
                    if (product != null && product.VendorId != _workContext.CurrentVendor.Id)
                        return AccessDeniedKendoGridJson();
                }

                selectedProductId = model.ProductId;
            }
            else if (!string.IsNullOrWhiteSpace(model.SearchProductSKU))
            {
                var pro = _productService.GetProductBySku(model.SearchProductSKU.Trim());
                if (pro != null)
                    selectedProductId = pro.Id;
                else
                    selectedProductId = 0;
            }

            var items = _customerInterestsService.GetAllCustomerViewedProductsRec(customerId: customerId,
                        customerRoleIds: model.SelectedCustomerRoleIds.ToArray(),
                        vendorId: model.VendorId,
                        selectedProductId: selectedProductId,
                        storeId: model.StoreId,
                        customerViewedTypeId: model.CustomerViewedTypeId,
                        customerAttributeValueId: model.SearchCustomerAttributeValueId,
                        createdFromUtc: startDateValue,
                        createdToUtc: endDateValue,
                        pageIndex: command.Page - 1,
                        pageSize: command.PageSize);

            // Total comes from the paged list's TotalCount, not from the rows on this page, so the
            // grid can show every page.
            var gridModel = new DataSourceResult
            {
                Data = items.Select(x =>
                {
                    return PrepareCustomerViewedProductsRecModel(x);
                }),

                Total = items.TotalCount
            };

            return Json(gridModel);
        }

        // export csv
        [HttpPost, ActionName("List")]
        [FormValueRequired("exportcsvselected")]
        public IActionResult ExportCsv(DashboardContentModel searchModel)
        {
            // Reached when the list form is posted with the exportcsvselected button; it keeps the
            // form's role, vendor, store, type, attribute and date filters but passes null for
            // customer and product.
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();

            // Page 0 is asked for with a fixed large page size instead of the grid's paging, so
            // the export takes its rows from one call.
            var exportList = _customerInterestsService.GetAllCustomerViewedProductsRec(customerId: null,
                        customerRoleIds: searchModel.SelectedCustomerRoleIds.ToArray(),
                        vendorId: searchModel.VendorId,
                        selectedProductId: null,
                        storeId: searchModel.StoreId,
                        customerViewedTypeId: searchModel.CustomerViewedTypeId,
                        customerAttributeValueId: searchModel.SearchCustomerAttributeValueId,
                        createdFromUtc: (searchModel.StartDate == null) ? null : (DateTime?)_dateTimeHelper.ConvertToUtcTime(searchModel.StartDate.Value, _dateTimeHelper.CurrentTimeZone),
                        createdToUtc: (searchModel.EndDate == null) ? null : (DateTime?)_dateTimeHelper.ConvertToUtcTime(searchModel.EndDate.Value, _dateTimeHelper.CurrentTimeZone).AddDays(1),
                        pageIndex: 0,
                        pageSize: 2147483637);

            try
            {
                // The name is built from the server's local time, to the second.
                string fileName = String.Format("CustomerViewedProductsRec_{0}.csv", DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"));
                // The CSV is written into this stream and its bytes are read after the writer
                // block ends, so the whole file sits in memory.
                MemoryStream ms = new MemoryStream();
                using (CsvFileWriter writer = new CsvFileWriter(ms))
                {
                    foreach (var c in exportList)
                    {
                        var model = PrepareCustomerViewedProductsRecModel(c);

                        // No header row is written; each row holds store, customer, location,
                        // short date, activity type, product and vendor, in that order.
                        CsvRow row = new CsvRow();
                        row.Add(model.StoreName);
                        row.Add(model.CustomerInfo);
                        row.Add(model.Location);
                        row.Add(model.CreatedOn.ToShortDateString());
                        row.Add(model.NameType);
                        row.Add(model.ProductName);
                        row.Add(model.VendorName);
                        writer.WriteRow(row);
                    }
                }

                return File(ms.ToArray(), "text/csv", fileName);
            }
            catch (Exception ex)
            {
                // Any failure while writing shows its message as a notification and sends the user
                // back to the list instead of a partial file.
                ErrorNotification(ex.Message);
                return RedirectToAction("List");
            }
        }

        /// <summary>
        /// Exports every record with no filters, as a wider CSV with a header row and details on
        /// customer and product.
        /// </summary>
        public IActionResult ExportCsvCustom()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();

            // The generic attribute service is resolved from the engine container here rather than
            // injected through the constructor.
            var _genericAttributeService = EngineContext.Current.Resolve<IGenericAttributeService>();

            // Null ids and zero for store, type and attribute value are passed so that no filter
            // is requested.
            var exportList = _customerInterestsService.GetAllCustomerViewedProductsRec(customerId: null,
                        customerRoleIds: null,
                        vendorId: null,
                        selectedProductId: null,
                        storeId: 0,
                        customerViewedTypeId: 0,
                        customerAttributeValueId: 0,
                        createdFromUtc: null,
                        createdToUtc: null,
                        pageIndex: 0,
                        pageSize: 2147483637);

            try
            {
                string fileName = String.Format("CustomerViewedProductsRecEx_{0}.csv", DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"));
                MemoryStream ms = new MemoryStream();
                using (CsvFileWriter writer = new CsvFileWriter(ms))
                {
                    // The header has 17 columns; every branch below adds the same number of cells,
                    // so the data rows stay lined up with it.
                    CsvRow row = new CsvRow();
                    row.Add("FullName");
                    row.Add("Active");
                    row.Add("Company");
                    row.Add("Email");
                    row.Add("Phone");
                    row.Add("Zip");
                    row.Add("CustomerRoles");
                    row.Add("CreatedDate");
                    row.Add("LastVisit");
                    row.Add("Store");
                    row.Add("LastIP");
                    row.Add("ActivityType");
                    row.Add("ProductName");
                    row.Add("ProductSKU");
                    row.Add("Manufacturer");
                    row.Add("CreatedOn");
                    row.Add("StoreName");

                    writer.WriteRow(row);

                    foreach (var c in exportList)
                    {
                        row = new CsvRow();

                        // Guest rows and rows with a missing customer both leave the customer
                        // column groups filled with fallbacks.
                        var customer = _customerService.GetCustomerById(c.CustomerId);

                        //customer info
                        if (customer != null && customer.IsRegistered())
                        {
                            // These values are read from generic attributes; the code turns a null
                            // into an empty cell for all of them except the two name parts.
                            string firstName = _genericAttributeService.GetAttribute<string>(customer, NopCustomerDefaults.FirstNameAttribute);
                            string lastName = _genericAttributeService.GetAttribute<string>(customer, NopCustomerDefaults.LastNameAttribute);
                            string company = _genericAttributeService.GetAttribute<string>(customer, NopCustomerDefaults.CompanyAttribute);
                            string phone = _genericAttributeService.GetAttribute<string>(customer, NopCustomerDefaults.PhoneAttribute);
                            string zipPostalCode = _genericAttributeService.GetAttribute<string>(customer, NopCustomerDefaults.ZipPostalCodeAttribute);
                            row.Add(firstName + " " + lastName);
                            // The "G" format has no effect on a bool, so the cell reads True or
                            // False, while guests get "No".
                            row.Add(string.Format("{0:G}", customer.Active));
                            row.Add(company ?? "");
                            row.Add(customer.Email ?? "");
                            row.Add(phone ?? "");
                            row.Add(zipPostalCode ?? "");
                            row.Add(string.Join(", ", customer.CustomerRoles.Select((CustomerRole r) => r.Name)) ?? "");
                        }
                        else
                        {
                            // Seven cells, one per column from FullName to CustomerRoles, so the
                            // columns after them stay lined up.
                            row.Add("Guest");
                            row.Add("No");
                            row.Add("");
                            row.Add("");
                            row.Add("");
                            row.Add("");
                            row.Add("Guest");
                        }

                        // A customer who exists but isn't registered still gets dates, store and
                        // IP here, even though the earlier cells show Guest.
                        if (customer != null)
                        {
                            var createdOn = _dateTimeHelper.ConvertToUserTime(customer.CreatedOnUtc, DateTimeKind.Utc);
                            var lastVisit = _dateTimeHelper.ConvertToUserTime(customer.LastActivityDateUtc, DateTimeKind.Utc);

                            row.Add(string.Format("{0:G}", createdOn));
                            row.Add(string.Format("{0:G}", lastVisit));
                            // This Store column is the customer's registration store, while the
                            // last column is the store the record was made in.
                            row.Add(_storeService.GetStoreById(customer.RegisteredInStoreId)?.Name ?? "");
                            row.Add(customer.LastIpAddress ?? "");
                        }
                        else
                        {
                            row.Add("");
                            row.Add("");
                            row.Add("");
                            row.Add("");
                        }

                        // An activity type that can't be found adds a null cell here.
                        row.Add(_customerInterestsService.GetCustomerViewedTypeById(c.CustomerViewedTypeId)?.Name);
                        var productName = "";
                        var productSku = "";
                        var productManu = "";

                        // A ProductId of 0 or less leaves all three product cells empty; a product
                        // that can't be found shows "Product deleted" with empty SKU and
                        // manufacturer.
                        if (c.ProductId > 0)
                        {
                            var product = _productService.GetProductById(c.ProductId);
                            if (product != null)
                            {
                                productName = product.Name;
                                // Only the first linked manufacturer is used, and the cell is null
                                // when the product has none.
                                productManu = product.ProductManufacturers.FirstOrDefault()?.Manufacturer?.Name;
                                productSku = product.Sku;
                            }
                            else
                            {
                                productName = "Product deleted";
                            }
                        }

                        row.Add(productName);
                        row.Add(productSku);
                        row.Add(productManu);

                        // The record's own time, changed from UTC into the user's time zone, as
                        // opposed to the customer dates written earlier.
                        var createdOn_ = _dateTimeHelper.ConvertToUserTime(c.CreatedOnUtc, DateTimeKind.Utc);
                        row.Add(string.Format("{0:G}", createdOn_));

                        row.Add(_storeService.GetStoreById(c.StoreId)?.Name ?? "");

                        writer.WriteRow(row);
                    }
                }

                // The bytes are read after the using block has closed the writer, so everything
                // written by then is in the array.
                return File(ms.ToArray(), "text/csv", fileName);
            }

            catch (Exception ex)
            {
                // A failure anywhere in building the rows gives a notification and a redirect
                // instead of a download.
                ErrorNotification(ex.Message);
                return RedirectToAction("List");
            }
        }
    }
}
#endregion Methods
