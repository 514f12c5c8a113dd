/*
 * Drives the plug-in's admin pages over HTTP through the shared ShopFixture. Each test seeds view
 * records or settings through the fixture and calls a controller action, either as the client of a
 * seeded e-mail or as an anonymous client. It then checks the returned HTML, JSON grid rows, CSV
 * text, status code or redirect target. xUnit's "shop" collection gives all these tests one
 * fixture and runs them one at a time. So a test that flips a shared setting, as the debug-log
 * test does, sets it back at the end.
 */
using System.Net;
using System.Text.Json;
using LinqToDB;
using LinqToDB.Async;
using MelveVo.Plugin.Misc.CustomerInterests.Domain;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Services.Localization;

namespace CustomerInterests.Tests;

/// <summary>
/// The admin's part: dashboard, grids, export, types, configuration, log, widget, menu, warning and access
/// </summary>
[Collection("shop")]
public class AdminTests
{
    /// <summary>
    /// One instance for the whole collection; the tests use it to seed records and settings, run
    /// code in a service scope and get HTTP clients.
    /// </summary>
    private readonly ShopFixture _shop;

    public AdminTests(ShopFixture shop)
    {
        _shop = shop;
    }

    /// <summary>
    /// Client signed in as the seeded administrator; ClientAsync with no e-mail, used further down,
    /// gives an anonymous client.
    /// </summary>
    private Task<HttpClient> AdminAsync() => _shop.ClientAsync("admin@example.com");

    [Fact]
    public async Task List_FillsTheFiltersAndShowsTheLicenceNotification()
    {
        var page = await (await AdminAsync()).GetStringAsync("/Admin/CustomerInterestsAdmin/List");

        // The filters must list the other store, a vendor and the customer roles. The type list
        // must start with All (value 0, selected), followed by type 1, ProductDetails. The newline
        // between the two options is part of the match.
        foreach (var option in new[] { "Outlet store", "Lamp vendor", "Administrators", "Guests", "<option selected=\"selected\" value=\"0\">All</option>\n<option value=\"1\">ProductDetails</option>" })
            Assert.Contains(option, page);
        Assert.Contains("<em style=\"color:red\">Customer interest dashboard</em>", page);
        // The danger alert carries the English value of All.UnregistedFunctionality, as the
        // plug-in reports itself as not registered.
        Assert.Contains("alert-danger\">The Customer interests plug-in is not registered.", page);
    }

    [Fact]
    public async Task BriefReportList_ListsTheRecordsWithTheirDetails()
    {
        await _shop.RecordsAsync(new CustomerViewedProductRec { CustomerId = 2, ProductId = 2 });

        var row = Assert.Single((await ShopFixture.GridAsync(await AdminAsync(), "BriefReportList")).EnumerateArray());

        // Compared as one tuple so that a failure shows store, customer, IP address, type, product
        // and vendor at once.
        Assert.Equal(("Demo store", "jane@example.com", "10.1.2.3", "ProductDetails", "Red mug", "Demo vendor"),
            (row.GetProperty("StoreName").GetString(), row.GetProperty("CustomerInfo").GetString(), row.GetProperty("Location").GetString(),
             row.GetProperty("NameType").GetString(), row.GetProperty("ProductName").GetString(), row.GetProperty("VendorName").GetString()));
    }

    [Fact]
    public async Task BestsellersReport_CountsPerProductAndType_OrPerCustomerForOneProduct()
    {
        // Product 2 gets three views, two by customer 2 and one by customer 1; product 3 gets one
        // view by customer 2.
        await _shop.RecordsAsync(new() { CustomerId = 2, ProductId = 2 }, new() { CustomerId = 2, ProductId = 2 }, new() { CustomerId = 1, ProductId = 2 },
            new() { CustomerId = 2, ProductId = 3 });
        var admin = await AdminAsync();

        // Without a product filter, rows group by product and type: Red mug 2 + 1 = 3, Green lamp
        // 1. Sorting the tuples makes the check independent of the grid's order.
        var perProduct = (await ShopFixture.GridAsync(admin, "BestsellersBriefReportByQuantityList")).EnumerateArray()
            .Select(r => (r.GetProperty("ProductName").GetString(), r.GetProperty("NameEvent").GetString(), r.GetProperty("TotalQuantity").GetInt32())).OrderBy(r => r);
        Assert.Equal(new[] { ("Green lamp", "ProductDetails", 1), ("Red mug", "ProductDetails", 3) }, perProduct);

        var perCustomer = (await ShopFixture.GridAsync(admin, "BestsellersBriefReportByQuantityList", ("ProductId", "2"))).EnumerateArray()
            .Select(r => (r.GetProperty("CustomerInfo").GetString(), r.GetProperty("TotalQuantity").GetInt32())).OrderBy(r => r);
        Assert.Equal(new[] { ("admin@example.com", 1), ("jane@example.com", 2) }, perCustomer);
    }

    [Fact]
    public async Task ExportCsv_DownloadsTheFilteredRecords_TheEndDateIncluded()
    {
        // Only the first record should pass the filters: the second is in store 2 while the search
        // asks for store 1, and the third is three days older than the range.
        await _shop.RecordsAsync(new() { CustomerId = 2, ProductId = 2 }, new() { CustomerId = 2, ProductId = 3, StoreId = 2 },
            new() { CustomerId = 2, ProductId = 1, CreatedOnUtc = DateTime.UtcNow.AddDays(-3) });
        var today = DateTime.UtcNow.ToString("yyyy-MM-dd");

        // Start and end date are both today, so getting the row shows that the whole end day is
        // included.
        var response = await (await AdminAsync()).PostFormAsync("/Admin/CustomerInterestsAdmin/List", ("exportcsvselected", "true"), ("SearchStoreId", "1"),
            ("SearchStartDate", today), ("SearchEndDate", today));

        Assert.Equal("text/csv", response.Content.Headers.ContentType.MediaType);
        // Trim removes a leading byte order mark before splitting; Single also shows that the
        // export has no header line.
        var line = Assert.Single((await response.Content.ReadAsStringAsync()).Trim('\uFEFF').Split('\n', StringSplitOptions.RemoveEmptyEntries));
        // The date column uses the current culture's short date pattern, so the expected text
        // follows the machine's culture.
        Assert.Equal($"Demo store,jane@example.com,10.1.2.3,{DateTime.UtcNow.ToShortDateString()},ProductDetails,Red mug,Demo vendor", line);
    }

    [Fact]
    public async Task ExportCsvCustom_DownloadsEveryRecordWithCustomerDetails()
    {
        // Customer 0 has no customer row, yet its record must still be exported, as a guest.
        await _shop.RecordsAsync(new() { CustomerId = 2, ProductId = 2 }, new() { CustomerId = 0, ProductId = 3 });

        var csv = await (await AdminAsync()).GetStringAsync("/Admin/CustomerInterestsAdmin/ExportCsvCustom");

        var lines = csv.Trim('\uFEFF').Split('\n', StringSplitOptions.RemoveEmptyEntries);
        // A header plus one line per record: 1 + 2 = 3.
        Assert.Equal(3, lines.Length);
        Assert.StartsWith("FullName,Active,Company,Email,Phone,Zip,CustomerRoles,CreatedDate,LastVisit,Store,LastIP,ActivityType,ProductName,ProductSKU,Manufacturer", lines[0]);
        // The company value contains a comma, so it is quoted in the CSV.
        var jane = Assert.Single(lines, l => l.StartsWith("Jane Doe,True,\"Demo Ltd, Prague\",jane@example.com,,,Registered,"));
        Assert.Contains(",ProductDetails,Red mug,SKU-MUG,Mug Works,", jane);
        // The guest line shows No for Active and Guest as its role, with empty customer columns;
        // its Manufacturer column is empty for the Green lamp.
        Assert.Single(lines, l => l.StartsWith("Guest,No,,,,,Guest,,,,,ProductDetails,Green lamp,SKU-LAMP,,"));
        // The controller's bare address answers with a redirect.
        Assert.Equal(HttpStatusCode.Redirect, (await (await AdminAsync()).GetAsync("/Admin/CustomerInterestsAdmin")).StatusCode);
    }

    [Fact]
    public async Task ClearAll_EmptiesBothGrids_OnAPostOnly()
    {
        await _shop.RecordsAsync(new CustomerViewedProductRec { CustomerId = 2, ProductId = 2 });
        var admin = await AdminAsync();

        // A GET to ClearAll leaves the stored record in place; only the POST empties it and
        // redirects.
        await admin.GetAsync("/Admin/CustomerInterestsAdmin/ClearAll");
        Assert.Single(await _shop.StoredRecordsAsync());
        Assert.Equal(HttpStatusCode.Redirect, (await admin.PostFormAsync("/Admin/CustomerInterestsAdmin/ClearAll")).StatusCode);

        // Both grids read the same records, so both must be empty afterwards.
        Assert.Empty((await ShopFixture.GridAsync(admin, "BriefReportList")).EnumerateArray());
        Assert.Empty((await ShopFixture.GridAsync(admin, "BestsellersBriefReportByQuantityList")).EnumerateArray());
    }

    [Fact]
    public async Task ActivityTypes_AreAddedRenamedAndDeleted_ButTypeOneStays()
    {
        var admin = await AdminAsync();
        Assert.Contains("Customer interest types", await admin.GetStringAsync("/Admin/CustomerInterestsAdmin/ActivityTypeList"));

        await admin.PostFormAsync("/Admin/CustomerInterestsAdmin/ActivityTypeListAdd", ("Name", "Wishlist"));
        var types = await ShopFixture.GridAsync(admin, "ActivityTypeListPost");
        // The new type's id is read back from the grid by name, because the id is assigned on
        // insert.
        var id = types.EnumerateArray().Single(t => t.GetProperty("Name").GetString() == "Wishlist").GetProperty("Id").GetInt32();
        await admin.PostFormAsync("/Admin/CustomerInterestsAdmin/ActivityTypeListUpdate", ("Id", id.ToString()), ("Name", "Cart"));
        Assert.Contains("\"Name\":\"Cart\"", (await ShopFixture.GridAsync(admin, "ActivityTypeListPost")).GetRawText());

        await admin.PostFormAsync("/Admin/CustomerInterestsAdmin/ActivityTypeListDelete", ("id", id.ToString()));
        // A delete request is also sent for type 1, ProductDetails, but that type stays and ends
        // up as the only one.
        await admin.PostFormAsync("/Admin/CustomerInterestsAdmin/ActivityTypeListDelete", ("id", "1"));
        var remaining = Assert.Single((await ShopFixture.GridAsync(admin, "ActivityTypeListPost")).EnumerateArray());
        Assert.Equal("ProductDetails", remaining.GetProperty("Name").GetString());

        // Deleting an id that does not exist answers 500, not a not-found code.
        Assert.Equal(HttpStatusCode.InternalServerError, (await admin.PostFormAsync("/Admin/CustomerInterestsAdmin/ActivityTypeListDelete", ("id", "999"))).StatusCode);
    }

    [Fact]
    public async Task Configure_ShowsTheSettings_AndSavesThemWithTheCorrections()
    {
        var admin = await AdminAsync();
        // KeepLogsDays is set to a value that the form must echo.
        await _shop.SettingsAsync(s => s.KeepLogsDays = 12);
        // The menu resource is deleted so the later lookup can show that opening the page restored
        // it.
        await _shop.InScopeAsync(services => services.GetRequiredService<IRepository<LocaleStringResource>>().Table.Where(r => r.ResourceName == "admin.customerinterests").DeleteAsync());
        var page = await admin.GetStringAsync("/Admin/CustomerInterestsSettings/Configure");
        Assert.Contains("name=\"KeepLogsDays\" type=\"number\" value=\"12\"", page);
        // localhost is the test server's host, shown as the store URL.
        Assert.Contains("<span id=\"store-url\">localhost</span>", page);
        Assert.Contains("Not registered", page);
        Assert.Equal("Customer interests", await _shop.InScopeAsync(services => services.GetRequiredService<ILocalizationService>().GetResourceAsync("admin.customerinterests")));

        // Out-of-range input is corrected on save: 0 records becomes 100000, 0 minimum seconds
        // becomes 3 and a 1-second maximum becomes 300. Enabled and KeepLogsDays 5 are kept as
        // sent.
        await admin.PostFormAsync("/Admin/CustomerInterestsSettings/Configure", ("Enabled", "true"), ("MaximumRecords", "0"), ("MinimumSeconds", "0"), ("MaximumSeconds", "1"), ("KeepLogsDays", "5"));
        await _shop.SettingsAsync(s => Assert.Equal((true, 100000, 3, 300, 5), (s.Enabled, s.MaximumRecords, s.MinimumSeconds, s.MaximumSeconds, s.KeepLogsDays)));

        // A maximum below the minimum (5 < 10) is reset to 300, while the minimum of 10 and 50
        // records are kept.
        await admin.PostFormAsync("/Admin/CustomerInterestsSettings/Configure", ("MaximumRecords", "50"), ("MinimumSeconds", "10"), ("MaximumSeconds", "5"));
        await _shop.SettingsAsync(s => Assert.Equal((50, 10, 300), (s.MaximumRecords, s.MinimumSeconds, s.MaximumSeconds)));
        // With 60 > 10, the maximum is kept as sent.
        await admin.PostFormAsync("/Admin/CustomerInterestsSettings/Configure", ("MaximumRecords", "50"), ("MinimumSeconds", "10"), ("MaximumSeconds", "60"));
        await _shop.SettingsAsync(s => Assert.Equal((50, 10, 60), (s.MaximumRecords, s.MinimumSeconds, s.MaximumSeconds)));
    }

    [Fact]
    public async Task DebugLog_IsWrittenDownloadedAndCleared()
    {
        // Both tracking and debug logging must be on for the tracking call to write the log.
        await _shop.SettingsAsync(s => (s.Enabled, s.showDebugInfo) = (true, true));
        var admin = await AdminAsync();
        // Clearing first keeps entries from earlier tests out of the file being checked.
        await admin.GetAsync("/Admin/CustomerInterestsSettings/ClearLogFile");
        // The storefront tracking action logs the posted productId.
        await admin.PostFormAsync("/CustomerInterest/SaveCustomerTracking", ("productId", "2"));

        var log = await admin.GetAsync("/Admin/CustomerInterestsSettings/GetLogFile");
        Assert.Equal("application/octet-stream", log.Content.Headers.ContentType.MediaType);
        Assert.Contains("productId: 2", await log.Content.ReadAsStringAsync());

        await admin.GetAsync("/Admin/CustomerInterestsSettings/ClearLogFile");
        // Once the log is cleared, asking for it gives a redirect instead of a file.
        Assert.Equal(HttpStatusCode.Redirect, (await admin.GetAsync("/Admin/CustomerInterestsSettings/GetLogFile")).StatusCode);
        // Debug logging is turned off again so later tests in the shared fixture do not write the
        // log.
        await _shop.SettingsAsync(s => s.showDebugInfo = false);
    }

    [Fact]
    public async Task AdminWidget_ShowsTheDashboardBlockOnTheProductAndCustomerPages()
    {
        var admin = await AdminAsync();
        // The widget puts the edited product's or customer's id into a hidden field on that edit
        // page.
        Assert.Contains("id=\"ProductId\" name=\"ProductId\" type=\"hidden\" value=\"2\"", await admin.GetStringAsync("/Admin/Product/Edit/2"));
        Assert.Contains("id=\"CustomerId\" name=\"CustomerId\" type=\"hidden\" value=\"2\"", await admin.GetStringAsync("/Admin/Customer/Edit/2"));
        // An anonymous client is redirected away from the admin product page.
        Assert.Equal(HttpStatusCode.Redirect, (await (await _shop.ClientAsync()).GetAsync("/Admin/Product/Edit/2")).StatusCode);
    }

    [Fact]
    public async Task AdminMenu_ShowsTheMelveVoNodeWithLinksThatOpen()
    {
        var admin = await AdminAsync();
        var home = await admin.GetStringAsync("/Admin");

        // The admin sees the MelveVo node with its Dashboard and Configure links, and the
        // dashboard link opens with 200.
        Assert.Contains("MelveVo", home);
        Assert.Contains("<a href=\"/Admin/CustomerInterestsAdmin/List\">Dashboard</a>", home);
        Assert.Contains("/Admin/CustomerInterestsSettings/Configure\">Configure</a>", home);
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/Admin/CustomerInterestsAdmin/List")).StatusCode);
        // A registered customer is redirected away from the admin area; a vendor reaches it but
        // without the node.
        Assert.Equal(HttpStatusCode.Redirect, (await (await _shop.ClientAsync("jane@example.com")).GetAsync("/Admin")).StatusCode);
        Assert.DoesNotContain("MelveVo", await (await _shop.ClientAsync("vendor@example.com")).GetStringAsync("/Admin"));
    }

    [Fact]
    public async Task Warnings_ShowTheLicenceWarning()
    {
        // The warnings page puts the plug-in's system name before its warning text.
        Assert.Contains("Misc.CustomerInterests: the plug-in is not registered.", await (await AdminAsync()).GetStringAsync("/Admin/Common/Warnings"));
    }

    [Fact]
    public async Task EveryAdminAction_AnswersAccessDeniedToAGuest()
    {
        var guest = await _shop.ClientAsync();
        foreach (var url in new[] { "CustomerInterestsAdmin/List", "CustomerInterestsAdmin/ActivityTypeList", "CustomerInterestsAdmin/ExportCsvCustom",
            "CustomerInterestsSettings/Configure", "CustomerInterestsSettings/GetLogFile", "CustomerInterestsSettings/ClearLogFile" })
        {
            var response = await guest.GetAsync("/Admin/" + url);
            // A missing Location header gives null, which fails StartsWith.
            Assert.StartsWith("/Admin/Security/AccessDenied", response.Headers.Location?.OriginalString);
        }
        foreach (var url in new[] { "ClearAll", "ActivityTypeListPost", "ActivityTypeListAdd", "ActivityTypeListUpdate", "ActivityTypeListDelete", "BriefReportList", "BestsellersBriefReportByQuantityList", "List" })
        {
            // Each POST carries exportcsvselected and id, the fields that the export and delete
            // actions read, and must still be redirected to access denied.
            var response = await guest.PostFormAsync("/Admin/CustomerInterestsAdmin/" + url, ("exportcsvselected", "true"), ("id", "1"));
            Assert.StartsWith("/Admin/Security/AccessDenied", response.Headers.Location?.OriginalString);
        }
    }
}
