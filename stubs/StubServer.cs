/*
 * Builds a web app that serves feed files from data/feeds and a small HTML page per feed whose RSS
 * alternate link points at that feed. It answers search and lookup in Apple's response shape over
 * data/apple.json, keeps recommendations in memory for the life of the process, and returns
 * data/promotions.json as is.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TCast.Stubs;

/// <summary>
/// Stand-in for the servers that TCast talks to: podcast hosts (/feeds, /sites), Apple's podcast
/// directory (/apple) and the tCast server (/recommendations, /promotions). Its data is in data/.
/// </summary>
public static class StubServer
{
    private static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "data");
    private static readonly JsonDocumentOptions AllowComments = new() { CommentHandling = JsonCommentHandling.Skip };

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var recommendations = new List<StoredRecommendation>();

        app.MapGet("/feeds/{name}", (string name) =>
        {
            var path = FeedPath(name);
            return File.Exists(path) ? Results.File(path, "application/rss+xml") : Results.NotFound();
        });

        app.MapGet("/sites/{name}", (string name) => File.Exists(FeedPath(name))
            ? Results.Content($"<!DOCTYPE html>\n<html><head><title>{name}</title>\n<link rel=\"alternate\" type=\"application/rss+xml\" href=\"/feeds/{name}\">\n</head><body><p>The {name} podcast.</p></body></html>", "text/html")
            : Results.NotFound());

        // Only term is read here; the media parameter the client sends is ignored. A hit just
        // needs every word inside the entry's name and artist, whereas Apple's search with
        // media=podcast returns podcasts only.
        app.MapGet("/apple/search", (HttpRequest request, string term) =>
        {
            var words = term.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return AppleResults(request, entry => words.All(word =>
                ((string?)entry["collectionName"] + " " + (string?)entry["artistName"]).Contains(word, StringComparison.OrdinalIgnoreCase)));
        });

        app.MapGet("/apple/lookup", (HttpRequest request, long id) =>
            AppleResults(request, entry => (long?)entry["collectionId"] == id));

        app.MapPost("/recommendations", (HttpRequest request, StoredRecommendation recommendation) =>
        {
            lock (recommendations)
            {
                recommendation.Id = recommendations.Count == 0 ? 1 : recommendations.Max(item => item.Id) + 1;
                recommendations.Add(recommendation);
            }

            return Results.Json(new { ok = true, id = recommendation.Id, shareUrl = $"{BaseUrl(request)}/recommendations/{recommendation.Id}" });
        });

        app.MapGet("/recommendations", (string? viewer) =>
        {
            lock (recommendations)
            {
                // One item per show, described by its newest recommendation.
                var shows = recommendations.GroupBy(item => item.FeedUrl).Select(show =>
                {
                    var newest = show.MaxBy(item => item.Id)!;
                    var own = show.Where(item => IsOwn(item, viewer)).Select(item => item.Id).ToList();
                    return new
                    {
                        id = newest.Id,
                        feedUrl = newest.FeedUrl,
                        siteUrl = newest.ShowUrl,
                        showTitle = newest.ShowTitle,
                        author = newest.ShowAuthor,
                        showDescription = newest.ShowDescription,
                        episodeTitle = newest.EpisodeTitle,
                        episodeUrl = newest.EpisodeUrl,
                        message = newest.Message,
                        mastodonHandle = newest.FromMastodonHandle,
                        recommendationCount = show.Count(),
                        ownRecommendationIds = own,
                        canRemove = own.Count > 0,
                        subscriberCount = 0
                    };
                }).ToList();
                return Results.Json(new { recommendations = shows });
            }
        });

        app.MapPost("/recommendations/remove", (RemoveRequest request) =>
        {
            lock (recommendations)
            {
                var recommendation = recommendations.FirstOrDefault(item => item.Id == request.Id);
                if (recommendation is null) return Results.NotFound();
                if (!IsOwn(recommendation, request.ViewerHandle)) return Results.StatusCode(StatusCodes.Status403Forbidden);
                recommendations.Remove(recommendation);
                return Results.Json(new { ok = true });
            }
        });

        app.MapGet("/promotions", () => Results.Json(ReadData("promotions.json")));

        return app;
    }

    private static string FeedPath(string name) => Path.Combine(DataFolder, "feeds", Path.GetFileName(name) + ".xml");

    private static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}";

    private static bool IsOwn(StoredRecommendation recommendation, string? viewerHandle) =>
        !string.IsNullOrWhiteSpace(viewerHandle) && string.Equals(recommendation.FromMastodonHandle, viewerHandle, StringComparison.Ordinal);

    private static JsonNode ReadData(string fileName) =>
        JsonNode.Parse(File.ReadAllText(Path.Combine(DataFolder, fileName)), documentOptions: AllowComments)!;

    /// <summary>
    /// Apple's result shape from the catalogue entries that match; a relative feedUrl is made
    /// absolute on the request's own base.
    /// </summary>
    private static IResult AppleResults(HttpRequest request, Func<JsonNode, bool> matches)
    {
        var results = ReadData("apple.json").AsArray().Select(entry => entry!).Where(matches).ToList();
        foreach (var entry in results)
        {
            if (((string?)entry["feedUrl"])?.StartsWith('/') == true)
            {
                entry["feedUrl"] = BaseUrl(request) + (string?)entry["feedUrl"];
            }
        }

        return Results.Json(new JsonObject { ["resultCount"] = results.Count, ["results"] = new JsonArray([.. results.Select(entry => entry.DeepClone())]) });
    }

    /// <summary>
    /// What the stand-in keeps of a posted recommendation.
    /// </summary>
    public sealed class StoredRecommendation
    {
        public int Id { get; set; }
        public string ShowTitle { get; set; } = "";
        public string FeedUrl { get; set; } = "";
        public string ShowUrl { get; set; } = "";
        public string ShowAuthor { get; set; } = "";
        public string ShowDescription { get; set; } = "";
        public string EpisodeTitle { get; set; } = "";
        public string EpisodeUrl { get; set; } = "";
        public string Message { get; set; } = "";
        public string FromMastodonHandle { get; set; } = "";
    }

    public sealed record RemoveRequest(int Id, string ViewerHandle);
}
