/*
 * Checks the admin grids' filters and paging, the vendor restrictions, the licence warnings and
 * CSV round-tripping on the shared "shop" fixture. Grid tests seed records through RecordsAsync,
 * post searches through ShopFixture.GridAsync and compare the returned product ids. The licence
 * test changes the serial setting in turn and reads the warnings page. The CSV test needs no shop
 * and writes and reads a row in memory.
 */
using System.Text.Json;
using MelveVo.Plugin.Misc.CustomerInterests.Domain;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Data;

namespace CustomerInterests.Tests;

/// <summary>
/// The rules the jobs rest on: filters and paging, the vendor rule, the licence check and CSV quoting
/// </summary>
[Collection("shop")]
public class RuleTests
{
    private readonly ShopFixture _shop;

    public RuleTests(ShopFixture shop)
    {
        _shop = shop;
    }

    /// <summary>
    /// Sorts the returned product ids, so assertions do not depend on the grid's row order.
    /// </summary>
    private static async Task<int[]> ProductIdsAsync(HttpClient client, params (string, string)[] filter)
    {
        return (await ShopFixture.GridAsync(client, "BriefReportList", filter)).EnumerateArray().Select(r => r.GetProperty("ProductId").GetInt32()).Order().ToArray();
    }

    [Fact]
    public async Task BriefReportList_NarrowsByEachFilterAndPages()
    {
        // A guest visit comes first, so the highest customer id read next is that guest's.
        await (await _shop.ClientAsync()).GetAsync("/Admin");
        var guestId = await _shop.InScopeAsync(services => Task.FromResult(services.GetRequiredService<IRepository<Customer>>().Table.Max(c => c.Id)));
        // Four records: Jane's product 2 from ten days ago, customer 1's product 3 in store 2, the
        // guest's product 1, and Jane's product 4 of type 2.
        await _shop.RecordsAsync(new() { CustomerId = 2, ProductId = 2, CreatedOnUtc = DateTime.UtcNow.AddDays(-10) },
            new() { CustomerId = 1, ProductId = 3, StoreId = 2 }, new() { CustomerId = guestId, ProductId = 1 }, new() { CustomerId = 2, ProductId = 4, CustomerViewedTypeId = 2 });
        var admin = await _shop.ClientAsync("admin@example.com");

        Assert.Equal(new[] { 2, 4 }, await ProductIdsAsync(admin, ("SearchCustomerEmail", "jane@example.com")));
        Assert.Equal(new[] { 2 }, await ProductIdsAsync(admin, ("SearchProductSKU", "SKU-MUG")));
        // An e-mail or SKU that matches no one must still answer an array, not an error object.
        foreach (var unknown in new[] { ("SearchCustomerEmail", "nobody@example.com"), ("SearchProductSKU", "NO-SKU") })
            Assert.Equal(JsonValueKind.Array, (await ShopFixture.GridAsync(admin, "BriefReportList", unknown)).ValueKind);
        // A start date of yesterday leaves out only the ten-day-old record, giving 1, 3, 4; an end
        // date ten days back keeps only that record.
        Assert.Equal(new[] { 1, 3, 4 }, await ProductIdsAsync(admin, ("SearchStartDate", DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd"))));
        Assert.Equal(new[] { 2 }, await ProductIdsAsync(admin, ("SearchEndDate", DateTime.UtcNow.AddDays(-10).ToString("yyyy-MM-dd"))));
        Assert.Equal(new[] { 3 }, await ProductIdsAsync(admin, ("SearchStoreId", "2")));
        // Vendor 1 matches product 2, the same product the vendor test below may see.
        Assert.Equal(new[] { 2 }, await ProductIdsAsync(admin, ("SearchVendorId", "1")));
        // Role 1 matches only customer 1's record, and role 3 only the guest's.
        Assert.Equal(new[] { 3 }, await ProductIdsAsync(admin, ("SelectedCustomerRoleIds", "1")));
        Assert.Equal(new[] { 1 }, await ProductIdsAsync(admin, ("SelectedCustomerRoleIds", "3")));
        Assert.Equal(new[] { 4 }, await ProductIdsAsync(admin, ("SearchCustomerViewedTypeId", "2")));

        // Of the four rows, Start 2 with Length 2 skips two and returns the remaining two; Start 3
        // with Length 3 leaves only one.
        Assert.Equal(2, (await ProductIdsAsync(admin, ("Start", "2"), ("Length", "2"))).Length);
        Assert.Single((await ShopFixture.GridAsync(admin, "BriefReportList", ("Start", "3"), ("Length", "3"))).EnumerateArray());
    }

    [Fact]
    public async Task AVendor_SeesOnlyHisProductsInTheGrids_AndNoOtherAdminAction()
    {
        await _shop.RecordsAsync(new() { CustomerId = 2, ProductId = 2 }, new() { CustomerId = 2, ProductId = 3 });
        var vendor = await _shop.ClientAsync("vendor@example.com");

        foreach (var grid in new[] { "BriefReportList", "BestsellersBriefReportByQuantityList" })
        {
            // The vendor gets rows only when filtering by his own product 2; product 3, a customer
            // filter alone or no filter each answer an error mentioning permission.
            Assert.Single((await ShopFixture.GridAsync(vendor, grid, ("ProductId", "2"))).EnumerateArray());
            Assert.Contains("permission", (await ShopFixture.GridAsync(vendor, grid, ("ProductId", "3"))).GetProperty("error").GetString());
            Assert.Contains("permission", (await ShopFixture.GridAsync(vendor, grid, ("CustomerId", "2"))).GetProperty("error").GetString());
            Assert.Contains("permission", (await ShopFixture.GridAsync(vendor, grid)).GetProperty("error").GetString());
        }
        Assert.Contains("permission", (await ShopFixture.GridAsync(vendor, "ActivityTypeListPost")).GetProperty("error").GetString());
        foreach (var url in new[] { "CustomerInterestsAdmin/List", "CustomerInterestsSettings/Configure" })
            Assert.StartsWith("/Admin/Security/AccessDenied", (await vendor.GetAsync("/Admin/" + url)).Headers.Location.OriginalString);
        Assert.StartsWith("/Admin/Security/AccessDenied", (await vendor.PostFormAsync("/Admin/CustomerInterestsAdmin/ClearAll")).Headers.Location.OriginalString);
    }

    [Fact]
    public async Task LicenceCheck_WarnsOfAMissingOrWrongSerialAndOfAnExpiredOne()
    {
        var admin = await _shop.ClientAsync("admin@example.com");
        // The empty serial and the first one must give "not registered", the last one "licence has
        // expired".
        foreach (var (serial, warning) in new[] { ("", "not registered"), ("RY0102ABCDwT1234", "not registered"), ("RY37336156wT123", "licence has expired") })
        {
            await _shop.SettingsAsync(s => s.SerialNumber = serial);
            // The warning joins with " is " or "'s ", e.g. "the plug-in is not registered."
            // against "the plug-in's licence has expired.".
            Assert.Contains($"Misc.CustomerInterests: the plug-in{(warning == "not registered" ? " is " : "'s ")}{warning}.", await admin.GetStringAsync("/Admin/Common/Warnings"));
        }
        // The loop leaves the expired serial in place, so the list page shows the expired banner.
        Assert.Contains("The licence of the Customer interests plug-in has expired.", await admin.GetStringAsync("/Admin/CustomerInterestsAdmin/List"));
        // The empty serial is restored for later tests.
        await _shop.SettingsAsync(s => s.SerialNumber = "");
    }

    [Fact]
    public async Task CsvFileWriter_QuotesCommasAndQuotes_AndCsvFileReaderReadsThemBack()
    {
        var row = new CsvRow { "plain", "", "Demo Ltd, Prague", "say \"hi\"" };
        var stream = new MemoryStream();
        // The using block ends the writer before the stream's bytes are read back.
        using (var writer = new CsvFileWriter(stream))
            await writer.WriteRowAsync(row);

        // Fields with a comma or quote are wrapped in quotes with inner quotes doubled; the empty
        // field stays empty between two commas.
        Assert.Equal("plain,,\"Demo Ltd, Prague\",\"say \"\"hi\"\"\"", row.LineText);
        var read = new CsvRow();
        Assert.True(new CsvFileReader(new MemoryStream(stream.ToArray())).ReadRow(read));
        // The rows are compared field by field, so the reader must undo the quoting exactly.
        Assert.Equal(row, read);
    }
}
