/*
 * Holds one feed item as FeedImporter maps it; ToString gives the listing text.
 */
namespace TCast.Models;

public sealed class PodcastEpisode
{
    public string Title { get; set; } = "";
    /// <summary>
    /// The media file, from the feed item's enclosure.
    /// </summary>
    public string EpisodeUrl { get; set; } = "";
    public string Season { get; set; } = "";
    public string EpisodeNumber { get; set; } = "";
    public DateTimeOffset? PublishedAt { get; set; }
    /// <summary>
    /// The date uses the current culture's short format, and an undated episode reads just
    /// "Title.".
    /// </summary>
    public string ListingSummary => PublishedAt is { } published ? $"{Title}. Published {published:d}." : $"{Title}.";
    public override string ToString() => ListingSummary;
}
