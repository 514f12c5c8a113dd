/*
 * AutoMapper profile that maps the plugin settings to the settings form model and back. The two
 * ignored model members are not filled by this mapping and have to be set by the caller. The
 * reverse map relies on matching member names.
 */
using AutoMapper;
using Nop.Core.Infrastructure.Mapper;
using MelveVo.Plugin.Misc.CustomerInterests.Models;

namespace MelveVo.Plugin.Misc.CustomerInterests.Mapper
{
    public class AdminMapperConfiguration : Profile, IOrderedMapperProfile
    {
        public AdminMapperConfiguration()
        {

            CreateMap<CustomerInterestsSettings, CustomerInterestsSettingsModel>()
                .ForMember(model => model.StoreUrl, mo => { mo.Ignore(); })
                .ForMember(model => model.IsRegisted, mo => { mo.Ignore(); });

            CreateMap<CustomerInterestsSettingsModel, CustomerInterestsSettings>();


        }
        public int Order
        {
            // Fixed order value that places this profile among the ordered mapper profiles.
            get { return 0; }
        }
    }
}
