/*
 * Runs WebApiHttpClient against the server from WebApiServer.Build, which ServerFixture starts
 * once for the whole class. xUnit makes a new test instance, and so a new client, for each test.
 * Before each test InitializeAsync logs in with the right Senha; afterwards DisposeAsync logs out
 * and disposes the client, so the token held in ApiRequestManager does not carry into the next
 * test. The server keeps stored objects for as long as the fixture lives, so each test works on
 * its own resource names.
 */
using evsaNor.Sync.ConstantValues;
using Microsoft.AspNetCore.Builder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace evsaNor.ApiCommunication2.Tests
{
    public class Item
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class Document
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
    }

    /// <summary>The stand-in Web API server, started in this process on a free port.</summary>
    public class ServerFixture : IDisposable
    {
        public const string Email = "ana@example.com", Senha = "s3cret";
        /// <summary>
        /// Port 0 lets the OS pick a free port. The --Email and --Senha pairs become configuration
        /// values that the server compares the login form against.
        /// </summary>
        readonly WebApplication app = WebApiServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--Email", Email, "--Senha", Senha });
        public string Address { get; }

        public ServerFixture()
        {
            app.StartAsync().GetAwaiter().GetResult();
            // The real address, with the chosen port, is known only after the start.
            Address = app.Urls.First();
        }

        public void Dispose() => app.StopAsync().GetAwaiter().GetResult();
    }

    public class WebApiHttpClientTests : IClassFixture<ServerFixture>, IAsyncLifetime
    {
        readonly WebApiHttpClient client;

        public WebApiHttpClientTests(ServerFixture server) => client = new WebApiHttpClient(server.Address, "api");

        /// <summary>
        /// The default Senha is the right one; tests pass another to make the login fail.
        /// </summary>
        Task<LoginTokenContract> Login(string senha = ServerFixture.Senha) =>
            client.PostForm<LoginTokenContract>("token", new Dictionary<string, string> { { "Email", ServerFixture.Email }, { "Senha", senha } });

        public Task InitializeAsync() => Login();

        public Task DisposeAsync()
        {
            client.Logout();
            client.Dispose();
            return Task.CompletedTask;
        }

        [Fact]
        public async Task LoginStoresTokenThatLaterCallsSendAndWrongSenhaIsRecorded()
        {
            var token = await Login();
            Assert.Equal("bearer", token.token_type);
            Assert.Equal(token.access_token, ApiRequestManager.TOKEN.access_token);
            // The server has stored nothing under "empty", so an empty list comes back, and the
            // /api routes give it only for a valid bearer token.
            Assert.Empty(await client.GetAsync<List<Item>>("empty"));

            client.Logout();
            // The server answers 400 with error "1" and a description. The checks expect no token,
            // that status, and that code and text in client.Error.
            Assert.Null(await Login("wrong"));
            Assert.Null(ApiRequestManager.TOKEN);
            Assert.Equal(HttpStatusCode.BadRequest, client.Error.ERROR_CODE);
            Assert.Equal((F4FApplicationError)1, client.Error.F4FException.ErrorCode);
            Assert.Equal("Email or Senha is wrong", client.Error.F4FException.Message);
        }

        [Fact]
        public async Task PostStoresObjectThatGetReadsAloneAndInTheList()
        {
            Assert.Equal("pen", (await client.PostAsync<Item>("pens", new Item { Id = 1, Name = "pen" })).Name);

            Assert.Equal("pen", (await client.GetAsync<Item>("pens/1")).Name);
            Assert.Equal(new[] { 1 }, (await client.GetAsync<List<Item>>("pens")).Select(item => item.Id));
        }

        [Fact]
        public async Task StreamedPostStoresObjectAndReadsTheReply()
        {
            var report = new Document { Id = Guid.NewGuid(), Title = "report" };

            var returned = await client.PostAsyncStreamed<Document>("reports", report);

            Assert.Equal(report.Id, returned.Id);
            Assert.Equal("report", returned.Title);
            Assert.Equal("report", (await client.GetAsync<Document>($"reports/{report.Id}")).Title);

            // No server route has this many segments, so the call gets 404 and the method gives
            // null.
            Assert.Null(await client.PostAsyncStreamed<Document>("reports/of/2026", report));
            Assert.Equal(HttpStatusCode.NotFound, client.Error.ERROR_CODE);
        }

        [Fact]
        public async Task PutReplacesObjectInEachForm()
        {
            await client.PostAsync<Item>("cups", new Item { Id = 1, Name = "cup" });
            var letter = await client.PostAsync<Document>("letters", new Document { Id = Guid.NewGuid(), Title = "draft" });

            // An object argument cannot bind to a parameter of type Item, so this call and the
            // inferred one below go through different overloads of PutAsync.
            Assert.Equal("mug", (await client.PutAsync<Item>("cups", (object)new Item { Id = 1, Name = "mug" })).Name);
            Assert.Equal("tea cup", (await client.PutAsync("cups", new Item { Id = 1, Name = "tea cup" })).Name);
            letter.Title = "signed";
            // With the id passed, the server takes it from the path; in the forms above it reads
            // Id from the body.
            Assert.Equal("signed", (await client.PutAsync("letters", letter, letter.Id)).Title);

            Assert.Equal("tea cup", (await client.GetAsync<Item>("cups/1")).Name);
            Assert.Equal("signed", (await client.GetAsync<Document>($"letters/{letter.Id}")).Title);
        }

        [Fact]
        public async Task DeleteRemovesObjectInEachForm()
        {
            await client.PostAsync<Item>("boxes", new Item { Id = 1 });
            await client.PostAsync<Item>("boxes", new Item { Id = 2 });
            var note = await client.PostAsync<Document>("notes", new Document { Id = Guid.NewGuid() });

            // The three calls cover deleting by int id, by the object and by Guid id; Error stays
            // null only if all succeed.
            await client.DeleteAsync<Item>("boxes", 1);
            await client.DeleteAsync("boxes", new Item { Id = 2 });
            await client.DeleteAsync<Document>("notes", note.Id);

            Assert.Null(client.Error);
            Assert.Empty(await client.GetAsync<List<Item>>("boxes"));
            Assert.Empty(await client.GetAsync<List<Document>>("notes"));
        }

        [Fact]
        public async Task FailedCallRecordsErrorUntilTheNextSuccess()
        {
            // Nothing was stored under pots, so the server's Missing reply gives 404, code 2 and
            // the text checked below.
            Assert.Null(await client.GetAsync<Item>("pots/9"));

            Assert.Equal(HttpStatusCode.NotFound, client.Error.ERROR_CODE);
            Assert.Equal((F4FApplicationError)2, client.Error.F4FException.ErrorCode);
            Assert.Equal("No item 9 in pots", client.Error.F4FException.Message);

            // A call that succeeds clears the error recorded by the one before.
            await client.GetAsync<List<Item>>("pots");
            Assert.Null(client.Error);
        }

        [Fact]
        public async Task LogoutMakesTheNextCallUnauthorized()
        {
            client.Logout();

            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => client.GetAsync<List<Item>>("pots"));
        }
    }
}
