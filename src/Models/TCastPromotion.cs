/*
 * Plain data classes for a promotion and its links. Links with a blank or whitespace URL are
 * skipped by both computed properties, so PrimaryUrl is the first usable URL, or empty if there is
 * none.
 */
namespace TCast.Models;

public sealed class TCastPromotion
{
    public string Title { get; set; } = "";
    public string Message { get; set; } = "";
    public string AudioUrl { get; set; } = "";
    public string Placement { get; set; } = "";
    public int Weight { get; set; }
    public DateTimeOffset FirstShownAt { get; set; }
    public DateTimeOffset LastShownAt { get; set; }
    public List<TCastPromotionLink> Links { get; set; } = new();

    public string PrimaryUrl => Links.FirstOrDefault(link => !string.IsNullOrWhiteSpace(link.Url))?.Url ?? "";

    public string ListingSummary
    {
        get
        {
            var linkCount = Links.Count(link => !string.IsNullOrWhiteSpace(link.Url));
            // A blank Placement shows as general; e.g. Title Sale, Message Half off, no placement
            // and two usable links give "Sale. Half off. Placement general. 2 links."
            var placement = string.IsNullOrWhiteSpace(Placement) ? "general" : Placement;
            var linkLabel = linkCount == 1 ? "1 link" : $"{linkCount} links";
            return $"{Title}. {Message}. Placement {placement}. {linkLabel}.";
        }
    }

    public override string ToString() => ListingSummary;
}

public sealed class TCastPromotionLink
{
    public string Label { get; set; } = "";
    public string Url { get; set; } = "";
}
