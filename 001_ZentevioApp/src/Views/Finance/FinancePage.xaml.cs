/*
 * Mirrors a finance view model onto named page controls: fee lists and access messages through
 * Refresh, payment progress through RefreshPaymentStatus. Property-change notifications are queued
 * onto the UI dispatcher before any control is touched. Paying a fee asks the view model to
 * prepare, shows a card dialog, then hands the outcome back so the view model can update the
 * payment properties that redraw the status.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Finance;
using Zentevio.App.Payments;
using System.ComponentModel;
using Zentevio.Data.Firebase.Config;

namespace Zentevio.App.Views.Finance;

public sealed partial class FinancePage : Page
{
    public FinanceViewModel ViewModel { get; }

    public FinancePage()
    {
        ViewModel = App.Current.Host.Services.GetRequiredService<FinanceViewModel>();
        // The named controls used by both refresh methods exist only after this call, so it must
        // come before them.
        InitializeComponent();
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        // Both refreshes run once here so the page shows the current state before any change event
        // arrives.
        Refresh();
        RefreshPaymentStatus();
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The view model may raise events off the UI thread, so updates are queued on the page's
        // dispatcher; unlisted property names are ignored.
        DispatcherQueue.TryEnqueue(() =>
        {
            switch (e.PropertyName)
            {
                case nameof(FinanceViewModel.Fees):
                case nameof(FinanceViewModel.IsFinanceManager):
                case nameof(FinanceViewModel.MyFees):
                    Refresh();
                    break;
                case nameof(FinanceViewModel.PaymentPhase):
                case nameof(FinanceViewModel.PaymentErrorMessage):
                    RefreshPaymentStatus();
                    break;
            }
        });
    }

    private void Refresh()
    {
        // Non-managers see the no-access text instead of the full list; their own fees are shown
        // either way.
        NoAccessText.Visibility = ViewModel.IsFinanceManager ? Visibility.Collapsed : Visibility.Visible;
        FeesListView.Visibility = ViewModel.IsFinanceManager ? Visibility.Visible : Visibility.Collapsed;

        FeesListView.ItemsSource = ViewModel.Fees;
        MyFeesListView.ItemsSource = ViewModel.MyFees;
        NoOwnFeesText.Visibility = ViewModel.MyFees.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void RefreshPaymentStatus()
    {
        // A null text hides the whole status border; busy drives the progress ring, which spins
        // only while preparing or processing.
        var (text, busy) = ViewModel.PaymentPhase switch
        {
            PaymentPhase.Preparing => ((string?)"Forbereder betaling...", true),
            PaymentPhase.Processing => ((string?)"Betalingen behandles...", true),
            PaymentPhase.Paid => ((string?)"Betalt ✓", false),
            PaymentPhase.StillConfirming => ((string?)"Vi bekræfter stadig betalingen - tjek igen om lidt.", false),
            PaymentPhase.Failed => ((string?)(ViewModel.PaymentErrorMessage ?? "Betalingen mislykkedes."), false),
            _ => ((string?)null, false),
        };

        PaymentStatusBorder.Visibility = text is null ? Visibility.Collapsed : Visibility.Visible;
        PaymentStatusText.Text = text ?? "";
        PaymentStatusRing.IsActive = busy;
        PaymentStatusRing.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
    }

    private async void PayFee_Click(object sender, RoutedEventArgs e)
    {
        // Only buttons whose Tag holds a fee are handled.
        if (sender is not Button { Tag: MembershipFee fee })
            return;

        var started = await ViewModel.PrepareCardPaymentAsync(fee);
        // A null result means no payment was started, so no dialog is shown.
        if (started is not (var payUrl, var returnUrl))
            return;

        var outcome = await StripePaymentDialog.ShowAsync(
            this.XamlRoot,
            App.Current.Host.Services.GetRequiredService<FirebaseOptions>().StripePublishableKey,
            payUrl!,
            returnUrl!);

        ViewModel.HandleCardPaymentOutcome(outcome.Completed, outcome.ErrorMessage);
    }

    private void TogglePaid_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: MembershipFee fee })
            return;
        // Fees that cannot be toggled manually are skipped before the command runs.
        if (!FinanceViewModel.CanToggleManually(fee))
            return;

        ViewModel.TogglePaidCommand.Execute(fee);
    }
}
