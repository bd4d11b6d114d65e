using System.Net;
using SolvoMex.Core.Data;
using SolvoMex.Core.DataTypes;
using Xunit;

namespace SolvoMex.Auth.Tests;

public class ApiTests
{
    [Fact]
    public async Task SolvoMexApiJoinsBaseUrlAndSendsTheSessionHeader()
    {
        TestServer server = new();
        server.Routes["/items"] = _ => (HttpStatusCode.OK, "{\"name\":\"one\"}");
        // Only the resolved ISolvoMexApi joins the relative "items" to BaseURL.
        var (_, api, _) = server.Build();

        TResult<Dictionary<string, string>> item = await api.GetAsync<Dictionary<string, string>>("items");
        // An absolute url is sent as given, with the header the caller supplied.
        await api.GetAsync("https://other.test/items", headers: new Dictionary<string, string> { ["x-solvomex-state"] = "mine" });
        await api.PutJsonAsync("items", new { Name = "two" });
        await api.DeleteAsync("items");

        Assert.Equal("one", item.Result["name"]);
        Assert.Equal("http://auth.test/items", server.Requests[0].Request.RequestUri!.ToString());
        // Header throws when the header is absent, so "" shows the header goes out empty before
        // any session key exists.
        Assert.Equal("", server.Header(0));
        Assert.Equal("https://other.test/items", server.Requests[1].Request.RequestUri!.ToString());
        Assert.Equal("mine", server.Header(1));
        Assert.Equal((HttpMethod.Put, "{\"name\":\"two\"}"), (server.Requests[2].Request.Method, server.Requests[2].Body));
        Assert.Equal(HttpMethod.Delete, server.Requests[3].Request.Method);
    }

    [Fact]
    public async Task ApiRequestReportsFailuresAndCachesOnlyWhenAsked()
    {
        TestServer server = new();
        int calls = 0;
        // Counts real hits, so a value that does not change proves the reply came from the cache.
        server.Routes["/count"] = _ => (HttpStatusCode.OK, (++calls).ToString());
        server.Routes["/broken"] = _ => (HttpStatusCode.InternalServerError, "");
        server.Routes["/text"] = _ => (HttpStatusCode.OK, "plain");
        ApiRequest api = new(new HttpClient(server));

        Assert.Equal(1, (await api.GetAsync<int>("http://auth.test/count", isCacheable: true)).Result);
        Assert.Equal(1, (await api.GetAsync<int>("http://auth.test/count", isCacheable: true)).Result);
        // Not marked cacheable, so this reaches the server again and sees 2.
        Assert.Equal(2, (await api.GetAsync<int>("http://auth.test/count")).Result);

        Assert.Equal("500 Internal Server Error", (await api.DeleteAsync("http://auth.test/broken")).Message);
        // "plain" is not JSON for an int, so reading it fails quietly instead of throwing.
        TResult<int> notJson = await api.PostJsonAsync<int, string>("http://auth.test/text", "x");
        Assert.False(notJson.IsOkay);
        server.Routes["/down"] = _ => throw new HttpRequestException("Connection refused");
        Assert.Equal("Connection refused", (await api.GetAsync("http://auth.test/down")).Message);
        Assert.False(new TResult().IsOkay);
    }
}
