/*
 * Defines the AutoMapper maps between the plugin settings and the admin configure model, both
 * ways; StoreUrl and IsRegisted are left unset when mapping from settings.
 */
using AutoMapper;
using MelveVo.Plugin.Misc.CustomerInterests.Models.Admin;
using Nop.Core.Infrastructure.Mapper;

namespace MelveVo.Plugin.Misc.CustomerInterests.Mapper.Admin;

public class AdminMapperConfiguration : Profile, IOrderedMapperProfile
{
    public AdminMapperConfiguration()
    {
        CreateMap<CustomerInterestsSettings, ConfigureModel>()
            .ForMember(dest => dest.StoreUrl, mo => mo.Ignore()).ForMember(dest => dest.IsRegisted, mo => mo.Ignore());
        CreateMap<ConfigureModel, CustomerInterestsSettings>();
    }

    public int Order => 0;
}
