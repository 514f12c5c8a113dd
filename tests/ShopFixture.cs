/*
 * Hosts the shop in memory on a fresh PostgreSQL database for each fixture instance and drops that
 * database when the tests finish. InitializeAsync only configures the WebApplicationFactory; the
 * host starts on first use by a client or by InScopeAsync. The helpers all go through that host:
 * clients that may sign in, a service scope for direct repository access, and settings, records
 * and grid shortcuts built on it. Parallel tests are disabled for the assembly, so fixtures
 * sharing one database never interleave requests.
 */
using System.Net;
using System.Text.Json;
using MelveVo.Plugin.Misc.CustomerInterests;
using MelveVo.Plugin.Misc.CustomerInterests.Domain;
using Nop.Data;
using Nop.Services.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Npgsql;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CustomerInterests.Tests;

/// <summary>
/// The example shop on a database of its own, created for the tests and dropped after them
/// </summary>
public class ShopFixture : IAsyncLifetime
{
    /// <summary>
    /// The server comes from the environment variable, or a local default; the database name is
    /// always replaced.
    /// </summary>
    private static readonly string ServerConnectionString =
        Environment.GetEnvironmentVariable("ConnectionStrings__Nop") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";

    /// <summary>
    /// Eight hex characters of a new GUID give each fixture instance its own database name.
    /// </summary>
    private readonly string _database = "customerinterests_test_" + Guid.NewGuid().ToString("N")[..8];

    public WebApplicationFactory<Program> Factory { get; private set; }

    public Task InitializeAsync()
    {
        // Same server settings, with the database name swapped for this fixture's own.
        var connectionString = new NpgsqlConnectionStringBuilder(ServerConnectionString) { Database = _database }.ConnectionString;
        Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
        {
            builder.UseSetting("ConnectionStrings:Nop", connectionString);
            // the test server has no connection: each request comes from this machine
            builder.ConfigureServices(services => services.AddSingleton<IStartupFilter>(new LoopbackStartupFilter()));
        });
        return Task.CompletedTask;
    }

    public async Task DisposeAsync()
    {
        // The host is stopped first and the connection pools cleared, so no open connection keeps
        // the database in use.
        Factory.Dispose();
        NpgsqlConnection.ClearAllPools();
        // Connects to the "postgres" database because a database cannot be dropped while connected
        // to it.
        await using var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(ServerConnectionString) { Database = "postgres" }.ConnectionString);
        await connection.OpenAsync();
        // IF EXISTS covers a run in which the host never created the database; FORCE ends any
        // sessions still open.
        await new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{_database}\" WITH (FORCE)", connection).ExecuteNonQueryAsync();
    }

    /// <summary>
    /// A client signed in as the seeded customer with this e-mail, or a new guest
    /// </summary>
    public async Task<HttpClient> ClientAsync(string email = null)
    {
        // Redirects are not followed, so callers can assert status codes and Location headers; the
        // factory's client keeps the sign-in cookie.
        var client = Factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        if (email != null)
            (await client.GetAsync($"/Customer/SignIn?email={email}")).AssertRedirect();
        return client;
    }

    /// <summary>
    /// Runs an action on the host's services in a scope of their own
    /// </summary>
    public async Task<T> InScopeAsync<T>(Func<IServiceProvider, Task<T>> action)
    {
        // Touching Server starts the host if needed, so EngineContext.Current is ready before a
        // scope is begun.
        _ = Factory.Server;
        using var scope = EngineContext.Current.BeginScope();
        return await action(scope.ServiceProvider);
    }

    /// <summary>
    /// Changes the plug-in's settings
    /// </summary>
    public Task SettingsAsync(Action<CustomerInterestsSettings> change) => InScopeAsync(async services =>
    {
        // Loading, changing and saving happen in one scope, so the change is stored before the
        // call returns.
        var settingService = services.GetRequiredService<ISettingService>();
        var settings = await settingService.LoadSettingAsync<CustomerInterestsSettings>();
        change(settings);
        await settingService.SaveSettingAsync(settings);
        return 0;
    });

    /// <summary>
    /// Replaces every record by the given ones
    /// </summary>
    public Task RecordsAsync(params CustomerViewedProductRec[] records) => InScopeAsync(async services =>
    {
        var repository = services.GetRequiredService<IRepository<CustomerViewedProductRec>>();
        // Truncating first makes the given records the only ones stored.
        await repository.TruncateAsync();
        foreach (var record in records)
        {
            record.StoreId = record.StoreId == 0 ? 1 : record.StoreId;
            record.CustomerViewedTypeId = record.CustomerViewedTypeId == 0 ? 1 : record.CustomerViewedTypeId;
            record.CreatedOnUtc = record.CreatedOnUtc == default ? DateTime.UtcNow : record.CreatedOnUtc;
            record.LastIpAddress ??= "10.1.2.3";
            await repository.InsertAsync(record);
        }
        return 0;
    });

    /// <summary>
    /// Ordering by Id returns records in insertion order.
    /// </summary>
    public Task<List<CustomerViewedProductRec>> StoredRecordsAsync() => InScopeAsync(services =>
        Task.FromResult(services.GetRequiredService<IRepository<CustomerViewedProductRec>>().Table.OrderBy(r => r.Id).ToList()));

    /// <summary>
    /// Posts a grid's search and answers its rows
    /// </summary>
    public static async Task<JsonElement> GridAsync(HttpClient client, string action, params (string Key, string Value)[] values)
    {
        // Adds Length 15 unless the caller set a page length.
        var response = await client.PostFormAsync("/Admin/CustomerInterestsAdmin/" + action, values.Any(v => v.Key == "Length") ? values : values.Append(("Length", "15")).ToArray());
        var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        // Answers the "data" rows when present, else the whole JSON, such as an object carrying
        // "error".
        return json.TryGetProperty("data", out var data) ? data : json;
    }

    private class LoopbackStartupFilter : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((context, nextMiddleware) =>
            {
                context.Connection.RemoteIpAddress = IPAddress.Loopback;
                return nextMiddleware();
            });
            next(app);
        };
    }
}

public static class HttpExtensions
{
    public static void AssertRedirect(this HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
    }

    /// <summary>
    /// Sends the pairs as a form-encoded body, as the controller actions expect.
    /// </summary>
    public static Task<HttpResponseMessage> PostFormAsync(this HttpClient client, string url, params (string Key, string Value)[] values)
    {
        return client.PostAsync(url, new FormUrlEncodedContent(values.Select(v => new KeyValuePair<string, string>(v.Key, v.Value))));
    }
}

/// <summary>
/// Ties the "shop" collection to one shared ShopFixture for every class marked with it.
/// </summary>
[CollectionDefinition("shop")]
public class ShopCollection : ICollectionFixture<ShopFixture>
{
}
