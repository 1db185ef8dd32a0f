/*
 * A modal window that searches a podcast directory and lets the user pick one result, whose feed
 * URL the caller reads from SelectedFeedUrl once the dialog returns true. When the window loads,
 * it fills the source picker with every PodcastSearchSource value, preselects All, binds the list
 * to Results and focuses the query box. A search clears the old results and passes the query, the
 * chosen source and the library shows to the search service. An empty result or a thrown exception
 * is reported in a message box. The Add button and a double-click both close the dialog only while
 * a result is selected.
 */
using System.Collections.ObjectModel;
using System.Windows;
using TCast.Models;
using TCast.Services;

namespace TCast;

public partial class SearchPodcastsDialog : Window
{
    private readonly PodcastDirectorySearchService _searchService = new();
    private readonly IReadOnlyList<PodcastShow> _libraryShows;

    public ObservableCollection<PodcastSearchResult> Results { get; } = new();

    /// <summary>
    /// Yields an empty string, never null, when nothing is selected or the selected result has a
    /// null feed URL.
    /// </summary>
    public string SelectedFeedUrl => (ResultsListBox.SelectedItem as PodcastSearchResult)?.FeedUrl ?? "";

    public SearchPodcastsDialog(IReadOnlyList<PodcastShow> libraryShows)
    {
        // Kept for the life of the dialog and passed unchanged to every search.
        _libraryShows = libraryShows;
        InitializeComponent();
        Loaded += SearchPodcastsDialog_Loaded;
    }

    private void SearchPodcastsDialog_Loaded(object sender, RoutedEventArgs e)
    {
        SourceComboBox.ItemsSource = Enum.GetValues<PodcastSearchSource>();
        SourceComboBox.SelectedItem = PodcastSearchSource.All;
        ResultsListBox.ItemsSource = Results;
        QueryTextBox.Focus();
    }

    /// <summary>
    /// The try block covers the awaited search, so failures appear in a message box instead of
    /// escaping this async void handler.
    /// </summary>
    private async void Search_Click(object sender, RoutedEventArgs e)
    {
        var query = QueryTextBox.Text.Trim();
        if (string.IsNullOrWhiteSpace(query))
        {
            MessageBox.Show(this, "Enter a show title, creator, Apple link, feed URL, or domain to search.", "TCast", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // Cleared before the await, so results from an earlier query disappear even when this
        // search throws.
        Results.Clear();
        try
        {
            // Falls back to All when nothing is selected in the combo box.
            var source = SourceComboBox.SelectedItem is PodcastSearchSource selected
                ? selected
                : PodcastSearchSource.All;
            var found = await _searchService.SearchAsync(query, source, _libraryShows);
            foreach (var item in found)
            {
                Results.Add(item);
            }

            if (Results.Count == 0)
            {
                MessageBox.Show(this, "No matching podcasts were found.", "TCast", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "Search failed", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void AddSelected_Click(object sender, RoutedEventArgs e)
    {
        if (ResultsListBox.SelectedItem is not PodcastSearchResult)
        {
            MessageBox.Show(this, "Select a podcast result first.", "TCast", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // Setting DialogResult closes the modal window and makes ShowDialog return true.
        DialogResult = true;
    }

    private void ResultsListBox_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (ResultsListBox.SelectedItem is PodcastSearchResult)
        {
            DialogResult = true;
        }
    }
}
