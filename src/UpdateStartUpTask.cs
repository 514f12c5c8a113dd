/*
 * Startup task that brings an installed plugin up to settings version 205. When the stored version
 * is lower, the task raises it, saves the settings and runs the context's installation-script
 * update for that version. It then installs the plugin's permissions if the audit permission
 * record is missing. Because the version number is the marker, the upgrade block is skipped on
 * every later start once it reads 205 or more. Nothing runs if the plugin descriptor is missing or
 * not installed.
 */
using Nop.Services.Security;
using Nop.Core.Infrastructure;
using MelveVo.Plugin.Misc.CustomerInterests.Data;
using Nop.Services.Localization;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using MelveVo.Plugin.Misc.CustomerInterests.Logger;
using Nop.Core.Domain.Security;
using MelveVo.Plugin.Misc.CustomerInterests.Security;

namespace MelveVo.Plugin.Misc.CustomerInterests
{
    public class UpdateStartUpTask : IStartupTask
    {
        public void Execute()
        {
            var pluginDescriptor = EngineContext.Current.Resolve<IPluginFinder>()
                       .GetPluginDescriptorBySystemName(PluginLog.SystemName);

            if (pluginDescriptor == null)
                return;
            if (!pluginDescriptor.Installed)
                return;

            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var customerinterestsObjectContext = EngineContext.Current.Resolve<CustomerInterestsObjectContext>();
            var settings = EngineContext.Current.Resolve<CustomerInterestsSettings>();

            // 修補權限設定
            if (settings.Version < 205)
            {
                // The version is set before the script call, so UpdateInstallationScript receives
                // 205.
                settings.Version = 205;
                settingService.SaveSetting(settings);
                customerinterestsObjectContext.UpdateInstallationScript(settings.Version);

                //add permissions
                var permissionService = EngineContext.Current.Resolve<IPermissionService>();
                // Only this one record is checked; if it exists, InstallPermissions is not called,
                // so the provider's permissions are not installed a second time.
                if (permissionService.GetPermissionRecordBySystemName(CustomerInterestPermissionProvider.AuditCustomerActivity.SystemName) == null)
                    permissionService.InstallPermissions(new CustomerInterestPermissionProvider());
            }
        }

        public int Order
        {
            // Startup tasks run by ascending Order, so this value fixes where the upgrade runs
            // among them.
            get { return 1; }
        }
    }
}
