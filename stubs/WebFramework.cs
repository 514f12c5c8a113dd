// Stand-in for nopCommerce: the web framework (base controllers, models, attributes, grid helpers, widget zones, menu) on ASP.NET Core MVC.
using System.ComponentModel;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Models;

namespace Nop.Web.Framework.Controllers
{
    public abstract class BaseController : Controller
    {
        /// <summary>
        /// Redirects to the access-denied page
        /// </summary>
        protected virtual IActionResult AccessDeniedView()
        {
            // The redirect passes only the request path, so any query string is dropped, unlike
            // nopCommerce, which passes the raw URL with its query.
            return RedirectToAction("AccessDenied", "Security", new { area = "Admin", pageUrl = Request.Path.Value });
        }

        /// <summary>
        /// The access-denied answer of a grid
        /// </summary>
        protected virtual async Task<IActionResult> AccessDeniedDataTablesJson()
        {
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            return ErrorJson(await localizationService.GetResourceAsync("Admin.AccessDenied.Description"));
        }

        protected virtual JsonResult ErrorJson(object errors)
        {
            return Json(new { error = errors });
        }
    }

    public abstract class BasePluginController : BaseController
    {
    }

    /// <summary>
    /// Selects an action only when the form holds one of the given keys
    /// </summary>
    public class FormValueRequiredAttribute : ActionMethodSelectorAttribute
    {
        private readonly string[] _submitButtonNames;

        public FormValueRequiredAttribute(params string[] submitButtonNames)
        {
            _submitButtonNames = submitButtonNames;
        }

        /// <summary>
        /// Only an exact form key matches, and any request with form content qualifies, unlike
        /// nopCommerce's attribute, which also matches keys by prefix and accepts only POST
        /// requests.
        /// </summary>
        public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action)
        {
            var request = routeContext.HttpContext.Request;
            return request.HasFormContentType && _submitButtonNames.Any(name => request.Form.ContainsKey(name));
        }
    }
}

namespace Nop.Web.Framework.Mvc
{
    public class NullJsonResult : JsonResult
    {
        public NullJsonResult() : base(null)
        {
        }
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>
    /// Lets only customers with access to the admin area in
    /// </summary>
    public class AuthorizeAdminAttribute : TypeFilterAttribute
    {
        public AuthorizeAdminAttribute() : base(typeof(AuthorizeAdminFilter))
        {
        }

        private class AuthorizeAdminFilter : IAsyncAuthorizationFilter
        {
            private readonly IPermissionService _permissionService;

            public AuthorizeAdminFilter(IPermissionService permissionService)
            {
                _permissionService = permissionService;
            }

            public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
            {
                // A denied customer is redirected to the access-denied page, unlike nopCommerce's
                // filter, which answers with a challenge and can be skipped by an ignoring
                // attribute.
                if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.AccessAdminPanel))
                    context.Result = new RedirectToActionResult("AccessDenied", "Security", new { area = "Admin", pageUrl = context.HttpContext.Request.Path.Value });
            }
        }
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>
    /// A display name read from the locale resources
    /// </summary>
    public sealed class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey) : base(resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }

        public override string DisplayName => EngineContext.Current.Resolve<ILocalizationService>().GetResourceAsync(ResourceKey).Result;
    }

    public static class ModelStateExtensions
    {
        public static object SerializeErrors(this ModelStateDictionary modelState)
        {
            return modelState.Where(entry => entry.Value.Errors.Any())
                .ToDictionary(entry => entry.Key, entry => entry.Value.Errors.Select(e => e.ErrorMessage).ToArray());
        }
    }
}

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel
    {
        public Dictionary<string, string> CustomProperties { get; set; } = new();
    }

    public record BaseNopEntityModel : BaseNopModel
    {
        public virtual int Id { get; set; }
    }

    public interface IPagingRequestModel
    {
        int Page { get; }
        int PageSize { get; }
    }

    /// <summary>
    /// A grid's search: DataTables posts Draw, Start and Length
    /// </summary>
    public abstract record BaseSearchModel : BaseNopModel, IPagingRequestModel
    {
        protected BaseSearchModel()
        {
            Length = 10;
        }

        public int Page => Start / Length + 1;

        public int PageSize => Length;

        public string Draw { get; set; }

        public int Start { get; set; }

        public int Length { get; set; }

        public void SetGridPageSize(int pageSize = 15)
        {
            Start = 0;
            Length = pageSize;
        }
    }

    public abstract record BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
    {
        [JsonPropertyName("data")]
        public IEnumerable<T> Data { get; set; }

        [JsonPropertyName("draw")]
        public string Draw { get; set; }

        [JsonPropertyName("recordsFiltered")]
        public int RecordsFiltered { get; set; }

        [JsonPropertyName("recordsTotal")]
        public int RecordsTotal { get; set; }
    }

    public interface IAclSupportedModel
    {
        IList<int> SelectedCustomerRoleIds { get; set; }
        IList<SelectListItem> AvailableCustomerRoles { get; set; }
    }

    public interface ISettingsModel
    {
        int ActiveStoreScopeConfiguration { get; set; }
    }
}

namespace Nop.Web.Framework.Models.Extensions
{
    public static class PagedListModelExtensions
    {
        public static IPagedList<T> ToPagedList<T>(this IList<T> list, IPagingRequestModel pagingRequestModel)
        {
            return new PagedList<T>(list, pagingRequestModel.Page - 1, pagingRequestModel.PageSize);
        }

        /// <summary>
        /// Fills a grid's list model from one page of objects
        /// </summary>
        public static TListModel PrepareToGrid<TListModel, TModel, TObject>(this TListModel listModel, BaseSearchModel searchModel,
            IPagedList<TObject> objectList, Func<IEnumerable<TModel>> dataFillFunction)
            where TListModel : BasePagedListModel<TModel> where TModel : BaseNopModel
        {
            listModel.Data = dataFillFunction().ToList();
            listModel.Draw = searchModel.Draw;
            listModel.RecordsTotal = listModel.RecordsFiltered = objectList.TotalCount;
            return listModel;
        }

        public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel, BaseSearchModel searchModel,
            IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction)
            where TListModel : BasePagedListModel<TModel> where TModel : BaseNopModel
        {
            listModel.Data = await dataFillFunction().ToListAsync();
            listModel.Draw = searchModel.Draw;
            listModel.RecordsTotal = listModel.RecordsFiltered = objectList.TotalCount;
            return listModel;
        }
    }
}

namespace Nop.Web.Framework.Extensions
{
    public static class SelectListItemExtensions
    {
        public static bool SelectionIsNotPossible(this IList<SelectListItem> items, bool ignoreZeroValue = true)
        {
            return items.Count(item => !ignoreZeroValue || item.Value != "0") < 2;
        }
    }
}

namespace Nop.Web.Framework.Factories
{
    public interface IAclSupportedModelFactory
    {
        Task PrepareModelCustomerRolesAsync<TModel>(TModel model) where TModel : IAclSupportedModel;
    }

    public class AclSupportedModelFactory : IAclSupportedModelFactory
    {
        private readonly IRepository<CustomerRole> _customerRoleRepository;

        public AclSupportedModelFactory(IRepository<CustomerRole> customerRoleRepository)
        {
            _customerRoleRepository = customerRoleRepository;
        }

        public virtual Task PrepareModelCustomerRolesAsync<TModel>(TModel model) where TModel : IAclSupportedModel
        {
            foreach (var role in _customerRoleRepository.Table.Where(r => r.Active).OrderBy(r => r.Id).ToList())
                model.AvailableCustomerRoles.Add(new SelectListItem
                {
                    Text = role.Name,
                    Value = role.Id.ToString(),
                    Selected = model.SelectedCustomerRoleIds.Contains(role.Id)
                });
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : ViewComponent
    {
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    public static class AdminWidgetZones
    {
        public static string ProductDetailsBlock => "admin_product_details_block";
        public static string CustomerDetailsBlock => "admin_customer_details_block";
    }

    public static class PublicWidgetZones
    {
        public static string BodyStartHtmlTagAfter => "body_start_html_tag_after";
        public static string ProductDetailsBottom => "productdetails_bottom";
    }

    public static class WidgetZoneExtensions
    {
        /// <summary>
        /// Renders the view components of the active widget plug-ins that list the zone
        /// </summary>
        public static async Task<IHtmlContent> InvokeWidgetZoneAsync(this IViewComponentHelper component, string widgetZone, object additionalData = null)
        {
            var content = new HtmlContentBuilder();
            foreach (var plugin in await EngineContext.Current.Resolve<WidgetPluginManager>().LoadActivePluginsAsync(widgetZone))
                content.AppendHtml(await component.InvokeAsync(plugin.GetWidgetViewComponent(widgetZone), new { widgetZone, additionalData }));
            return content;
        }
    }
}

namespace Nop.Web.Framework.Menu
{
    public class SiteMapNode
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public RouteValueDictionary RouteValues { get; set; }
        public string Url { get; set; }
        public IList<SiteMapNode> ChildNodes { get; set; } = new List<SiteMapNode>();
        public string IconClass { get; set; }
        public bool Visible { get; set; }
    }

    public interface IAdminMenuPlugin : Nop.Services.Plugins.IPlugin
    {
        Task ManageSiteMapAsync(SiteMapNode rootNode);
    }
}
