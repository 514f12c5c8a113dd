// Stand-in for nopCommerce: the web application's part (base controllers, admin models and factories) and its start-up.
using AutoMapper;
using FluentMigrator.Runner;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Services.Events;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Web.Controllers
{
    public abstract class BasePublicController : BaseController
    {
    }
}

namespace Nop.Web.Areas.Admin.Controllers
{
    [Area("Admin")]
    [AuthorizeAdmin]
    public abstract class BaseAdminController : BaseController
    {
    }
}

namespace Nop.Web.Areas.Admin.Factories
{
    public interface IBaseAdminModelFactory
    {
        Task PrepareStoresAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null);
        Task PrepareVendorsAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null);
    }

    /// <summary>
    /// Fills the stores and vendors lists, with an "All" item first
    /// </summary>
    public class BaseAdminModelFactory : IBaseAdminModelFactory
    {
        private readonly IRepository<Store> _storeRepository;
        private readonly IRepository<Vendor> _vendorRepository;
        private readonly Nop.Services.Localization.ILocalizationService _localizationService;

        public BaseAdminModelFactory(IRepository<Store> storeRepository, IRepository<Vendor> vendorRepository,
            Nop.Services.Localization.ILocalizationService localizationService)
        {
            _storeRepository = storeRepository;
            _vendorRepository = vendorRepository;
            _localizationService = localizationService;
        }

        private async Task PrepareAsync(IList<SelectListItem> items, IEnumerable<(int Id, string Name)> values, bool withSpecialDefaultItem, string defaultItemText)
        {
            if (withSpecialDefaultItem)
                items.Insert(0, new SelectListItem { Text = defaultItemText ?? await _localizationService.GetResourceAsync("Admin.Common.All"), Value = "0" });
            foreach (var (id, name) in values)
                items.Add(new SelectListItem { Text = name, Value = id.ToString() });
        }

        public virtual Task PrepareStoresAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null)
        {
            return PrepareAsync(items, _storeRepository.Table.OrderBy(s => s.Id).ToList().Select(s => (s.Id, s.Name)), withSpecialDefaultItem, defaultItemText);
        }

        public virtual Task PrepareVendorsAsync(IList<SelectListItem> items, bool withSpecialDefaultItem = true, string defaultItemText = null)
        {
            return PrepareAsync(items, _vendorRepository.Table.OrderBy(v => v.Name).ToList().Select(v => (v.Id, v.Name)), withSpecialDefaultItem, defaultItemText);
        }
    }
}

namespace Nop.Web.Areas.Admin.Models.Catalog
{
    public record ProductModel : BaseNopEntityModel
    {
        public string Name { get; set; }
    }
}

namespace Nop.Web.Areas.Admin.Models.Customers
{
    public record CustomerModel : BaseNopEntityModel
    {
        public string Email { get; set; }
    }
}

namespace Nop.Web.Areas.Admin.Models.Common
{
    public enum SystemWarningLevel
    {
        Pass,
        Recommendation,
        CopyrightRemovalKey,
        Warning,
        Fail
    }

    public record SystemWarningModel : BaseNopModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }

    public class SystemWarningCreatedEvent
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = new List<SystemWarningModel>();
    }
}

namespace Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions
{
    public static class MappingExtensions
    {
        public static TModel ToSettingsModel<TModel>(this ISettings settings) where TModel : BaseNopModel, ISettingsModel
        {
            return AutoMapperConfiguration.Mapper.Map<TModel>(settings);
        }

        public static TSettings ToSettings<TSettings, TModel>(this TModel model, TSettings settings)
            where TSettings : class, ISettings, new() where TModel : BaseNopModel, ISettingsModel
        {
            return AutoMapperConfiguration.Mapper.Map(model, settings);
        }
    }
}

namespace Nop.Web.Framework.Infrastructure.Extensions
{
    public static class ApplicationExtensions
    {
        /// <summary>
        /// Registers the host's services and what it finds by type in the plug-ins
        /// </summary>
        public static void ConfigureApplicationServices(this IServiceCollection services, IConfiguration configuration)
        {
            var connectionString = configuration.GetConnectionString("Nop");
            services.AddHttpContextAccessor();
            services.AddControllersWithViews()
                .AddRazorRuntimeCompilation(options => options.FileProviders.Add(new PhysicalFileProvider(AppContext.BaseDirectory)))
                .AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null)
                .ConfigureApplicationPartManager(manager =>
                {
                    foreach (var assembly in TypeFinder.Assemblies.Where(a => manager.ApplicationParts.All(p => p.Name != a.GetName().Name)))
                        manager.ApplicationParts.Add(new AssemblyPart(assembly));
                });

            services.AddScoped(_ => new NopDataConnection(connectionString));
            services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));
            services.AddFluentMigratorCore().ConfigureRunner(runner => runner.AddPostgres()
                .WithGlobalConnectionString(connectionString).ScanIn(typeof(MigrationManager).Assembly).For.Migrations());
            services.AddSingleton<MigrationManager>();

            services.AddScoped<INopFileProvider, NopFileProvider>();
            services.AddScoped<IWebHelper, WebHelper>();
            services.AddScoped<IWorkContext, WebWorkContext>();
            services.AddScoped<IStoreContext, WebStoreContext>();
            services.AddScoped<Nop.Services.Configuration.ISettingService, Nop.Services.Configuration.SettingService>();
            services.AddScoped<Nop.Services.Localization.ILocalizationService, Nop.Services.Localization.LocalizationService>();
            services.AddScoped<Nop.Services.Security.IPermissionService, Nop.Services.Security.PermissionService>();
            services.AddScoped<Nop.Services.Customers.ICustomerService, Nop.Services.Customers.CustomerService>();
            services.AddScoped<Nop.Services.Catalog.IProductService, Nop.Services.Catalog.ProductService>();
            services.AddScoped<Nop.Services.Catalog.IManufacturerService, Nop.Services.Catalog.ManufacturerService>();
            services.AddScoped<Nop.Services.Stores.IStoreService, Nop.Services.Stores.StoreService>();
            services.AddScoped<Nop.Services.Vendors.IVendorService, Nop.Services.Vendors.VendorService>();
            services.AddScoped<Nop.Services.Helpers.IDateTimeHelper, Nop.Services.Helpers.DateTimeHelper>();
            services.AddScoped<Nop.Services.Directory.IGeoLookupService, Nop.Services.Directory.GeoLookupService>();
            services.AddScoped<Nop.Services.Messages.INotificationService, Nop.Services.Messages.NotificationService>();
            services.AddScoped<Nop.Services.Common.IGenericAttributeService, Nop.Services.Common.GenericAttributeService>();
            services.AddScoped<IEventPublisher, EventPublisher>();
            services.AddScoped<Nop.Services.Plugins.PluginService>();
            services.AddScoped<Nop.Services.Cms.WidgetPluginManager>();
            services.AddScoped<Nop.Web.Areas.Admin.Factories.IBaseAdminModelFactory, Nop.Web.Areas.Admin.Factories.BaseAdminModelFactory>();
            services.AddScoped<Nop.Web.Framework.Factories.IAclSupportedModelFactory, Nop.Web.Framework.Factories.AclSupportedModelFactory>();

            // Each settings type is loaded here for store id 0 only, unlike nopCommerce, which
            // loads it for the current store's id once the database is installed.
            foreach (var type in TypeFinder.FindClassesOfType(typeof(ISettings)))
                services.AddScoped(type, provider => provider.GetRequiredService<Nop.Services.Configuration.ISettingService>().LoadSettingAsync(type).Result);

            foreach (var type in TypeFinder.FindClassesOfType(typeof(IConsumer<>)))
                foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
                    services.AddScoped(consumer, type);

            foreach (var startup in NopStartups)
                startup.ConfigureServices(services, configuration);

            var profiles = TypeFinder.FindClassesOfType(typeof(IOrderedMapperProfile))
                .Select(t => (Profile)Activator.CreateInstance(t)).OrderBy(p => ((IOrderedMapperProfile)p).Order);
            AutoMapperConfiguration.Mapper = new MapperConfiguration(config =>
            {
                foreach (var profile in profiles)
                    config.AddProfile(profile);
            }).CreateMapper();
        }

        private static IEnumerable<INopStartup> NopStartups => TypeFinder.FindClassesOfType(typeof(INopStartup))
            .Select(t => (INopStartup)Activator.CreateInstance(t)).OrderBy(s => s.Order);

        /// <summary>
        /// Creates the host's tables, runs the start-ups and maps nopCommerce's routes
        /// </summary>
        public static void ConfigureRequestPipeline(this WebApplication application)
        {
            EngineContext.Current.ServiceProvider = application.Services;
            NopDataConnection.EnsureDatabaseExists(application.Configuration.GetConnectionString("Nop"));
            application.Services.GetRequiredService<MigrationManager>().ApplyUpMigrations(typeof(MigrationManager).Assembly);

            foreach (var startup in NopStartups)
                startup.Configure(application);

            application.UseRouting();
            application.MapControllerRoute("areaRoute", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
            application.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
        }
    }
}

namespace Nop.Web.Models.Catalog
{
    public record ProductDetailsModel : BaseNopEntityModel
    {
        public string Name { get; set; }
    }
}
