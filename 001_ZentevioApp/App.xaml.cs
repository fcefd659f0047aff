/*
 * Builds the dependency-injection host when the application object is constructed, and opens the
 * main window on launch. Services that hold app-wide state or wiring are registered as singletons
 * and shared by every consumer. Each view model is transient, so every page that resolves one gets
 * its own instance. Host is set before OnLaunched runs, which the main window relies on when its
 * constructor reads App.Current.Host.Services to bind navigation and start the app flow.
 */
namespace Zentevio.App
{
    using global::Zentevio.Data.Firebase;
    using global::Microsoft.Extensions.DependencyInjection;
    using global::System.Net.Http;

    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public partial class App : global::Microsoft.UI.Xaml.Application
    {
        /// <summary>
        /// Holds the window created in OnLaunched; CurrentWindow exposes the same instance.
        /// </summary>
        private global::Microsoft.UI.Xaml.Window _window;

        /// <summary>
        /// Gets the generic host.
        /// </summary>
        public global::Microsoft.Extensions.Hosting.IHost Host { get; }

        /// <summary>
        /// Gets the <see cref="App"/> instance in the current application.
        /// </summary>
        public static new App Current => (App)global::Microsoft.UI.Xaml.Application.Current;

        /// <summary>
        /// Gets the main window for the application.
        /// </summary>
        public global::Microsoft.UI.Xaml.Window CurrentWindow { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="App"/> class.
        /// </summary>
        public App()
        {
            this.InitializeComponent();

            // CreateDefaultBuilder supplies configuration and logging, and the lambda adds the
            // app's own registrations. Build fixes the service collection, so nothing can be
            // registered once the constructor has run.
            this.Host = global::Microsoft.Extensions.Hosting.Host.
                CreateDefaultBuilder().
                ConfigureServices((_, services) =>
                {
                    // Registered through a factory because the broker takes FirebaseOptions and a
                    // plain HttpClient. Both are resolved lazily on the first request for the
                    // broker, so the order of registrations inside this lambda does not matter. As
                    // a singleton, the broker keeps that one HttpClient for the life of the host.
                    services.AddSingleton<global::Zentevio.Core.Abstractions.IGoogleAuthBroker>(sp =>
                        new global::Zentevio.App.Auth.SystemBrowserGoogleAuthBroker(
                            sp.GetRequiredService<global::Zentevio.Data.Firebase.Config.FirebaseOptions>(),
                            sp.GetRequiredService<global::System.Net.Http.IHttpClientFactory>().CreateClient()));
                    services.AddZentevioFirebaseServices(global::Zentevio.Data.Firebase.Config.FirebaseOptions.Windows);
                    // One shared instance: MainWindow binds it to its root frame, and every later
                    // resolution gets that same frame-bound navigator.
                    services.AddSingleton<global::Zentevio.Core.Navigation.INavigationService, global::Zentevio.App.Navigation.FrameNavigationService>();
                    services.AddSingleton<global::Zentevio.Core.Abstractions.ILocalizationService, global::Zentevio.App.Localization.LocalizationService>();
                    services.AddSingleton<global::Zentevio.Core.Abstractions.IAppFlowCoordinator, global::Zentevio.Core.Coordination.AppFlowCoordinator>();
                    // The single shared session store. View models read its Group and Members and
                    // listen to its PropertyChanged, so they all follow the same current group.
                    services.AddSingleton<global::Zentevio.Core.Stores.GroupSessionStore>();

                    // Transient: each resolution, such as a page constructor, creates a new view
                    // model that starts empty and derives its state from the shared session store.
                    services.AddTransient<global::Zentevio.Core.ViewModels.Login.LoginViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Shell.ShellViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Members.MembersViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Teams.TeamsViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.TeamFund.TeamFundViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Dashboard.DashboardViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Profile.ProfileViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Activities.ActivitiesViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Events.EventsViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Posts.PostsViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Communication.ConversationsViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Gallery.GalleryViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Documents.DocumentsViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Finance.FinanceViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Shop.ShopViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Administration.AdministrationViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Onboarding.WelcomeViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Onboarding.ProfileCompletionViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Onboarding.OnboardingChoiceViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Onboarding.CreateGroupViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Onboarding.CreateFirstTeamViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Onboarding.JoinGroupViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Onboarding.BrowsePublicGroupsViewModel>();
                    services.AddTransient<global::Zentevio.Core.ViewModels.Onboarding.GroupReadyViewModel>();
                }).
                Build();

            // Resolve once so the localization service is created before any XAML renders.
            this.Host.Services.GetRequiredService<global::Zentevio.Core.Abstractions.ILocalizationService>();
        }

        /// <summary>
        /// Invoked when the application is launched.
        /// </summary>
        /// <param name="args">Contains launch details.</param>
        protected override void OnLaunched(global::Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
        {
            // Created here rather than in the constructor, because the window's constructor
            // resolves navigation and starts the first-screen flow, which needs Host to exist.
            this._window = new MainWindow();
            // Published so other code can reach the window through App.Current.CurrentWindow.
            this.CurrentWindow = this._window;
            this._window.Activate();
        }
    }
}
