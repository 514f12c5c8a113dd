using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomerInterests.Models
{
    public class CustomerViewedTypeModel : BaseNopEntityModel
    {
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.CustomerViewedType.Fields.Name")]
        public string Name { get; set; }
    }
}
