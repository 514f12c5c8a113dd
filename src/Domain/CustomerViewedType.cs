/*
 * Entity for a named kind of view event, referenced through CustomerViewedTypeId.
 */
using Nop.Core;

namespace MelveVo.Plugin.Misc.CustomerInterests.Domain
{
    public class CustomerViewedType : BaseEntity
    {
        public string Name { get; set; }

    }
}
