namespace TCast.Models;

public sealed class AppSettings
{
    public bool ActionSoundsEnabled { get; set; }
    public bool AutoPlayNextEpisode { get; set; }
    public bool ShowUnfollowedShows { get; set; }
    public bool StartInTrayOnLaunch { get; set; }
    public int RewindSeconds { get; set; } = 10;
    public int FastForwardSeconds { get; set; } = 30;
    public string RecommendationEndpointUrl { get; set; } = "";
    public string PromotionsUrl { get; set; } = "";
    public string MastodonHandle { get; set; } = "";
    /// <summary>
    /// A browser to open links with; blank opens them with the system's default.
    /// </summary>
    public string BrowserPath { get; set; } = "";
}
