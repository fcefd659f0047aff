/*
 * Resolves a fresh GroupReadyViewModel when the page is built, and hands it the newly created
 * Group whenever navigation delivers one as the parameter.
 */
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Onboarding;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace Zentevio.App.Views.Onboarding;

public sealed partial class GroupReadyPage : Page
{
    public GroupReadyViewModel ViewModel { get; }

    public GroupReadyPage()
    {
        // Set before InitializeComponent, so the property already holds the view model when the
        // XAML loads.
        ViewModel = App.Current.Host.Services.GetRequiredService<GroupReadyViewModel>();
        InitializeComponent();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // The new group arrives as the parameter; anything else skips Initialize.
        if (e.Parameter is Group group)
        {
            ViewModel.Initialize(group);
        }
    }
}
