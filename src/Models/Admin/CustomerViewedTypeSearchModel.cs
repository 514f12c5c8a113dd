using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomerInterests.Models.Admin
{
    /// <summary>
    /// Represents a customer viewed type search model
    /// </summary>
    public record CustomerViewedTypeSearchModel : BaseSearchModel
    {
    }
}
