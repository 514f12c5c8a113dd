/*
 * Checks the plug-in's install, uninstall and update steps by reading the shop's database,
 * settings and resources directly through the host's services. The class takes ShopFixture through
 * IClassFixture rather than the "shop" collection, so it gets a fixture instance and GUID-named
 * database of its own. Each test runs its whole body in one InScopeAsync scope and returns 0 only
 * because that helper expects a result. The uninstall test reinstalls before it ends, and the
 * update test first rolls settings, permission and version back, so the shop is installed again
 * whichever test runs next.
 */
using LinqToDB;
using LinqToDB.Async;
using LinqToDB.Data;
using MelveVo.Plugin.Misc.CustomerInterests;
using MelveVo.Plugin.Misc.CustomerInterests.Domain;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Plugins;
using Nop.Core.Domain.Security;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Plugins;

namespace CustomerInterests.Tests;

/// <summary>
/// Install, update and uninstall, on a shop of their own
/// </summary>
public class LifecycleTests : IClassFixture<ShopFixture>
{
    private readonly ShopFixture _shop;

    public LifecycleTests(ShopFixture shop)
    {
        _shop = shop;
    }

    /// <summary>
    /// Counts matching rows in information_schema.tables, which spans every schema, and treats any
    /// count above zero as present; the name is placed into the SQL text as given.
    /// </summary>
    private static async Task<bool> TableExistsAsync(IServiceProvider services, string name)
    {
        var connection = services.GetRequiredService<NopDataConnection>();
        return await connection.ExecuteAsync<int>($"SELECT COUNT(*) FROM information_schema.tables WHERE table_name = '{name}'") > 0;
    }

    /// <summary>
    /// Single throws unless exactly one loaded descriptor has this system name.
    /// </summary>
    private static PluginDescriptor Descriptor(IServiceProvider services) =>
        services.GetRequiredService<PluginService>().GetPluginDescriptors().Single(d => d.SystemName == "Misc.CustomerInterests");

    [Fact]
    public async Task Start_InstallsTablesTypeSettingsResourcesPermissionAndWidget()
    {
        // The test installs nothing itself: it expects the state the shop is in once the host has
        // started.
        await _shop.InScopeAsync(async services =>
        {
            Assert.True(await TableExistsAsync(services, "v_CustType"));
            Assert.True(await TableExistsAsync(services, "v_CustViewed"));
            // Assert.Single also fails if more than one viewed type was seeded, so Id 1
            // "ProductDetails" must be the only row.
            var type = Assert.Single(services.GetRequiredService<IRepository<CustomerViewedType>>().Table.ToList());
            Assert.Equal((1, "ProductDetails"), (type.Id, type.Name));

            var settings = await services.GetRequiredService<ISettingService>().LoadSettingAsync<CustomerInterestsSettings>();
            // Comparing one tuple checks all six defaults at once: version 204, 3 to 300 seconds,
            // 30 days of logs, 100000 records and tracking switched off.
            Assert.Equal((204, 3, 300, 30, 100000, false), (settings.Version, settings.MinimumSeconds, settings.MaximumSeconds, settings.KeepLogsDays, settings.MaximumRecords, settings.Enabled));
            Assert.True(services.GetRequiredService<IRepository<LocaleStringResource>>().Table.Any(r => r.ResourceName == "admin.customerinterests"));

            var permission = services.GetRequiredService<IRepository<PermissionRecord>>().Table.Single(p => p.SystemName == "AcceessCustomerActivityReport");
            // Besides existing, the permission must be mapped to at least one customer role.
            Assert.True(services.GetRequiredService<IRepository<PermissionRecordCustomerRoleMapping>>().Table.Any(m => m.PermissionRecordId == permission.Id));
            Assert.Contains("Misc.CustomerInterests", (await services.GetRequiredService<ISettingService>().LoadSettingAsync<WidgetSettings>()).ActiveWidgetSystemNames);
            return 0;
        });
    }

    [Fact]
    public async Task Uninstall_RemovesSettingsResourcesPermissionWidgetAndTables()
    {
        await _shop.InScopeAsync(async services =>
        {
            var pluginService = services.GetRequiredService<PluginService>();
            await pluginService.UninstallPluginAsync(Descriptor(services));

            Assert.False(await TableExistsAsync(services, "v_CustType"));
            Assert.False(await TableExistsAsync(services, "v_CustViewed"));
            // Setting names and resource names are matched by their lower-case prefixes.
            Assert.False(services.GetRequiredService<IRepository<Setting>>().Table.Any(s => s.Name.StartsWith("customerinterestssettings.")));
            Assert.False(services.GetRequiredService<IRepository<LocaleStringResource>>().Table.Any(r => r.ResourceName.StartsWith("admin.melvevo") || r.ResourceName.StartsWith("admin.customerinterests")));
            Assert.False(services.GetRequiredService<IRepository<PermissionRecord>>().Table.Any(p => p.SystemName == "AcceessCustomerActivityReport"));
            Assert.DoesNotContain("Misc.CustomerInterests", (await services.GetRequiredService<ISettingService>().LoadSettingAsync<WidgetSettings>()).ActiveWidgetSystemNames);

            // Reinstalling leaves the shop as the other tests in this class expect it.
            await pluginService.InstallPluginAsync(Descriptor(services));
            return 0;
        });
    }

    [Fact]
    public async Task Update_RaisesAnOlderVersionTo204AndInstallsThePermission()
    {
        await _shop.InScopeAsync(async services =>
        {
            var settingService = services.GetRequiredService<ISettingService>();
            // These three steps fake a shop still on 2.03: the version setting, a missing
            // permission and the installed-plugin row.
            await settingService.SetSettingAsync("CustomerInterestsSettings.Version", 203);
            await services.GetRequiredService<IRepository<PermissionRecord>>().Table.Where(p => p.SystemName == "AcceessCustomerActivityReport").DeleteAsync();
            // Set has no Where, so every InstalledPlugin row gets "2.03"; the Single below relies
            // on there being only one row.
            await services.GetRequiredService<IRepository<InstalledPlugin>>().Table.Set(p => p.Version, "2.03").UpdateAsync();

            // After the update, the setting must read 204, the permission must be back and the
            // installed version must read "2.04".
            await services.GetRequiredService<PluginService>().UpdatePluginAsync(Descriptor(services));

            Assert.Equal(204, (await settingService.LoadSettingAsync<CustomerInterestsSettings>()).Version);
            Assert.True(services.GetRequiredService<IRepository<PermissionRecord>>().Table.Any(p => p.SystemName == "AcceessCustomerActivityReport"));
            Assert.Equal("2.04", services.GetRequiredService<IRepository<InstalledPlugin>>().Table.Single().Version);
            return 0;
        });
    }
}
