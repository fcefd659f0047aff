/*
 * Shows shop products from a ShopViewModel taken from the app's service container, and redraws the
 * product grid and the payment status strip on the UI thread whenever the view model or its
 * session reports a change. Buying asks the view model to prepare a checkout, opens a Stripe
 * payment dialog with the returned client secret and connected account, and passes the result back
 * to the view model. Finance managers also get a create button and per-row menus, which open a
 * dialog built in code to create or edit a product, with an optional image held in memory until
 * the command runs.
 */
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Zentevio.App.Controls;
using Zentevio.App.Payments;
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Finance;
using Zentevio.Core.ViewModels.Gallery;
using Zentevio.Core.ViewModels.Shop;
using Zentevio.Data.Firebase.Config;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using WinRT.Interop;
using Zentevio.App.Localization;

namespace Zentevio.App.Views.Shop;

public sealed partial class ShopPage : Page
{
    public ShopViewModel ViewModel { get; }

    public ShopPage()
    {
        ViewModel = App.Current.Host.Services.GetRequiredService<ShopViewModel>();
        InitializeComponent();

        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        // The session handler ignores which property changed and refreshes the product rows on any
        // change, queued onto the UI thread like the other handler.
        ViewModel.Session.PropertyChanged += (_, _) => DispatcherQueue.TryEnqueue(RefreshProducts);

        // Draws the current state once, because no change event has fired yet for the values
        // already present.
        RefreshProducts();
        RefreshPaymentStatus();
    }

    private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // The event can be raised off the UI thread, so the work is queued on the page's
        // dispatcher before touching controls. Property names that are not listed below are
        // ignored.
        DispatcherQueue.TryEnqueue(() =>
        {
            switch (e.PropertyName)
            {
                case nameof(ShopViewModel.IsFinanceManager):
                case nameof(ShopViewModel.Products):
                    RefreshProducts();
                    break;
                case nameof(ShopViewModel.PaymentPhase):
                case nameof(ShopViewModel.PaymentErrorMessage):
                    RefreshPaymentStatus();
                    break;
            }
        });
    }

    private void RefreshProducts()
    {
        // `canManage` decides whether the per-row ⋯ button and inactive badge
        // are visible.
        var canManage = ViewModel.IsFinanceManager;
        // Each refresh binds a new list of rows and uses one canManage value for all of them.
        ProductsGridView.ItemsSource = ViewModel.Products
            .Select(p => new ShopProductRow(p, canManage))
            .ToList();
        CreateProductButton.Visibility = canManage ? Visibility.Visible : Visibility.Collapsed;
    }

    private void RefreshPaymentStatus()
    {
        // Preparing and Processing show the spinner. Failed uses the view model's error text, or a
        // fallback if that is null. Any other phase gives a null message, which hides the whole
        // status border below.
        var (message, isProcessing) = ViewModel.PaymentPhase switch
        {
            PaymentPhase.Preparing => ("Forbereder bestilling...", true),
            PaymentPhase.Processing => ("Betalingen behandles...", true),
            PaymentPhase.Paid => ("Betalt ✓", false),
            PaymentPhase.StillConfirming => ("Vi bekræfter stadig betalingen - tjek igen om lidt.", false),
            PaymentPhase.Failed => (ViewModel.PaymentErrorMessage ?? "Betalingen mislykkedes.", false),
            _ => ((string?)null, false)
        };

        PaymentStatusBorder.Visibility = message == null ? Visibility.Collapsed : Visibility.Visible;
        PaymentStatusText.Text = message ?? string.Empty;
        PaymentStatusRing.IsActive = isProcessing;
        PaymentStatusRing.Visibility = isProcessing ? Visibility.Visible : Visibility.Collapsed;
    }

    private async void BuyProduct_Click(object sender, RoutedEventArgs e)
    {
        // The clicked element's Tag carries the product. Any other Tag is ignored.
        if (((FrameworkElement)sender).Tag is not ShopProduct product)
        {
            return;
        }

        var checkout = await ViewModel.PrepareCheckoutAsync(product);
        // A null checkout ends the purchase here, and no payment dialog is shown.
        if (checkout == null)
        {
            return;
        }

        // The publishable key comes from FirebaseOptions. The connected account id is passed with
        // a null-forgiving operator, so no null check happens here.
        var outcome = await StripePaymentDialog.ShowAsync(
            XamlRoot,
            App.Current.Host.Services.GetRequiredService<FirebaseOptions>().StripePublishableKey,
            checkout.Value.ClientSecret,
            checkout.Value.ConnectedAccountId!);

        ViewModel.HandleCheckoutOutcome(outcome.Completed, outcome.ErrorMessage);
    }

    private async void CreateProductButton_Click(object sender, RoutedEventArgs e)
    {
        await ShowProductDialogAsync(null);
    }

    private void ManageProductButton_Click(object sender, RoutedEventArgs e)
    {
        // Continues only if the sender is a Button whose Tag is a ShopProduct.
        if (sender is not Button { Tag: ShopProduct product })
        {
            return;
        }

        // A new flyout is built on every click, so its labels match the product's current Active
        // flag.
        var flyout = new MenuFlyout();

        var editItem = new MenuFlyoutItem { Text = Localize.Get("AutoCs_Views_Shop_ShopPage_xaml_cs_lxl32n", "Rediger") };
        editItem.Click += async (_, _) => await ShowProductDialogAsync(product);
        flyout.Items.Add(editItem);

        var toggleItem = new MenuFlyoutItem { Text = product.Active ? "Deaktiver" : "Aktiver" };
        toggleItem.Click += (_, _) => ViewModel.SetProductActiveCommand.Execute(product);
        flyout.Items.Add(toggleItem);

        flyout.ShowAt(sender as FrameworkElement);
    }

    /// <summary>
    /// A null existing product means create mode. Otherwise the fields are prefilled and the dialog
    /// saves through the update command.
    /// </summary>
    private async Task ShowProductDialogAsync(ShopProduct? existing)
    {
        var nameBox = new TextBox { PlaceholderText = Localize.Get("AutoCs_Views_Shop_ShopPage_xaml_cs_1skj40h", "Produktnavn"), Text = existing?.Name ?? string.Empty };
        var descriptionBox = new TextBox { PlaceholderText = Localize.Get("AutoCs_Views_Shop_ShopPage_xaml_cs_gbj5zc", "Beskrivelse"), Text = existing?.Description ?? string.Empty, AcceptsReturn = true, Height = 60 };
        // NaN leaves the NumberBox empty when there is no existing price.
        var priceBox = new NumberBox { PlaceholderText = Localize.Get("AutoCs_Views_Shop_ShopPage_xaml_cs_3uepij", "Pris (kr.)"), Value = existing?.Price ?? double.NaN, SpinButtonPlacementMode = Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Inline };

        // The picker's click handler captures this variable and sets it, and it is read after the
        // dialog closes. If no file was chosen it stays null.
        PendingUpload? pickedImage = null;
        var imagePickedText = new TextBlock { FontSize = 12, Text = existing?.CoverImageUrl != null ? "Nuværende billede bevares, medmindre du vælger et nyt." : string.Empty };

        var pickImageButton = new Button { Content = existing == null ? "Vælg billede (valgfrit)" : "Vælg nyt billede (valgfrit)" };
        pickImageButton.Click += async (_, _) =>
        {
            var window = App.Current.CurrentWindow;
            if (window == null)
            {
                return;
            }

            var picker = new FileOpenPicker();
            // In a desktop WinUI app the picker has to be tied to the window handle before it is
            // shown. This is why the handler returns when there is no current window.
            InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(window));
            picker.FileTypeFilter.Add(".jpg");
            picker.FileTypeFilter.Add(".jpeg");
            picker.FileTypeFilter.Add(".png");
            picker.ViewMode = PickerViewMode.Thumbnail;

            var file = await picker.PickSingleFileAsync();
            if (file == null)
            {
                return;
            }

            // The whole file is read into memory. An empty content type falls back to image/jpeg.
            var buffer = await FileIO.ReadBufferAsync(file);
            var contentType = string.IsNullOrEmpty(file.ContentType) ? "image/jpeg" : file.ContentType;
            pickedImage = new PendingUpload(buffer.ToArray(), contentType);
            imagePickedText.Text = file.Name;
        };

        var panel = new StackPanel { Spacing = 8, Width = 320 };
        panel.Children.Add(nameBox);
        panel.Children.Add(descriptionBox);
        panel.Children.Add(priceBox);
        panel.Children.Add(pickImageButton);
        panel.Children.Add(imagePickedText);

        var dialog = new ContentDialog
        {
            Title = existing == null ? "Nyt produkt" : "Rediger produkt",
            Content = panel,
            PrimaryButtonText = existing == null ? "Opret" : "Gem",
            CloseButtonText = Localize.Get("AutoCs_Views_Shop_ShopPage_xaml_cs_g688h6", "Annullér"),
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = XamlRoot
        };

        var result = await dialog.ShowAsync();
        // Cancelling, or leaving the name blank or whitespace, closes the dialog with nothing
        // saved and all input discarded.
        if (result != ContentDialogResult.Primary || string.IsNullOrWhiteSpace(nameBox.Text))
        {
            return;
        }

        // A cleared price box reports NaN, which is stored as 0. For example, an empty box gives a
        // price of 0, while 49.5 stays 49.5.
        var price = double.IsNaN(priceBox.Value) ? 0 : priceBox.Value;
        if (existing == null)
        {
            ViewModel.CreateProductCommand.Execute(new NewProductInput(nameBox.Text, descriptionBox.Text, price, pickedImage));
        }
        else
        {
            ViewModel.UpdateProductCommand.Execute(new UpdateProductInput(existing.Id, nameBox.Text, descriptionBox.Text, price, pickedImage));
        }
    }
}
