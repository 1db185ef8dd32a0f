/*
 * Pins the listing text of several models: placeholders and unavailable counts, summary cleanup
 * and note dropping, singular and plural forms, total hours in a time, and promotion link
 * counting.
 */
using TCast.Models;

namespace TCast.Tests;

public sealed class ListingRuleTests
{
    [Fact]
    public void RecommendedShowLinkFillsPlaceholdersAndTreatsZeroCountsAsUnavailable()
    {
        // A whitespace-only handle is expected to count as none, giving "Recommended by tCast.",
        // and zero counts read as unavailable.
        var link = new RecommendedShowLink { MastodonHandle = " " };

        Assert.Equal("Recommended show. Network: Unknown network. Recommendation count unavailable. Subscriber count unavailable. Recommended by tCast.", link.ToString());
    }

    [Fact]
    public void RecommendedShowLinkDropsANoteThatRepeatsTheSummary()
    {
        var link = new RecommendedShowLink
        {
            Title = "Tapped In",
            Network = "TI",
            RecommendationCount = 2,
            SubscriberCount = 3,
            EpisodeTitle = "Pilot",
            Summary = "<p>Great   show</p>",
            Message = "GREAT SHOW",
            MastodonHandle = "@ann"
        };

        // The summary loses its tags and repeated spaces. The message is left out because it
        // equals the cleaned summary, ignoring case.
        Assert.Equal("Tapped In. Network: TI. 2 recommendations. 3 subscribers. Latest episode: Pilot. Summary: Great show Recommended by @ann.", link.ListingSummary);
        link.Message = "Listen";
        Assert.EndsWith("Summary: Great show Note: Listen Recommended by @ann.", link.ListingSummary);
    }

    /// <summary>
    /// The third case expects a limit of 4 to keep "abc" and add three dots; whitespace alone gives
    /// an empty string.
    /// </summary>
    [Theory]
    [InlineData("<b>Tom</b>&amp;\n\n  Jerry ", 320, "Tom & Jerry")]
    [InlineData("&lt;b&gt; kept", 320, "<b> kept")]
    [InlineData("abc def", 4, "abc...")]
    [InlineData("  ", 320, "")]
    public void CleanSummaryStripsTagsDecodesEntitiesFoldsWhitespaceAndCuts(string value, int maxLength, string expected)
    {
        Assert.Equal(expected, RecommendedShowLink.CleanSummary(value, maxLength));
    }

    [Theory]
    [InlineData(1, "Season 1. 1 episode.")]
    [InlineData(2, "Season 1. 2 episodes.")]
    public void SeasonOptionUsesTheSingularForOneEpisode(int episodeCount, string expected)
    {
        Assert.Equal(expected, new ShowSeasonOption { DisplayName = "Season 1", EpisodeCount = episodeCount }.ToString());
    }

    [Fact]
    public void TranscriptResultShowsTheTotalHours()
    {
        var result = new TranscriptSearchResult { ShowTitle = "Show", EpisodeTitle = "Pilot", Start = new TimeSpan(1, 1, 2, 3), Text = "Hello" };

        // TimeSpan(1, 1, 2, 3) is one day, 1 hour, 2 minutes and 3 seconds, so the expected hours
        // are 25 rather than the hour component 1.
        Assert.Equal("Show. Pilot. 25:02:03. Hello", result.ListingSummary);
    }

    [Fact]
    public void PromotionCountsOnlyLinksWithAUrlAndOpensTheFirst()
    {
        var promotion = new TCastPromotion { Title = "New", Message = "Hi" };
        // With no links, the placement is expected to read general and PrimaryUrl to be empty.
        Assert.Equal("New. Hi. Placement general. 0 links.", promotion.ListingSummary);
        Assert.Equal("", promotion.PrimaryUrl);

        promotion.Placement = "start";
        // The blank " " URL is not counted, and PrimaryUrl skips it to the first real address.
        promotion.Links = [new() { Url = " " }, new() { Url = "https://a.example" }, new() { Url = "https://b.example" }];
        Assert.Equal("New. Hi. Placement start. 2 links.", promotion.ListingSummary);
        Assert.Equal("https://a.example", promotion.PrimaryUrl);
        promotion.Links.RemoveAt(2);
        Assert.EndsWith("1 link.", promotion.ListingSummary);
    }
}
