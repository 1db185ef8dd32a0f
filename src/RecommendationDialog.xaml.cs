/*
 * Lets the user shape an outgoing recommendation before sending it. The user picks whether it
 * covers the current episode, a different episode of the current show, the current show itself, or
 * another podcast from the library, then adds a name, a message and an artwork choice. The
 * constructor fills both pickers and preselects a scope from whether the recommendation already
 * names an episode. The scope list decides which picker panel is visible. Send_Click validates the
 * input, rewrites the recommendation's fields through ApplyShareScope and sets DialogResult to
 * true. The caller's recommendation object is edited in place and is also exposed through
 * Recommendation.
 */
using System.Windows;
using System.Windows.Controls;
using TCast.Models;

namespace TCast;

public partial class RecommendationDialog : Window
{
    private readonly TCastRecommendation _recommendation;
    /// <summary>
    /// The episode title, URL and start time are captured at construction so the CurrentEpisode
    /// scope can write them back into the recommendation.
    /// </summary>
    private readonly string _episodeTitle;
    private readonly string _episodeUrl;
    private readonly double _startSeconds;
    private readonly IReadOnlyList<PodcastEpisode> _currentShowEpisodes;
    private readonly IReadOnlyList<PodcastShow> _libraryShows;

    public TCastRecommendation Recommendation => _recommendation;

    public RecommendationDialog(
        TCastRecommendation recommendation,
        IReadOnlyList<PodcastEpisode>? currentShowEpisodes = null,
        IReadOnlyList<PodcastShow>? libraryShows = null)
    {
        InitializeComponent();
        _recommendation = recommendation;
        _episodeTitle = recommendation.EpisodeTitle;
        _episodeUrl = recommendation.EpisodeUrl;
        _startSeconds = recommendation.StartSeconds;
        // Missing lists become empty ones, so the combo boxes bind to nothing and the
        // FirstOrDefault lookups below yield null instead of failing.
        _currentShowEpisodes = currentShowEpisodes ?? [];
        _libraryShows = libraryShows ?? [];
        TargetTextBlock.Text = string.IsNullOrWhiteSpace(recommendation.EpisodeTitle)
            ? "Recommend show: " + recommendation.ShowTitle
            : "Recommend episode: " + recommendation.ShowTitle + ", " + recommendation.EpisodeTitle;
        EpisodeComboBox.ItemsSource = _currentShowEpisodes;
        // Preselects the first episode whose title or URL matches the recommendation, ignoring
        // case; with no match it falls back to the first episode, and to null when there are no
        // episodes.
        EpisodeComboBox.SelectedItem = _currentShowEpisodes.FirstOrDefault(episode =>
            string.Equals(episode.Title, recommendation.EpisodeTitle, StringComparison.OrdinalIgnoreCase)
            || string.Equals(episode.EpisodeUrl, recommendation.EpisodeUrl, StringComparison.OrdinalIgnoreCase))
            ?? _currentShowEpisodes.FirstOrDefault();
        PodcastComboBox.ItemsSource = _libraryShows;
        // Shows follow the same rule, matching on title or feed URL.
        PodcastComboBox.SelectedItem = _libraryShows.FirstOrDefault(show =>
            string.Equals(show.Title, recommendation.ShowTitle, StringComparison.OrdinalIgnoreCase)
            || string.Equals(show.FeedUrl, recommendation.FeedUrl, StringComparison.OrdinalIgnoreCase))
            ?? _libraryShows.FirstOrDefault();
        FromUserTextBox.Text = recommendation.FromUser;
        MessageTextBox.Text = recommendation.Message;
        IncludeArtworkCheckBox.IsChecked = recommendation.IncludeArtwork;
        // A recommendation with a blank episode title starts on the CurrentShow scope, otherwise
        // on CurrentEpisode.
        SelectShareScope(string.IsNullOrWhiteSpace(recommendation.EpisodeTitle)
            ? RecommendationShareScope.CurrentShow
            : RecommendationShareScope.CurrentEpisode);
        // The handler is attached after the initial selection, so the visibility is set once
        // explicitly on the next line.
        ShareScopeListBox.SelectionChanged += (_, _) => UpdatePickerVisibility();
        UpdatePickerVisibility();

        Loaded += (_, _) => ShareScopeListBox.Focus();
    }

    /// <summary>
    /// The name is checked before anything is written, so a send stopped for a missing name and
    /// then cancelled leaves the caller's recommendation unchanged.
    /// </summary>
    private void Send_Click(object sender, RoutedEventArgs e)
    {
        var shareScope = GetShareScope();
        // With no usable scope the dialog closes as cancelled instead of sending.
        if (shareScope == RecommendationShareScope.None)
        {
            DialogResult = false;
            return;
        }

        if (string.IsNullOrWhiteSpace(FromUserTextBox.Text))
        {
            MessageBox.Show(this, "Enter your name before sending.", "tCast", MessageBoxButton.OK, MessageBoxImage.Information);
            FromUserTextBox.Focus();
            return;
        }

        // A failed picker check returns before the name, message and artwork are written, leaving
        // them as they were.
        if (!ApplyShareScope(shareScope)) return;

        _recommendation.FromUser = FromUserTextBox.Text.Trim();
        _recommendation.Message = MessageTextBox.Text.Trim();
        _recommendation.IncludeArtwork = IncludeArtworkCheckBox.IsChecked == true;
        DialogResult = true;
    }

    /// <summary>
    /// Finds the list item whose Tag text equals the enum name, compared exactly; if none matches,
    /// the first item is selected.
    /// </summary>
    private void SelectShareScope(RecommendationShareScope scope)
    {
        foreach (var item in ShareScopeListBox.Items.OfType<ListBoxItem>())
        {
            if (string.Equals(item.Tag?.ToString(), scope.ToString(), StringComparison.Ordinal))
            {
                ShareScopeListBox.SelectedItem = item;
                return;
            }
        }

        ShareScopeListBox.SelectedIndex = 0;
    }

    /// <summary>
    /// Returns None when nothing is selected, the Tag is not a string, or its text does not parse
    /// as a scope.
    /// </summary>
    private RecommendationShareScope GetShareScope()
    {
        if (ShareScopeListBox.SelectedItem is ListBoxItem item
            && item.Tag is string value
            && Enum.TryParse<RecommendationShareScope>(value, out var scope))
        {
            return scope;
        }

        return RecommendationShareScope.None;
    }

    private bool ApplyShareScope(RecommendationShareScope scope)
    {
        // CurrentEpisode writes back only title, URL and start time; Season and EpisodeNumber keep
        // whatever the recommendation already held.
        if (scope == RecommendationShareScope.CurrentEpisode)
        {
            _recommendation.EpisodeTitle = _episodeTitle;
            _recommendation.EpisodeUrl = _episodeUrl;
            _recommendation.StartSeconds = _startSeconds;
            return true;
        }

        // A different episode keeps the show fields, copies season and number from the chosen
        // episode, and resets the start to zero seconds.
        if (scope == RecommendationShareScope.DifferentEpisode)
        {
            if (EpisodeComboBox.SelectedItem is not PodcastEpisode episode)
            {
                MessageBox.Show(this, "Choose an episode before sending.", "tCast", MessageBoxButton.OK, MessageBoxImage.Information);
                EpisodeComboBox.Focus();
                return false;
            }

            _recommendation.EpisodeTitle = episode.Title;
            _recommendation.EpisodeUrl = episode.EpisodeUrl;
            _recommendation.Season = episode.Season;
            _recommendation.EpisodeNumber = episode.EpisodeNumber;
            _recommendation.StartSeconds = 0;
            return true;
        }

        if (scope == RecommendationShareScope.AnotherPodcast)
        {
            if (PodcastComboBox.SelectedItem is not PodcastShow show)
            {
                MessageBox.Show(this, "Choose a podcast before sending.", "tCast", MessageBoxButton.OK, MessageBoxImage.Information);
                PodcastComboBox.Focus();
                return false;
            }

            _recommendation.ShowTitle = show.Title;
            _recommendation.FeedUrl = show.FeedUrl;
            // When the show has no site URL, the feed URL also serves as the show link.
            _recommendation.ShowUrl = string.IsNullOrWhiteSpace(show.SiteUrl) ? show.FeedUrl : show.SiteUrl;
            _recommendation.ShowAuthor = show.Author;
            _recommendation.ShowDescription = show.Description;
            _recommendation.ArtworkUrl = show.ArtworkUrl;
            _recommendation.EpisodeTitle = "";
            _recommendation.EpisodeUrl = "";
            _recommendation.Season = "";
            _recommendation.EpisodeNumber = "";
            _recommendation.StartSeconds = 0;
            return true;
        }

        // The current-show scope drops every episode field, as AnotherPodcast does.
        _recommendation.EpisodeTitle = "";
        _recommendation.EpisodeUrl = "";
        _recommendation.Season = "";
        _recommendation.EpisodeNumber = "";
        _recommendation.StartSeconds = 0;
        return true;
    }

    /// <summary>
    /// Only the picker for the chosen scope is shown; both collapse for CurrentEpisode, CurrentShow
    /// or None.
    /// </summary>
    private void UpdatePickerVisibility()
    {
        var scope = GetShareScope();
        EpisodePickerPanel.Visibility = scope == RecommendationShareScope.DifferentEpisode ? Visibility.Visible : Visibility.Collapsed;
        PodcastPickerPanel.Visibility = scope == RecommendationShareScope.AnotherPodcast ? Visibility.Visible : Visibility.Collapsed;
    }
}
