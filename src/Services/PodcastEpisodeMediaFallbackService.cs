/*
 * Looks up alternative feeds for a show in the Apple Podcasts directory and returns the first one
 * that carries a recognizably matching episode with a different media URL. FindFallbackAsync
 * builds a title-and-author query, ranks the search results with OrderCandidates, and imports each
 * candidate feed in turn. FindMatchingEpisode then tries an exact normalized title match, and
 * falls back to same-day episodes scored by word overlap. NormalizeForMatch is shared by every
 * comparison, so titles and authors are always compared in the same reduced form.
 */
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using TCast.Models;

namespace TCast.Services;

public sealed class PodcastEpisodeMediaFallbackService
{
    private readonly FeedImporter _feedImporter = new();
    private readonly PodcastDirectorySearchService _directorySearch = new();

    /// <summary>
    /// Returns null when the query is blank, no candidate matches, or every import fails. Caller
    /// cancellation is checked between candidates but is not passed to the feed import.
    /// </summary>
    public async Task<PodcastEpisodeMediaFallback?> FindFallbackAsync(
        PodcastShow show,
        PodcastEpisode episode,
        IReadOnlyList<PodcastShow> libraryShows,
        CancellationToken cancellationToken = default)
    {
        var query = BuildSearchQuery(show);
        if (string.IsNullOrWhiteSpace(query))
        {
            return null;
        }

        var results = await _directorySearch.SearchAsync(query, PodcastSearchSource.ApplePodcasts, libraryShows, cancellationToken);
        foreach (var result in OrderCandidates(results, show))
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The show's own feed is skipped because it would only return the media URL that
            // already failed.
            if (string.IsNullOrWhiteSpace(result.FeedUrl) ||
                string.Equals(result.FeedUrl, show.FeedUrl, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Network, timeout and feed-parse errors from a single candidate are swallowed so the
            // loop moves on to the next one. A TaskCanceledException is swallowed only when the
            // caller has not cancelled, so a real cancellation still propagates.
            try
            {
                var (candidateShow, candidateEpisodes) = await _feedImporter.ImportAsync(result.FeedUrl);
                var candidateEpisode = FindMatchingEpisode(episode, candidateEpisodes);
                if (candidateEpisode is null ||
                    string.IsNullOrWhiteSpace(candidateEpisode.EpisodeUrl) ||
                    string.Equals(candidateEpisode.EpisodeUrl, episode.EpisodeUrl, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                return new PodcastEpisodeMediaFallback(candidateShow, candidateEpisode, result.FeedUrl, result.SourceLabel);
            }
            catch (HttpRequestException)
            {
            }
            catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (System.Xml.XmlException)
            {
            }
        }

        return null;
    }

    /// <summary>
    /// A title "Daily Tech" with author "Jo Ray" gives the query "Daily Tech Jo Ray"; a blank
    /// author leaves the title alone.
    /// </summary>
    private static string BuildSearchQuery(PodcastShow show)
        => string.IsNullOrWhiteSpace(show.Author) ? show.Title : show.Title + " " + show.Author;

    /// <summary>
    /// Results are ranked exact normalized title first, then an author that contains the show's
    /// author, then alphabetically by title. A blank show author gives every result false on the
    /// second key.
    /// </summary>
    private static IEnumerable<PodcastSearchResult> OrderCandidates(IEnumerable<PodcastSearchResult> results, PodcastShow show)
    {
        var showTitle = NormalizeForMatch(show.Title);
        var showAuthor = NormalizeForMatch(show.Author);
        return results
            .Where(result => !string.IsNullOrWhiteSpace(result.FeedUrl))
            .OrderByDescending(result => NormalizeForMatch(result.Title) == showTitle)
            .ThenByDescending(result => !string.IsNullOrWhiteSpace(showAuthor) && NormalizeForMatch(result.Author).Contains(showAuthor, StringComparison.Ordinal))
            .ThenBy(result => result.Title);
    }

    private static PodcastEpisode? FindMatchingEpisode(PodcastEpisode selectedEpisode, IReadOnlyList<PodcastEpisode> candidates)
    {
        var selectedTitle = NormalizeForMatch(selectedEpisode.Title);
        var selectedDate = selectedEpisode.PublishedAt?.Date;
        var exactTitle = candidates.FirstOrDefault(candidate => NormalizeForMatch(candidate.Title) == selectedTitle);
        if (exactTitle is not null)
        {
            return exactTitle;
        }

        // Without a publish date on the selected episode, only an exact title match can succeed.
        if (selectedDate is not null)
        {
            var sameDay = candidates
                .Where(candidate => candidate.PublishedAt?.Date == selectedDate)
                .Select(candidate => new { Episode = candidate, Score = TitleOverlapScore(selectedTitle, NormalizeForMatch(candidate.Title)) })
                .OrderByDescending(item => item.Score)
                .ToList();
            var best = sameDay.FirstOrDefault();
            // The 0.45 threshold needs roughly half the significant words to be shared; same-day
            // episodes below it are rejected rather than guessed.
            if (best is not null && best.Score >= 0.45)
            {
                return best.Episode;
            }
        }

        return null;
    }

    /// <summary>
    /// Example: "episode 12 the big day" gives {episode, the, big, day} and "the big day special"
    /// gives {the, big, day, special}; they share 3 of max 4 tokens, so the score is 0.75.
    /// </summary>
    private static double TitleOverlapScore(string left, string right)
    {
        var leftTokens = Tokenize(left);
        var rightTokens = Tokenize(right);
        if (leftTokens.Count == 0 || rightTokens.Count == 0)
        {
            return 0;
        }

        return (double)leftTokens.Intersect(rightTokens, StringComparer.Ordinal).Count() /
            Math.Max(leftTokens.Count, rightTokens.Count);
    }

    /// <summary>
    /// Tokens of two characters or fewer, such as episode numbers like "12", are dropped, and
    /// duplicates collapse in the set.
    /// </summary>
    private static HashSet<string> Tokenize(string value)
        => value.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(token => token.Length > 2)
            .ToHashSet(StringComparer.Ordinal);

    /// <summary>
    /// Tags are replaced with spaces before HTML decoding, and then every run of characters outside
    /// a–z and 0–9 becomes one space. For example, "Tom &amp;amp; Jerry's &lt;b&gt;Show&lt;/b&gt;"
    /// becomes "tom jerry s show".
    /// </summary>
    private static string NormalizeForMatch(string value)
    {
        var decoded = WebUtility.HtmlDecode(Regex.Replace(value, "<.*?>", " ")).ToLowerInvariant();
        return Regex.Replace(Regex.Replace(decoded, "[^a-z0-9]+", " "), @"\s+", " ").Trim();
    }
}
