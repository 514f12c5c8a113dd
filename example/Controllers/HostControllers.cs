// The host's part: the few shop pages where the plug-in plugs in, and a plain sign-in stand-in.
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Data;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Plugins;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Areas.Admin.Models.Customers;
using Nop.Web.Controllers;
using Nop.Web.Framework.Menu;
using Nop.Web.Models.Catalog;

namespace CustomerInterests.Example.Controllers
{
    public class HomeController : BasePublicController
    {
        private readonly IRepository<Product> _productRepository;

        public HomeController(IRepository<Product> productRepository)
        {
            _productRepository = productRepository;
        }

        /// <summary>
        /// Loads the whole product table with no paging. Ordering by Id keeps the list stable and
        /// puts the seeded products in the order they were inserted.
        /// </summary>
        public IActionResult Index() => View(_productRepository.Table.OrderBy(p => p.Id).ToList());
    }

    public class ProductController : BasePublicController
    {
        private readonly IRepository<Product> _productRepository;

        public ProductController(IRepository<Product> productRepository)
        {
            _productRepository = productRepository;
        }

        public async Task<IActionResult> Details(int id)
        {
            var product = await _productRepository.GetByIdAsync(id);
            // Only Id and Name reach the public model. A missing product, or id 0, which the
            // repository answers with null, gives 404.
            return product == null ? NotFound() : View(new ProductDetailsModel { Id = product.Id, Name = product.Name });
        }
    }

    public class CustomerController : BasePublicController
    {
        private readonly ICustomerService _customerService;

        public CustomerController(ICustomerService customerService)
        {
            _customerService = customerService;
        }

        /// <summary>
        /// Sign-in stand-in: the visitor becomes the seeded customer with this e-mail, or a new guest without one
        /// </summary>
        public async Task<IActionResult> SignIn(string email)
        {
            // The cookie change only takes effect on the redirected request, because the work
            // context reads the request's cookie. A match stores that customer's guid under the
            // same name and with the same options the work context uses for new guests.
            var customer = await _customerService.GetCustomerByEmailAsync(email);
            if (customer == null)
                Response.Cookies.Delete(WebWorkContext.CustomerCookieName);
            else
                Response.Cookies.Append(WebWorkContext.CustomerCookieName, customer.CustomerGuid.ToString(),
                    new CookieOptions { HttpOnly = true, Expires = DateTimeOffset.UtcNow.AddYears(1) });
            return RedirectToAction("Index", "Home");
        }
    }
}

namespace CustomerInterests.Example.Areas.Admin.Controllers
{
    public class HomeController : BaseAdminController
    {
        private readonly PluginService _pluginService;

        public HomeController(PluginService pluginService)
        {
            _pluginService = pluginService;
        }

        public async Task<IActionResult> Index()
        {
            // One root node is shared by all menu plug-ins, and each adds to it in turn, so a
            // later plug-in sees the nodes that earlier ones added.
            var rootNode = new SiteMapNode { SystemName = "Home", Title = "Admin", Visible = true };
            foreach (var plugin in await _pluginService.GetInstalledPluginsAsync<IAdminMenuPlugin>())
                await plugin.ManageSiteMapAsync(rootNode);

            // This second query covers every installed plug-in, not only menu plug-ins, and pairs
            // each friendly name with that plug-in's configuration page URL as tuples in ViewBag.
            ViewBag.ConfigurationUrls = (await _pluginService.GetInstalledPluginsAsync<IPlugin>())
                .Select(p => (p.PluginDescriptor.FriendlyName, p.GetConfigurationPageUrl())).ToList();
            return View(rootNode);
        }
    }

    public class ProductController : BaseAdminController
    {
        private readonly IRepository<Product> _productRepository;

        public ProductController(IRepository<Product> productRepository)
        {
            _productRepository = productRepository;
        }

        public async Task<IActionResult> Edit(int id)
        {
            var product = await _productRepository.GetByIdAsync(id);
            // Like the public product page, only Id and Name are filled, and a product that is not
            // found gives 404.
            return product == null ? NotFound() : View(new ProductModel { Id = product.Id, Name = product.Name });
        }
    }

    public class CustomerController : BaseAdminController
    {
        private readonly ICustomerService _customerService;

        public CustomerController(ICustomerService customerService)
        {
            _customerService = customerService;
        }

        public async Task<IActionResult> Edit(int id)
        {
            var customer = await _customerService.GetCustomerByIdAsync(id);
            // Only Id and Email are filled in the admin customer model; its other fields keep
            // their defaults.
            return customer == null ? NotFound() : View(new CustomerModel { Id = customer.Id, Email = customer.Email });
        }
    }

    public class CommonController : BaseAdminController
    {
        private readonly IEventPublisher _eventPublisher;

        public CommonController(IEventPublisher eventPublisher)
        {
            _eventPublisher = eventPublisher;
        }

        public async Task<IActionResult> Warnings()
        {
            // The event object carries the list out: whatever consumers add to SystemWarnings
            // during PublishAsync is what the view shows after the await.
            var warningEvent = new SystemWarningCreatedEvent();
            await _eventPublisher.PublishAsync(warningEvent);
            return View(warningEvent.SystemWarnings);
        }
    }

    /// <summary>
    /// This derives from the plain Controller, so nothing from BaseAdminController applies here,
    /// and the Admin area comes from the attribute alone.
    /// </summary>
    [Area("Admin")]
    public class SecurityController : Controller
    {
        public IActionResult AccessDenied(string pageUrl)
        {
            // The 403 is set before the view renders, so the page is served as Forbidden, not 200.
            // The argument is passed as model: because a bare string given to View would be taken
            // as the view's name.
            Response.StatusCode = StatusCodes.Status403Forbidden;
            return View(model: pageUrl);
        }
    }
}
