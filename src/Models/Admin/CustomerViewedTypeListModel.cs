using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomerInterests.Models.Admin
{
    /// <summary>
    /// Represents a customer viewed type list model
    /// </summary>
    public record CustomerViewedTypeListModel : BasePagedListModel<CustomerViewedTypeModel>
    {
    }
}
