/*
 * Renders the plug-in's public timer view into a widget zone, passing the product's Id and the
 * configured minimum and maximum seconds, or renders empty content when the plug-in's settings
 * have it disabled.
 */
using MelveVo.Plugin.Misc.CustomerInterests;
using MelveVo.Plugin.Misc.CustomerInterests.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Components;
using Nop.Web.Models.Catalog;

namespace MelveVo.Plugin.Misc.CustomerInterest.Components
{
    /// <summary>
    /// Component that records the customer's interest in the page
    /// </summary>
    [ViewComponent(Name = "CustomerInterest")]
    public class CustomerInterestViewComponent : NopViewComponent
    {
        #region Fields

        private readonly CustomerInterestsSettings _customerInterestsSettings;

        #endregion

        #region Ctor

        public CustomerInterestViewComponent(CustomerInterestsSettings customerInterestsSettings)
        {
            _customerInterestsSettings = customerInterestsSettings;
        }

        #endregion

        #region Methods

        /// <returns>The view component result.</returns>
        public IViewComponentResult Invoke(string widgetZone, object additionalData = null)
        {
            if (!_customerInterestsSettings.Enabled)
                return Content("");

            // ProductId falls back to 0 when the zone's additional data is not a
            // ProductDetailsModel, as on any page other than product details. The seconds are
            // copied from the settings unchanged.
            var model = new CustomerSetTimerModel
            {
                ProductId = (additionalData as ProductDetailsModel)?.Id ?? 0,
                MinimumSeconds = _customerInterestsSettings.MinimumSeconds,
                MaximumSeconds = _customerInterestsSettings.MaximumSeconds
            };

            return View("~/Plugins/Misc.CustomerInterests/Views/PublicInfo.cshtml", model);
        }

        #endregion
    }
}
