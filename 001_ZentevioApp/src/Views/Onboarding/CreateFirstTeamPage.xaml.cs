namespace Zentevio.App.Views.Onboarding
{
    public sealed partial class CreateFirstTeamPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        public global::Zentevio.Core.ViewModels.Onboarding.CreateFirstTeamViewModel ViewModel { get; }

        public CreateFirstTeamPage()
        {
            ViewModel = global::Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<global::Zentevio.Core.ViewModels.Onboarding.CreateFirstTeamViewModel>(global::Zentevio.App.App.Current.Host.Services);
            InitializeComponent();
        }

        protected override void OnNavigatedTo(global::Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (e.Parameter is global::Zentevio.Core.Models.Group group)
            {
                ViewModel.Initialize(group);
            }
        }
    }
}
