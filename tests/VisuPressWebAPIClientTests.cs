/*
 * Each test drives VisuPressWebAPIClient against a StandInServer built in InitializeAsync, which
 * listens on a random port and has one account, admin:secret. xUnit makes a new class instance for
 * each test, so every test gets an empty server and creates its own customers, records, child
 * records and reports through the client. The tests then check what the client returns: true or
 * false for writes, and null, empty or default objects for missing items. PressureRecord carries
 * data that must survive a round trip, and DataClientTimeoutProbe reads the data client's timeout.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using MeasuringComponents.Pressure.MatrixSensor;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using VisuPress.Authentication;
using VisuPress.CoreTypes;
using WebAPIClientCommunication;
using Xunit;

/// <summary>
/// Values gives a record data beyond RecordId, so the record tests can check that an array such as
/// {1, 2} comes back unchanged after a put and a get.
/// </summary>
public class PressureRecord : MatrixSensorDataRecordBase
{
    public int[] Values { get; set; }
}

// Shows the data client's own timeout, which a long record transfer must not outlast.
class DataClientTimeoutProbe : VisuPressWebAPIClient
{
    /// <summary>
    /// No user is passed, because this object only reads the timeout and sends no requests.
    /// </summary>
    public DataClientTimeoutProbe(string serverHostAddress) : base(serverHostAddress, "/api") { }
    public TimeSpan DataClientTimeout => WebAPIDataBaseClient.Timeout;
}

// Every test runs VisuPressWebAPIClient against its own stand-in server (stubs/) on a free 127.0.0.1 port.
public class VisuPressWebAPIClientTests : IAsyncLifetime
{
    WebApplication server;
    VisuPressWebAPIClient client;

    public async Task InitializeAsync()
    {
        // Port 0 makes the operating system choose the port, which server.Urls reports only after
        // StartAsync. Every test logs in with the admin account given here, and the Warning log
        // level hides request logging in the test output.
        server = StandInServer.Create(new[] { "--urls", "http://127.0.0.1:0", "--user", "admin:secret",
                                              "--Logging:LogLevel:Default=Warning" });
        await server.StartAsync();
        client = Connect("admin", "secret");
    }

    public async Task DisposeAsync() => await server.DisposeAsync();

    /// <summary>
    /// Construction succeeds even with wrong credentials, as the refused client shows. The bad
    /// login only appears when calls return null or false.
    /// </summary>
    VisuPressWebAPIClient Connect(string accountId, string password) =>
        new VisuPressWebAPIClient(server.Urls.First(), "/api", new UserModel { AccountId = accountId, Password = password });

    /// <summary>
    /// The helper asserts that the post succeeded, so later steps never run against a customer that
    /// was not stored.
    /// </summary>
    async Task PostCustomerAsync(string id, string name) =>
        Assert.True(await client.Http_PostCustomerAsync(id, new HumanPatientDataCore { Id = id, Name = name }));

    [Fact]
    public async Task ConnectionCheck_AnswersTrueForRunningServer()
    {
        Assert.True(await client.CheckWebAPIServerConnection());
    }

    [Fact]
    public async Task Login_IssuesTokenOnlyForMatchingPassword_AndCallsWithoutTokenFail()
    {
        // A matching password gives a non-empty token, and a wrong one gives null rather than an
        // exception.
        Assert.False(string.IsNullOrEmpty(
            await client.Http_PostLoginForJwtAsync(new UserModel { AccountId = "admin", Password = "secret" })));
        Assert.Null(await client.Http_PostLoginForJwtAsync(new UserModel { AccountId = "admin", Password = "wrong" }));

        var refused = Connect("admin", "wrong");
        // The connection check needs no login, so it is true even for this client.
        Assert.True(await refused.CheckWebAPIServerConnection());
        Assert.Null(await refused.Http_GetCustomerListAsync());
        Assert.False(await refused.Http_PostCustomerAsync("c1", new HumanPatientDataCore { Id = "c1", Name = "Ann" }));
        Assert.Null(await refused.Http_GetUserDataListAsync());
    }

    [Fact]
    public async Task Users_AddListUpdateGetDelete()
    {
        Assert.True(await client.Http_PostUserDataAsync(new UserModel { AccountId = "ann", Password = "a1" }));
        Assert.True(await client.Http_PostUserDataAsync(new UserModel { AccountId = "bob", Password = "b1" }));
        // A second account "bob" is refused and the client returns false. The stored password
        // stays b1.
        Assert.False(await client.Http_PostUserDataAsync(new UserModel { AccountId = "bob", Password = "b2" }));
        // admin appears in the list because InitializeAsync created it. The ids are sorted because
        // the server's dictionary does not fix an order.
        Assert.Equal(new[] { "admin", "ann", "bob" },
                     (await client.Http_GetUserDataListAsync()).Select(u => u.AccountId).OrderBy(a => a));

        Assert.True(await client.Http_PutUserDataAsync(new UserModel { AccountId = "ann", Password = "a2" }));
        Assert.Equal("a2", (await client.Http_GetUserDataAsync("ann")).Password);
        // A client that logs in with ann's new password a2 can read data, so the update also
        // changed the login.
        Assert.NotNull(await Connect("ann", "a2").Http_GetCustomerListAsync());

        Assert.True(await client.Http_DeleteUserDataAsync("bob"));
        Assert.Null(await client.Http_GetUserDataAsync("bob"));
        // Deleting an account that no longer exists returns false, not an exception.
        Assert.False(await client.Http_DeleteUserDataAsync("bob"));
    }

    [Fact]
    public async Task Customers_PostListInfoGetDelete()
    {
        await PostCustomerAsync("c1", "Ann");
        await PostCustomerAsync("c2", "Bob");

        Assert.Equal(2, (await client.Http_GetCustomerJsonArrayAsync()).Count);
        Assert.Equal(new[] { "Ann", "Bob" }, (await client.Http_GetCustomerListAsync()).Select(c => c.Name).OrderBy(n => n));
        Assert.Equal("Bob", (await client.Http_GetCustomerShortInfoAsync("c2")).Name);
        Assert.Equal("Ann", (await client.Http_GetCustomerAsync("c1")).Name);

        Assert.True(await client.Http_DeleteCustomerAsync("c1"));
        Assert.Null(await client.Http_GetCustomerAsync("c1"));
        // Assert.Single also returns the one remaining customer, which must be c2.
        Assert.Equal("c2", Assert.Single(await client.Http_GetCustomerListAsync()).Id);
    }

    [Fact]
    public async Task CustomerImage_Delete()
    {
        await PostCustomerAsync("c1", "Ann");
        using (var http = new HttpClient { BaseAddress = new Uri(server.Urls.First()) })
        using (var form = new MultipartFormDataContent())
        {
            // The image is uploaded with a plain HttpClient. It uses a token from
            // Http_PostLoginForJwtAsync and a multipart part named imageFile, the form field the
            // server reads.
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer",
                await client.Http_PostLoginForJwtAsync(new UserModel { AccountId = "admin", Password = "secret" }));
            form.Add(new ByteArrayContent(new byte[] { 137, 80, 78, 71 }), "imageFile", "personal_image.png");
            Assert.True((await http.PutAsync("/api/customers/c1/image", form)).IsSuccessStatusCode);
        }

        Assert.True(await client.Http_DeleteCustomerImageAsync("c1"));
        // The first delete removed the image, so a second delete finds none and returns false.
        Assert.False(await client.Http_DeleteCustomerImageAsync("c1"));
    }

    [Fact]
    public async Task Records_PutListInfoGetDelete()
    {
        await PostCustomerAsync("c1", "Ann");
        Assert.True(await client.Http_PutCustomerRecordAsync("c1", new PressureRecord { RecordId = "r1", Values = new[] { 1, 2 } }));
        Assert.True(await client.Http_PutCustomerRecordAsync("c1", new PressureRecord { RecordId = "r2", Values = new[] { 3 } }));

        // The server keys each record by its uploaded file name without the extension. These ids
        // come back only if the client names the file after RecordId.
        Assert.Equal(new[] { "r1", "r2" }, (await client.Http_GetCustomerRecordListAsync("c1")).Select(r => r.RecordId).OrderBy(r => r));
        Assert.Equal("r2", (await client.Http_GetCustomerRecordInfoAsync("c1", "r2")).RecordId);
        // The generic get turns the stored file back into the caller's type, here PressureRecord.
        var record = await client.Http_GetCustomerRecordAsync<PressureRecord>("c1", "r1");
        Assert.Equal("r1", record.RecordId);
        Assert.Equal(new[] { 1, 2 }, record.Values);

        Assert.True(await client.Http_DeleteCustomerRecordAsync("c1", "r1"));
        Assert.Equal("r2", Assert.Single(await client.Http_GetCustomerRecordListAsync("c1")).RecordId);
        // The data client's timeout must equal TIMEOUT_LONGTERM_OPERATIONS.
        Assert.Equal(client.TIMEOUT_LONGTERM_OPERATIONS, new DataClientTimeoutProbe(server.Urls.First()).DataClientTimeout);
    }

    [Fact]
    public async Task ChildRecords_PutListInfoGetDeleteOneAndAll()
    {
        await PostCustomerAsync("c1", "Ann");
        // The parent record r1 must exist first, because child routes for a missing parent fail;
        // the last test shows this.
        Assert.True(await client.Http_PutCustomerRecordAsync("c1", new PressureRecord { RecordId = "r1" }));
        foreach (var childId in new[] { "k1", "k2", "k3" })
            Assert.True(await client.Http_PutCustomerChildRecordAsync("c1", "r1", new PressureRecord { RecordId = childId, Values = new[] { 7 } }));

        Assert.Equal(3, (await client.Http_GetCustomerChildRecordListAsync("c1", "r1")).Count);
        Assert.Equal("k2", (await client.Http_GetCustomerChildRecordInfoAsync("c1", "r1", "k2")).RecordId);
        Assert.Equal(new[] { 7 }, (await client.Http_GetCustomerChildRecordAsync<PressureRecord>("c1", "r1", "k2")).Values);

        // Deleting k1 leaves 2 of the 3 children.
        Assert.True(await client.Http_DeleteCustomerChildRecordAsync("c1", "r1", "k1"));
        Assert.Equal(2, (await client.Http_GetCustomerChildRecordListAsync("c1", "r1")).Count);
        Assert.True(await client.Http_DeleteAllCustomerChildRecordsAsync("c1", "r1"));
        Assert.Empty(await client.Http_GetCustomerChildRecordListAsync("c1", "r1"));
        // Deleting all children empties the child list only, and the parent r1 is still listed.
        Assert.Single(await client.Http_GetCustomerRecordListAsync("c1"));
    }

    [Fact]
    public async Task PdfReports_OfRecordsAndChildRecords_PutGetDelete()
    {
        await PostCustomerAsync("c1", "Ann");
        Assert.True(await client.Http_PutCustomerRecordAsync("c1", new PressureRecord { RecordId = "r1" }));
        Assert.True(await client.Http_PutCustomerChildRecordAsync("c1", "r1", new PressureRecord { RecordId = "k1" }));
        // The two reports differ only in their last byte, so the equality checks catch a report
        // stored under the wrong record.
        byte[] report = { 37, 80, 68, 70, 1 }, childReport = { 37, 80, 68, 70, 2 };

        Assert.True(await client.Http_PutCustomerRecordPdfReportAsync("c1", "r1", report));
        Assert.True(await client.Http_PutCustomerChildRecordPdfReportAsync("c1", "r1", "k1", childReport));
        Assert.Equal(report, await client.Http_GetCustomerRecordPdfReportAsync("c1", "r1"));
        Assert.Equal(childReport, await client.Http_GetCustomerChildRecordPdfReportAsync("c1", "r1", "k1"));

        Assert.True(await client.Http_DeleteCustomerRecordPdfReportAsync("c1", "r1"));
        Assert.True(await client.Http_DeleteCustomerChildRecordPdfReportAsync("c1", "r1", "k1"));
        // After their deletion, both reports read back as null.
        Assert.Null(await client.Http_GetCustomerRecordPdfReportAsync("c1", "r1"));
        Assert.Null(await client.Http_GetCustomerChildRecordPdfReportAsync("c1", "r1", "k1"));
    }

    [Fact]
    public async Task FunctionCalls_Unsubscribe()
    {
        // The server answers unsubscribe with success even when no subscription exists for the
        // guid.
        Assert.True(await client.UnsubscribeFunctionsAPI(Guid.NewGuid()));
    }

    [Fact]
    public async Task ServerFunctions_CleanUpDeleteDatabaseAndShutdown()
    {
        // -1 is the value before any cleanup has run.
        Assert.Equal(-1, await client.Http_GetDatabaseCleanUpSettingAsync());
        Assert.True(await client.Http_CleanUpDatabaseAsync());
        Assert.NotEqual(-1, await client.Http_GetDatabaseCleanUpSettingAsync());

        await PostCustomerAsync("c1", "Ann");
        Assert.True(await client.Http_DeleteDatabaseAsync());
        // After deleting the database, the customer list is empty rather than null.
        Assert.Empty(await client.Http_GetCustomerListAsync());

        // The server stops only after sending the shutdown response, and WaitForShutdownAsync
        // waits for that. The connection check afterwards must return false.
        Assert.True(await client.Http_GetShutDownWebAPIServerAsync());
        await server.WaitForShutdownAsync();
        Assert.False(await client.CheckWebAPIServerConnection());
    }

    [Fact]
    public async Task EmptyIds_ReturnWithoutRequest()
    {
        // A request would be answered 404, for which the client hands back a new, empty record, not null.
        Assert.NotNull(await client.Http_GetCustomerRecordAsync<PressureRecord>("nobody", "missing"));
        Assert.Null(await client.Http_GetCustomerRecordAsync<PressureRecord>("nobody", ""));
        Assert.Null(await client.Http_GetCustomerChildRecordAsync<PressureRecord>("nobody", "r1", null));
        // The server would accept any guid, as the unsubscribe test shows, so false for Guid.Empty
        // comes from the client itself.
        Assert.False(await client.UnsubscribeFunctionsAPI(Guid.Empty));
    }

    [Fact]
    public async Task MissingRecordsAndReports_AnswerNotFound()
    {
        await PostCustomerAsync("c1", "Ann");
        Assert.True(await client.Http_PutCustomerRecordAsync("c1", new PressureRecord { RecordId = "r1" }));

        // A missing record gives an object whose RecordId is null, not a null object.
        Assert.Null((await client.Http_GetCustomerRecordAsync<PressureRecord>("c1", "missing")).RecordId);
        Assert.Null(await client.Http_GetCustomerRecordInfoAsync("c1", "missing"));
        // r1 exists but has no report yet, so reading the report gives null and deleting it
        // returns false.
        Assert.Null(await client.Http_GetCustomerRecordPdfReportAsync("c1", "r1"));
        Assert.False(await client.Http_DeleteCustomerRecordPdfReportAsync("c1", "r1"));
        Assert.False(await client.Http_DeleteCustomerRecordAsync("c1", "missing"));
        // Without the parent record "missing", the child record cannot be stored, and the client
        // returns false.
        Assert.False(await client.Http_PutCustomerChildRecordAsync("c1", "missing", new PressureRecord { RecordId = "k1" }));
    }
}
