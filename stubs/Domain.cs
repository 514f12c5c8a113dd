// Stand-in for nopCommerce: the host's entities and settings that the plug-in reads, with only the columns it calls.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Customers
{
    /// <summary>
    /// nopCommerce's Customer also has columns such as Username, IsSystemAccount and the billing
    /// and shipping address ids; this stub keeps only the ones listed here.
    /// </summary>
    public class Customer : BaseEntity
    {
        public Guid CustomerGuid { get; set; }
        public string Email { get; set; }
        public int VendorId { get; set; }
        public bool Active { get; set; }
        public bool Deleted { get; set; }
        public string LastIpAddress { get; set; }
        public int RegisteredInStoreId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime LastActivityDateUtc { get; set; }
    }

    public class CustomerRole : BaseEntity
    {
        public string Name { get; set; }
        public bool Active { get; set; }
        public string SystemName { get; set; }
    }

    public class CustomerCustomerRoleMapping : BaseEntity
    {
        public int CustomerId { get; set; }
        public int CustomerRoleId { get; set; }
    }

    public static class NopCustomerDefaults
    {
        public static string AdministratorsRoleName => "Administrators";
        public static string RegisteredRoleName => "Registered";
        public static string GuestsRoleName => "Guests";
        public static string VendorsRoleName => "Vendors";
        public static string FirstNameAttribute => "FirstName";
        public static string LastNameAttribute => "LastName";
        public static string CompanyAttribute => "Company";
        public static string PhoneAttribute => "Phone";
        public static string ZipPostalCodeAttribute => "ZipPostalCode";
    }
}

namespace Nop.Core.Domain.Catalog
{
    public class Product : BaseEntity, Nop.Core.Domain.Localization.ILocalizedEntity
    {
        public string Name { get; set; }
        public string Sku { get; set; }
        public int VendorId { get; set; }
        public bool Deleted { get; set; }
    }

    public class Manufacturer : BaseEntity
    {
        public string Name { get; set; }
    }

    public class ProductManufacturer : BaseEntity
    {
        public int ProductId { get; set; }
        public int ManufacturerId { get; set; }
    }

    /// <summary>
    /// The real CatalogSettings holds many catalog options; this stub has only
    /// IgnoreStoreLimitations.
    /// </summary>
    public class CatalogSettings : ISettings
    {
        public bool IgnoreStoreLimitations { get; set; }
    }
}

namespace Nop.Core.Domain.Localization
{
    public interface ILocalizedEntity
    {
    }

    public class LocaleStringResource : BaseEntity
    {
        public int LanguageId { get; set; }
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }
}

namespace Nop.Core.Domain.Configuration
{
    public class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Common
{
    public class GenericAttribute : BaseEntity
    {
        public int EntityId { get; set; }
        public string KeyGroup { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}

namespace Nop.Core.Domain.Vendors
{
    public class Vendor : BaseEntity
    {
        public string Name { get; set; }
    }
}

namespace Nop.Core.Domain.Security
{
    public class PermissionRecord : BaseEntity
    {
        public string Name { get; set; }
        public string SystemName { get; set; }
        public string Category { get; set; }
    }

    public class PermissionRecordCustomerRoleMapping : BaseEntity
    {
        public int PermissionRecordId { get; set; }
        public int CustomerRoleId { get; set; }
    }
}

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : ISettings
    {
        public List<string> ActiveWidgetSystemNames { get; set; } = new();
    }
}

namespace Nop.Core.Domain.Plugins
{
    /// <summary>
    /// An installed plug-in and its version
    /// </summary>
    public class InstalledPlugin : BaseEntity
    {
        public string SystemName { get; set; }
        public string Version { get; set; }
    }
}
