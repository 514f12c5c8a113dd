/*
 * Registers the plugin's EF Core object context in the container with a scoped lifetime. The
 * context is configured for SQL Server with lazy loading through the framework extension. The
 * Configure method is empty, so this startup adds no middleware.
 */
using MelveVo.Plugin.Misc.CustomerInterests.Data;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Infrastructure.Extensions;

namespace MelveVo.Plugin.Misc.CustomerInterests.Infrastructure
{
    public class PluginDbStartup : INopStartup
    {
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            //register custom object context
            services.AddDbContext<CustomerInterestsObjectContext>(optionsBuilder =>
            {
                // The extension is passed the service collection itself rather than a built
                // provider.
                optionsBuilder.UseSqlServerWithLazyLoading(services);
            }, ServiceLifetime.Scoped);
        }

        public void Configure(IApplicationBuilder application)
        {   
        }

        /// <summary>
        /// Startups are ordered by this value, which places this registration relative to other
        /// INopStartup implementations.
        /// </summary>
        public int Order => 11;

    }
}
