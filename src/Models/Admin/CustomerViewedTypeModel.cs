/*
 * Admin model for a viewed type that holds only its Name; its Id comes from BaseNopEntityModel.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.CustomerInterests.Models.Admin
{
    public record CustomerViewedTypeModel : BaseNopEntityModel
    {
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.CustomerInterests.CustomerViewedType.Fields.Name")]
        public string Name { get; set; }
    }
}
