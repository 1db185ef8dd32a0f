/*
 * Shows the podcast library, the selected show's episodes and recommended shows, and keeps the
 * library and settings as JSON under the local application data folder. The library is an
 * ObservableCollection bound to ShowsListBox, so adds and replacements appear at once. _episodes
 * holds the loaded show's episodes for the recommendation dialog. Dialogs gather input, then the
 * search, feed and recommendation services do the network work. Each asynchronous handler runs
 * that work through RunAsync, which turns any exception into an error box.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using TCast.Models;
using TCast.Services;

namespace TCast;

public partial class MainWindow : Window
{
    private static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TCast");
    private static readonly string SettingsPath = Path.Combine(DataFolder, "settings.json");
    private static readonly string LibraryPath = Path.Combine(DataFolder, "library.json");

    private readonly FeedImporter _feedImporter = new();
    private readonly PodcastDirectorySearchService _searchService = new();
    private readonly RecommendationService _recommendationService = new();
    private readonly HttpClient _http = new();
    private readonly ObservableCollection<PodcastShow> _library;
    private AppSettings _settings;
    /// <summary>
    /// Emptied at the start of each selection change, so a cleared or failed selection never leaves
    /// the previous show's episodes listed.
    /// </summary>
    private IReadOnlyList<PodcastEpisode> _episodes = [];

    public MainWindow()
    {
        // This must run first, because the following lines set ItemsSource on controls it creates.
        InitializeComponent();
        // Load returns null for a missing file or for one holding JSON null, and both cases fall
        // back to defaults.
        _settings = Load<AppSettings>(SettingsPath) ?? new AppSettings();
        _library = new ObservableCollection<PodcastShow>(Load<List<PodcastShow>>(LibraryPath) ?? []);
        ShowsListBox.ItemsSource = _library;
        // The async lambda is an async void handler, so RunAsync is what catches a failed load.
        Loaded += async (_, _) => await RunAsync(LoadRecommendationsAsync);
    }

    private async void ShowsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => await RunAsync(async () =>
    {
        _episodes = [];
        EpisodesListBox.ItemsSource = _episodes;
        if (ShowsListBox.SelectedItem is not PodcastShow show) return;
        (_, _episodes) = await _feedImporter.ImportAsync(show.FeedUrl);
        EpisodesListBox.ItemsSource = _episodes;
    });

    private async void AddPodcast_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new AddPodcastDialog { Owner = this };
        if (dialog.ShowDialog() == true) await RunAsync(() => AddFromSourceAsync(dialog.Source));
    }

    private async void SearchPodcasts_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new SearchPodcastsDialog(_library) { Owner = this };
        if (dialog.ShowDialog() == true) await RunAsync(() => AddFeedAsync(dialog.SelectedFeedUrl));
    }

    private void Settings_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new SettingsDialog(_settings) { Owner = this };
        if (dialog.ShowDialog() != true) return;
        // Handlers read _settings when they run, so a new endpoint or handle applies from the next
        // request. The recommendations already shown are not reloaded.
        _settings = dialog.Settings;
        Save(SettingsPath, _settings);
    }

    private async void Recommend_Click(object sender, RoutedEventArgs e)
    {
        if (ShowsListBox.SelectedItem is not PodcastShow show)
        {
            MessageBox.Show(this, "Select a show first.", "TCast", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var episode = EpisodesListBox.SelectedItem as PodcastEpisode;
        // With no episode selected, the episode fields are sent as empty strings. A show without a
        // site link sends its feed URL as ShowUrl.
        var dialog = new RecommendationDialog(new TCastRecommendation
        {
            ShowTitle = show.Title,
            FeedUrl = show.FeedUrl,
            ShowUrl = string.IsNullOrWhiteSpace(show.SiteUrl) ? show.FeedUrl : show.SiteUrl,
            ShowAuthor = show.Author,
            ShowDescription = show.Description,
            ArtworkUrl = show.ArtworkUrl,
            EpisodeTitle = episode?.Title ?? "",
            EpisodeUrl = episode?.EpisodeUrl ?? "",
            Season = episode?.Season ?? "",
            EpisodeNumber = episode?.EpisodeNumber ?? "",
            FromMastodonHandle = _settings.MastodonHandle
        }, _episodes, _library) { Owner = this };
        if (dialog.ShowDialog() != true) return;
        await RunAsync(async () =>
        {
            var result = await _recommendationService.SendAsync(_settings.RecommendationEndpointUrl, dialog.Recommendation);
            MessageBox.Show(this, "Recommendation sent. " + result.ShareUrl, "TCast", MessageBoxButton.OK, MessageBoxImage.Information);
            await LoadRecommendationsAsync();
        });
    }

    private async void OpenRecommendation_Click(object sender, RoutedEventArgs e)
    {
        if (RecommendationsListBox.SelectedItem is not RecommendedShowLink link)
        {
            MessageBox.Show(this, "Select a recommendation first.", "TCast", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var window = new RecommendationWindow(new TCastRecommendation
        {
            ShowTitle = link.Title,
            ShowUrl = link.Url,
            ShowAuthor = link.Network,
            EpisodeTitle = link.EpisodeTitle,
            EpisodeUrl = link.EpisodeUrl,
            Message = link.Message,
            RecommendationCount = link.RecommendationCount,
            SubscriberCount = link.SubscriberCount
        }) { Owner = this };
        if (window.ShowDialog() != true) return;
        await RunAsync(async () =>
        {
            // A link counts as in the library only when its Url equals a show's FeedUrl, ignoring
            // case.
            var show = _library.FirstOrDefault(item => string.Equals(item.FeedUrl, link.Url, StringComparison.OrdinalIgnoreCase));
            switch (window.Action)
            {
                case "Play":
                    BrowserLaunchService.OpenUrl(string.IsNullOrWhiteSpace(link.EpisodeUrl) ? link.Url : link.EpisodeUrl, _settings);
                    break;
                // This guarded case must stay above the plain GoToShow, which takes the other
                // links. Selecting the show raises SelectionChanged, which loads its episodes.
                case "GoToShow" when show is not null:
                    ShowsListBox.SelectedItem = show;
                    break;
                case "GoToShow":
                    BrowserLaunchService.OpenUrl(link.Url, _settings);
                    break;
                case "Subscribe":
                    // The Url goes through the full search, so a feed, a page with an RSS link or
                    // an Apple link is each resolved to a feed first.
                    await AddFromSourceAsync(link.Url);
                    break;
            }
        });
    }

    /// <summary>
    /// A link that is not the viewer's has no own id, and the service's message says so.
    /// </summary>
    private async void RemoveRecommendation_Click(object sender, RoutedEventArgs e) => await RunAsync(async () =>
    {
        // Only the first own id is removed, so two recommendations of one show by this viewer take
        // two clicks. No selection also gives 0.
        var id = (RecommendationsListBox.SelectedItem as RecommendedShowLink)?.OwnRecommendationIds.FirstOrDefault() ?? 0;
        await _recommendationService.RemoveAsync(_settings.RecommendationEndpointUrl, id, _settings.MastodonHandle);
        await LoadRecommendationsAsync();
    });

    private async void Promotions_Click(object sender, RoutedEventArgs e) => await RunAsync(async () =>
    {
        // A JSON null body becomes an empty list.
        var promotions = await _http.GetFromJsonAsync<List<TCastPromotion>>(_settings.PromotionsUrl) ?? [];
        new PromotionHistoryDialog(promotions, _settings) { Owner = this }.ShowDialog();
    });

    private async Task LoadRecommendationsAsync()
    {
        // The defaults stay listed when the server can't be reached.
        RecommendationsListBox.ItemsSource = RecommendedShowLink.Defaults();
        var shared = await _recommendationService.GetAsync(_settings.RecommendationEndpointUrl, _settings.MastodonHandle);
        RecommendationsListBox.ItemsSource = RecommendedShowLink.Defaults().Concat(shared).ToList();
    }

    private async Task AddFromSourceAsync(string source)
    {
        // Library matches come first, so a query naming a show already in the library picks that
        // show, and AddFeedAsync re-imports it instead of adding a directory hit.
        var found = await _searchService.SearchAsync(source, PodcastSearchSource.All, _library);
        // Only a text search or Apple lookup can come back empty. A feed or page URL that yields
        // no feed throws instead, and RunAsync shows why.
        if (found.Count == 0)
        {
            MessageBox.Show(this, "No matching podcasts were found.", "TCast", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        await AddFeedAsync(found[0].FeedUrl);
    }

    /// <summary>
    /// Imports the feed into the library, replacing a show with the same feed, and saves it.
    /// </summary>
    private async Task AddFeedAsync(string feedUrl)
    {
        var (show, _) = await _feedImporter.ImportAsync(feedUrl);
        // show.FeedUrl is the URL just imported, not an address read from inside the feed.
        var existing = _library.FirstOrDefault(item => string.Equals(item.FeedUrl, show.FeedUrl, StringComparison.OrdinalIgnoreCase));
        if (existing is null)
        {
            _library.Add(show);
        }
        else
        {
            // Replacing by index keeps the show's place in the bound list.
            _library[_library.IndexOf(existing)] = show;
        }

        Save(LibraryPath, _library);
    }

    private async Task RunAsync(Func<Task> action)
    {
        try
        {
            await action();
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "TCast", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private static T? Load<T>(string path) => File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path)) : default;

    private static void Save<T>(string path, T value)
    {
        Directory.CreateDirectory(DataFolder);
        // Each save rewrites the whole file.
        File.WriteAllText(path, JsonSerializer.Serialize(value, new JsonSerializerOptions { WriteIndented = true }));
    }
}
