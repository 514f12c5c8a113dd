/*
 * The class has no members, so as shown it handles no events.
 */
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;

namespace MelveVo.Plugin.Misc.CustomerInterests.Infrastructure.Cache
{
    public class ModelCacheEventConsumer
    {
    }
}
