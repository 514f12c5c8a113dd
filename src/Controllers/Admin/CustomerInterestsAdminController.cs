/*
 * Serves the admin pages for customer-interest tracking: a dashboard with grid data, upkeep of the
 * viewed-type list, clearing of the log, and two CSV exports. Page actions return Razor views from
 * the plugin's Views folder. Grid actions take search models posted by those views and return JSON
 * built by the factory. Apart from Index, which only redirects, each action checks ManageCustomers
 * first. The exception is the two report-grid actions, which choose between ManageCustomers and
 * ManageProducts from the posted customer and product ids. The debug flag is fixed from settings
 * in the constructor, and the license check runs only when the dashboard page is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomerInterests.Domain;
using MelveVo.Plugin.Misc.CustomerInterests.Factories.Admin;
using MelveVo.Plugin.Misc.CustomerInterests.Logger;
using MelveVo.Plugin.Misc.CustomerInterests.Models.Admin;
using MelveVo.Plugin.Misc.CustomerInterests.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Customers;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomerInterests.Controllers.Admin
{
    public class CustomerInterestsAdminController : BaseAdminController
    {

        private readonly ICustomerInterestFactory _customerInterestFactory;
        private readonly ICustomerInterestsService _customerInterestsService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IPermissionService _permissionService;
        private readonly CustomerInterestsSettings _customerInterestsSettings;
        private readonly IProductService _productService;
        private readonly ICustomerService _customerService;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly IStoreService _storeService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IManufacturerService _manufacturerService;
        private readonly Nop.Core.IWorkContext _workContext;
        /// <summary>
        /// Created with new in the constructor rather than injected; LICENSE_STATUS_WORKFLOW reads
        /// its IsExpired and IsRegisted flags.
        /// </summary>
        private readonly TestDataPlugin _testDataPlugin;
        private readonly ZENDATRALogger _zendaTraLogger;
        /// <summary>
        /// Copied from CustomerInterestsSettings.showDebugInfo once per controller instance, so a
        /// settings change takes effect only for controllers built after it.
        /// </summary>
        private bool _showDebugInfo = false;


        public CustomerInterestsAdminController(ICustomerInterestFactory customerInterestFactory,
            ICustomerInterestsService customerInterestsService,
                                      ILocalizationService localizationService,
                                      INotificationService notificationService,
                                      IPermissionService permissionService, CustomerInterestsSettings customerInterestssettings,
                                      IProductService productService,
            Nop.Core.IWorkContext workContext,
            ICustomerService customerService,
            IDateTimeHelper dateTimeHelper,
            IStoreService storeService,
            IGenericAttributeService genericAttributeService,
            IManufacturerService manufacturerService)
        {
            _customerInterestFactory = customerInterestFactory;
            _customerInterestsService = customerInterestsService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _permissionService = permissionService;
            _customerInterestsSettings = customerInterestssettings;
            _productService = productService;
            _workContext = workContext;
            _customerService = customerService;
            _dateTimeHelper = dateTimeHelper;
            _storeService = storeService;
            _genericAttributeService = genericAttributeService;
            _manufacturerService = manufacturerService;
            _testDataPlugin = new TestDataPlugin();
            _showDebugInfo = _customerInterestsSettings.showDebugInfo;
            // The logger gets the same flag that LogMessageAsync tests, so both are switched by
            // one setting.
            _zendaTraLogger = new ZENDATRALogger(_showDebugInfo);
        }

        private async Task LogMessageAsync(string message)
        {
            if (_showDebugInfo)
                await _zendaTraLogger.LogMessageAsync(message);
        }

        private void ErrorNotification(string message, bool durable = true)
        {
            _notificationService.ErrorNotification(message, durable);
        }

        private void SuccessNotification(string message, bool durable = true)
        {
            _notificationService.SuccessNotification(message, durable);
        }

        /// <summary>
        /// Wraps the title in red italic markup; the result is HTML, not plain text, and the page
        /// actions assign it to ViewBag.PageTitle.
        /// </summary>
        private string DecorPluginTitle(string title)
        {
            return "<em style=\"color:red\">" + title + "</em>";
        }

        /// <summary>
        /// Adds at most one durable error notification and never blocks the request. Expired gives
        /// the expiry message whatever the registration state. Not expired and registered gives
        /// nothing. Not expired and unregistered gives the unregistered message.
        /// </summary>
        private async Task LICENSE_STATUS_WORKFLOW()
        {
            if (_testDataPlugin.IsExpired)
            {
                this.ErrorNotification(await _localizationService.GetResourceAsync("All.LicenceExpired"));
            }
            else
            {
                if (_testDataPlugin.IsRegisted) return;
                this.ErrorNotification(await _localizationService.GetResourceAsync("All.UnregistedFunctionality"));
            }
        }

        /// <summary>
        /// Has no permission check of its own; List performs it after the redirect.
        /// </summary>
        public IActionResult Index()
        {
            return RedirectToAction("List");
        }

        public async Task<IActionResult> List()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();

            var model = await _customerInterestFactory.PrepareDashboardContentSearchModelAsync(new DashboardContentSearchModel());
            // Runs after the search model is prepared, and it only adds a notification, so an
            // expired or unregistered license still shows the dashboard.
            await LICENSE_STATUS_WORKFLOW();

            ViewBag.PageTitle = DecorPluginTitle("Customer interest dashboard");
            return View("~/Plugins/Misc.CustomerInterests/Views/List.cshtml", model);
        }

        [HttpPost]
        public async Task<IActionResult> ClearAll()
        {

            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();

            // Passes true, whereas SaveCustomerTracking on the storefront calls the same method
            // with false after every insert.
            await _customerInterestsService.ClearAllLogAsync(true);

            return RedirectToAction("List");
        }

        public async Task<IActionResult> ActivityTypeList()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();

            var model = await _customerInterestFactory.PrepareCustomerViewedTypeSearchModelAsync(new CustomerViewedTypeSearchModel());

            ViewBag.PageTitle = DecorPluginTitle("Customer interest types");
            return View("~/Plugins/Misc.CustomerInterests/Views/ActivityTypeList.cshtml", model);
        }


        [HttpPost]
        public async Task<IActionResult> ActivityTypeListPost(CustomerViewedTypeSearchModel searchModel)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
                return await AccessDeniedDataTablesJson();

            var items = await _customerInterestFactory.PrepareCustomerViewedTypeListModelAsync(searchModel);

            return Json(items);
        }

        [HttpPost]
        public async Task<IActionResult> ActivityTypeListUpdate(CustomerViewedTypeModel model)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
                return await AccessDeniedDataTablesJson();

            // Validation failures are sent back to the grid as serialized model-state errors
            // instead of a view.
            if (!ModelState.IsValid)
                return ErrorJson(ModelState.SerializeErrors());

            // An unknown id throws instead of returning a JSON error. Only Name is copied from the
            // post, so the stored type keeps its other values.
            var activityType = await _customerInterestsService.GetCustomerViewedTypeByIdAsync(model.Id) ?? throw new ArgumentException("No activity type found with the specified id", nameof(model.Id));
            activityType.Name = model.Name;

            await _customerInterestsService.UpdateCustomerViewedTypeAsync(activityType);

            // A null JSON result serves as the grid's success response.
            return new NullJsonResult();
        }

        [HttpPost]
        public async Task<IActionResult> ActivityTypeListAdd(CustomerViewedTypeModel model)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();

            if (!ModelState.IsValid)
                return ErrorJson(ModelState.SerializeErrors());

            // Only Name is taken from the posted model; any posted Id is not used.
            var activityType = new CustomerViewedType
            {
                Name = model.Name
            };

            await _customerInterestsService.InsertCustomerViewedTypeAsync(activityType);

            return Json(new { success = true });
        }

        [HttpPost]
        public async Task<IActionResult> ActivityTypeListDelete(int id)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
                return await AccessDeniedDataTablesJson();

            // The lookup runs before the id test below, so a missing id throws even when it is 1.
            var activityType = await _customerInterestsService.GetCustomerViewedTypeByIdAsync(id) ?? throw new ArgumentException("No activity type found with the specified id", nameof(id));

            // Type 1 is never deleted, yet the call still reports success. SaveCustomerTracking
            // stores type 1 for any posted type id of 1 or less, so records always have this type
            // to fall back on.
            if (id != 1)
                await _customerInterestsService.DeleteCustomerViewedTypeAsync(activityType);

            return new NullJsonResult();
        }

        [HttpPost]
        public async Task<IActionResult> BestsellersBriefReportByQuantityList(DashboardContentSearchModel searchModel)
        {
            // Permission rule from the two ids. CustomerId 0 with ProductId 0 needs only
            // ManageCustomers. CustomerId 0 with ProductId 5 needs only ManageProducts. CustomerId
            // 3 with ProductId 5 needs both.
            if (searchModel.CustomerId != 0 || searchModel.ProductId == 0)
            {
                if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
                    return await AccessDeniedDataTablesJson();

            }

            if (searchModel.ProductId != 0)
            {
                if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageProducts))
                    return await AccessDeniedDataTablesJson();

                // A vendor account may only query products whose VendorId matches its own. A
                // product id that finds no product passes this check and reaches the factory.
                var vendor = await _workContext.GetCurrentVendorAsync();
                if (vendor != null)
                {
                    //a vendor can preview only his products
                    var product = await _productService.GetProductByIdAsync(searchModel.ProductId);
                    if (product != null && product.VendorId != vendor.Id)
                        return await AccessDeniedDataTablesJson();
                }
            }

            var items = await _customerInterestFactory.PrepareBestsellersReportByQuantityListModelAsync(searchModel);

            return Json(items);
        }

        [HttpPost]
        public async Task<IActionResult> BriefReportList(DashboardContentSearchModel searchModel)
        {

            // Same permission and vendor rule as BestsellersBriefReportByQuantityList; the two
            // actions differ only in the factory method used for the result.
            if (searchModel.CustomerId != 0 || searchModel.ProductId == 0)
            {
                if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
                    return await AccessDeniedDataTablesJson();
            }

            if (searchModel.ProductId != 0)
            {
                if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageProducts))
                    return await AccessDeniedDataTablesJson();

                var vendor = await _workContext.GetCurrentVendorAsync();
                if (vendor != null)
                {
                    //a vendor can preview only his products
                    var product = await _productService.GetProductByIdAsync(searchModel.ProductId);
                    if (product != null && product.VendorId != vendor.Id)
                        return await AccessDeniedDataTablesJson();

                }
            }

            var items = await _customerInterestFactory.PrepareCustomerViewedProductListModelAsync(searchModel);

            return Json(items);
        }

        /// <summary>
        /// The ActionName and FormValueRequired attributes make a POST to List carrying the
        /// exportcsvselected form value reach this method instead of the dashboard.
        /// </summary>
        [HttpPost]
        [FormValueRequired("exportcsvselected")]
        [ActionName("List")]
        public async Task<IActionResult> ExportCsv(DashboardContentSearchModel searchModel)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();

            // Applies the dashboard filters to the service query. Start and end dates are
            // converted from the admin's time zone to UTC. The end bound moves one day later, so
            // an end date D yields D plus one day and records made during day D fall before it.
            // Page 0 with a size of int.MaxValue - 10 (2147483637) requests every match in one
            // page.
            var items = await _customerInterestsService.GetAllCustomerViewedProductsRecAsync(
                customerRoleIds: searchModel.SelectedCustomerRoleIds.ToArray(),
                vendorId: searchModel.SearchVendorId,
                storeId: searchModel.SearchStoreId,
                customerViewedTypeId: searchModel.SearchCustomerViewedTypeId,
                createdFromUtc: searchModel.SearchStartDate.HasValue ? _dateTimeHelper.ConvertToUtcTime(searchModel.SearchStartDate.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync()) : null,
                createdToUtc: searchModel.SearchEndDate.HasValue ? _dateTimeHelper.ConvertToUtcTime(searchModel.SearchEndDate.Value, await _dateTimeHelper.GetCurrentTimeZoneAsync()).AddDays(1) : null,
                pageIndex: 0,
                pageSize: int.MaxValue - 10);

            try
            {
                // The timestamp in the file name uses the server's local clock, not the admin's
                // time zone.
                var fileName = $"CustCharacteristics_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.csv";

                var memoryStream = new MemoryStream();
                // Writes no header row; each record becomes seven columns in the order listed
                // below.
                using (var writer = new CsvFileWriter(memoryStream))
                {
                    foreach (var item in items)
                    {
                        // The factory builds the display values, one call per record, so the
                        // export's cost grows with the number of matching records.
                        var rowModel = await _customerInterestFactory.PrepareCustomerViewedProductModelAsync(item);

                        // CreatedOn is written as a short date in the server's current culture, so
                        // the time of day is dropped.
                        var row = new CsvRow
                        {
                            rowModel.StoreName,
                            rowModel.CustomerInfo,
                            rowModel.Location,
                            rowModel.CreatedOn.ToShortDateString(),
                            rowModel.NameType,
                            rowModel.ProductName,
                            rowModel.VendorName
                        };

                        await writer.WriteRowAsync(row);
                    };
                }

                // Read after the using block, so the writer has been disposed first;
                // MemoryStream.ToArray still returns the data after the stream is closed.
                return File(memoryStream.ToArray(), Nop.Core.MimeTypes.TextCsv, fileName);

            }
            catch (Exception exc)
            {
                // An exception inside this block becomes a notification and sends the admin back
                // to the dashboard instead of downloading a file.
                this.ErrorNotification(exc.Message);
                return RedirectToAction("List");
            }
        }

        /// <summary>
        /// Unlike ExportCsv, takes no search model and applies no filters: every tracking record is
        /// exported with customer, product and store details looked up row by row.
        /// </summary>
        public async Task<IActionResult> ExportCsvCustom()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();

            // The literal equals int.MaxValue - 10, the same page size ExportCsv uses to fetch
            // everything at once.
            var exportList = await _customerInterestsService.GetAllCustomerViewedProductsRecAsync(pageIndex: 0, pageSize: 2147483637);

            try
            {
                string fileName = String.Format("CustomerViewedProductsRecEx_{0}.csv", DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"));
                MemoryStream ms = new MemoryStream();
                using (CsvFileWriter writer = new CsvFileWriter(ms))
                {
                    // The header has 17 columns. Each data row adds the same count in every
                    // branch: 7 customer columns, 4 account columns, then type, 3 product columns,
                    // record time and record store.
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

                    await writer.WriteRowAsync(row);

                    foreach (var c in exportList)
                    {
                        row = new CsvRow();

                        // Looked up per record. A customer who no longer exists, or who is not
                        // registered, takes the Guest branch.
                        var customer = await _customerService.GetCustomerByIdAsync(c.CustomerId);

                        //customer info
                        if (customer != null && await _customerService.IsRegisteredAsync(customer))
                        {
                            string firstName = await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.FirstNameAttribute);
                            string lastName = await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.LastNameAttribute);
                            string company = await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.CompanyAttribute);
                            string phone = await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.PhoneAttribute);
                            string zipPostalCode = await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.ZipPostalCodeAttribute);
                            // Null name attributes concatenate as empty strings, so a customer
                            // with neither name set gets a single space.
                            row.Add(firstName + " " + lastName);
                            // The G format on a bool yields True or False, while the Guest branch
                            // writes No.
                            row.Add(string.Format("{0:G}", customer.Active));
                            row.Add(company ?? "");
                            row.Add(customer.Email ?? "");
                            row.Add(phone ?? "");
                            row.Add(zipPostalCode ?? "");
                            // Role names are joined with comma and space, for example Registered,
                            // Administrators.
                            row.Add(string.Join(", ", (await _customerService.GetCustomerRolesAsync(customer)).Select(r => r.Name)) ?? "");
                        }
                        else
                        {
                            // Seven placeholder columns matching the seven above, so later columns
                            // keep their positions.
                            row.Add("Guest");
                            row.Add("No");
                            row.Add("");
                            row.Add("");
                            row.Add("");
                            row.Add("");
                            row.Add("Guest");
                        }

                        // Tests only for null, so an existing but unregistered customer still gets
                        // dates, store and IP even though the columns above show Guest.
                        if (customer != null)
                        {
                            // Both times are stored in UTC and shown in the exporting admin's time
                            // zone with the general G format.
                            var createdOn = await _dateTimeHelper.ConvertToUserTimeAsync(customer.CreatedOnUtc, DateTimeKind.Utc);
                            var lastVisit = await _dateTimeHelper.ConvertToUserTimeAsync(customer.LastActivityDateUtc, DateTimeKind.Utc);

                            row.Add(string.Format("{0:G}", createdOn));
                            row.Add(string.Format("{0:G}", lastVisit));
                            // The store the customer registered in, which can differ from the
                            // record's own store in the last column.
                            row.Add((await _storeService.GetStoreByIdAsync(customer.RegisteredInStoreId))?.Name ?? "");
                            row.Add(customer.LastIpAddress ?? "");
                        }
                        else
                        {
                            row.Add("");
                            row.Add("");
                            row.Add("");
                            row.Add("");
                        }

                        row.Add((await _customerInterestsService.GetCustomerViewedTypeByIdAsync(c.CustomerViewedTypeId))?.Name);
                        var productName = "";
                        var productSku = "";
                        var productManu = "";

                        // A ProductId of 0 skips the lookup and leaves all three product columns
                        // empty.
                        if (c.ProductId > 0)
                        {
                            var product = await _productService.GetProductByIdAsync(c.ProductId);
                            if (product != null)
                            {
                                productName = product.Name;
                                // Only the first manufacturer mapping is used. With none, id 0 is
                                // looked up, and the null-conditional access carries a missing
                                // result through.
                                var productManufacturer = (await _manufacturerService.GetProductManufacturersByProductIdAsync(product.Id)).FirstOrDefault();
                                productManu = (await _manufacturerService.GetManufacturerByIdAsync(productManufacturer?.ManufacturerId ?? 0))?.Name;
                                productSku = product.Sku;
                            }
                            else
                            {
                                // The record points at a product that no longer exists; SKU and
                                // manufacturer stay empty.
                                productName = "Product deleted";
                            }
                        }

                        row.Add(productName);
                        row.Add(productSku);
                        row.Add(productManu);

                        // The record's own creation time, converted like the customer times above.
                        var createdOn_ = await _dateTimeHelper.ConvertToUserTimeAsync(c.CreatedOnUtc, DateTimeKind.Utc);
                        row.Add(string.Format("{0:G}", createdOn_));

                        // The store where the tracking record was made.
                        row.Add((await _storeService.GetStoreByIdAsync(c.StoreId))?.Name ?? "");

                        await writer.WriteRowAsync(row);
                    }
                }

                return File(ms.ToArray(), "text/csv", fileName);
            }
            catch (Exception ex)
            {
                // Same handling as ExportCsv: the message is shown and the admin returns to the
                // dashboard.
                ErrorNotification(ex.Message);
                return RedirectToAction("List");
            }
        }
    }
}
