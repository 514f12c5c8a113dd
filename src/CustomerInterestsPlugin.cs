/*
 * Connects the customer-interest feature to nopCommerce as a plugin. It supplies the configuration
 * URL, the widget zones and the view component for each zone, the admin menu entries, and the
 * install, uninstall and update steps. The widget zones depend on the stored Enabled setting,
 * which is injected at construction. The install and update steps share Version 204 as a marker:
 * install writes it, and update only acts when the stored value is lower. Services are resolved
 * from EngineContext inside each lifecycle method, not taken from the constructor.
 */
using MelveVo.Plugin.Misc.CustomerInterest.Components;
using MelveVo.Plugin.Misc.CustomerInterest.Components.Admin;
using MelveVo.Plugin.Misc.CustomerInterests.Extensions;
using MelveVo.Plugin.Misc.CustomerInterests.Logger;
using MelveVo.Plugin.Misc.CustomerInterests.Security;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Security;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Menu;
using Microsoft.AspNetCore.Routing;
namespace MelveVo.Plugin.Misc.CustomerInterests
{
    public class CustomerInterestsPlugin : BasePlugin, IMiscPlugin, IPlugin, IAdminMenuPlugin, IWidgetPlugin
    {
        // Fields
        private readonly IWebHelper _webHelper;
        private readonly CustomerInterestsSettings _customerInterestsSettings;
        // Methods
        public CustomerInterestsPlugin(IWebHelper webHelper, CustomerInterestsSettings customerInterestsSettings)
        {
            this._webHelper = webHelper;
            this._customerInterestsSettings = customerInterestsSettings;
        }

        public override string GetConfigurationPageUrl()
        {
            // GetStoreLocation gives the store's base URL, and the admin configure route is
            // appended to it.
            return (this._webHelper.GetStoreLocation(null)) + "Admin/CustomerInterestsSettings/Configure";
        }

        public Task<IList<string>> GetWidgetZonesAsync()
        {
            {
                // The two admin zones are always registered, so admin product and customer pages
                // show the plugin's block even while it is disabled.
                List<string> widgetZones = new List<string>
                {
                    AdminWidgetZones.ProductDetailsBlock,
                    AdminWidgetZones.CustomerDetailsBlock
                };
                // The public zones are only added when the plugin is enabled.
                if (_customerInterestsSettings.Enabled)
                {
                    widgetZones.Add(PublicWidgetZones.BodyStartHtmlTagAfter);
                    widgetZones.Add(PublicWidgetZones.ProductDetailsBottom);
                }
                return Task.FromResult<IList<string>>(widgetZones);
            }
        }

        public Type GetWidgetViewComponent(string widgetZone)
        {
            // An empty zone name falls back to the public component.
            if (string.IsNullOrWhiteSpace(widgetZone))
            {
                return typeof(CustomerInterestViewComponent);
            }
            else
            {
                // The zone names are matched case-insensitively. The two admin zones get the admin
                // component, and every other zone, including both public ones, gets the public
                // component.
                if (widgetZone.Equals(AdminWidgetZones.ProductDetailsBlock, StringComparison.InvariantCultureIgnoreCase) || widgetZone.Equals(AdminWidgetZones.CustomerDetailsBlock, StringComparison.InvariantCultureIgnoreCase))
                {
                    return typeof(CustomerInterestAdminViewComponent);
                }
                return typeof(CustomerInterestViewComponent);
            }
        }

        public bool HideInWidgetList
        {
            get
            {
                // Returning true keeps the plugin out of the admin widget list.
                return true;
            }
        }

        /// <summary>
        /// Manage site map
        /// </summary>
        /// <param name="rootNode">Root node</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task ManageSiteMapAsync(SiteMapNode rootNode)
        {
            // Users without customer-management permission get no menu entries at all.
            if (!await EngineContext.Current.Resolve<IPermissionService>().AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
                return;
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            // The shared company node is looked up by system name and created only when absent, so
            // other plugins that use the same name add their entries under one parent.
            var companyNode = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == "MelveVo");
            if (companyNode is null)
            {
                companyNode = new SiteMapNode()
                {
                    Title = "MelveVo",
                    ControllerName = "",
                    ActionName = "",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = "MelveVo",
                    IconClass = "far fa-dot-circle"
                };
                rootNode.ChildNodes.Add(companyNode);
            }
            var pluginNode = new SiteMapNode
            {
                Title = await localizationService.GetResourceAsync("admin.customerinterests"),
                ControllerName = "",
                ActionName = "",
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "CustomerInterest",
                IconClass = "far fa-dot-circle"
            };
            companyNode.ChildNodes.Add(pluginNode);
            // The company node's children are re-sorted by title after each addition, so the order
            // does not depend on which plugin added its node first.
            companyNode.ChildNodes = companyNode.ChildNodes.OrderBy(p => p.Title).ToList();
            // The three entries below open the same list page. The records and products entries
            // add a fragment that targets a grid on that page.
            var menuItemPlugin = new SiteMapNode
            {
                Title = await localizationService.GetResourceAsync("admin.customerinterests.users"),
                ControllerName = "",
                ActionName = "",
                Url = "Admin/CustomerInterestsAdmin/List",
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "CustomerInterests.List",
                IconClass = "far fa-circle"
            };
            pluginNode.ChildNodes.Add(menuItemPlugin);
            var menuItemPluginConfig = new SiteMapNode
            {
                Title = await localizationService.GetResourceAsync("admin.customerinterests.records"),
                ControllerName = "",
                ActionName = "",
                Url = "Admin/CustomerInterestsAdmin/List#records-grid",
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "CustomerInterests.ListRecord",
                IconClass = "far fa-circle"
            };
            pluginNode.ChildNodes.Add(menuItemPluginConfig);
            var menuItemProductsViewed = new SiteMapNode
            {
                Title = await localizationService.GetResourceAsync("admin.customerinterests.productsViewed"),
                ControllerName = "",
                ActionName = "",
                Url = "Admin/CustomerInterestsAdmin/List#products-grid",
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "CustomerInterests.Products",
                IconClass = "far fa-circle"
            };
            pluginNode.ChildNodes.Add(menuItemProductsViewed);
        }

        public override async Task InstallAsync()
        {
            // Locale resources and permissions are installed before the settings, so both exist by
            // the time the plugin becomes active.
            await InstallLocaleResources.InstallAsync();
            var permissionService = EngineContext.Current.Resolve<IPermissionService>();
            await permissionService.InstallPermissionsAsync(new CustomerInterestPermissionProvider());
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            // Defaults start with the plugin disabled, so only the admin widget zones are active
            // until it is switched on. Version 204 is the marker that UpdateAsync checks.
            CustomerInterestsSettings customerInterestsSettings = new CustomerInterestsSettings
            {
                Enabled = false,
                SerialNumber = "",
                showDebugInfo = false,
                MinimumSeconds = 3,
                MaximumSeconds = 300,
                KeepLogsDays = 30,
                MaximumRecords = 100000,
                SaveOnlyRegisteredUsers = false,
                Version = 204
            };
            await settingService.SaveSettingAsync(customerInterestsSettings);
            //Widget
            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // The plugin is added to the active widgets only if it is not already there, which
            // avoids a duplicate name in the list.
            if (!widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
                await settingService.SaveSettingAsync(widgetSettings);
            }
            // Seeds the single view type ProductDetails, which is inserted on each install.
            var customerViewedTypeRepository = EngineContext.Current.Resolve<IRepository<Domain.CustomerViewedType>>();
            if (customerViewedTypeRepository != null)
            {
                Domain.CustomerViewedType entity = new Domain.CustomerViewedType
                {
                    Name = "ProductDetails"
                };
                await customerViewedTypeRepository.InsertAsync(entity, true);
            }
            // The base install runs last, after all plugin data is in place.
            await base.InstallAsync();
        }

        /// <summary>
        /// Uninstall the plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task UninstallAsync()
        {
            await InstallLocaleResources.UnInstallAsync("Plugins.MelveVo.CustomerInterests");
            var permissionService = EngineContext.Current.Resolve<IPermissionService>();
            await permissionService.UninstallPermissionsAsync(new CustomerInterestPermissionProvider());
            //settings
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            // Deleting the settings removes every stored CustomerInterestsSettings value,
            // including Version.
            await settingService.DeleteSettingAsync<CustomerInterestsSettings>();
            // Widget
            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // The plugin is removed from the active widgets so that the widget settings keep no
            // reference to an uninstalled plugin.
            if (widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
                await settingService.SaveSettingAsync(widgetSettings);
            }
            await base.UninstallAsync();
        }

        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var customerInterestsSettings = EngineContext.Current.Resolve<CustomerInterestsSettings>();
            // Only stored settings older than 204 are upgraded. The version is saved first, so
            // later calls skip this block.
            if (customerInterestsSettings.Version < 204)
            {
                // Nastavi Version na 204
                customerInterestsSettings.Version = 204;
                await settingService.SaveSettingAsync(customerInterestsSettings);
                var permissionService = EngineContext.Current.Resolve<IPermissionService>();
                var permissionRecords = await permissionService.GetAllPermissionRecordsAsync();
                //check whether some permissions are not installed yet (try to find at least one new permission)
                if (!permissionRecords.Any(p => p.SystemName == CustomerInterestPermissionProvider.AuditCustomerActivity.SystemName))
                {
                    await permissionService.InstallPermissionsAsync(new CustomerInterestPermissionProvider());
                }

            }
        }
    }
}
