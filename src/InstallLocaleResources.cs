/*
 * Keeps the plug-in's English admin and warning texts in the host's locale resources. One static
 * table of resource names and values feeds all three operations. The static InstallAsync writes
 * every pair and UnInstallAsync deletes every name. An instance built with an overwrite flag runs
 * UpdateAsync, which writes either all pairs or only the ones the localization service does not
 * yet know. Each method resolves ILocalizationService from EngineContext.Current at call time, so
 * the engine must be started before any of them runs.
 */
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.CustomerInterests
{
    /// <summary>
    /// Installs and removes the plug-in's English locale resources
    /// </summary>
    public class InstallLocaleResources
    {
        #region Fields

        /// <summary>
        /// Maps each resource name to its English text and is shared by every instance.
        /// UnInstallAsync removes exactly these keys, so a key renamed here leaves a resource
        /// stored under the old name behind.
        /// </summary>
        private static readonly Dictionary<string, string> _resources = new()
        {
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.Enabled"] = "Enabled",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.MinimumSeconds"] = "Minimum seconds on a page",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.MaximumSeconds"] = "Maximum seconds on a page",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.KeepLogsDays"] = "Keep records (days)",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.MaximumRecords"] = "Maximum records",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.SaveOnlyRegisteredUsers"] = "Save only registered customers",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.showDebugInfo"] = "Write a debug log",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.SerialNumber"] = "Serial number",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.StoreUrl"] = "Store URL",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.StartDateTimeUtc"] = "Start date",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.EndDateTimeUtc"] = "End date",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.CustomerEmail"] = "Customer e-mail",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.SearchProductSKU"] = "Product SKU",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.SearchType"] = "Interest type",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.SearchCustomerAttribute"] = "Customer group",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.CreatedOn"] = "Date",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.CustomerViewedType.Fields.Name"] = "Interest type",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.Bestsellers.Fields.Name"] = "Product",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.Bestsellers.Fields.ProductName"] = "Product",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.Bestsellers.Fields.NameEvent"] = "Interest type",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.Bestsellers.Fields.TotalQuantity"] = "Views",
            ["Admin.MelveVo.Plugin.Misc.CustomerInterests.Dashboard"] = "Customer interests",
            ["admin.customerinterests"] = "Customer interests",
            ["admin.customerinterests.users"] = "Dashboard",
            ["admin.customerinterests.records"] = "Records",
            ["admin.customerinterests.productsViewed"] = "Products viewed",
            ["All.UnregistedFunctionality"] = "The Customer interests plug-in is not registered.",
            ["All.LicenceExpired"] = "The licence of the Customer interests plug-in has expired.",
            ["Admin.Plugins.CustimerInterest.Warning.NotRegisted"] = "the plug-in is not registered.",
            ["Admin.Plugins.CustimerInterest.Warning.IsExpired"] = "the plug-in's licence has expired.",
            ["jalmenix.store.unserhired"] = "The licence of the Customer interests plug-in has expired.",
            ["jalmenix.store.notregisted"] = "The Customer interests plug-in is not registered for this store."
        };

        /// <summary>
        /// When true, UpdateAsync writes every resource again, replacing values that were changed
        /// in the admin area; when false, it only fills in the missing ones.
        /// </summary>
        private readonly bool _overwrite;

        #endregion

        #region Ctor

        /// <summary>
        /// Create an installer of the plug-in's resources
        /// </summary>
        /// <param name="name">Name of the plug-in's resource set</param>
        /// <param name="overwrite">Whether resources that are already there are written again</param>
        public InstallLocaleResources(string name, bool overwrite)
        {
            _overwrite = overwrite;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Installs every resource of the plug-in
        /// </summary>
        public static async Task InstallAsync()
        {
            // Passes the whole table in one call, so stored values under these names are replaced
            // by the English texts here.
            await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(_resources);
        }

        /// <summary>
        /// Removes every resource of the plug-in
        /// </summary>
        /// <param name="name">Name of the plug-in's resource set</param>
        public static async Task UnInstallAsync(string name)
        {
            // Deletes by name only, whatever the stored values are; ToList copies the keys into
            // the list form the service takes.
            await EngineContext.Current.Resolve<ILocalizationService>().DeleteLocaleResourcesAsync(_resources.Keys.ToList());
        }

        /// <summary>
        /// Adds the resources that are missing, or all of them when overwriting
        /// </summary>
        public async Task UpdateAsync()
        {
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            var resources = new Dictionary<string, string>();
            foreach (var resource in _resources)
            {
                // GetResourceAsync answers with the key itself when no resource by that name
                // exists, so equality marks a missing entry. A resource whose stored value happens
                // to equal its own name also counts as missing. Example: with overwrite false and
                // only admin.customerinterests deleted, just that one pair is collected.
                if (_overwrite || await localizationService.GetResourceAsync(resource.Key) == resource.Key)
                    resources.Add(resource.Key, resource.Value);
            }

            // Runs even when nothing was collected, passing an empty dictionary.
            await localizationService.AddOrUpdateLocaleResourceAsync(resources);
        }

        #endregion
    }
}
