// The host's part: starts the nopCommerce stand-in with the Customer interests plug-in, as nopCommerce would.
using CustomerInterests.Example;
using Nop.Core.Infrastructure;
using Nop.Services.Plugins;
using Nop.Web.Framework.Infrastructure.Extensions;

var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureApplicationServices(builder.Configuration);

var app = builder.Build();
app.ConfigureRequestPipeline();

if (await StartAsync(app, args.Contains("--uninstall")))
    app.Run();

// seeds the demo shop once, then installs or updates the plug-in (or uninstalls it and stops)
static async Task<bool> StartAsync(WebApplication app, bool uninstall)
{
    using var scope = EngineContext.Current.BeginScope();
    await DemoShop.SeedAsync(scope.ServiceProvider, app.Configuration["urls"]?.Split(';')[0] ?? "http://127.0.0.1:5080");

    var pluginService = scope.ServiceProvider.GetRequiredService<PluginService>();
    foreach (var descriptor in pluginService.GetPluginDescriptors())
    {
        var installed = await pluginService.GetInstalledAsync(descriptor);
        if (uninstall && installed != null)
            await pluginService.UninstallPluginAsync(descriptor);
        else if (!uninstall && installed == null)
            await pluginService.InstallPluginAsync(descriptor);
        else if (!uninstall)
            await pluginService.UpdatePluginAsync(descriptor);
    }

    return !uninstall;
}

public partial class Program
{
}
