/*
 * Collects a podcast source string; blank input shows a message and keeps the dialog open,
 * otherwise it closes with a true result.
 */
using System.Windows;
using System.Windows.Controls;

namespace TCast;

public partial class AddPodcastDialog : Window
{
    public AddPodcastDialog()
    {
        InitializeComponent();
        // Focusing after Loaded lets the user type at once.
        Loaded += (_, _) => SourceTextBox.Focus();
    }

    public string Source => SourceTextBox.Text.Trim();

    private void AddPodcast_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(Source))
        {
            MessageBox.Show(this, "Enter a feed URL, domain, Apple Podcasts link, or show name.", "TCast", MessageBoxButton.OK, MessageBoxImage.Information);
            SourceTextBox.Focus();
            return;
        }

        // Setting DialogResult closes a dialog opened with ShowDialog, which returns true.
        DialogResult = true;
    }
}
