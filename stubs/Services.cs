// Stand-in for nopCommerce: the host services that the plug-in calls, doing their work over the stand-in's tables.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Text.Json;
using LinqToDB;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Vendors;
using Nop.Data;

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false);
        Task SetSettingAsync<T>(string key, T value, int storeId = 0, bool clearCache = true);
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
        Task<ISettings> LoadSettingAsync(Type type, int storeId = 0);
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
    }

    /// <summary>
    /// Settings stored per key (class name and property, in lower case)
    /// </summary>
    public class SettingService : ISettingService
    {
        private readonly IRepository<Setting> _settingRepository;

        public SettingService(IRepository<Setting> settingRepository)
        {
            _settingRepository = settingRepository;
        }

        private static string ToText(object value)
        {
            return value is IEnumerable<string> list ? string.Join(",", list) : TypeDescriptor.GetConverter(value?.GetType() ?? typeof(string)).ConvertToInvariantString(value);
        }

        private static object FromText(string text, Type type)
        {
            if (type == typeof(List<string>))
                return text.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }

        public virtual async Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false)
        {
            key = key.Trim().ToLowerInvariant();
            // loadSharedValueIfNotFound is ignored here, so a key missing for storeId gives
            // defaultValue; nopCommerce would then fall back to the shared value stored under
            // store 0.
            var setting = await _settingRepository.Table.FirstOrDefaultAsync(s => s.Name == key && s.StoreId == storeId);
            return setting == null ? defaultValue : (T)FromText(setting.Value, typeof(T));
        }

        public virtual async Task SetSettingAsync<T>(string key, T value, int storeId = 0, bool clearCache = true)
        {
            key = key.Trim().ToLowerInvariant();
            var text = ToText(value) ?? string.Empty;
            var setting = await _settingRepository.Table.FirstOrDefaultAsync(s => s.Name == key && s.StoreId == storeId);
            if (setting == null)
                await _settingRepository.InsertAsync(new Setting { Name = key, Value = text, StoreId = storeId });
            else
            {
                setting.Value = text;
                await _settingRepository.UpdateAsync(setting);
            }
        }

        public virtual async Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new()
        {
            return (T)await LoadSettingAsync(typeof(T), storeId);
        }

        public virtual async Task<ISettings> LoadSettingAsync(Type type, int storeId = 0)
        {
            var settings = (ISettings)Activator.CreateInstance(type);
            var prefix = type.Name.ToLowerInvariant() + ".";
            // Only rows of exactly this storeId are read, so a property stored only for store 0
            // keeps its default when another store is asked for; nopCommerce falls back to the
            // store 0 value for each property missing for that store.
            var stored = await _settingRepository.Table.Where(s => s.Name.StartsWith(prefix) && s.StoreId == storeId).ToListAsync();
            foreach (var property in type.GetProperties().Where(p => p.CanWrite))
            {
                var setting = stored.FirstOrDefault(s => s.Name == prefix + property.Name.ToLowerInvariant());
                if (setting != null)
                    property.SetValue(settings, FromText(setting.Value, property.PropertyType));
            }
            return settings;
        }

        public virtual async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite))
                await SetSettingAsync($"{typeof(T).Name}.{property.Name}", property.GetValue(settings), storeId);
        }

        public virtual async Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            var prefix = typeof(T).Name.ToLowerInvariant() + ".";
            await _settingRepository.Table.Where(s => s.Name.StartsWith(prefix)).DeleteAsync();
        }
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);
        Task DeleteLocaleResourcesAsync(IList<string> resourceNames, int? languageId = null);
        Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector)
            where TEntity : BaseEntity, ILocalizedEntity;
        Task SaveLocalizedPermissionNameAsync(PermissionRecord permissionRecord);
        Task DeleteLocalizedPermissionNameAsync(PermissionRecord permissionRecord);
    }

    /// <summary>
    /// Locale resources of the shop's one language; a missing key answers the key
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly IRepository<LocaleStringResource> _resourceRepository;

        public LocalizationService(IRepository<LocaleStringResource> resourceRepository)
        {
            _resourceRepository = resourceRepository;
        }

        public virtual async Task<string> GetResourceAsync(string resourceKey)
        {
            var key = (resourceKey ?? string.Empty).Trim().ToLowerInvariant();
            var resource = await _resourceRepository.Table.FirstOrDefaultAsync(r => r.ResourceName == key);
            return resource?.ResourceValue ?? resourceKey;
        }

        public virtual async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
        {
            foreach (var (name, value) in resources)
            {
                var key = name.Trim().ToLowerInvariant();
                var resource = await _resourceRepository.Table.FirstOrDefaultAsync(r => r.ResourceName == key);
                if (resource == null)
                    await _resourceRepository.InsertAsync(new LocaleStringResource { LanguageId = languageId ?? 1, ResourceName = key, ResourceValue = value });
                else
                {
                    resource.ResourceValue = value;
                    await _resourceRepository.UpdateAsync(resource);
                }
            }
        }

        public virtual async Task DeleteLocaleResourcesAsync(IList<string> resourceNames, int? languageId = null)
        {
            var keys = resourceNames.Select(n => n.Trim().ToLowerInvariant()).ToArray();
            // languageId is ignored, so the names are deleted for all languages even when a
            // language is given; nopCommerce limits the deletion to that language when languageId
            // has a value.
            await _resourceRepository.Table.Where(r => keys.Contains(r.ResourceName)).DeleteAsync();
        }

        public virtual Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Expression<Func<TEntity, TPropType>> keySelector)
            where TEntity : BaseEntity, ILocalizedEntity
        {
            // The entity's own property value is always returned; nopCommerce first looks for a
            // localized value in the working language and only falls back to this value when none
            // is stored.
            return Task.FromResult(keySelector.Compile()(entity));
        }

        public virtual async Task SaveLocalizedPermissionNameAsync(PermissionRecord permissionRecord)
        {
            await AddOrUpdateLocaleResourceAsync(new Dictionary<string, string> { [$"Permission.{permissionRecord.SystemName}"] = permissionRecord.Name });
        }

        public virtual async Task DeleteLocalizedPermissionNameAsync(PermissionRecord permissionRecord)
        {
            await DeleteLocaleResourcesAsync(new[] { $"Permission.{permissionRecord.SystemName}" });
        }
    }
}

namespace Nop.Services.Security
{
    public interface IPermissionProvider
    {
        IEnumerable<PermissionRecord> GetPermissions();
        HashSet<(string systemRoleName, PermissionRecord[] permissions)> GetDefaultPermissions();
    }

    public static class StandardPermissionProvider
    {
        public static readonly PermissionRecord AccessAdminPanel = new() { Name = "Access admin area", SystemName = "AccessAdminPanel", Category = "Standard" };
        public static readonly PermissionRecord ManageProducts = new() { Name = "Admin area. Manage Products", SystemName = "ManageProducts", Category = "Catalog" };
        public static readonly PermissionRecord ManageCustomers = new() { Name = "Admin area. Manage Customers", SystemName = "ManageCustomers", Category = "Customers" };
    }

    public interface IPermissionService
    {
        Task<IList<PermissionRecord>> GetAllPermissionRecordsAsync();
        Task InstallPermissionsAsync(IPermissionProvider permissionProvider);
        Task<bool> AuthorizeAsync(PermissionRecord permission);
    }

    /// <summary>
    /// Permission records, their role mappings, and the current customer's rights
    /// </summary>
    public class PermissionService : IPermissionService
    {
        private readonly IRepository<PermissionRecord> _permissionRecordRepository;
        private readonly IRepository<PermissionRecordCustomerRoleMapping> _mappingRepository;
        private readonly IRepository<CustomerRole> _customerRoleRepository;
        private readonly IRepository<CustomerCustomerRoleMapping> _customerRoleMappingRepository;
        private readonly Localization.ILocalizationService _localizationService;
        private readonly IWorkContext _workContext;

        public PermissionService(IRepository<PermissionRecord> permissionRecordRepository,
            IRepository<PermissionRecordCustomerRoleMapping> mappingRepository,
            IRepository<CustomerRole> customerRoleRepository,
            IRepository<CustomerCustomerRoleMapping> customerRoleMappingRepository,
            Localization.ILocalizationService localizationService,
            IWorkContext workContext)
        {
            _permissionRecordRepository = permissionRecordRepository;
            _mappingRepository = mappingRepository;
            _customerRoleRepository = customerRoleRepository;
            _customerRoleMappingRepository = customerRoleMappingRepository;
            _localizationService = localizationService;
            _workContext = workContext;
        }

        public virtual async Task<IList<PermissionRecord>> GetAllPermissionRecordsAsync()
        {
            return await _permissionRecordRepository.Table.OrderBy(p => p.Id).ToListAsync();
        }

        public virtual async Task InstallPermissionsAsync(IPermissionProvider permissionProvider)
        {
            var defaults = permissionProvider.GetDefaultPermissions();
            foreach (var permission in permissionProvider.GetPermissions())
            {
                if (await _permissionRecordRepository.Table.AnyAsync(p => p.SystemName == permission.SystemName))
                    continue;

                var record = new PermissionRecord { Name = permission.Name, SystemName = permission.SystemName, Category = permission.Category };
                await _permissionRecordRepository.InsertAsync(record);
                foreach (var (roleName, permissions) in defaults.Where(d => d.permissions.Any(p => p.SystemName == record.SystemName)))
                {
                    var role = await _customerRoleRepository.Table.FirstOrDefaultAsync(r => r.SystemName == roleName);
                    // A default role that does not exist is skipped, so the permission gets no
                    // mapping for it; nopCommerce creates the missing role and then maps the
                    // permission to it.
                    if (role != null)
                        await _mappingRepository.InsertAsync(new PermissionRecordCustomerRoleMapping { PermissionRecordId = record.Id, CustomerRoleId = role.Id });
                }
                await _localizationService.SaveLocalizedPermissionNameAsync(record);
            }
        }

        public virtual async Task<bool> AuthorizeAsync(PermissionRecord permission)
        {
            if (permission == null)
                return false;

            var customer = await _workContext.GetCurrentCustomerAsync();
            var query = from m in _mappingRepository.Table
                        join p in _permissionRecordRepository.Table on m.PermissionRecordId equals p.Id
                        join r in _customerRoleRepository.Table on m.CustomerRoleId equals r.Id
                        join crm in _customerRoleMappingRepository.Table on r.Id equals crm.CustomerRoleId
                        where p.SystemName == permission.SystemName && r.Active && crm.CustomerId == customer.Id
                        select m;
            return await query.AnyAsync();
        }
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<Customer> GetCustomerByIdAsync(int customerId);
        Task<Customer> GetCustomerByEmailAsync(string email);
        Task<Customer> GetCustomerByGuidAsync(Guid customerGuid);
        Task<Customer> InsertGuestCustomerAsync();
        Task UpdateCustomerAsync(Customer customer);
        Task<IList<CustomerRole>> GetCustomerRolesAsync(Customer customer);
        Task<bool> IsRegisteredAsync(Customer customer);
    }

    /// <summary>
    /// Customers and their roles
    /// </summary>
    public class CustomerService : ICustomerService
    {
        private readonly IRepository<Customer> _customerRepository;
        private readonly IRepository<CustomerRole> _customerRoleRepository;
        private readonly IRepository<CustomerCustomerRoleMapping> _mappingRepository;

        public CustomerService(IRepository<Customer> customerRepository, IRepository<CustomerRole> customerRoleRepository,
            IRepository<CustomerCustomerRoleMapping> mappingRepository)
        {
            _customerRepository = customerRepository;
            _customerRoleRepository = customerRoleRepository;
            _mappingRepository = mappingRepository;
        }

        public virtual Task<Customer> GetCustomerByIdAsync(int customerId) => _customerRepository.GetByIdAsync(customerId);

        public virtual async Task<Customer> GetCustomerByEmailAsync(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return null;

            return await _customerRepository.Table.OrderBy(c => c.Id).FirstOrDefaultAsync(c => c.Email == email);
        }

        public virtual async Task<Customer> GetCustomerByGuidAsync(Guid customerGuid)
        {
            return await _customerRepository.Table.FirstOrDefaultAsync(c => c.CustomerGuid == customerGuid);
        }

        public virtual async Task<Customer> InsertGuestCustomerAsync()
        {
            var customer = new Customer { CustomerGuid = Guid.NewGuid(), Active = true, CreatedOnUtc = DateTime.UtcNow, LastActivityDateUtc = DateTime.UtcNow };
            await _customerRepository.InsertAsync(customer);
            var guests = await _customerRoleRepository.Table.FirstOrDefaultAsync(r => r.SystemName == NopCustomerDefaults.GuestsRoleName);
            // Without a guests role, the new customer is saved with no role at all; nopCommerce
            // throws when that role cannot be loaded.
            if (guests != null)
                await _mappingRepository.InsertAsync(new CustomerCustomerRoleMapping { CustomerId = customer.Id, CustomerRoleId = guests.Id });
            return customer;
        }

        public virtual Task UpdateCustomerAsync(Customer customer) => _customerRepository.UpdateAsync(customer);

        public virtual async Task<IList<CustomerRole>> GetCustomerRolesAsync(Customer customer)
        {
            return await (from r in _customerRoleRepository.Table
                          join m in _mappingRepository.Table on r.Id equals m.CustomerRoleId
                          where m.CustomerId == customer.Id && r.Active
                          orderby r.Id
                          select r).ToListAsync();
        }

        public virtual async Task<bool> IsRegisteredAsync(Customer customer)
        {
            return (await GetCustomerRolesAsync(customer)).Any(r => r.SystemName == NopCustomerDefaults.RegisteredRoleName);
        }
    }
}

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
        Task<Product> GetProductBySkuAsync(string sku);
    }

    public class ProductService : IProductService
    {
        private readonly IRepository<Product> _productRepository;

        public ProductService(IRepository<Product> productRepository)
        {
            _productRepository = productRepository;
        }

        public virtual Task<Product> GetProductByIdAsync(int productId) => _productRepository.GetByIdAsync(productId);

        public virtual async Task<Product> GetProductBySkuAsync(string sku)
        {
            if (string.IsNullOrEmpty(sku))
                return null;

            sku = sku.Trim();
            return await _productRepository.Table.OrderBy(p => p.Id).FirstOrDefaultAsync(p => !p.Deleted && p.Sku == sku);
        }
    }
}

namespace Nop.Services.Catalog
{
    public interface IManufacturerService
    {
        Task<IList<ProductManufacturer>> GetProductManufacturersByProductIdAsync(int productId);
        Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId);
    }

    public class ManufacturerService : IManufacturerService
    {
        private readonly IRepository<ProductManufacturer> _productManufacturerRepository;
        private readonly IRepository<Manufacturer> _manufacturerRepository;

        public ManufacturerService(IRepository<ProductManufacturer> productManufacturerRepository, IRepository<Manufacturer> manufacturerRepository)
        {
            _productManufacturerRepository = productManufacturerRepository;
            _manufacturerRepository = manufacturerRepository;
        }

        public virtual async Task<IList<ProductManufacturer>> GetProductManufacturersByProductIdAsync(int productId)
        {
            return await _productManufacturerRepository.Table.Where(pm => pm.ProductId == productId).OrderBy(pm => pm.Id).ToListAsync();
        }

        public virtual Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId) => _manufacturerRepository.GetByIdAsync(manufacturerId);
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        Task<IList<Store>> GetAllStoresAsync();
        Task<Store> GetStoreByIdAsync(int storeId);
    }

    public class StoreService : IStoreService
    {
        private readonly IRepository<Store> _storeRepository;

        public StoreService(IRepository<Store> storeRepository)
        {
            _storeRepository = storeRepository;
        }

        /// <summary>
        /// Stores come back ordered by Id alone; nopCommerce orders them by DisplayOrder first and
        /// then by Id.
        /// </summary>
        public virtual async Task<IList<Store>> GetAllStoresAsync() => await _storeRepository.Table.OrderBy(s => s.Id).ToListAsync();

        public virtual Task<Store> GetStoreByIdAsync(int storeId) => _storeRepository.GetByIdAsync(storeId);
    }
}

namespace Nop.Services.Vendors
{
    public interface IVendorService
    {
        Task<Vendor> GetVendorByIdAsync(int vendorId);
    }

    public class VendorService : IVendorService
    {
        private readonly IRepository<Vendor> _vendorRepository;

        public VendorService(IRepository<Vendor> vendorRepository)
        {
            _vendorRepository = vendorRepository;
        }

        public virtual Task<Vendor> GetVendorByIdAsync(int vendorId) => _vendorRepository.GetByIdAsync(vendorId);
    }
}

namespace Nop.Services.Helpers
{
    public interface IDateTimeHelper
    {
        Task<TimeZoneInfo> GetCurrentTimeZoneAsync();
        DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone);
        Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind);
    }

    /// <summary>
    /// Date and time conversions; the shop's time zone is UTC
    /// </summary>
    public class DateTimeHelper : IDateTimeHelper
    {
        /// <summary>
        /// The time zone is fixed at UTC; nopCommerce uses the customer's chosen time zone where
        /// customers may set one, and otherwise the store's default time zone.
        /// </summary>
        public virtual Task<TimeZoneInfo> GetCurrentTimeZoneAsync() => Task.FromResult(TimeZoneInfo.Utc);

        public virtual DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone)
        {
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), sourceTimeZone);
        }

        public virtual async Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind)
        {
            return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(dt, sourceDateTimeKind), await GetCurrentTimeZoneAsync());
        }
    }
}

namespace Nop.Services.Directory
{
    public interface IGeoLookupService
    {
        string LookupCountryName(string ipAddress);
    }

    /// <summary>
    /// No geo-IP database can be had here: no country is found
    /// </summary>
    public class GeoLookupService : IGeoLookupService
    {
        public virtual string LookupCountryName(string ipAddress) => null;
    }
}

namespace Nop.Services.Messages
{
    /// <summary>
    /// Only two kinds exist here; nopCommerce's NotifyType and notification service also have a
    /// warning kind.
    /// </summary>
    public enum NotifyType
    {
        Success,
        Error
    }

    public class NotifyData
    {
        public NotifyType Type { get; set; }
        public string Message { get; set; }
        public bool Encode { get; set; }
    }

    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
    }

    /// <summary>
    /// Notifications kept in TempData until the next page shows them
    /// </summary>
    public class NotificationService : INotificationService
    {
        public const string TempDataKey = "nop.notifications";

        private readonly Microsoft.AspNetCore.Http.IHttpContextAccessor _httpContextAccessor;
        private readonly ITempDataDictionaryFactory _tempDataDictionaryFactory;

        public NotificationService(Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor, ITempDataDictionaryFactory tempDataDictionaryFactory)
        {
            _httpContextAccessor = httpContextAccessor;
            _tempDataDictionaryFactory = tempDataDictionaryFactory;
        }

        private void Notify(NotifyType type, string message, bool encode)
        {
            var tempData = _tempDataDictionaryFactory.GetTempData(_httpContextAccessor.HttpContext);
            var list = tempData.TryGetValue(TempDataKey, out var json) ? JsonSerializer.Deserialize<List<NotifyData>>((string)json) : new List<NotifyData>();
            list.Add(new NotifyData { Type = type, Message = message, Encode = encode });
            tempData[TempDataKey] = JsonSerializer.Serialize(list);
        }

        public virtual void SuccessNotification(string message, bool encode = true) => Notify(NotifyType.Success, message, encode);

        public virtual void ErrorNotification(string message, bool encode = true) => Notify(NotifyType.Error, message, encode);
    }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }

    public interface IEventPublisher
    {
        Task PublishAsync<TEvent>(TEvent @event);
    }

    /// <summary>
    /// Hands an event to every consumer registered for it
    /// </summary>
    public class EventPublisher : IEventPublisher
    {
        private readonly IServiceProvider _serviceProvider;

        public EventPublisher(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public virtual async Task PublishAsync<TEvent>(TEvent @event)
        {
            foreach (var consumer in _serviceProvider.GetServices<IConsumer<TEvent>>())
                await consumer.HandleEventAsync(@event);
        }
    }
}

namespace Nop.Services.Common
{
    public interface IMiscPlugin : Nop.Services.Plugins.IPlugin
    {
    }

    public interface IGenericAttributeService
    {
        Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default);
    }

    /// <summary>
    /// Values kept for an entity by key
    /// </summary>
    public class GenericAttributeService : IGenericAttributeService
    {
        private readonly IRepository<GenericAttribute> _genericAttributeRepository;

        public GenericAttributeService(IRepository<GenericAttribute> genericAttributeRepository)
        {
            _genericAttributeRepository = genericAttributeRepository;
        }

        public virtual async Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default)
        {
            var keyGroup = entity.GetType().Name;
            var attribute = await _genericAttributeRepository.Table.FirstOrDefaultAsync(a =>
                a.EntityId == entity.Id && a.KeyGroup == keyGroup && a.Key == key && a.StoreId == storeId);
            // A stored empty value is converted as it is; nopCommerce returns defaultValue when
            // the stored value is empty.
            return attribute == null ? defaultValue : (TPropType)TypeDescriptor.GetConverter(typeof(TPropType)).ConvertFromInvariantString(attribute.Value);
        }
    }
}
