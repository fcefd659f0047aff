using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

using Zentevio.App.Views.Documents;
using Zentevio.App.Views.Gallery;

namespace Zentevio.App.Views.Files;

/// <summary>
/// Files section host. The page owns a tab header (Gallery / Documents) and swaps its
/// inner content <see cref="ContentFrame"/> between the two sub-pages, so the tab bar
/// remains the single switcher for this section.
/// </summary>
public sealed partial class FilesPage : Page
{
    public FilesPage()
    {
        InitializeComponent();
        // Loaded runs after the XAML tree exists, so the frame and buttons are ready; it can fire
        // again when the page is re-added, which re-navigates to the gallery.
        Loaded += (_, _) => ShowGallery();
    }

    private void GalleryTabButton_Click(object sender, RoutedEventArgs e) => ShowGallery();

    private void DocumentsTabButton_Click(object sender, RoutedEventArgs e) => ShowDocuments();

    private void ShowGallery()
    {
        // Each call navigates, even to the page already shown, adding a new frame back-stack
        // entry.
        ContentFrame.Navigate(typeof(GalleryPage));
        SetActiveTab(GalleryTabButton, DocumentsTabButton);
    }

    private void ShowDocuments()
    {
        ContentFrame.Navigate(typeof(DocumentsPage));
        SetActiveTab(DocumentsTabButton, GalleryTabButton);
    }

    private static void SetActiveTab(Button active, Button inactive)
    {
        // Active tab: theme's accent fill so the selected tab stands out. The inactive tab
        // clears its local Background value so the button style's default takes over.
        if (Application.Current.Resources.TryGetValue("AccentFillColorDefaultBrush", out var fill)
            && fill is Brush accentBrush)
            active.Background = accentBrush;
        // ClearValue rather than assigning a brush, so the style's own Background and its
        // hover/pressed states apply again.
        inactive.ClearValue(Button.BackgroundProperty);
    }
}
