/*
 * Stands in for sidebar destinations that have no real page yet. It takes the SidebarDestination
 * passed as the navigation parameter and shows that destination's localized title and a fixed
 * localized message.
 */
using Zentevio.App.Navigation;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Navigation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace Zentevio.App.Views.Shell;

// Shim indtil sektionen faktisk er bygget — viser sektionens titel og en
// "ikke bygget endnu"-besked.
public sealed partial class PlaceholderPage : Page
{
    public PlaceholderPage() => InitializeComponent();

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Any other parameter returns early and leaves both texts as the XAML sets them.
        if (e.Parameter is not SidebarDestination destination) return;

        var localization = App.Current.Host.Services.GetRequiredService<ILocalizationService>();
        TitleText.Text = SidebarCatalog.DestinationTitle(destination, localization);
        // The Danish sentence goes in as the second argument next to the resource key.
        MessageText.Text = localization.GetString("Shell_PlaceholderMessage", "Denne side er ikke bygget endnu.");
    }
}
