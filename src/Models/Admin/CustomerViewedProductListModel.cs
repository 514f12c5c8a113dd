using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomerInterests.Models.Admin
{
    /// <summary>
    /// Represents a CustomerviewedProduct list model
    /// </summary>
    public record CustomerViewedProductListModel : BasePagedListModel<CustomerViewedProductModel>
    {
    }
}
