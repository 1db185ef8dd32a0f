/*
 * Record with value equality that groups a show, an episode, a feed URL and a source label.
 */
using TCast.Models;

namespace TCast.Services;

public sealed record PodcastEpisodeMediaFallback(
    PodcastShow Show,
    PodcastEpisode Episode,
    string FeedUrl,
    string SourceLabel);
