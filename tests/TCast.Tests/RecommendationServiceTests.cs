/*
 * Runs RecommendationService against the recommendations endpoint on the StandIn fixture. It
 * covers sending, per-show listing, removal rights, and refusal of a blank endpoint and a zero id.
 */
using System.Globalization;
using TCast.Models;
using TCast.Services;

namespace TCast.Tests;

[Collection(nameof(StandIn))]
public sealed class RecommendationServiceTests(StandIn standIn)
{
    private readonly RecommendationService _service = new();

    private string Endpoint => standIn.BaseUrl + "/recommendations";

    [Fact]
    public async Task SentRecommendationsAreListedPerShowAndOnlyTheSenderRemovesTheirs()
    {
        var show = new TCastRecommendation { FeedUrl = "https://indie-cast.example/feed", Message = "Try it" };
        show.FromMastodonHandle = "@ann@example.social";
        var ann = await _service.SendAsync(Endpoint, show);
        show.FromMastodonHandle = "@bob@example.social";
        // The same object is sent twice with different handles, giving two recommendations for one
        // feed.
        var bob = await _service.SendAsync(Endpoint, show);
        Assert.Equal(new RecommendationSendResult(true, ann.Id, Endpoint + "/" + ann.Id), ann);

        // The title made from the URL must not follow the machine's culture (Turkish capital i).
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("tr-TR");

        var link = Assert.Single(await _service.GetAsync(Endpoint, "@ann@example.social"));
        // As ann, the single link carries bob's newer id, a count of 2 and CanRemove. Its title
        // and network are expected to be made from the host name.
        Assert.Equal((bob.Id, 2, true, "Indie Cast", "Indie Cast", show.FeedUrl), (link.Id, link.RecommendationCount, link.CanRemove, link.Title, link.Network, link.Url));
        Assert.Equal([ann.Id], link.OwnRecommendationIds);

        // Removing bob's recommendation as ann is refused by the server and surfaces as
        // HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => _service.RemoveAsync(Endpoint, bob.Id, "@ann@example.social"));
        // A trailing slash on the endpoint is expected to work as well.
        await _service.RemoveAsync(Endpoint + "/", ann.Id, "@ann@example.social");
        link = Assert.Single(await _service.GetAsync(Endpoint, "@ann@example.social"));
        Assert.Equal((1, false), (link.RecommendationCount, link.CanRemove));
    }

    [Fact]
    public async Task BlankEndpointAndMissingIdAreRefused()
    {
        await Assert.ThrowsAsync<InvalidOperationException>(() => _service.SendAsync(" ", new TCastRecommendation()));
        // A blank endpoint gives an empty list when reading but an exception when sending.
        Assert.Empty(await _service.GetAsync("", "@ann@example.social"));
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => _service.RemoveAsync(Endpoint, 0, "@ann@example.social"));
        Assert.Equal("Select one of your recommendations to remove.", error.Message);
    }
}
