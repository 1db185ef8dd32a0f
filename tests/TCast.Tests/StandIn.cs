using Microsoft.AspNetCore.Builder;
using TCast.Stubs;

namespace TCast.Tests;

/// <summary>
/// The stand-in server on a free loopback port, with the directory search pointed at it.
/// </summary>
public sealed class StandIn : IAsyncLifetime
{
    private readonly WebApplication _app = StubServer.Build(["--urls", "http://127.0.0.1:0"]);

    public string BaseUrl => _app.Urls.First();

    public async Task InitializeAsync()
    {
        await _app.StartAsync();
        Environment.SetEnvironmentVariable("TCAST_APPLE_SEARCH_URL", BaseUrl + "/apple");
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();
}

[CollectionDefinition(nameof(StandIn))]
public sealed class StandInCollection : ICollectionFixture<StandIn>;
