/*
 * Carries a product id together with a minimum and a maximum number of seconds.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.CustomerInterests.Models
{
    public class CustomerSetTimerModel 
    {
        public int ProductId { get; set; }
        public int MinimumSeconds { get; set; }
        public int MaximumSeconds { get; set; }
    }
}
