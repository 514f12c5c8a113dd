/*
 * Drives the storefront through HTTP clients from the shared "shop" fixture, checking the tracking
 * widget markup and the save and delete tracking actions. Every test first sets the plug-in
 * settings it needs through SettingsAsync, and most reset the stored records through RecordsAsync.
 * It then inspects the database with StoredRecordsAsync, which returns records in Id order, so
 * insertion order can be asserted. Settings persist in the shared database, so a test that changes
 * a limit puts it back.
 */
using System.Net;
using System.Text.Json;

namespace CustomerInterests.Tests;

/// <summary>
/// The storefront's part: the tracking widget and the tracking actions
/// </summary>
[Collection("shop")]
public class PublicTests
{
    private readonly ShopFixture _shop;

    public PublicTests(ShopFixture shop)
    {
        _shop = shop;
    }

    [Fact]
    public async Task ProductPage_ShowsTheTrackingScriptOnlyWhileEnabled()
    {
        var client = await _shop.ClientAsync();
        // Tuple assignment switches tracking on and sets the minimum seconds to 7 in one settings
        // save.
        await _shop.SettingsAsync(s => (s.Enabled, s.MinimumSeconds) = (true, 7));
        var page = await client.GetStringAsync("/Product/Details/2");
        Assert.Contains("data-product-id=\"2\" data-minimum-seconds=\"7\"", page);
        // The same page must also carry a tracking element whose product id is 0.
        Assert.Contains("data-product-id=\"0\"", page);

        await _shop.SettingsAsync(s => s.Enabled = false);
        // Once tracking is disabled, the widget's marker class no longer appears anywhere on the
        // page.
        Assert.DoesNotContain("customerinterests-tracking", await client.GetStringAsync("/Product/Details/2"));
    }

    [Fact]
    public async Task SaveCustomerTracking_StoresTheVisitorsRecord_AndNothingWhileDisabled()
    {
        await _shop.RecordsAsync();
        await _shop.SettingsAsync(s => s.Enabled = true);
        var client = await _shop.ClientAsync("jane@example.com");

        // The visitor sends type 0, yet the stored record has type 1, as asserted below.
        var response = await client.PostFormAsync("/CustomerInterest/SaveCustomerTracking", ("productId", "2"), ("customerViewedTypeId", "0"));
        var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        Assert.True(json.GetProperty("success").GetBoolean());
        var record = Assert.Single(await _shop.StoredRecordsAsync());
        Assert.Equal((json.GetProperty("Id").GetInt32(), 2, 1, 1, 2, "127.0.0.1"),
            (record.Id, record.CustomerId, record.StoreId, record.CustomerViewedTypeId, record.ProductId, record.LastIpAddress));

        await _shop.SettingsAsync(s => s.Enabled = false);
        // While disabled, the action still answers 200 but stores nothing, so only the first
        // record remains.
        Assert.Equal(HttpStatusCode.OK, (await client.PostFormAsync("/CustomerInterest/SaveCustomerTracking", ("productId", "2"))).StatusCode);
        Assert.Single(await _shop.StoredRecordsAsync());
    }

    [Fact]
    public async Task SaveCustomerTracking_KeepsTheNewestMaximumRecordsAndDropsRecordsOlderThanKeepLogsDays()
    {
        await _shop.SettingsAsync(s => (s.Enabled, s.MaximumRecords, s.KeepLogsDays) = (true, 3, 30));
        // The first record is 31 days old, past the 30-day limit; the second is new.
        await _shop.RecordsAsync(new() { ProductId = 1, CreatedOnUtc = DateTime.UtcNow.AddDays(-31) }, new() { ProductId = 2 });
        var client = await _shop.ClientAsync();

        await client.PostFormAsync("/CustomerInterest/SaveCustomerTracking", ("productId", "3"));
        // Posting product 3 drops the 31-day-old record, leaving 2 then 3, within the limit of 3.
        Assert.Equal(new[] { 2, 3 }, (await _shop.StoredRecordsAsync()).Select(r => r.ProductId));
        await _shop.SettingsAsync(s => s.MaximumRecords = 2);

        // With the limit at 2, adding product 1 makes three records, so the oldest (product 2)
        // goes and 3, 1 remain.
        await client.PostFormAsync("/CustomerInterest/SaveCustomerTracking", ("productId", "1"));
        Assert.Equal(new[] { 3, 1 }, (await _shop.StoredRecordsAsync()).Select(r => r.ProductId));
        // Restores the default limit because later tests share this database.
        await _shop.SettingsAsync(s => s.MaximumRecords = 100000);
    }

    [Fact]
    public async Task DeleteCustomerTracking_RemovesTheVisitorsRecord_ButNotForAZeroIdAnotherCustomersRecordOrWhileDisabled()
    {
        await _shop.SettingsAsync(s => s.Enabled = true);
        await _shop.RecordsAsync(new() { CustomerId = 2, ProductId = 1 }, new() { CustomerId = 2, ProductId = 2 }, new() { CustomerId = 1, ProductId = 3 });
        var records = await _shop.StoredRecordsAsync();
        // StoredRecordsAsync orders by Id, so the three ids follow insertion order: two of Jane's
        // (customer 2) and one of customer 1.
        var (first, second, others) = (records[0].Id, records[1].Id, records[2].Id);
        var client = await _shop.ClientAsync("jane@example.com");

        // Of these three deletes, only the second removes anything: id 0 matches nothing and
        // "others" belongs to customer 1, not to Jane.
        await client.PostFormAsync("/CustomerInterest/DeleteCustomerTracking", ("id", "0"));
        await client.PostFormAsync("/CustomerInterest/DeleteCustomerTracking", ("id", first.ToString()));
        await client.PostFormAsync("/CustomerInterest/DeleteCustomerTracking", ("id", others.ToString()));
        Assert.Equal(new[] { second, others }, (await _shop.StoredRecordsAsync()).Select(r => r.Id));

        await _shop.SettingsAsync(s => s.Enabled = false);
        await client.PostFormAsync("/CustomerInterest/DeleteCustomerTracking", ("id", second.ToString()));
        // With tracking disabled, the delete is ignored and both records stay.
        Assert.Equal(2, (await _shop.StoredRecordsAsync()).Count);
    }
}
