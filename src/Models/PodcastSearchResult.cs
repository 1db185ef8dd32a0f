/*
 * Holds one search hit, labelled Library, Feed or Apple Podcasts by where it came from.
 */
namespace TCast.Models;

public sealed class PodcastSearchResult
{
    public string Title { get; set; } = "";
    public string Author { get; set; } = "";
    public string FeedUrl { get; set; } = "";
    public string SourceLabel { get; set; } = "";
    /// <summary>
    /// A blank author is left out, as in "X. Feed.".
    /// </summary>
    public string ListingSummary => string.IsNullOrWhiteSpace(Author) ? $"{Title}. {SourceLabel}." : $"{Title}. {Author}. {SourceLabel}.";
    public override string ToString() => ListingSummary;
}
