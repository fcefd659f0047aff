using Zentevio.App.Navigation;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Navigation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;

namespace Zentevio.App;

/// <summary>
/// Hosts the root frame that every route navigates and starts the app flow.
/// </summary>
public sealed partial class MainWindow : Window
{
    private const string JoinPath = "/join/";

    public MainWindow()
    {
        InitializeComponent();
        Title = "Zentevio";

        var services = App.Current.Host.Services;
        // Registered by interface only, so the frame is handed over through the concrete type.
        var navigation = services.GetRequiredService<INavigationService>();
        ((FrameNavigationService)navigation).Initialize(RootFrame);

        // A join link among the launch arguments (…/join/{code}, as MembersPage builds it) is kept
        // as the pending invite, which the flow offers once the user is signed in with a name.
        var link = Environment.GetCommandLineArgs().Skip(1).FirstOrDefault(a => a.Contains(JoinPath));
        if (link is not null)
        {
            var code = link[(link.IndexOf(JoinPath, StringComparison.Ordinal) + JoinPath.Length)..].Split('/', '?', '#')[0];
            if (code.Length > 0) services.GetRequiredService<IOnboardingLocalState>().CapturePendingInvite(code);
        }

        ResolveFirstScreen(services.GetRequiredService<IAppFlowCoordinator>(), navigation);
    }

    private static async void ResolveFirstScreen(IAppFlowCoordinator coordinator, INavigationService navigation)
    {
        try
        {
            await coordinator.ResolveAndNavigateAsync();
        }
        catch
        {
            // A failed read leaves the frame empty; signing in runs the flow again.
            navigation.NavigateTo(Routes.Login);
        }
    }
}
