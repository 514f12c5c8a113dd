/*
 * Registers the plugin's services with the dependency container when the application starts. The
 * factory and the service get one instance per request scope, and TestDataPlugin gets a new
 * instance each time it is resolved. Configure adds no middleware. Order 11 sets where this
 * startup runs relative to other startup classes.
 */
using MelveVo.Plugin.Misc.CustomerInterests.Factories.Admin;
using Nop.Core.Infrastructure;
using Nop.Services.Security;
using MelveVo.Plugin.Misc.CustomerInterests.Security;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MelveVo.Plugin.Misc.CustomerInterests.Logger;
using MelveVo.Plugin.Misc.CustomerInterests.Services;
using Nop.Web.Framework.Infrastructure.Extensions;
using Microsoft.AspNetCore.Mvc;
namespace MelveVo.Plugin.Misc.CustomerInterests
{
    public class NopStartup : INopStartup
    {
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddScoped<ICustomerInterestFactory, CustomerInterestFactory>();
            services.AddScoped<ICustomerInterestsService, CustomerInterestsService>();
            services.AddTransient<TestDataPlugin>();
        }

        public void Configure(IApplicationBuilder application)
        {
        }

        public int Order
        {
            get { return 11; }
        }
    }
}
