/*
 * Builds the admin dashboard model for customer interests, optionally bound to one customer or
 * product. The store, vendor and customer-role choices come from the shared nopCommerce admin
 * factories, and the viewed-type choices come from the plugin's interests service. Debug logging
 * is fixed by the plugin settings when the factory is constructed: the flag is read once and also
 * handed to the plugin logger.
 */
using MelveVo.Plugin.Misc.CustomerInterests.Domain;
using MelveVo.Plugin.Misc.CustomerInterests.Logger;
using MelveVo.Plugin.Misc.CustomerInterests.Models;
using MelveVo.Plugin.Misc.CustomerInterests.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Catalog;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Stores;
using Nop.Services.Vendors;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework.Extensions;
using Nop.Web.Framework.Factories;

namespace MelveVo.Plugin.Misc.CustomerInterests.Factories
{
    /// <summary>
    /// Represents the customer interest model factory implementation
    /// </summary>
    public class CustomerInterestFactory : ICustomerInterestFactory
    {
        #region Fields

        private readonly IBaseAdminModelFactory _baseAdminModelFactory;
        private readonly IAclSupportedModelFactory _aclSupportedModelFactory;
        private readonly ICustomerInterestsService _customerInterestsService;
        private readonly IStoreService _storeService;
        private readonly IVendorService _vendorService;
        private readonly ILocalizationService _localizationService;
        private readonly CatalogSettings _catalogSettings;
        private readonly CustomerInterestsSettings _customerInterestsSettings;
        /// <summary>
        /// Copied from settings in the constructor, so later settings changes do not reach an
        /// existing instance.
        /// </summary>
        private bool _showDebugInfo;
        private readonly ZENDATRALogger _zendaTraLogger;
        #endregion

        #region Ctor

        public CustomerInterestFactory(IBaseAdminModelFactory baseAdminModelFactory,
            IAclSupportedModelFactory aclSupportedModelFactory,
            ICustomerInterestsService customerInterestsService,
            IStoreService storeService,
            IVendorService vendorService,
            ILocalizationService localizationService,
            CatalogSettings catalogSettings,
            CustomerInterestsSettings customerInterestsSettings)
        {
            this._baseAdminModelFactory = baseAdminModelFactory;
            _aclSupportedModelFactory = aclSupportedModelFactory;
            _customerInterestsService = customerInterestsService;
            _localizationService = localizationService;
            _storeService = storeService;
            _vendorService = vendorService;
            _catalogSettings = catalogSettings;
            _customerInterestsSettings = customerInterestsSettings;
            // Read before the logger is created, since the logger receives the same flag.
            _showDebugInfo = _customerInterestsSettings.showDebugInfo;
            _zendaTraLogger = new ZENDATRALogger(_showDebugInfo);
        }

        /// <summary>
        /// Writes only when debug info is on, and blocks the calling thread until the asynchronous
        /// write finishes.
        /// </summary>
        private void LogMessage(string msg) {
            if (_showDebugInfo) {
                _zendaTraLogger.LogMessageAsync(msg).Wait();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Prepare dashboard content model
        /// </summary>
        /// <param name="customerId">Customer identifier</param>
        /// <param name="productId">Product identifier</param>
        /// <returns>Dashboard content model</returns>
        public virtual DashboardContentModel PrepareDashboardContentModel(int customerId = 0, int productId = 0)
        {
            // The ids are stored unchanged; with the defaults both are 0.
            DashboardContentModel model = new DashboardContentModel();
            model.CustomerId = customerId;
            model.ProductId = productId;
            //set available values
            _baseAdminModelFactory.PrepareStores(model.AvailableStores, true);
            // The store list is hidden when the catalog ignores store limits or the filled list
            // offers no real choice, for instance when there is only one store.
            model.HideStoresList = _catalogSettings.IgnoreStoreLimitations || model.AvailableStores.SelectionIsNotPossible();
            _baseAdminModelFactory.PrepareVendors(model.AvailableVendors, true);
            // Vendors use the same rule, without any catalog setting.
            model.HideVendorsList = model.AvailableVendors.SelectionIsNotPossible();

            // Fills the model's customer-role selection data through the ACL model factory.
            _aclSupportedModelFactory.PrepareModelCustomerRoles(model);

            // The localized Any entry, valued "0", is added first, so it leads the list ahead of
            // every stored viewed type.
            model.AvailableCustomerViewedTypes.Add(new SelectListItem
            {
                Text = _localizationService.GetResource("CustomerInterests.Common.Any"),
                Value = "0"
            });
            foreach (CustomerViewedType d in _customerInterestsService.GetAllCustomerViewedTypes())
            {
                // Each viewed type becomes one item, with its Id as text; a type with Id 3 gets
                // Value "3".
                model.AvailableCustomerViewedTypes.Add(new SelectListItem
                {
                    Text = d.Name,
                    Value = d.Id.ToString()
                });
            }

            return model;
        }

        

        #endregion
    }
}
