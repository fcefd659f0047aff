/*
 * Onboarding page that gets its create-group view model from the app host's services, then loads
 * its markup.
 */
namespace Zentevio.App.Views.Onboarding
{
    public sealed partial class CreateGroupPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        public Zentevio.Core.ViewModels.Onboarding.CreateGroupViewModel ViewModel { get; }
        public CreateGroupPage()
        {
            // GetRequiredService throws if the view model is unregistered; it is set first so
            // markup loading can already see it.
            this.ViewModel = global::Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<Zentevio.Core.ViewModels.Onboarding.CreateGroupViewModel>(App.Current.Host.Services);
            this.InitializeComponent();
        }
    }
}
