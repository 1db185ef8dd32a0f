/*
 * Exercises the paths of SearchAsync through the StandIn fixture. These are text search with and
 * without the library, an Apple link, and a feed or site URL.
 */
using TCast.Models;
using TCast.Services;

namespace TCast.Tests;

[Collection(nameof(StandIn))]
public sealed class PodcastDirectorySearchTests(StandIn standIn)
{
    private static readonly PodcastShow[] Library = [new() { Title = "Earth Notes", Author = "Sam", FeedUrl = "https://notes.example/feed" }];

    [Fact]
    public async Task TextSearchPutsLibraryMatchesFirstAndDropsDirectoryEntriesWithoutAFeed()
    {
        var results = await new PodcastDirectorySearchService().SearchAsync("EARTH", PodcastSearchSource.All, Library);

        // One library hit is expected before one Apple hit. A directory entry that matched but had
        // no feed URL is expected to be missing.
        Assert.Equal(
            [("Earth Notes", "https://notes.example/feed", "Library"), ("Nicole Loving Earth Podcast", standIn.BaseUrl + "/feeds/loving-earth", "Apple Podcasts")],
            results.Select(result => (result.Title, result.FeedUrl, result.SourceLabel)));
    }

    [Fact]
    public async Task ApplePodcastsSearchLeavesTheLibraryOut()
    {
        var results = await new PodcastDirectorySearchService().SearchAsync("earth", PodcastSearchSource.ApplePodcasts, Library);

        Assert.Equal(["Nicole Loving Earth Podcast"], results.Select(result => result.Title));
    }

    [Fact]
    public async Task AppleLinkResolvesByLookup()
    {
        // The default Tapped In link's URL is expected to resolve through an Apple lookup to the
        // feed on the fixture's server.
        var results = await new PodcastDirectorySearchService().SearchAsync(
            RecommendedShowLink.Defaults().Single(link => link.Title == "The Tapped In Podcast").Url, PodcastSearchSource.All, Library);

        Assert.Equal(standIn.BaseUrl + "/feeds/tapped-in", Assert.Single(results).FeedUrl);
    }

    [Theory]
    [InlineData("/feeds/higher-signals")]
    [InlineData("/sites/higher-signals")]
    public async Task FeedAndSiteUrlsResolveToTheirFeed(string path)
    {
        var result = Assert.Single(await new PodcastDirectorySearchService().SearchAsync(standIn.BaseUrl + path, PodcastSearchSource.All, Library));

        // Both the feed and the site page are expected to give the same feed address with the Feed
        // label.
        Assert.Equal(("Higher Signals", standIn.BaseUrl + "/feeds/higher-signals", "Feed"), (result.Title, result.FeedUrl, result.SourceLabel));
    }
}
