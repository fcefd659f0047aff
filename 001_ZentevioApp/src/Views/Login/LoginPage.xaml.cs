/*
 * Code-behind for the login page, which takes its view model from the application host's
 * dependency injection services and then loads the page's markup.
 */
using System.CodeDom.Compiler;
using System.Numerics;
using CommunityToolkit.Mvvm.Input;
using Zentevio.Core.ViewModels.Login;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Windows.ApplicationModel.Resources;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Foundation.Collections;
using CommunityToolkit.WinUI.UI.Controls;
using WinRT;

namespace Zentevio.App.Views.Login;

public sealed partial class LoginPage : Page
{
    /// <summary>
    /// Has no setter and is assigned only in the constructor, so it holds the same view model for
    /// the page's whole lifetime.
    /// </summary>
    public LoginViewModel ViewModel { get; }

    public LoginPage()
    {
        // Assigned before InitializeComponent so the view model already exists when the markup
        // loads; GetRequiredService throws if LoginViewModel is not registered.
        ViewModel = App.Current.Host.Services.GetRequiredService<LoginViewModel>();
        InitializeComponent();
    }
}
