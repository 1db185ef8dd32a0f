/*
 * Checks FeedImporter against feeds served through the StandIn fixture: every mapped show and
 * episode field for one feed, and the artwork fallback for another.
 */
using TCast.Services;

namespace TCast.Tests;

/// <summary>
/// Tests in this xUnit collection share its fixture and do not run in parallel with each other.
/// </summary>
[Collection(nameof(StandIn))]
public sealed class FeedImporterTests(StandIn standIn)
{
    [Fact]
    public async Task ImportReadsTheShowAndItsEpisodes()
    {
        var feedUrl = standIn.BaseUrl + "/feeds/tapped-in";

        var (show, episodes) = await new FeedImporter().ImportAsync(feedUrl);

        Assert.Equal(("The Tapped In Podcast", "Tapped In", feedUrl, "https://tapped-in.example/", "https://tapped-in.example/art.jpg"),
            (show.Title, show.Author, show.FeedUrl, show.SiteUrl, show.ArtworkUrl));
        Assert.Equal("Conversations about technology and access.", show.Description);
        Assert.Equal(2, episodes.Count);
        // Episodes keep feed order, so the first item is expected to be the newer one.
        var latest = episodes[0];
        Assert.Equal(("Screen readers in 2025", "https://tapped-in.example/media/2.mp3", "2", "5"),
            (latest.Title, latest.EpisodeUrl, latest.Season, latest.EpisodeNumber));
        // Dates are expected in UTC.
        Assert.Equal(new DateTimeOffset(2025, 12, 2, 9, 30, 0, TimeSpan.Zero), latest.PublishedAt);
        Assert.Equal(new DateTimeOffset(2025, 11, 3, 18, 0, 0, TimeSpan.Zero), episodes[1].PublishedAt);
    }

    [Fact]
    public async Task ImportFallsBackToTheRssImageForArtwork()
    {
        var (show, _) = await new FeedImporter().ImportAsync(standIn.BaseUrl + "/feeds/loving-earth");

        Assert.Equal("https://loving-earth.example/art.png", show.ArtworkUrl);
    }
}
