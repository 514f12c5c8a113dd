// Stand-in for nopCommerce: the core types (entities, paging, contexts, engine) that the plug-in calls.
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Customers;

namespace Nop.Core
{
    /// <summary>
    /// Base class for entities
    /// </summary>
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public interface IPagedList<T> : IList<T>
    {
        int TotalCount { get; }
    }

    /// <summary>
    /// One page of a list, with the total count
    /// </summary>
    public class PagedList<T> : List<T>, IPagedList<T>
    {
        /// <summary>
        /// Only TotalCount is kept here. nopCommerce's PagedList also exposes PageIndex, PageSize,
        /// TotalPages and the previous/next page flags.
        /// </summary>
        public PagedList(IList<T> source, int pageIndex, int pageSize, int? totalCount = null)
        {
            pageSize = Math.Max(pageSize, 1);
            TotalCount = totalCount ?? source.Count;
            AddRange(totalCount != null ? source : source.Skip(pageIndex * pageSize).Take(pageSize));
        }

        public int TotalCount { get; }
    }

    public static class MimeTypes
    {
        public const string TextCsv = "text/csv";
    }

    public interface IWebHelper
    {
        string GetStoreLocation(bool? useSsl = null);
        string GetStoreHost(bool useSsl);
    }

    /// <summary>
    /// Reads the shop's address from the current request
    /// </summary>
    public class WebHelper : IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public WebHelper(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public virtual string GetStoreHost(bool useSsl)
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            if (request == null || !request.Host.HasValue)
                return string.Empty;
            // When useSsl is false, this keeps the request's own scheme, where nopCommerce always
            // writes http.
            return $"{(useSsl ? "https" : request.Scheme)}://{request.Host.Value}/";
        }

        public virtual string GetStoreLocation(bool? useSsl = null)
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            return GetStoreHost(useSsl ?? request?.IsHttps ?? false).TrimEnd('/') + (request?.PathBase.Value ?? "") + "/";
        }
    }

    public interface IWorkContext
    {
        Task<Customer> GetCurrentCustomerAsync();
        Task<Vendor> GetCurrentVendorAsync();
    }

    /// <summary>
    /// The current customer from the customer cookie; a visitor without one becomes a new guest
    /// </summary>
    public class WebWorkContext : IWorkContext
    {
        public const string CustomerCookieName = ".Nop.Customer";

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ICustomerService _customerService;
        private readonly IRepository<Vendor> _vendorRepository;
        private Customer _cachedCustomer;

        public WebWorkContext(IHttpContextAccessor httpContextAccessor, ICustomerService customerService, IRepository<Vendor> vendorRepository)
        {
            _httpContextAccessor = httpContextAccessor;
            _customerService = customerService;
            _vendorRepository = vendorRepository;
        }

        /// <summary>
        /// Here the customer comes only from the cookie. nopCommerce also looks for the customer
        /// signed in through its authentication service, and for impersonation, before falling back
        /// to the guest cookie.
        /// </summary>
        public virtual async Task<Customer> GetCurrentCustomerAsync()
        {
            if (_cachedCustomer != null)
                return _cachedCustomer;

            var context = _httpContextAccessor.HttpContext;
            Customer customer = null;
            if (Guid.TryParse(context?.Request.Cookies[CustomerCookieName], out var guid))
                customer = await _customerService.GetCustomerByGuidAsync(guid);

            if (customer == null || customer.Deleted || !customer.Active)
            {
                customer = await _customerService.InsertGuestCustomerAsync();
                context?.Response.Cookies.Append(CustomerCookieName, customer.CustomerGuid.ToString(),
                    new CookieOptions { HttpOnly = true, Expires = DateTimeOffset.UtcNow.AddYears(1) });
            }

            var ip = context?.Connection.RemoteIpAddress?.ToString();
            if (ip != null && ip != customer.LastIpAddress)
            {
                customer.LastIpAddress = ip;
                await _customerService.UpdateCustomerAsync(customer);
            }

            return _cachedCustomer = customer;
        }

        /// <summary>
        /// This returns the vendor even when it is deleted or inactive, and does not cache it.
        /// nopCommerce returns null for such a vendor.
        /// </summary>
        public virtual async Task<Vendor> GetCurrentVendorAsync()
        {
            var customer = await GetCurrentCustomerAsync();
            if (customer.VendorId == 0)
                return null;

            return await _vendorRepository.GetByIdAsync(customer.VendorId);
        }
    }

    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
    }

    /// <summary>
    /// The current store: the first store of the shop
    /// </summary>
    public class WebStoreContext : IStoreContext
    {
        private readonly IRepository<Store> _storeRepository;

        public WebStoreContext(IRepository<Store> storeRepository)
        {
            _storeRepository = storeRepository;
        }

        /// <summary>
        /// This always returns the store with the lowest Id. nopCommerce picks the store whose
        /// hosts match the request's host and falls back to the first store only when none matches.
        /// </summary>
        public virtual Task<Store> GetCurrentStoreAsync()
        {
            return Task.FromResult(_storeRepository.Table.OrderBy(s => s.Id).FirstOrDefault());
        }
    }
}

namespace Nop.Core.Configuration
{
    /// <summary>
    /// Settings stored per key in the setting table
    /// </summary>
    public interface ISettings
    {
    }
}

namespace Nop.Core.Infrastructure.Mapper
{
    public interface IOrderedMapperProfile
    {
        int Order { get; }
    }

    /// <summary>
    /// The AutoMapper configuration built from the profiles found by type
    /// </summary>
    public static class AutoMapperConfiguration
    {
        public static AutoMapper.IMapper Mapper { get; set; }
    }
}

namespace Nop.Core.Infrastructure
{
    /// <summary>
    /// Startup of a part of the application (found by type and run at start)
    /// </summary>
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(Microsoft.AspNetCore.Builder.IApplicationBuilder application);
        int Order { get; }
    }

    /// <summary>
    /// Finds the application's types in its own assemblies and the plug-ins in the output folder
    /// </summary>
    public static class TypeFinder
    {
        private static readonly Lazy<Assembly[]> _assemblies = new(() =>
        {
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                var name = Path.GetFileNameWithoutExtension(file);
                if (name.StartsWith("Nop.") || name.StartsWith("MelveVo."))
                    try { Assembly.Load(new AssemblyName(name)); } catch (FileNotFoundException) { }
            }
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && (a.GetName().Name.StartsWith("Nop.") || a.GetName().Name.StartsWith("MelveVo.")))
                .ToArray();
        });

        public static IEnumerable<Assembly> Assemblies => _assemblies.Value;

        public static IEnumerable<Type> FindClassesOfType(Type type)
        {
            return Assemblies.SelectMany(a => a.GetTypes())
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
                    && (type.IsAssignableFrom(t) || (type.IsGenericTypeDefinition && t.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == type))));
        }
    }

    /// <summary>
    /// Gives access to the application's services
    /// </summary>
    public class EngineContext
    {
        private static readonly AsyncLocal<IServiceProvider> _ambient = new();

        public static EngineContext Current { get; } = new();

        public IServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// Starts a scope of its own, used where no request is running
        /// </summary>
        public IServiceScope BeginScope()
        {
            var scope = ServiceProvider.CreateScope();
            _ambient.Value = scope.ServiceProvider;
            return scope;
        }

        private IServiceProvider GetServiceProvider()
        {
            return ServiceProvider.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? _ambient.Value ?? ServiceProvider;
        }

        public T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type type)
        {
            return GetServiceProvider().GetService(type);
        }
    }

    public interface INopFileProvider
    {
        string MapPath(string path);
        bool FileExists(string filePath);
        long FileLength(string path);
        void DeleteFile(string filePath);
        string GetFileName(string path);
        Task<byte[]> ReadAllBytesAsync(string filePath);
    }

    /// <summary>
    /// Files under the host's content root
    /// </summary>
    public class NopFileProvider : INopFileProvider
    {
        private readonly string _root;

        public NopFileProvider(Microsoft.AspNetCore.Hosting.IWebHostEnvironment environment)
        {
            _root = environment.ContentRootPath;
        }

        public virtual string MapPath(string path)
        {
            var full = Path.Combine(_root, path.Replace("~/", "").TrimStart('/'));
            // This also creates the parent folder of the mapped path, which nopCommerce's MapPath
            // does not do.
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            return full;
        }

        public virtual bool FileExists(string filePath) => File.Exists(filePath);

        public virtual long FileLength(string path) => File.Exists(path) ? new FileInfo(path).Length : -1;

        public virtual void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        public virtual string GetFileName(string path) => Path.GetFileName(path);

        public virtual Task<byte[]> ReadAllBytesAsync(string filePath) => File.ReadAllBytesAsync(filePath);
    }
}

namespace System.Linq
{
    public static class AsyncIEnumerableExtensions
    {
        /// <summary>
        /// Projects each element of a sequence through an asynchronous selector
        /// </summary>
        public static IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, ValueTask<TResult>> selector)
        {
            return source.ToAsyncEnumerable().Select((TSource item, CancellationToken _) => selector(item));
        }
    }
}
