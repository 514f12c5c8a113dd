/*
 * Declares a single permission for auditing customer activity and exposes it to nopCommerce's
 * permission system through IPermissionProvider. GetPermissions and GetDefaultPermissions both
 * return the same static record, so its system name is defined in one place.
 */
using System.Collections.Generic;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Security;
using Nop.Services.Security;

namespace MelveVo.Plugin.Misc.CustomerInterests.Security
{
    public class CustomerInterestPermissionProvider : IPermissionProvider
    {
        /// <summary>
        /// Customer Interest permission
        /// </summary>
        public static readonly  PermissionRecord AuditCustomerActivity = new()
        {
            Name = "Can audit customers activity",
            SystemName = "AcceessCustomerActivityReport",
            Category = "Report"
        };

        /// <summary>
        /// Get permissions
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerable<PermissionRecord> GetPermissions()
        {
            // The static record is returned each time, so code can compare against or check
            // CustomerInterestPermissionProvider.AuditCustomerActivity directly.
            return new[] 
            { 
                AuditCustomerActivity
            };
        }

        /// <summary>
        /// Get default permissions
        /// </summary>
        /// <returns></returns>
        public virtual HashSet<(string systemRoleName, PermissionRecord[] permissions)> GetDefaultPermissions()
        {
            // Each tuple pairs a role system name with the permissions it gets by default. Only
            // the administrators role is listed, so other roles receive this permission only if it
            // is granted separately.
            return new HashSet<(string, PermissionRecord[])>
            {
                (
                    NopCustomerDefaults.AdministratorsRoleName,
                    new[] 
                    {
                        AuditCustomerActivity
                    }
                )
            };
        }
    }
}
