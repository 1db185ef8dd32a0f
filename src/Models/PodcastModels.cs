/*
 * Models for a podcast client: recommended shows, transcript segments and search hits, incoming
 * recommendations, season choices, queue entries, and enums for sorting, retention, sharing and
 * time-announcement settings. Most classes build a one-sentence ListingSummary, and several return
 * it from ToString so a list control shows readable text. RecommendedShowLink runs its summary and
 * message through CleanSummary before composing its sentence. QueueItem wraps a PodcastEpisode and
 * reuses that episode's own ListingSummary.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace TCast.Models;

public sealed class RecommendedShowLink
{
    public string Title { get; set; } = "";
    public string Url { get; set; } = "";
    public string Network { get; set; } = "";
    public int Id { get; set; }
    public bool CanRemove { get; set; }
    public string EpisodeTitle { get; set; } = "";
    public string EpisodeUrl { get; set; } = "";
    public string Summary { get; set; } = "";
    public string Message { get; set; } = "";
    public int RecommendationCount { get; set; }
    public int SubscriberCount { get; set; }
    public string MastodonHandle { get; set; } = "";
    public List<int> OwnRecommendationIds { get; set; } = [];
    /// <summary>
    /// A blank or whitespace-only handle falls back to a fixed label, so the "Recommended by"
    /// clause never ends up empty.
    /// </summary>
    public string RecommenderLabel => string.IsNullOrWhiteSpace(MastodonHandle) ? "tCast" : MastodonHandle;
    public string ListingSummary
    {
        get
        {
            // Every missing field gets a placeholder, so the sentence keeps the same shape. For
            // example, with RecommendationCount 0 and SubscriberCount 12 it reads "...
            // Recommendation count unavailable. 12 subscribers." A count of 1 still reads "1
            // recommendations".
            var title = string.IsNullOrWhiteSpace(Title) ? "Recommended show" : Title;
            var network = string.IsNullOrWhiteSpace(Network) ? "Unknown network" : Network;
            var recommendationText = RecommendationCount > 0 ? $"{RecommendationCount} recommendations" : "Recommendation count unavailable";
            var subscriberText = SubscriberCount > 0 ? $"{SubscriberCount} subscribers" : "Subscriber count unavailable";
            var latestEpisode = string.IsNullOrWhiteSpace(EpisodeTitle) ? "" : $" Latest episode: {EpisodeTitle}.";
            // Both texts are cleaned with the same 320-character cap so that the comparison below
            // works on equally normalised strings.
            var cleanSummary = CleanSummary(Summary, 320);
            var cleanMessage = CleanSummary(Message, 320);
            var summaryText = string.IsNullOrWhiteSpace(cleanSummary) ? "" : $" Summary: {cleanSummary}";
            // The note is dropped when it matches the cleaned summary case-insensitively, so a
            // message copied from the summary is not read twice.
            var messageText = string.IsNullOrWhiteSpace(cleanMessage) || string.Equals(cleanMessage, cleanSummary, StringComparison.OrdinalIgnoreCase) ? "" : $" Note: {cleanMessage}";
            var source = $" Recommended by {RecommenderLabel}.";
            return $"{title}. Network: {network}. {recommendationText}. {subscriberText}.{latestEpisode}{summaryText}{messageText}{source}";
        }
    }

    public override string ToString() => ListingSummary;

    public static string CleanSummary(string value, int maxLength = 320)
    {
        // Null, empty and whitespace-only input all return an empty string, so callers never
        // receive null.
        if (string.IsNullOrWhiteSpace(value)) return "";
        // Strips anything shaped like a tag, lazily matching to the nearest '>', before decoding,
        // so encoded text such as "&lt;b&gt;" survives as literal "<b>" instead of being removed.
        // Tags become spaces so adjacent words do not merge.
        var text = Regex.Replace(value, "<.*?>", " ");
        text = WebUtility.HtmlDecode(text);
        text = Regex.Replace(text, @"\s+", " ").Trim();
        // A 330-character result keeps its first 320 characters, drops any trailing spaces from
        // that cut, and appends "...", so the output is at most maxLength plus three characters.
        return text.Length <= maxLength ? text : text[..maxLength].TrimEnd() + "...";
    }

    /// <summary>
    /// A new list is built on every call, so a caller can change or remove entries without
    /// affecting later calls. Id, counts and CanRemove stay at their defaults of zero and false.
    /// </summary>
    public static List<RecommendedShowLink> Defaults() =>
    [
        new() { Title = "StroongeCast", Url = "https://onj.me/media/stroongecast/index.php?xml_feed=y", Network = "StroongeCast" },
        new() { Title = "Double Tap", Url = "https://doubletaponair.com/feed/", Network = "Double Tap" },
        new() { Title = "The Tapped In Podcast", Url = "https://podcasts.apple.com/us/podcast/the-tapped-in-podcast/id1625900484", Network = "Tapped In" },
        new() { Title = "Access On", Url = "https://pinecast.com/feed/accesson", Network = "National Federation of the Blind" },
        new() { Title = "Nicole Loving Earth", Url = "https://podcasts.apple.com/us/podcast/nicole-loving-earth-podcast/id1678465003", Network = "Nicole Loving Earth" },
        new() { Title = "AppleVis Podcast", Url = "https://www.applevis.com/feed/podcasts", Network = "AppleVis" },
        new() { Title = "Higher Signals", Url = "https://podcasts.apple.com/us/podcast/higher-signals/id1894583201", Network = "Higher Signals" }
    ];
}

public sealed class TranscriptCue
{
    public long Id { get; set; }
    public long EpisodeId { get; set; }
    public TimeSpan Start { get; set; }
    public TimeSpan Duration { get; set; }
    public string Text { get; set; } = "";
    public string Source { get; set; } = "";
    public string VideoUrl { get; set; } = "";
}

public sealed class TranscriptSearchResult
{
    public long EpisodeId { get; set; }
    public string ShowTitle { get; set; } = "";
    public string EpisodeTitle { get; set; } = "";
    public TimeSpan Start { get; set; }
    public string Text { get; set; } = "";
    /// <summary>
    /// The start time is formatted as total hours, minutes and seconds, so a start of 25 hours
    /// reads "25:00:00".
    /// </summary>
    public string ListingSummary => $"{ShowTitle}. {EpisodeTitle}. {(int)Start.TotalHours:00}:{Start:mm\\:ss}. {Text}";
    public override string ToString() => ListingSummary;
}

public sealed class TCastRecommendation
{
    public string FromUser { get; set; } = "";
    public string Message { get; set; } = "";
    public string ShowTitle { get; set; } = "";
    public string FeedUrl { get; set; } = "";
    public string ShowUrl { get; set; } = "";
    public string ShowAuthor { get; set; } = "";
    public string ShowDescription { get; set; } = "";
    public string ArtworkUrl { get; set; } = "";
    public bool IncludeArtwork { get; set; }
    public string FromMastodonHandle { get; set; } = "";
    public string MastodonSharingMode { get; set; } = "";
    public bool AutoPostToMastodon { get; set; }
    public string OsName { get; set; } = "";
    public string EpisodeTitle { get; set; } = "";
    public string EpisodeUrl { get; set; } = "";
    public double StartSeconds { get; set; }
    public string Season { get; set; } = "";
    public string EpisodeNumber { get; set; } = "";
    public int RecommendationCount { get; set; }
    public int SubscriberCount { get; set; }
    /// <summary>
    /// ShowAuthor stands in for the network here. Unlike RecommendedShowLink, an empty ShowTitle
    /// gets no placeholder, and the class has no ToString override, so list controls must read this
    /// property directly.
    /// </summary>
    public string ListingSummary
    {
        get
        {
            var network = string.IsNullOrWhiteSpace(ShowAuthor) ? "Unknown network" : ShowAuthor;
            var recommendationText = RecommendationCount > 0 ? $"{RecommendationCount} recommendations" : "Recommendation count unavailable";
            var subscriberText = SubscriberCount > 0 ? $"{SubscriberCount} subscribers" : "Subscriber count unavailable";
            return $"{ShowTitle}. Network: {network}. {recommendationText}. {subscriberText}.";
        }
    }
}

public sealed class ShowSeasonOption
{
    public string Season { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public int EpisodeCount { get; set; }
    /// <summary>
    /// A count of 1 reads "1 episode"; any other count reads "N episodes".
    /// </summary>
    public string ListingSummary => EpisodeCount == 1 ? $"{DisplayName}. 1 episode." : $"{DisplayName}. {EpisodeCount} episodes.";
    public override string ToString() => ListingSummary;
}

public sealed class QueueItem
{
    public PodcastEpisode Episode { get; }
    /// <summary>
    /// Episode is set only in this constructor. ListingSummary dereferences it, so the episode
    /// passed in must be non-null for the listing to build.
    /// </summary>
    public QueueItem(PodcastEpisode episode) => Episode = episode;
    /// <summary>
    /// The "Queued. " prefix lets a queue entry be told apart from the same episode shown in an
    /// ordinary episode list.
    /// </summary>
    public string ListingSummary => "Queued. " + Episode.ListingSummary;
    public override string ToString() => ListingSummary;
}

/// <summary>
/// Enum members take the default numbering from zero, so FeedOrder is the value of an unset
/// EpisodeSortOrder.
/// </summary>
public enum EpisodeSortOrder
{
    FeedOrder,
    NewestFirst,
    OldestFirst
}

public enum LocalRetentionPeriod
{
    OneDay,
    OneWeek,
    OneMonth,
    Forever
}

/// <summary>
/// Disabled is the zero value, so a field of this type that was never assigned reads as Disabled.
/// </summary>
public enum MastodonSharingMode
{
    Disabled,
    TCastAccount,
    UserAccount
}

public enum RecommendationEndpointMode
{
    Random,
    TappedIn,
    EvvinexCreations
}

/// <summary>
/// None is the zero value, so an unassigned share scope means nothing is shared.
/// </summary>
public enum RecommendationShareScope
{
    None,
    CurrentEpisode,
    CurrentShow,
    DifferentEpisode,
    AnotherPodcast
}

public enum TimeAnnouncementFormat
{
    Natural,
    Short,
    Clock,
    SecondsOnly
}
