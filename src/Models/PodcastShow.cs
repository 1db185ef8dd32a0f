/*
 * One library show, saved in library.json and told apart from other shows by FeedUrl, ignoring
 * case.
 */
namespace TCast.Models;

public sealed class PodcastShow
{
    public string Title { get; set; } = "";
    public string Author { get; set; } = "";
    public string Description { get; set; } = "";
    public string FeedUrl { get; set; } = "";
    public string SiteUrl { get; set; } = "";
    public string ArtworkUrl { get; set; } = "";
}
