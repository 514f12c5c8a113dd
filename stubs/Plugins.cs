// Stand-in for nopCommerce: plug-in descriptors, the plug-in lifecycle (install, update, uninstall) and widget plug-ins.
using System.Reflection;
using System.Text.Json;
using LinqToDB;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Plugins;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.Migrations;

namespace Nop.Services.Plugins
{
    /// <summary>
    /// A plug-in's plugin.json
    /// </summary>
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string FriendlyName { get; set; }
        public string Version { get; set; }
        public string FileName { get; set; }
        public Type PluginType { get; set; }
    }

    public interface IPlugin
    {
        string GetConfigurationPageUrl();
        PluginDescriptor PluginDescriptor { get; set; }
        Task InstallAsync();
        Task UninstallAsync();
        Task UpdateAsync(string currentVersion, string targetVersion);
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual string GetConfigurationPageUrl() => null;
        public virtual PluginDescriptor PluginDescriptor { get; set; }
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
        public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
    }

    /// <summary>
    /// Finds the plug-ins in the Plugins folder, and installs, updates and uninstalls them as nopCommerce does
    /// </summary>
    public class PluginService
    {
        private static readonly Lazy<IList<PluginDescriptor>> _descriptors = new(() =>
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "Plugins");
            var list = new List<PluginDescriptor>();
            foreach (var file in System.IO.Directory.Exists(folder) ? System.IO.Directory.GetFiles(folder, "plugin.json", SearchOption.AllDirectories) : Array.Empty<string>())
            {
                var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(file));
                var assembly = Assembly.Load(new AssemblyName(Path.GetFileNameWithoutExtension(descriptor.FileName)));
                descriptor.PluginType = assembly.GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract);
                list.Add(descriptor);
            }
            return list;
        });

        private readonly IServiceProvider _serviceProvider;
        private readonly IRepository<InstalledPlugin> _installedPluginRepository;
        private readonly MigrationManager _migrationManager;

        public PluginService(IServiceProvider serviceProvider, IRepository<InstalledPlugin> installedPluginRepository, MigrationManager migrationManager)
        {
            _serviceProvider = serviceProvider;
            _installedPluginRepository = installedPluginRepository;
            _migrationManager = migrationManager;
        }

        public virtual IList<PluginDescriptor> GetPluginDescriptors() => _descriptors.Value;

        public virtual IPlugin GetPluginInstance(PluginDescriptor descriptor)
        {
            var plugin = (IPlugin)ActivatorUtilities.CreateInstance(_serviceProvider, descriptor.PluginType);
            plugin.PluginDescriptor = descriptor;
            return plugin;
        }

        public virtual async Task<InstalledPlugin> GetInstalledAsync(PluginDescriptor descriptor)
        {
            return await _installedPluginRepository.Table.FirstOrDefaultAsync(p => p.SystemName == descriptor.SystemName);
        }

        /// <summary>
        /// Gets the installed plug-ins of a kind
        /// </summary>
        public virtual async Task<IList<TPlugin>> GetInstalledPluginsAsync<TPlugin>() where TPlugin : class, IPlugin
        {
            var installed = await _installedPluginRepository.Table.Select(p => p.SystemName).ToListAsync();
            // Installed plug-ins are filtered here only by kind; nopCommerce's plug-in service can
            // also narrow the list by the current customer's roles and by the stores a plug-in is
            // limited to.
            return GetPluginDescriptors()
                .Where(d => installed.Contains(d.SystemName) && typeof(TPlugin).IsAssignableFrom(d.PluginType))
                .Select(d => (TPlugin)GetPluginInstance(d)).ToList();
        }

        /// <summary>
        /// Runs the installation migrations up, then the plug-in's InstallAsync
        /// </summary>
        public virtual async Task InstallPluginAsync(PluginDescriptor descriptor)
        {
            // The migrations, InstallAsync and the installed-plug-in row all happen at once in
            // this call, whereas nopCommerce's admin only marks a plug-in for installation and
            // carries it out when the application restarts.
            _migrationManager.ApplyUpMigrations(descriptor.PluginType.Assembly);
            await GetPluginInstance(descriptor).InstallAsync();
            await _installedPluginRepository.InsertAsync(new InstalledPlugin { SystemName = descriptor.SystemName, Version = descriptor.Version });
        }

        /// <summary>
        /// Runs the plug-in's UpdateAsync when plugin.json's version is newer than the installed one
        /// </summary>
        public virtual async Task UpdatePluginAsync(PluginDescriptor descriptor)
        {
            var installed = await GetInstalledAsync(descriptor);
            if (installed == null || Version.Parse(installed.Version) >= Version.Parse(descriptor.Version))
                return;

            await GetPluginInstance(descriptor).UpdateAsync(installed.Version, descriptor.Version);
            installed.Version = descriptor.Version;
            await _installedPluginRepository.UpdateAsync(installed);
        }

        /// <summary>
        /// Runs the plug-in's UninstallAsync, then its installation migrations down
        /// </summary>
        public virtual async Task UninstallPluginAsync(PluginDescriptor descriptor)
        {
            await GetPluginInstance(descriptor).UninstallAsync();
            _migrationManager.ApplyDownMigrations(descriptor.PluginType.Assembly);
            await _installedPluginRepository.Table.Where(p => p.SystemName == descriptor.SystemName).DeleteAsync();
        }
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin : Nop.Services.Plugins.IPlugin
    {
        bool HideInWidgetList { get; }
        Task<IList<string>> GetWidgetZonesAsync();
        Type GetWidgetViewComponent(string widgetZone);
    }

    /// <summary>
    /// The widget plug-ins that are installed, active and list a zone
    /// </summary>
    public class WidgetPluginManager
    {
        private readonly Nop.Services.Plugins.PluginService _pluginService;
        private readonly WidgetSettings _widgetSettings;

        public WidgetPluginManager(Nop.Services.Plugins.PluginService pluginService, WidgetSettings widgetSettings)
        {
            _pluginService = pluginService;
            _widgetSettings = widgetSettings;
        }

        public virtual async Task<IList<IWidgetPlugin>> LoadActivePluginsAsync(string widgetZone)
        {
            var result = new List<IWidgetPlugin>();
            foreach (var plugin in await _pluginService.GetInstalledPluginsAsync<IWidgetPlugin>())
                if (_widgetSettings.ActiveWidgetSystemNames.Contains(plugin.PluginDescriptor.SystemName)
                    && (await plugin.GetWidgetZonesAsync()).Contains(widgetZone, StringComparer.InvariantCultureIgnoreCase))
                    result.Add(plugin);
            return result;
        }
    }
}
