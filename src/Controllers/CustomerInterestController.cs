/*
 * Records and removes storefront interest entries for the current customer in the current store.
 * SaveCustomerTracking builds a record from the posted product and type ids and returns the new
 * record's id. DeleteCustomerTracking takes such an id and removes the record only for the
 * customer who owns it. Both do nothing while the Enabled setting is off.
 */
using System;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomerInterests.Domain;
using MelveVo.Plugin.Misc.CustomerInterests.Logger;
using MelveVo.Plugin.Misc.CustomerInterests.Services;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Web.Controllers;

namespace MelveVo.Plugin.Misc.CustomerInterests.Controllers
{
    public class CustomerInterestController : BasePublicController
    {
        private readonly ICustomerInterestsService _customerInterestsService;
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;
        private readonly CustomerInterestsSettings _customerInterestsSettings;
        private readonly ZENDATRALogger _zendaTraLogger;
        /// <summary>
        /// Read from settings in the constructor; decides whether LogMessageAsync writes anything.
        /// </summary>
        private bool _showDebugInfo = false;


        public CustomerInterestController(ICustomerInterestsService customerInterestsService,
            IWorkContext workContext,
                                      IStoreContext storeContext, CustomerInterestsSettings customerInterestssettings)
        {
            this._customerInterestsService = customerInterestsService;
            this._customerInterestsSettings = customerInterestssettings;
            this._workContext = workContext;
            this._storeContext = storeContext;
            this._showDebugInfo = this._customerInterestsSettings.showDebugInfo;
            _zendaTraLogger = new ZENDATRALogger(_showDebugInfo);
        }

        private async Task LogMessageAsync(string message)
        {
            if (_showDebugInfo)
                await _zendaTraLogger.LogMessageAsync(message);
        }

        [HttpPost]
        public async Task<IActionResult> SaveCustomerTracking(int productId = 0, int customerViewedTypeId = 0)
        {
            // Returns success without storing anything, so callers see no error while tracking is
            // off.
            if (!_customerInterestsSettings.Enabled)
                return Ok();

            var customer = await _workContext.GetCurrentCustomerAsync();

            // Logs the posted product id, type id and the customer's IP address.
            if (_showDebugInfo)
                await LogMessageAsync($"obraná productId: {productId} prezenční streama ID: {customerViewedTypeId} prohlízející IP adresa: {customer.LastIpAddress}");

            // Type ids of 1 or less become 1, so 0 or -2 stores 1 and 3 stays 3. productId is
            // stored unchecked and is 0 when not posted.
            var customerViewedProductRec = new CustomerViewedProductRec
            {
                CreatedOnUtc = DateTime.UtcNow,
                StoreId = (await _storeContext.GetCurrentStoreAsync()).Id,
                CustomerViewedTypeId = customerViewedTypeId <= 1 ? 1 : customerViewedTypeId,
                CustomerId = customer.Id,
                LastIpAddress = customer.LastIpAddress,
                ProductId = productId
            };

            await _customerInterestsService.InsertCustomerViewedProductRecAsync(customerViewedProductRec);
            // Called with false after every insert, whereas the admin ClearAll passes true.
            await _customerInterestsService.ClearAllLogAsync(false);

            // The Id is read after the insert; the client can pass it to DeleteCustomerTracking.
            return Json(new { success = true, Id = customerViewedProductRec.Id });
        }

        [HttpPost]
        public async Task<IActionResult> DeleteCustomerTracking(int id)
        {
            // A non-positive id returns before the settings check or any lookup.
            if (id <= 0)
                return Ok("");

            if (!_customerInterestsSettings.Enabled)
                return Ok("");

            if (_showDebugInfo)
                await LogMessageAsync($"id záznamu: {id}");

            var customerViewedProductRec = await _customerInterestsService.GetCustomerViewedProductRecAsync(id);

            // Deletes only a record owned by the current customer. A missing record or another
            // customer's record gets the same empty response, so the caller cannot tell which case
            // occurred.
            if (customerViewedProductRec != null && customerViewedProductRec.CustomerId == (await _workContext.GetCurrentCustomerAsync()).Id)
                await _customerInterestsService.DeleteCustomerViewedProductRecAsync(customerViewedProductRec);

            return Ok("");
        }
    }

}
