/*
 * Declares two immutable records: a client event described by type, version, platform, client id
 * and domain, and a feedback message about a show, episode or release.
 */
using System.Net.Http.Json;

namespace TCast.Services;

public sealed record TCastClientEvent(
    string EventType,
    string Version,
    string Platform,
    string ClientId,
    string Domain
);

/// <summary>
/// The last four parameters default to empty strings, so callers may leave out the platform, client
/// id and recording fields.
/// </summary>
public sealed record TCastFeedback(
    string FromName,
    string FromContact,
    string ShowTitle,
    string ShowAuthor,
    string FeedUrl,
    string ShowUrl,
    int WpPostId,
    string PowerPressFeed,
    string EpisodeTitle,
    string EpisodeUrl,
    string EpisodeGuid,
    string ReleaseId,
    string ReleaseTitle,
    string ReleaseDate,
    double PlaybackPositionSeconds,
    string Subject,
    string Message,
    string Platform = "",
    string ClientId = "",
    string RecordingBase64 = "",
    string RecordingMime = "");
