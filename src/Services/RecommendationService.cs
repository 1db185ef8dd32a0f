/*
 * Sends, lists and removes show recommendations through a configured HTTP endpoint, with JSON in
 * both directions. SendAsync posts a recommendation, GetAsync fetches the list (optionally for a
 * named viewer), and RemoveAsync posts to the endpoint's "/remove" sub-path. Listed entries arrive
 * as loosely filled RecommendationDto records, and ToRecommendedShowLink turns them into display
 * links by taking the first non-blank value from several alternative fields. A single HttpClient
 * is reused across all calls on an instance.
 */
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using TCast.Models;

namespace TCast.Services;

public sealed class RecommendationService
{
    private readonly HttpClient _http = new();

    /// <summary>
    /// A blank endpoint throws before any request is made, and a non-success status throws from
    /// EnsureSuccessStatusCode.
    /// </summary>
    public async Task<RecommendationSendResult> SendAsync(string endpointUrl, TCastRecommendation recommendation)
    {
        if (string.IsNullOrWhiteSpace(endpointUrl))
        {
            throw new InvalidOperationException("Recommendation sharing endpoint is not configured.");
        }

        using var response = await _http.PostAsJsonAsync(endpointUrl, recommendation);
        response.EnsureSuccessStatusCode();
        var body = await response.Content.ReadAsStringAsync();
        // An empty body or a JSON null still yields a RecommendationSendResult of true, 0 and an
        // empty string, so callers never receive null.
        return (string.IsNullOrWhiteSpace(body) ? null : JsonSerializer.Deserialize<RecommendationSendResult>(body, JsonSerializerOptions.Web))
            ?? new RecommendationSendResult(true, 0, "");
    }

    /// <summary>
    /// Unlike SendAsync, a blank endpoint here quietly returns an empty list rather than throwing.
    /// </summary>
    public async Task<IReadOnlyList<RecommendedShowLink>> GetAsync(string endpointUrl, string? viewerHandle)
    {
        if (string.IsNullOrWhiteSpace(endpointUrl))
        {
            return Array.Empty<RecommendedShowLink>();
        }

        var url = endpointUrl;
        if (!string.IsNullOrWhiteSpace(viewerHandle))
        {
            var separator = endpointUrl.Contains('?') ? "&" : "?";
            url = endpointUrl + separator + "viewer=" + Uri.EscapeDataString(viewerHandle);
        }

        // A non-success status throws an HttpRequestException. A null payload or missing list
        // produces an empty list.
        var payload = await _http.GetFromJsonAsync<RecommendationListResponse>(url);
        return payload?.Recommendations?
            .Select(ToRecommendedShowLink)
            .ToList()
            ?? new List<RecommendedShowLink>();
    }

    /// <summary>
    /// The id check runs before any request. The endpoint is not checked for blankness here.
    /// </summary>
    public async Task RemoveAsync(string endpointUrl, int recommendationId, string viewerHandle)
    {
        if (recommendationId <= 0)
        {
            throw new InvalidOperationException("Select one of your recommendations to remove.");
        }

        // The trailing slash is trimmed so both "…/recs" and "…/recs/" map to "…/recs/remove".
        var url = endpointUrl.TrimEnd('/') + "/remove";
        using var response = await _http.PostAsJsonAsync(url, new RecommendationRemoveRequest(recommendationId, viewerHandle));
        response.EnsureSuccessStatusCode();
    }

    private static RecommendedShowLink ToRecommendedShowLink(RecommendationDto dto)
    {
        // The feed URL wins over the site URL. When no title field is filled in, the title is
        // derived from this URL, and the network falls back to the title.
        var url = FirstNonEmpty(dto.FeedUrl, dto.SiteUrl);
        var title = FirstNonEmpty(dto.Title, dto.ShowTitle, dto.FeedTitle, dto.EpisodeTitle, ReadableTitleFromUrl(url));
        var network = FirstNonEmpty(dto.Network, dto.Author, title);

        return new RecommendedShowLink
        {
            Id = dto.Id,
            Title = title,
            Url = url,
            Network = network,
            EpisodeTitle = dto.EpisodeTitle,
            EpisodeUrl = dto.EpisodeUrl,
            Summary = FirstNonEmpty(dto.Summary, dto.Description, dto.ShowDescription),
            Message = dto.Message,
            MastodonHandle = dto.MastodonHandle,
            CanRemove = dto.CanRemove,
            OwnRecommendationIds = dto.OwnRecommendationIds ?? new List<int>(),
            RecommendationCount = dto.RecommendationCount,
            SubscriberCount = dto.SubscriberCount
        };
    }

    /// <summary>
    /// Whitespace-only values count as empty; if every value is empty, the result is "" rather than
    /// null.
    /// </summary>
    private static string FirstNonEmpty(params string[] values)
    {
        foreach (var value in values)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
        }

        return "";
    }

    private static string ReadableTitleFromUrl(string value)
    {
        if (!Uri.TryCreate(value, UriKind.Absolute, out var uri))
        {
            return "";
        }

        var host = uri.Host.StartsWith("www.", StringComparison.OrdinalIgnoreCase)
            ? uri.Host[4..]
            : uri.Host;
        var label = host.Split('.', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "";
        if (string.IsNullOrWhiteSpace(label))
        {
            return "";
        }

        var spaced = label.Replace('-', ' ').Replace('_', ' ');
        // Title casing uses the invariant culture, so one URL gives the same title on every machine.
        return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(spaced);
    }
}

/// <summary>
/// The list is read from the "recommendations" property; if it is absent, the initializer leaves an
/// empty list.
/// </summary>
internal sealed class RecommendationListResponse
{
    [JsonPropertyName("recommendations")]
    public List<RecommendationDto> Recommendations { get; set; } = new();
}

/// <summary>
/// String properties default to "" so that fields missing from the JSON are skipped by
/// FirstNonEmpty. OwnRecommendationIds may stay null and is replaced with an empty list during
/// mapping.
/// </summary>
internal sealed class RecommendationDto
{
    public int Id { get; set; }
    public string Title { get; set; } = "";
    public string ShowTitle { get; set; } = "";
    public string FeedTitle { get; set; } = "";
    public string FeedUrl { get; set; } = "";
    public string SiteUrl { get; set; } = "";
    public string Network { get; set; } = "";
    public string Author { get; set; } = "";
    public string EpisodeTitle { get; set; } = "";
    public string EpisodeUrl { get; set; } = "";
    public string Summary { get; set; } = "";
    public string Description { get; set; } = "";
    public string ShowDescription { get; set; } = "";
    public string Message { get; set; } = "";
    public string MastodonHandle { get; set; } = "";
    public bool CanRemove { get; set; }
    public List<int>? OwnRecommendationIds { get; set; }
    public int RecommendationCount { get; set; }
    public int SubscriberCount { get; set; }
}
