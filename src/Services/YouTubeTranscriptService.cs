/*
 * Finds a show's YouTube videos, matches each podcast episode to one by shared title words, and
 * stores that video's captions as transcript cues. IndexShowAsync drives the flow: GetVideosAsync
 * resolves the show's URL into videos once, FindBestVideoMatch picks a video per episode,
 * GetCaptionsAsync fetches and parses its caption track, and the database saves the cues. Video
 * data and caption locations are pulled from page HTML, feeds and embedded JSON with regular
 * expressions and parsers.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Text.Json;
using System.Xml.Linq;
using TCast.Models;

namespace TCast.Services;

public sealed class YouTubeTranscriptService
{
    /// <summary>
    /// One client is reused for every page, feed and caption request this instance makes.
    /// </summary>
    private readonly HttpClient _http = new();

    /// <summary>
    /// Episodes are handled one at a time; those with no matching video or no cues are skipped and
    /// not counted, so the result is the number of episodes whose cues were saved.
    /// </summary>
    public async Task<int> IndexShowAsync(PodcastShow show, IReadOnlyList<PodcastEpisode> episodes, PodcastDatabase database, IProgress<string>? progress = null)
    {
        if (string.IsNullOrWhiteSpace(show.YouTubeUrl))
        {
            throw new InvalidOperationException("This podcast does not have a matching YouTube source.");
        }

        var videos = await GetVideosAsync(show.YouTubeUrl);
        var indexed = 0;
        foreach (var episode in episodes)
        {
            var video = FindBestVideoMatch(episode, videos);
            if (video == null)
            {
                continue;
            }

            var cues = await GetCaptionsAsync(video.Value.Id, video.Value.Url);
            if (cues.Count == 0)
            {
                continue;
            }

            await database.SaveTranscriptCuesAsync(episode.Id, cues);
            indexed++;
            progress?.Report($"Indexed transcript for {episode.Title}.");
        }

        return indexed;
    }

    /// <summary>
    /// A list query parameter loads the playlist feed, and a v parameter, or else a /shorts/ or
    /// /embed/ path, adds that video. Only if neither yields anything is the page itself scraped.
    /// </summary>
    private async Task<IReadOnlyList<YouTubeVideo>> GetVideosAsync(string source)
    {
        if (!Uri.TryCreate(source, UriKind.Absolute, out var uri))
        {
            throw new InvalidOperationException("Enter a valid YouTube playlist, channel, video, or page URL.");
        }

        var videos = new List<YouTubeVideo>();
        var query = ParseQuery(uri.Query);
        var playlistId = query.TryGetValue("list", out var listValue) ? listValue : null;
        if (!string.IsNullOrWhiteSpace(playlistId))
        {
            videos.AddRange(await GetPlaylistVideosAsync(playlistId));
        }

        var videoId = query.TryGetValue("v", out var videoValue) ? videoValue : null;
        videoId ??= ExtractVideoIdFromPath(uri);
        if (!string.IsNullOrWhiteSpace(videoId))
        {
            videos.Add(await GetVideoAsync(videoId));
        }

        if (videos.Count == 0)
        {
            var html = await _http.GetStringAsync(uri);
            // Every quoted videoId value in the page, deduplicated in first-seen order.
            var videoIds = Regex.Matches(html, "\"videoId\"\\s*:\\s*\"(?<id>[^\"]+)\"")
                .Select(match => match.Groups["id"].Value)
                .Distinct()
                .ToList();

            foreach (var id in videoIds)
            {
                if (videos.Any(video => video.Id == id))
                {
                    continue;
                }

                videos.Add(await GetVideoAsync(id));
                // Caps scraping at 80 videos, so at most 80 extra page requests.
                if (videos.Count >= 80)
                {
                    break;
                }
            }
        }

        // Drops repeated ids, keeping the first, e.g. a URL naming both a playlist and one of its
        // videos.
        return videos
            .GroupBy(video => video.Id)
            .Select(group => group.First())
            .ToList();
    }

    private async Task<IReadOnlyList<YouTubeVideo>> GetPlaylistVideosAsync(string playlistId)
    {
        // Reads the playlist's Atom feed; entries without a videoId are dropped and a rootless
        // document gives an empty list.
        var feedUrl = $"https://www.youtube.com/feeds/videos.xml?playlist_id={Uri.EscapeDataString(playlistId)}";
        var xml = await _http.GetStringAsync(feedUrl);
        var document = XDocument.Parse(xml);
        var atom = (XNamespace)"http://www.w3.org/2005/Atom";
        var yt = (XNamespace)"http://www.youtube.com/xml/schemas/2015";
        return document.Root?.Elements(atom + "entry")
            .Select(entry =>
            {
                var id = entry.Element(yt + "videoId")?.Value.Trim() ?? "";
                return new YouTubeVideo(id, WebUtility.HtmlDecode(entry.Element(atom + "title")?.Value.Trim() ?? ""), $"https://www.youtube.com/watch?v={id}");
            })
            .Where(video => !string.IsNullOrWhiteSpace(video.Id))
            .ToList()
            ?? [];
    }

    private async Task<YouTubeVideo> GetVideoAsync(string videoId)
    {
        var url = $"https://www.youtube.com/watch?v={Uri.EscapeDataString(videoId)}";
        var html = await _http.GetStringAsync(url);
        var titleMatch = Regex.Match(html, "<title>(?<title>.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        // Prefers the first JSON title string in the page, matched case-insensitively, then the
        // HTML title element; the " - YouTube" suffix is stripped either way.
        var title = ExtractJsonString(html, "title") ?? titleMatch.Groups["title"].Value;

        title = WebUtility.HtmlDecode(title.Replace(" - YouTube", "", StringComparison.OrdinalIgnoreCase).Trim());
        return new YouTubeVideo(videoId, title, url);
    }

    /// <summary>
    /// A page without caption tracks gives an empty list rather than an error; the track is
    /// requested as TTML.
    /// </summary>
    private async Task<IReadOnlyList<TranscriptCue>> GetCaptionsAsync(string videoId, string videoUrl)
    {
        var html = await _http.GetStringAsync(videoUrl);
        var baseUrl = ExtractCaptionBaseUrl(html);
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            return [];
        }

        var separator = baseUrl.Contains('?') ? "&" : "?";
        var xml = await _http.GetStringAsync(baseUrl + separator + "fmt=ttml");
        var document = XDocument.Parse(xml);
        // Both text and p elements are read, matched by local name so any namespace works.
        return document.Descendants()
            .Where(element => element.Name.LocalName is "text" or "p")
            .Select(element =>
            {
                // start holds plain seconds and begin a TTML time; with neither the cue starts at
                // zero. dur is tried as plain seconds first, so 2.5 is 2.5 s and 00:00:02.5 falls
                // through to ParseTtmlTime.
                var start = ParseSeconds(element.Attribute("start")?.Value) ?? ParseTtmlTime(element.Attribute("begin")?.Value) ?? TimeSpan.Zero;
                var duration = ParseSeconds(element.Attribute("dur")?.Value) ?? ParseTtmlTime(element.Attribute("dur")?.Value) ?? TimeSpan.Zero;
                var text = WebUtility.HtmlDecode(element.Value).Trim();
                return new TranscriptCue
                {
                    EpisodeId = 0,
                    Source = "YouTube",
                    VideoUrl = videoUrl,
                    Start = start,
                    Duration = duration,
                    Text = Regex.Replace(text, "\\s+", " "),
                };
            })
            .Where(cue => !string.IsNullOrWhiteSpace(cue.Text))
            .ToList();
    }

    private readonly record struct YouTubeVideo(string Id, string Title, string Url);

    /// <summary>
    /// Scores each video by title tokens shared with the episode and requires at least min(3,
    /// episode token count). For "The Future of AI and Robotics" the tokens are future and
    /// robotics, so a video needs both. Ties keep video-list order because OrderByDescending is
    /// stable.
    /// </summary>
    private static YouTubeVideo? FindBestVideoMatch(PodcastEpisode episode, IReadOnlyList<YouTubeVideo> videos)
    {
        var episodeTokens = Tokenize(episode.Title);
        if (episodeTokens.Count == 0)
        {
            return null;
        }

        return videos
            .Select(video => new
            {
                Video = video,
                Score = Tokenize(video.Title).Intersect(episodeTokens).Count(),
            })
            .Where(item => item.Score >= Math.Min(3, episodeTokens.Count))
            .OrderByDescending(item => item.Score)
            .Select(item => (YouTubeVideo?)item.Video)
            .FirstOrDefault();
    }

    /// <summary>
    /// Keeps runs of three or more ASCII letters or digits and drops four common words; shorter
    /// words never count.
    /// </summary>
    private static HashSet<string> Tokenize(string value)
    {
        return Regex.Matches(value.ToLowerInvariant(), "[a-z0-9]{3,}")
            .Select(match => match.Value)
            .Where(token => token is not ("the" or "and" or "for" or "with"))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    private static string? ExtractVideoIdFromPath(Uri uri)
    {
        var match = Regex.Match(uri.AbsolutePath, @"/(shorts|embed)/(?<id>[^/?#]+)", RegexOptions.IgnoreCase);
        return match.Success ? match.Groups["id"].Value : null;
    }

    /// <summary>
    /// Pairs without an equals sign are ignored; names and values are unescaped and names compare
    /// case-insensitively.
    /// </summary>
    private static Dictionary<string, string> ParseQuery(string query)
    {
        return query.TrimStart('?')
            .Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(part => part.Split('=', 2))
            .Where(parts => parts.Length == 2)
            .ToDictionary(parts => Uri.UnescapeDataString(parts[0]), parts => Uri.UnescapeDataString(parts[1]), StringComparer.OrdinalIgnoreCase);
    }

    private static string? ExtractCaptionBaseUrl(string html)
    {
        // The captionTracks array text is cut from the page, escapes undone, and wrapped in
        // brackets to parse as JSON; the first track whose languageCode starts with en wins.
        var tracksMatch = Regex.Match(html, "\"captionTracks\"\\s*:\\s*\\[(?<tracks>.*?)\\]", RegexOptions.Singleline);
        if (!tracksMatch.Success)
        {
            return null;
        }

        var raw = tracksMatch.Groups["tracks"].Value.Replace("\\u0026", "&");
        using var json = JsonDocument.Parse("[" + Regex.Unescape(raw) + "]");
        foreach (var item in json.RootElement.EnumerateArray())
        {
            var language = item.TryGetProperty("languageCode", out var languageElement) ? languageElement.GetString() ?? "" : "";
            if (language.StartsWith("en", StringComparison.OrdinalIgnoreCase) && item.TryGetProperty("baseUrl", out var baseUrlElement))
            {
                return baseUrlElement.GetString();
            }
        }

        // An empty track list gives a default element here, which is not an object, so it gives
        // null.
        var first = json.RootElement.EnumerateArray().FirstOrDefault();
        return first.ValueKind == JsonValueKind.Object && first.TryGetProperty("baseUrl", out var firstBaseUrl) ? firstBaseUrl.GetString() : null;
    }

    private static string? ExtractJsonString(string html, string propertyName)
    {
        // Backslash escapes are allowed inside the value, so an escaped quote does not end the
        // match.
        var match = Regex.Match(html, "\"" + propertyName + "\"\\s*:\\s*\"(?<value>(?:\\\\.|[^\"])*)\"", RegexOptions.IgnoreCase);
        return match.Success ? Regex.Unescape(match.Groups["value"].Value) : null;
    }

    private static TimeSpan? ParseSeconds(string? value)
    {
        // Invariant culture makes 1.5 parse the same under any locale; null or unparsable text
        // gives null.
        return double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds)
            ? TimeSpan.FromSeconds(seconds)
            : null;
    }

    private static TimeSpan? ParseTtmlTime(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // A trailing s marks seconds, e.g. 12.5s is 12.5 seconds; other values such as
        // 00:01:02.500 go to TimeSpan.TryParse.
        if (value.EndsWith("s", StringComparison.OrdinalIgnoreCase))
        {
            return ParseSeconds(value[..^1]);
        }

        return TimeSpan.TryParse(value, out var time) ? time : null;
    }
}
