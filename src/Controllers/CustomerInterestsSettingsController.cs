/*
 * Serves the plugin's admin configuration page, plus actions that clear or download its log file,
 * and every action first checks the ManageCustomers permission. The constructor loads the plugin
 * settings once to set the logger's debug flag, so that flag stays fixed for the controller
 * instance. The GET Configure refreshes locale resources, maps stored settings to the view model,
 * adds the registration fields from TestDataPlugin and raises any registration error. The POST
 * Configure validates, clamps and saves the settings, refreshes registration, and then reuses the
 * GET action to render the page.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Configuration;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using MelveVo.Plugin.Misc.CustomerInterests.Models.Admin;
using MelveVo.Plugin.Misc.CustomerInterests.Logger;
using Nop.Services.Localization;
using Nop.Services.Messages;

namespace MelveVo.Plugin.Misc.CustomerInterests.Controllers
{
    [Area("Admin")]
    [AuthorizeAdmin]
    public class CustomerInterestsSettingsController : BasePluginController
    {
        private readonly ISettingService _settingService;
        private readonly IPermissionService _permissionService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly TestDataPlugin _testDataPlugin;
        private bool _showDebugInfo;

        private readonly ZENDATRALogger logger;
        public CustomerInterestsSettingsController(
            ISettingService settingService,
            IPermissionService permissionService,
            ILocalizationService localizationService,
            INotificationService notificationService,
            TestDataPlugin testDataPlugin)
        {
            _settingService = settingService;
            _permissionService = permissionService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _testDataPlugin = testDataPlugin;

            // Constructors cannot await, so the load blocks on Result, and the debug flag reflects
            // the settings as they were when the controller was created.
            var settings = _settingService.LoadSettingAsync<CustomerInterestsSettings>().Result;
            _showDebugInfo = settings.showDebugInfo;
            logger = new ZENDATRALogger(_showDebugInfo);

        }

        protected string GetViewName(string viewname)
        {
            // For example, "CustomerInterestsSettings" yields
            // "~/Plugins/Misc.CustomerInterests/Views/CustomerInterestsSettings.cshtml".
            return "~/Plugins/"
                + "Misc.CustomerInterests"
                + "/Views/"
                + viewname
                + ".cshtml";
        }
        /// <summary>
        /// Adds at most one error notification: the expired message wins, and the not-registered
        /// message appears only when the plugin is not expired.
        /// </summary>
        private async Task displayError()
        {
            if (_testDataPlugin.IsExpired)
            {
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("jalmenix.store.unserhired"), true);
                return;
            } else if (!_testDataPlugin.IsRegisted)
            {
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("jalmenix.store.notregisted"), true) ;
            
            }
        }
        public async Task<IActionResult> Configure()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();


            // Locale resources are updated on every load of the page, before the settings are
            // read.
            var installLocale = new InstallLocaleResources("CustomerInterests", false);
            await installLocale.UpdateAsync();



            var settings = await _settingService.LoadSettingAsync<CustomerInterestsSettings>();
            var model = settings.ToSettingsModel<ConfigureModel>();
            model.IsRegisted = _testDataPlugin.IsRegisted;
            model.StoreUrl = _testDataPlugin.StoreUrl;
            await displayError();
            return View(GetViewName("CustomerInterestsSettings"), model);
        }

        [HttpPost]
        public async Task<IActionResult> Configure(ConfigureModel model)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();

            // An invalid post re-renders the page from the stored settings, so the posted values
            // are not shown back to the user.
            if (!ModelState.IsValid)
                return await Configure();

            var settings = await _settingService.LoadSettingAsync<CustomerInterestsSettings>();
            settings = model.ToSettings(settings);

            //check setting value.
            if (settings.MaximumRecords <= 0)
                settings.MaximumRecords = 100000;

            // Like MaximumRecords above, where a non-positive value becomes 100000, a non-positive
            // MinimumSeconds falls back to 3.
            if (settings.MinimumSeconds <= 0)
                settings.MinimumSeconds = 3;

            // This runs after the MinimumSeconds default, so it compares against the corrected
            // minimum. For example, a minimum of 400 with a maximum of 200 gives Max(300, 401) =
            // 401, and a minimum of 3 with a maximum of 0 gives 300.
            if (settings.MaximumSeconds <= settings.MinimumSeconds)
                settings.MaximumSeconds = Math.Max(300, settings.MinimumSeconds + 1);


            await _settingService.SaveSettingAsync(settings);
            // This runs after the save and before Configure reads IsRegisted and StoreUrl for the
            // page it renders.
            await _testDataPlugin.RefreshRegisterAsync();

            // The page is rendered directly from the GET action rather than by redirecting to it.
            return await Configure();
        }
        public async Task<IActionResult> ClearLogFile(ConfigureModel model)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();
            logger.ClearLogFile();
            // After clearing, the user is sent back to the configure page, with the plugin's
            // system name as the route id.
            return RedirectToAction("Configure", "CustomerInterestsSettings", new { id = ("plugin.Misc.CustomerInterests") });

        }
        public async Task<IActionResult> GetLogFile()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();
            string filename = logger.GetLogFilePath();
            // If the log file is missing, the user is sent back to the configure page with no
            // message. Otherwise the whole file is read into memory and returned as a download
            // under its own file name.
            if (System.IO.File.Exists(filename) == true)
            {
                var bytes = System.IO.File.ReadAllBytes(filename);
                return File(bytes, "application/octet-stream", System.IO.Path.GetFileName(filename));
            }
            else
            {
                return RedirectToAction("Configure", "CustomerInterestsSettings", new { id = ("plugin.Misc.CustomerInterests") });

            }


        }
    }
}
