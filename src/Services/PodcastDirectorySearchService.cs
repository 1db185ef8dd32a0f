/*
 * Turns a query into podcast feed candidates. Text gives library matches when the source is All,
 * followed by Apple directory search hits. An http or https URL skips the library: an Apple
 * podcast link becomes a directory lookup. Any other address gives one result, read either from
 * the feed itself or from the RSS link on the page it names, and throws when neither works.
 */
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml;
using TCast.Models;

namespace TCast.Services;

/// <summary>
/// Finds podcasts from a show title, creator, Apple Podcasts link, feed URL or domain. The Apple
/// directory is at https://itunes.apple.com unless TCAST_APPLE_SEARCH_URL names another.
/// </summary>
public sealed class PodcastDirectorySearchService
{
    private readonly HttpClient _http = new();
    private readonly FeedImporter _feedImporter = new();

    private static string AppleBaseUrl =>
        (Environment.GetEnvironmentVariable("TCAST_APPLE_SEARCH_URL") is { Length: > 0 } url ? url : "https://itunes.apple.com").TrimEnd('/');

    public async Task<IReadOnlyList<PodcastSearchResult>> SearchAsync(
        string query,
        PodcastSearchSource source,
        IReadOnlyList<PodcastShow> libraryShows,
        CancellationToken cancellationToken = default)
    {
        query = query.Trim();
        if (!query.Contains(' ') && query.Contains('.') && !query.Contains("://"))
        {
            query = "https://" + query;
        }

        if (Uri.TryCreate(query, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
        {
            var appleId = Regex.Match(uri.AbsolutePath, @"/id(\d+)");
            // An Apple host with /id and digits in the path, such as "/us/podcast/x/id123",
            // becomes "/lookup?id=123".
            if (uri.Host.EndsWith("apple.com", StringComparison.OrdinalIgnoreCase) && appleId.Success)
            {
                return await SearchAppleAsync("/lookup?id=" + appleId.Groups[1].Value, cancellationToken);
            }

            return [await FromFeedOrPageAsync(uri, cancellationToken)];
        }

        var results = new List<PodcastSearchResult>();
        if (source == PodcastSearchSource.All)
        {
            // A library match needs the query inside the title or author, ignoring case. These are
            // listed first and are not merged with directory hits for the same feed.
            results.AddRange(libraryShows
                .Where(show => show.Title.Contains(query, StringComparison.OrdinalIgnoreCase) || show.Author.Contains(query, StringComparison.OrdinalIgnoreCase))
                .Select(show => new PodcastSearchResult { Title = show.Title, Author = show.Author, FeedUrl = show.FeedUrl, SourceLabel = "Library" }));
        }

        results.AddRange(await SearchAppleAsync("/search?media=podcast&term=" + Uri.EscapeDataString(query), cancellationToken));
        return results;
    }

    /// <summary>
    /// A feed gives its show; an HTML page gives the feed that its RSS alternate link names.
    /// </summary>
    private async Task<PodcastSearchResult> FromFeedOrPageAsync(Uri uri, CancellationToken cancellationToken)
    {
        var feedUrl = uri.AbsoluteUri;
        // Only a non-RSS root or unparsable XML leads to reading the URL as a page; HTTP errors
        // propagate.
        try
        {
            return await FromFeedAsync(feedUrl);
        }
        catch (Exception ex) when (ex is InvalidOperationException or XmlException)
        {
            var html = await _http.GetStringAsync(uri, cancellationToken);
            // Takes the first <link> tag that holds both rel=alternate and the RSS type, with the
            // attributes in any order, by pattern matching on the raw HTML.
            var link = Regex.Matches(html, "<link\\b[^>]*>", RegexOptions.IgnoreCase)
                .Select(match => match.Value)
                .FirstOrDefault(tag => Regex.IsMatch(tag, "rel\\s*=\\s*[\"']?alternate", RegexOptions.IgnoreCase)
                    && Regex.IsMatch(tag, "type\\s*=\\s*[\"']?application/rss\\+xml", RegexOptions.IgnoreCase));
            // The href value must be quoted, or the tag counts as no link.
            var href = link is null ? null : Regex.Match(link, "href\\s*=\\s*[\"']([^\"']+)", RegexOptions.IgnoreCase);
            if (href is not { Success: true })
            {
                throw new InvalidOperationException("No podcast feed was found at " + feedUrl + ".", ex);
            }

            return await FromFeedAsync(new Uri(uri, WebUtility.HtmlDecode(href.Groups[1].Value)).AbsoluteUri);
        }
    }

    private async Task<PodcastSearchResult> FromFeedAsync(string feedUrl)
    {
        var (show, _) = await _feedImporter.ImportAsync(feedUrl);
        return new PodcastSearchResult { Title = show.Title, Author = show.Author, FeedUrl = feedUrl, SourceLabel = "Feed" };
    }

    private async Task<IReadOnlyList<PodcastSearchResult>> SearchAppleAsync(string pathAndQuery, CancellationToken cancellationToken)
    {
        await using var stream = await _http.GetStreamAsync(AppleBaseUrl + pathAndQuery, cancellationToken);
        // The Web options match property names ignoring case, so Apple's collectionName,
        // artistName and feedUrl bind to these properties.
        var response = await JsonSerializer.DeserializeAsync<AppleSearchResponse>(stream, JsonSerializerOptions.Web, cancellationToken);
        // A null body gives no results, and entries without a feed URL are dropped.
        return (response?.Results ?? [])
            .Where(item => !string.IsNullOrWhiteSpace(item.FeedUrl))
            .Select(item => new PodcastSearchResult { Title = item.CollectionName, Author = item.ArtistName, FeedUrl = item.FeedUrl, SourceLabel = "Apple Podcasts" })
            .ToList();
    }

    private sealed class AppleSearchResponse
    {
        public List<AppleSearchItem> Results { get; set; } = [];
    }

    private sealed class AppleSearchItem
    {
        public string CollectionName { get; set; } = "";
        public string ArtistName { get; set; } = "";
        public string FeedUrl { get; set; } = "";
    }
}
