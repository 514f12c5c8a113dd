/*
 * Adds a plugin status message to the admin system warnings whenever nopCommerce raises the
 * system-warning event. It builds a TestDataPlugin itself and checks IsExpired first, then
 * IsRegisted. When either check applies, it adds a localized warning prefixed with the plugin's
 * system name.
 */
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Web.Areas.Admin.Models.Common;
using MelveVo.Plugin.Misc.CustomerInterests.Logger;

namespace MelveVo.Plugin.Misc.CustomerInterests
{
    public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
    {
        // Fields
        private readonly ILocalizationService _localizationService;
        // Methods
        public SystemWarningCreatedEventConsumer(ILocalizationService localizationService)
        {
            this._localizationService = localizationService;
        }

        public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
        {
            var warningMessage = "";
            // The instance is created directly here, not taken from the container where NopStartup
            // registers it.
            TestDataPlugin testDataPlugin = new TestDataPlugin();
            // Expiry is checked before registration, so at most one warning is added per event.
            if (testDataPlugin.IsExpired)
            {
                warningMessage = await _localizationService.GetResourceAsync("Admin.Plugins.CustimerInterest.Warning.IsExpired");
            }
            else
            {
                if (!testDataPlugin.IsRegisted)
                {
                    warningMessage = await _localizationService.GetResourceAsync("Admin.Plugins.CustimerInterest.Warning.NotRegisted");
                }
            }
            // When neither condition holds, no warning is added.
            if (string.IsNullOrEmpty(warningMessage))
            {
                return;
            }
            eventMessage.SystemWarnings.Add(new SystemWarningModel
            {
                Level = SystemWarningLevel.CopyrightRemovalKey,
                Text = PluginLog.SystemName + ": " + warningMessage,
                DontEncode = true
            });
        }
    }
}
