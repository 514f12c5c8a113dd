using Microsoft.AspNetCore.Mvc;
using Nop.Services.Configuration;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework.Security;
using MelveVo.Plugin.Misc.CustomerInterests.Models;
using MelveVo.Plugin.Misc.CustomerInterests.Logger;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.CustomerInterests.Controllers
{
    [Area("Admin")]
    [AuthorizeAdmin]
    public class CustomerInterestsSettingsController : BasePluginController
    {
        private readonly ISettingService _settingService;
        private readonly IPermissionService _permissionService;
        private readonly ILocalizationService _localizationService;
        private readonly TestDataPlugin _testDataPlugin;
        private bool _showDebugInfo;

        private readonly ZENDATRALogger logger;
        public CustomerInterestsSettingsController(
            ISettingService settingService,
            IPermissionService permissionService,
            ILocalizationService localizationService,
            TestDataPlugin testDataPlugin)
        {
            _settingService = settingService;
            _permissionService = permissionService;
            _localizationService = localizationService;
            _testDataPlugin = testDataPlugin;

            var settings = _settingService.LoadSetting<CustomerInterestsSettings>();
            _showDebugInfo = settings.showDebugInfo;
            logger = new ZENDATRALogger(_showDebugInfo);

        }

        protected string GetViewName(string viewname)
        {
            return "~/Plugins/"
                + "Misc.MelveVo.CustomerInterests"
                + "/Views/"
                + viewname
                + ".cshtml";
        }
        private void displayError()
        {
            if (_testDataPlugin.IsExpired)
            {
                ErrorNotification(_localizationService.GetResource("jalmenix.store.unserhired"), true);
                return;
            } else if (!_testDataPlugin.IsRegisted)
            {
                ErrorNotification(_localizationService.GetResource("jalmenix.store.notregisted"), true) ;
            
            }
        }
        public IActionResult Configure()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();


            var installLocale = new InstallLocaleResources("CustomerInterests", false);
            installLocale.Update();



            var settings = _settingService.LoadSetting<CustomerInterestsSettings>();
            var model = settings.ToSettingsModel<CustomerInterestsSettingsModel>();
            model.IsRegisted = _testDataPlugin.IsRegisted;
            model.StoreUrl = _testDataPlugin.StoreUrl;
            displayError();
            return View(GetViewName("CustomerInterestsSettings"), model);
        }

        [HttpPost]
        public IActionResult Configure(CustomerInterestsSettingsModel model)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();

            if (!ModelState.IsValid)
                return Configure();

            var settings = _settingService.LoadSetting<CustomerInterestsSettings>();
            settings = model.ToSettings(settings);

            //check setting value.
            if (settings.MaximumRecords <= 0)
                settings.MaximumRecords = 100000;

            if (settings.MinimumSeconds <= 0)
                settings.MinimumSeconds = 3;

            if (settings.MaximumSeconds <= settings.MinimumSeconds)
                settings.MaximumSeconds=300;


            _settingService.SaveSetting(settings);
            _testDataPlugin.RefreshRegister();

            return Configure();
        }
        public IActionResult ClearLogFile(CustomerInterestsSettingsModel model)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();
            logger.ClearLogFile();
            return RedirectToAction("Configure", "CustomerInterestsSettings", new { id = ("plugin.Misc.CustomerInterests") });

        }
        public IActionResult GetLogFile()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageCustomers))
                return AccessDeniedView();
            string filename = logger.GetLogFilePath();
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
