/*
 * Removes from the database every permission record that the given provider declares, together
 * with its localized names, for use when the plugin is uninstalled.
 */
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;
using Nop.Services.Security;
using System;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Vendors;
using Nop.Core.Domain.Security;

namespace MelveVo.Plugin.Misc.CustomerInterests.Extensions
{
    public static class PermissionServiceExtensions
    {
        public static async Task UninstallPermissionsAsync(this IPermissionService permissionService, IPermissionProvider permissionProvider)
        {
            foreach (var permission in permissionProvider.GetPermissions())
            {
                // The repository is resolved from the service container again on each pass of the
                // loop.
                var permissionRepository = EngineContext.Current.Resolve<Nop.Data.IRepository<Nop.Core.Domain.Security.PermissionRecord>>();

                // Only the lowest-Id record with a matching system name is removed for each
                // permission; a permission with no stored record is skipped.
                var permissionRecord = permissionRepository.Table.Where(p => p.SystemName == permission.SystemName).OrderBy(p => p.Id).FirstOrDefault();
                if (permissionRecord == null)
                    continue;
                await permissionRepository.DeleteAsync(permissionRecord);
                // Localized names are deleted after the record itself, using the record that was
                // fetched.
                await EngineContext.Current.Resolve<ILocalizationService>().DeleteLocalizedPermissionNameAsync(permissionRecord);
            }
        }

    }
}
