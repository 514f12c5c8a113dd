/*
 * Renders the customer interests admin block inside the admin product and customer detail pages.
 * It first checks permission to manage customers. The widget zone then decides which admin model
 * is expected as additional data, and that model's Id becomes the product or customer filter of a
 * search model. The factory fills the model, and the plugin's admin view shows it. Any failed
 * check returns empty content, so the host page shows nothing.
 */
using MelveVo.Plugin.Misc.CustomerInterests.Domain;
using MelveVo.Plugin.Misc.CustomerInterests.Factories.Admin;
using MelveVo.Plugin.Misc.CustomerInterests.Logger;
using MelveVo.Plugin.Misc.CustomerInterests.Models.Admin;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Security;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;
using System;

namespace MelveVo.Plugin.Misc.CustomerInterest.Components.Admin
{
    /// <summary>
    /// Component for Customer interests
    /// </summary>
    [ViewComponent(Name = "CustomerInterestAdmin")]
    public class CustomerInterestAdminViewComponent : NopViewComponent
    {
        #region Fields

        private readonly ICustomerInterestFactory _customerInterestFactory;
        private readonly IPermissionService _permissionService;

        #endregion
        public CustomerInterestAdminViewComponent(ICustomerInterestFactory customerInterestFactory,
            IPermissionService permissionService)
        {
            _customerInterestFactory = customerInterestFactory;
            _permissionService = permissionService;
        }

        /// <summary>
        /// Builds the plugin's admin view path, e.g. "CustomerInterestsAdmin" becomes
        /// ~/Plugins/Misc.CustomerInterests/Areas/Admin/Views/CustomerInterestsAdmin.cshtml.
        /// </summary>
        private string getViewName(string inputViewName) {
            return "~/Plugins/Misc.CustomerInterests/Areas/Admin/Views/" + inputViewName + ".cshtml";
        }

        /// <returns>The view component result.</returns>
        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData = null)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
                return Content("");

            // Both ids stay 0 unless the zone matches, so in any other zone the search model is
            // prepared with neither filter set.
            int productId = 0;
            int customerId = 0;
            if(widgetZone.Equals(AdminWidgetZones.ProductDetailsBlock)) {
                if(!(additionalData is Nop.Web.Areas.Admin.Models.Catalog.ProductModel))
                    return Content("");

                productId = ((Nop.Web.Areas.Admin.Models.Catalog.ProductModel)additionalData).Id;
                // An Id of 0 gives no product to filter on, so nothing is rendered.
                if(productId == 0)
                    return Content("");          
                
            }else
            if (widgetZone.Equals(AdminWidgetZones.CustomerDetailsBlock))
            {
                if (!(additionalData is Nop.Web.Areas.Admin.Models.Customers.CustomerModel))
                    return Content("");

                customerId = ((Nop.Web.Areas.Admin.Models.Customers.CustomerModel)additionalData).Id;
                // The same rule applies to customers: Id 0 renders nothing.
                if (customerId == 0)
                    return Content("");

            }

            // For a product model with Id 15, this passes ProductId 15 and CustomerId 0 to the
            // factory.
            DashboardContentSearchModel model = await _customerInterestFactory.PrepareDashboardContentSearchModelAsync(new DashboardContentSearchModel { CustomerId = customerId, ProductId = productId });
            return View(getViewName("CustomerInterestsAdmin"), model);
        }
    }
}
