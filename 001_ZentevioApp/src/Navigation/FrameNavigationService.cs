/*
 * Maps route names to page types and drives a single XAML Frame that the caller supplies through
 * Initialize. Initialize has to run before NavigateTo, which throws without a frame. CanGoBack
 * reports false and GoBack does nothing until a frame is set.
 */
using Zentevio.Core.Navigation;
using Zentevio.App.Views.Login;
using Zentevio.App.Views.Onboarding;
using Zentevio.App.Views.Shell;
using Microsoft.UI.Xaml.Controls;

namespace Zentevio.App.Navigation;

public sealed class FrameNavigationService : INavigationService
{
    /// <summary>
    /// The table is static, so every instance shares it. Keys use the default ordinal,
    /// case-sensitive comparer, so "login" does not match "Login". A new page is reachable only
    /// once it is added here.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, System.Type> RouteMap = new()
    {
        ["Login"] = typeof(LoginPage),
        ["Shell"] = typeof(ShellPage),
        ["Welcome"] = typeof(WelcomePage),
        ["ProfileCompletion"] = typeof(ProfileCompletionPage),
        ["OnboardingChoice"] = typeof(OnboardingChoicePage),
        ["CreateGroup"] = typeof(CreateGroupPage),
        ["CreateFirstTeam"] = typeof(CreateFirstTeamPage),
        ["JoinGroup"] = typeof(JoinGroupPage),
        ["BrowsePublicGroups"] = typeof(BrowsePublicGroupsPage),
        ["GroupReady"] = typeof(GroupReadyPage),
    };

    private Frame? _frame;

    /// <summary>
    /// A later call replaces the frame, and navigation then targets the new one.
    /// </summary>
    public void Initialize(Frame frame) => _frame = frame;

    public bool CanGoBack => _frame?.CanGoBack ?? false;

    public void NavigateTo(string route, object? parameter = null)
    {
        if (_frame is null)
            throw new System.InvalidOperationException("FrameNavigationService.Initialize was never called.");

        System.Type? pageType;
        // An unregistered route fails loudly here rather than navigating to nothing.
        if (!RouteMap.TryGetValue(route, out pageType))
            throw new System.ArgumentException($"No page registered for route '{route}'.", nameof(route));

        // The parameter travels with the navigation and reaches the target page in its navigation
        // event arguments.
        _frame.Navigate(pageType, parameter);
    }

    public void GoBack() => _frame?.GoBack();
}
