using Nop.Web.Framework.Models;
using MelveVo.Plugin.Misc.CustomerInterests.Models.Admin;

namespace MelveVo.Plugin.Misc.CustomerInterests.Models.Admin
{
    /// <summary>
    /// Represents a best sellers report list model
    /// </summary>
    public record BestsellersReportByQuantityListModel : BasePagedListModel<BestsellersReportLineModel>
    {

    }
}
