/*
 * Downloads an RSS feed and maps its channel to a PodcastShow and its items, in document order, to
 * PodcastEpisodes. A few fields come from the iTunes podcast namespace. Any missing element comes
 * out as an empty string through Text.
 */
using System.Globalization;
using System.Net.Http;
using System.Xml.Linq;
using TCast.Models;

namespace TCast.Services;

public sealed class FeedImporter
{
    private static readonly XNamespace Itunes = "http://www.itunes.com/dtds/podcast-1.0.dtd";
    private readonly HttpClient _http = new();

    /// <summary>
    /// Reads an RSS 2.0 podcast feed. A document with no RSS channel throws
    /// InvalidOperationException; HTTP and XML errors propagate to the caller.
    /// </summary>
    public async Task<(PodcastShow Show, IReadOnlyList<PodcastEpisode> Episodes)> ImportAsync(string feedUrl)
    {
        await using var stream = await _http.GetStreamAsync(feedUrl);
        var document = await XDocument.LoadAsync(stream, LoadOptions.None, CancellationToken.None);
        // The root must be named rss with no namespace. Anything else, such as an Atom feed or an
        // HTML page that happens to parse as XML, leaves channel null.
        var channel = document.Root?.Name == "rss" ? document.Root.Element("channel") : null;
        if (channel is null)
        {
            throw new InvalidOperationException("The address is not an RSS podcast feed.");
        }

        // FeedUrl is the address passed in. For artwork, the itunes:image href wins over the RSS
        // image/url, and with neither the value is empty.
        var show = new PodcastShow
        {
            Title = Text(channel.Element("title")),
            Author = Text(channel.Element(Itunes + "author")),
            Description = Text(channel.Element("description")),
            FeedUrl = feedUrl,
            SiteUrl = Text(channel.Element("link")),
            ArtworkUrl = (string?)channel.Element(Itunes + "image")?.Attribute("href")
                ?? Text(channel.Element("image")?.Element("url"))
        };
        var episodes = channel.Elements("item").Select(item => new PodcastEpisode
        {
            Title = Text(item.Element("title")),
            EpisodeUrl = (string?)item.Element("enclosure")?.Attribute("url") ?? "",
            PublishedAt = DateTimeOffset.TryParse(Text(item.Element("pubDate")), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var published)
                ? published
                : null,
            Season = Text(item.Element(Itunes + "season")),
            EpisodeNumber = Text(item.Element(Itunes + "episode"))
        }).ToList();
        return (show, episodes);
    }

    private static string Text(XElement? element) => element?.Value.Trim() ?? "";
}
