/*
 * On the product and customer edit pages of the admin area, this consumer adds a script that
 * appends two links to the tab strip. One link opens the viewed-products dashboard filtered by the
 * record being edited, and the other opens the plugin's configuration page. The method stops early
 * and adds nothing if any check fails: the helper and tab strip name must be present, the name
 * must match one of the two pages, the plugin must be found and installed, and the view model must
 * give a nonzero id. The plugin finder and localization service are resolved from the engine
 * container on each call.
 */
using System.Text;
using Microsoft.AspNetCore.Html;
using Nop.Core.Infrastructure;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Areas.Admin.Models.Customers;
using Nop.Web.Framework.Events;
using MelveVo.Plugin.Misc.CustomerInterests.Logger;
using System;

namespace MelveVo.Plugin.Misc.CustomerInterests
{
    public class AdminTabStripCreatedEventConsumer : IConsumer<AdminTabStripCreated>
    {
        public void HandleEvent(AdminTabStripCreated eventMessage)
        {
            if (eventMessage?.Helper == null)
                return;

            if (string.IsNullOrWhiteSpace(eventMessage.TabStripName))
                return;

            // string.Equals with no comparison argument is ordinal and case-sensitive, so only
            // these two exact names get past this check.
            if (!eventMessage.TabStripName.Equals("product-edit") && !eventMessage.TabStripName.Equals("customer-edit"))
                return;

            string tabname = eventMessage.TabStripName;

            var pluginDescriptor = EngineContext.Current.Resolve<IPluginFinder>()
                        .GetPluginDescriptorBySystemName(PluginLog.SystemName);

            if (pluginDescriptor == null)
                return;
            if (!pluginDescriptor.Installed)
                return;

            string Param = "";
            // recordId stays 0 when the model cast fails, and also for a model whose Id is 0, and
            // the check below then skips rendering.
            var recordId = 0;

            if (tabname.Equals("product-edit"))
            {
                //Product
                var model = eventMessage.Helper.ViewData.Model as ProductModel;
                if (model != null)
                {
                    Param = "ProductId";

                    recordId = model.Id;
                }
            }

            if (tabname.Equals("customer-edit"))
            {
                //Customer
                var model = eventMessage.Helper.ViewData.Model as CustomerModel;
                if (model != null)
                {
                    Param = "CustomerId";

                    recordId = model.Id;
                }
            }

            if (recordId == 0)
            {
                return;
            }


            //caption
            var caption = EngineContext.Current.Resolve<ILocalizationService>()
                .GetResource("Admin.MelveVo.Plugin.Misc.CustomerInterests.Dashboard");

            // The product form is the default; for a customer the URL is replaced and the filter
            // name changes. For example, customer 42 gives
            // ...ProductsViewedByCustomer?searchCustomerId=42.
            var dashboardUrl = string.Format("/Admin/CustomerInterestsPlugin/ProductsViewedByCustomer?SearchProductId={0}", recordId);
            if (Param == "CustomerId")
            {
                dashboardUrl = string.Format("/Admin/CustomerInterestsPlugin/ProductsViewedByCustomer?searchCustomerId={0}", recordId);
            }
            var linkClass = "customerinterests-link";

            // The attribute values use double quotes because the whole anchor is later placed
            // inside single-quoted JavaScript string literals.
            string dashboardLink = string.Format("<a class = \"{0}\" href = \"{1}\" target = \"_blank\" >{2}</a>", linkClass, dashboardUrl, caption);
            string configLink = string.Format("<a class = \"{0}\" href = \"/Admin/CustomerInterestsSettings/Configure\" target = \"_blank\" >Plugin-Config</a>", linkClass);

            var sb = new StringBuilder();
            // The document-ready wrapper delays the appends until the element whose id equals the
            // tab strip name exists in the page.
            sb.AppendLine("<script>$(document).ready(function() {");
            sb.AppendLine("$('#" + tabname + "').append('<br>" + dashboardLink + "');");
            sb.AppendLine("$('#" + tabname + "').append('&nbsp;&nbsp;" + configLink + "');");
            // Both links share linkClass, so this one call makes both bold.
            sb.AppendLine("$('#" + tabname + "').find('." + linkClass + "').css('font-weight', 'bold');");
            sb.AppendLine("});</script>");
            // Blocks in BlocksToRender are written out with the tab strip, which is how the script
            // reaches the page.
            eventMessage.BlocksToRender.Add(new HtmlString(sb.ToString()));
        }
    }
}
