// The host's part: a small demo shop, seeded once into an empty database.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Vendors;
using Nop.Data;
using Nop.Services.Security;

namespace CustomerInterests.Example;

public static class DemoShop
{
    /// <summary>
    /// The admin and shopper addresses are public constants; the vendor customer below uses a
    /// literal address.
    /// </summary>
    public const string AdminEmail = "admin@example.com";
    public const string CustomerEmail = "jane@example.com";

    /// <summary>
    /// The repository's InsertAsync writes the new identity into entity.Id. The returned object
    /// therefore already carries the Id that later rows refer to, such as the mug's VendorId or the
    /// role mappings.
    /// </summary>
    private static async Task<T> AddAsync<T>(IServiceProvider services, T entity) where T : Nop.Core.BaseEntity
    {
        await services.GetRequiredService<IRepository<T>>().InsertAsync(entity);
        return entity;
    }

    public static async Task SeedAsync(IServiceProvider services, string storeUrl)
    {
        // Any store row counts as already seeded, and the whole method is then skipped. A database
        // that has stores but no customers is left as it is.
        if (services.GetRequiredService<IRepository<Store>>().Table.Any())
            return;

        var store = await AddAsync(services, new Store { Name = "Demo store", Url = storeUrl.TrimEnd('/') + "/" });
        await AddAsync(services, new Store { Name = "Outlet store", Url = "http://outlet.example.com/" });
        var vendor = await AddAsync(services, new Vendor { Name = "Demo vendor" });
        await AddAsync(services, new Vendor { Name = "Lamp vendor" });
        var mugs = await AddAsync(services, new Manufacturer { Name = "Mug Works" });
        await AddAsync(services, new Product { Name = "Blue shirt", Sku = "SKU-SHIRT" });
        // Only the red mug is linked to the first vendor and, below, to the manufacturer. The
        // second vendor and the second store have nothing attached.
        var mug = await AddAsync(services, new Product { Name = "Red mug", Sku = "SKU-MUG", VendorId = vendor.Id });
        await AddAsync(services, new Product { Name = "Green lamp", Sku = "SKU-LAMP" });
        await AddAsync(services, new ProductManufacturer { ProductId = mug.Id, ManufacturerId = mugs.Id });

        // Roles are keyed by system name, and the customer and permission mappings look their Ids
        // up here. A name outside these four would throw KeyNotFoundException.
        var roles = new Dictionary<string, CustomerRole>();
        foreach (var name in new[] { NopCustomerDefaults.AdministratorsRoleName, NopCustomerDefaults.RegisteredRoleName, NopCustomerDefaults.GuestsRoleName, NopCustomerDefaults.VendorsRoleName })
            roles[name] = await AddAsync(services, new CustomerRole { Name = name, SystemName = name, Active = true });

        // Each customer is active, gets a fresh guid (the value the customer cookie holds) and is
        // registered in the demo store. A vendorId of 0 means no vendor, which
        // GetCurrentVendorAsync answers with null.
        async Task AddCustomerAsync(string email, string firstName, string lastName, int vendorId, params string[] roleNames)
        {
            var customer = await AddAsync(services, new Customer
            {
                CustomerGuid = Guid.NewGuid(), Email = email, Active = true, VendorId = vendorId, RegisteredInStoreId = store.Id,
                CreatedOnUtc = DateTime.UtcNow, LastActivityDateUtc = DateTime.UtcNow
            });
            foreach (var roleName in roleNames)
                await AddAsync(services, new CustomerCustomerRoleMapping { CustomerId = customer.Id, CustomerRoleId = roles[roleName].Id });
            // First name, last name and one shared company value are stored as generic attributes,
            // keyed to the customer's Id under the group 'Customer'.
            foreach (var (key, value) in new[] { (NopCustomerDefaults.FirstNameAttribute, firstName), (NopCustomerDefaults.LastNameAttribute, lastName), (NopCustomerDefaults.CompanyAttribute, "Demo Ltd, Prague") })
                await AddAsync(services, new GenericAttribute { EntityId = customer.Id, KeyGroup = nameof(Customer), Key = key, Value = value });
        }

        // The admin gets Administrators and Registered, Jane gets only Registered, and the vendor
        // user gets Vendors and Registered and is tied to the demo vendor.
        await AddCustomerAsync(AdminEmail, "Anna", "Admin", 0, NopCustomerDefaults.AdministratorsRoleName, NopCustomerDefaults.RegisteredRoleName);
        await AddCustomerAsync(CustomerEmail, "Jane", "Doe", 0, NopCustomerDefaults.RegisteredRoleName);
        await AddCustomerAsync("vendor@example.com", "Victor", "Vendor", vendor.Id, NopCustomerDefaults.VendorsRoleName, NopCustomerDefaults.RegisteredRoleName);

        // Administrators get all three permissions. Vendors get every one except ManageCustomers,
        // which leaves them admin panel access and product management.
        foreach (var permission in new[] { StandardPermissionProvider.AccessAdminPanel, StandardPermissionProvider.ManageCustomers, StandardPermissionProvider.ManageProducts })
        {
            var record = await AddAsync(services, new PermissionRecord { Name = permission.Name, SystemName = permission.SystemName, Category = permission.Category });
            await AddAsync(services, new PermissionRecordCustomerRoleMapping { PermissionRecordId = record.Id, CustomerRoleId = roles[NopCustomerDefaults.AdministratorsRoleName].Id });
            if (permission != StandardPermissionProvider.ManageCustomers)
                await AddAsync(services, new PermissionRecordCustomerRoleMapping { PermissionRecordId = record.Id, CustomerRoleId = roles[NopCustomerDefaults.VendorsRoleName].Id });
        }

        // Resource names are stored lower-cased under language 1, e.g. 'Admin.Common.All' as
        // 'admin.common.all'. Two keys share the value 'Store' and two share 'Vendor'.
        foreach (var (name, value) in new Dictionary<string, string>
        {
            ["Admin.Common.All"] = "All",
            ["Admin.Customers.Guest"] = "Guest",
            ["Admin.AccessDenied.Description"] = "You do not have permission to perform the selected operation.",
            ["Admin.Customers.OnlineCustomers.Fields.CustomerInfo"] = "Customer",
            ["Admin.Customers.OnlineCustomers.Fields.Location"] = "Location",
            ["Admin.Catalog.Products.Fields.Name"] = "Product",
            ["Admin.Catalog.Products.Fields.Vendor"] = "Vendor",
            ["Admin.Configuration.Stores.Fields.Name"] = "Store",
            ["Admin.Catalog.Products.List.SearchStore"] = "Store",
            ["Admin.Catalog.Products.List.SearchVendor"] = "Vendor",
            ["Admin.Customers.Customers.List.CustomerRoles"] = "Customer roles"
        })
            await AddAsync(services, new LocaleStringResource { LanguageId = 1, ResourceName = name.ToLowerInvariant(), ResourceValue = value });
    }
}
