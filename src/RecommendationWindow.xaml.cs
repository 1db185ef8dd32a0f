/*
 * Shows a received recommendation, with its summary as the heading and its message and links as
 * text, and reports which of three buttons was pressed. Each button stores its action name in
 * Action and sets DialogResult to true; Action stays empty if the window closes any other way.
 */
using System.Windows;
using System.Windows.Controls;
using TCast.Models;

namespace TCast;

public partial class RecommendationWindow : Window
{
    public string Action { get; private set; } = "";
    public TCastRecommendation Recommendation { get; }

    public RecommendationWindow(TCastRecommendation recommendation)
    {
        InitializeComponent();
        Recommendation = recommendation;
        HeadingTextBlock.Text = recommendation.ListingSummary;
        MessageTextBox.Text = BuildMessage(recommendation);
    }

    private void Play_Click(object sender, RoutedEventArgs e)
    {
        Action = "Play";
        DialogResult = true;
    }

    private void GoToShow_Click(object sender, RoutedEventArgs e)
    {
        Action = "GoToShow";
        DialogResult = true;
    }

    private void Subscribe_Click(object sender, RoutedEventArgs e)
    {
        Action = "Subscribe";
        DialogResult = true;
    }

    /// <summary>
    /// Lines appear only for non-blank fields. For example, message "Try this" with a show link and
    /// an episode link but no feed gives "Try this", an empty line, "Show link: …" and "Episode
    /// link: …".
    /// </summary>
    private static string BuildMessage(TCastRecommendation recommendation)
    {
        var lines = new List<string>();
        if (!string.IsNullOrWhiteSpace(recommendation.Message))
        {
            lines.Add(recommendation.Message);
            lines.Add("");
        }

        if (!string.IsNullOrWhiteSpace(recommendation.ShowUrl))
        {
            lines.Add("Show link: " + recommendation.ShowUrl);
        }

        if (!string.IsNullOrWhiteSpace(recommendation.FeedUrl))
        {
            lines.Add("Feed: " + recommendation.FeedUrl);
        }

        if (!string.IsNullOrWhiteSpace(recommendation.EpisodeUrl))
        {
            lines.Add("Episode link: " + recommendation.EpisodeUrl);
        }

        return string.Join(Environment.NewLine, lines);
    }
}
