/*
 * Edits application settings on a copy, so the caller's AppSettings changes only if it reads
 * Settings after the dialog returns true. The constructor copies ten properties and shows four of
 * them as checkboxes and two as text fields. The URL, handle and browser path values pass through
 * unchanged. Save checks that both seconds fields are whole numbers from 5 to 300. It stops at the
 * first invalid field and focuses it; otherwise it writes the control values into the copy and
 * closes. A separate button opens the Windows sound settings page.
 */
using System.Diagnostics;
using System.Windows;
using TCast.Models;

namespace TCast;

public partial class SettingsDialog : Window
{
    public AppSettings Settings { get; }

    public SettingsDialog(AppSettings settings)
    {
        InitializeComponent();
        // Any AppSettings property left out of this initializer takes its default value in the
        // copy, which the caller receives on save.
        Settings = new AppSettings
        {
            ActionSoundsEnabled = settings.ActionSoundsEnabled,
            AutoPlayNextEpisode = settings.AutoPlayNextEpisode,
            ShowUnfollowedShows = settings.ShowUnfollowedShows,
            StartInTrayOnLaunch = settings.StartInTrayOnLaunch,
            RewindSeconds = settings.RewindSeconds,
            FastForwardSeconds = settings.FastForwardSeconds,
            RecommendationEndpointUrl = settings.RecommendationEndpointUrl,
            PromotionsUrl = settings.PromotionsUrl,
            MastodonHandle = settings.MastodonHandle,
            BrowserPath = settings.BrowserPath
        };

        ActionSoundsCheckBox.IsChecked = Settings.ActionSoundsEnabled;
        AutoPlayNextCheckBox.IsChecked = Settings.AutoPlayNextEpisode;
        ShowUnfollowedCheckBox.IsChecked = Settings.ShowUnfollowedShows;
        StartInTrayCheckBox.IsChecked = Settings.StartInTrayOnLaunch;
        RewindSecondsTextBox.Text = Settings.RewindSeconds.ToString();
        FastForwardSecondsTextBox.Text = Settings.FastForwardSeconds.ToString();
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        // For example, "4", "301", "12.5" and "" are all rejected here, while "5" and "300" pass.
        if (!int.TryParse(RewindSecondsTextBox.Text, out var rewindSeconds) || rewindSeconds is < 5 or > 300)
        {
            MessageBox.Show(this, "Rewind seconds must be a whole number between 5 and 300.", "Invalid setting", MessageBoxButton.OK, MessageBoxImage.Warning);
            RewindSecondsTextBox.Focus();
            return;
        }

        if (!int.TryParse(FastForwardSecondsTextBox.Text, out var fastForwardSeconds) || fastForwardSeconds is < 5 or > 300)
        {
            MessageBox.Show(this, "Fast-forward seconds must be a whole number between 5 and 300.", "Invalid setting", MessageBoxButton.OK, MessageBoxImage.Warning);
            FastForwardSecondsTextBox.Focus();
            return;
        }

        // IsChecked is a nullable bool; comparing with true turns an unset or indeterminate
        // checkbox into false.
        Settings.ActionSoundsEnabled = ActionSoundsCheckBox.IsChecked == true;
        Settings.AutoPlayNextEpisode = AutoPlayNextCheckBox.IsChecked == true;
        Settings.ShowUnfollowedShows = ShowUnfollowedCheckBox.IsChecked == true;
        Settings.StartInTrayOnLaunch = StartInTrayCheckBox.IsChecked == true;
        // The copy is written only after both checks pass, so a rejected save leaves every setting
        // unchanged.
        Settings.RewindSeconds = rewindSeconds;
        Settings.FastForwardSeconds = fastForwardSeconds;
        DialogResult = true;
    }

    private void OpenSoundSettings_Click(object sender, RoutedEventArgs e)
    {
        // UseShellExecute lets the shell resolve the ms-settings URI scheme instead of treating
        // the string as an executable path.
        Process.Start(new ProcessStartInfo("ms-settings:sound") { UseShellExecute = true });
    }
}
