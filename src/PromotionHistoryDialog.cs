/*
 * Shows a resizable window listing promotions, and opens the link of the selected one. Each list
 * item is drawn by a template built in code, showing the title, summary and last-shown time. The
 * constructor copies the given promotions into an observable collection and lays out a bottom
 * button row and the list in a dock panel. It wires both the Open Link button and a double-click
 * on the list to one handler. That handler reads the list's current selection and passes its
 * primary link, with the settings kept from construction, to BrowserLaunchService.OpenUrl.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using TCast.Models;
using TCast.Services;

namespace TCast;

public sealed class PromotionHistoryDialog : Window
{
    private readonly ListBox _promotionsListBox;
    private readonly AppSettings _settings;

    public PromotionHistoryDialog(IEnumerable<TCastPromotion> promotions, AppSettings settings)
    {
        _settings = settings;
        Title = "tCast Promotions";
        Width = 700;
        Height = 480;
        MinWidth = 560;
        MinHeight = 380;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.CanResize;

        var items = new System.Collections.ObjectModel.ObservableCollection<TCastPromotion>(promotions);
        var root = new DockPanel
        {
            Margin = new Thickness(12)
        };
        Content = root;

        var buttonPanel = new WrapPanel
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 10, 0, 0)
        };
        // The button row is docked to the bottom and added before the list, so the list, as the
        // dock panel's last child, fills the remaining space.
        DockPanel.SetDock(buttonPanel, Dock.Bottom);
        root.Children.Add(buttonPanel);
        // IsDefault lets Enter open the selected link from anywhere in the window.
        var openButton = new Button
        {
            Content = "Open Link",
            Margin = new Thickness(0, 0, 8, 0),
            IsDefault = true
        };
        AutomationProperties.SetName(openButton, "Open selected promotion link");
        openButton.Click += (_, _) => OpenSelectedPromotion();
        buttonPanel.Children.Add(openButton);
        // The Close button has no Click handler; as the cancel button it answers Escape and closes
        // the window when it was opened with ShowDialog.
        var closeButton = new Button
        {
            Content = "Close",
            IsCancel = true
        };
        buttonPanel.Children.Add(closeButton);

        _promotionsListBox = new ListBox
        {
            ItemsSource = items
        };
        AutomationProperties.SetName(_promotionsListBox, "Current tCast promotions");
        // A double-click anywhere in the list, even on empty space, runs the same handler, which
        // shows a hint when nothing with a link is selected.
        _promotionsListBox.MouseDoubleClick += (_, _) => OpenSelectedPromotion();
        root.Children.Add(_promotionsListBox);
        _promotionsListBox.ItemTemplate = BuildTemplate();

        Loaded += (_, _) => _promotionsListBox.Focus();
    }

    private void OpenSelectedPromotion()
    {
        // A missing selection and a selected promotion whose PrimaryUrl is null or whitespace both
        // get the same hint, and nothing is opened.
        if (_promotionsListBox.SelectedItem is not TCastPromotion promotion || string.IsNullOrWhiteSpace(promotion.PrimaryUrl))
        {
            MessageBox.Show(this, "Select a promotion with a link first.", "tCast", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        BrowserLaunchService.OpenUrl(promotion.PrimaryUrl, _settings);
    }

    private static DataTemplate BuildTemplate()
    {
        var stack = new FrameworkElementFactory(typeof(StackPanel));
        stack.SetValue(MarginProperty, new Thickness(2));

        var title = new FrameworkElementFactory(typeof(TextBlock));
        title.SetBinding(TextBlock.TextProperty, new Binding(nameof(TCastPromotion.Title)));
        title.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
        title.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
        stack.AppendChild(title);

        var summary = new FrameworkElementFactory(typeof(TextBlock));
        summary.SetBinding(TextBlock.TextProperty, new Binding(nameof(TCastPromotion.ListingSummary)));
        summary.SetValue(TextBlock.FontSizeProperty, 12d);
        summary.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
        stack.AppendChild(summary);

        var lastShown = new FrameworkElementFactory(typeof(TextBlock));
        // The "g" format puts the general short date and time after "Last shown".
        lastShown.SetBinding(TextBlock.TextProperty, new Binding(nameof(TCastPromotion.LastShownAt)) { StringFormat = "Last shown {0:g}" });
        lastShown.SetValue(TextBlock.FontSizeProperty, 12d);
        stack.AppendChild(lastShown);

        return new DataTemplate { VisualTree = stack };
    }
}
