/*
 * Drives a team-fund page that shows one team's fund state, fines and ledger entries, and turns
 * button clicks into view-model calls. Changes raised by the view model, its shared session and
 * the fines and entries collections are queued onto the UI thread, and each one rebuilds the
 * visible state through RefreshAll. Editing actions build a short-lived dialog of input controls,
 * check the answers and parse amounts into minor units. Each action is then run through TryAction,
 * which refreshes the page once the call ends.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Zentevio.App.Localization;
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.TeamFund;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.ComponentModel;
using System.Collections.Specialized;

namespace Zentevio.App.Views.TeamFund;

public sealed partial class TeamFundPage : Page
{
    public TeamFundViewModel ViewModel { get; }

    public TeamFundPage()
    {
        // The view model comes from the app's service container and is assigned before
        // InitializeComponent.
        ViewModel = App.Current.Host.Services.GetRequiredService<TeamFundViewModel>();
        InitializeComponent();
        // Subscriptions and the two refreshes come after InitializeComponent because RefreshTeams
        // and RefreshAll write to named controls, which only exist once the XAML is loaded.
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        ViewModel.Session.PropertyChanged += Session_PropertyChanged;
        ViewModel.Fines.CollectionChanged += CollectionChanged;
        ViewModel.Entries.CollectionChanged += CollectionChanged;
        RefreshTeams();
        RefreshAll();
    }

    protected override void OnNavigatedFrom(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        // The view model is disposed when the page is left, and the shared session no longer holds
        // the page.
        ViewModel.Session.PropertyChanged -= Session_PropertyChanged;
        ViewModel.Dispose();
        base.OnNavigatedFrom(e);
    }

    private void Session_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // TryEnqueue runs the refresh on this page's dispatcher, so a change raised on another
        // thread never touches controls directly.
        DispatcherQueue.TryEnqueue(() =>
        {
            // The team list is rebuilt only when teams or members change; every other session
            // change just re-applies the current state.
            if (e.PropertyName is "Teams" or "Members") RefreshTeams();
            RefreshAll();
        });
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e) =>
        DispatcherQueue.TryEnqueue(RefreshAll);

    private void CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) =>
        DispatcherQueue.TryEnqueue(RefreshAll);

    /// <summary>
    /// Asks the view model to rebuild AccessibleTeams, then rebinds the picker. Setting
    /// SelectedItem can raise TeamPicker_SelectionChanged, which writes the same team back to
    /// ViewModel.SelectedTeam.
    /// </summary>
    private void RefreshTeams()
    {
        ViewModel.RefreshTeams();
        TeamPicker.ItemsSource = ViewModel.AccessibleTeams;
        TeamPicker.SelectedItem = ViewModel.SelectedTeam;
    }

    /// <summary>
    /// Recomputes every visible part of the page from the view model, so it can be called after any
    /// change without tracking what changed.
    /// </summary>
    private void RefreshAll()
    {
        var hasTeams = ViewModel.AccessibleTeams.Count > 0;
        // With no accessible teams, only the empty-state panel shows and the fund content is
        // hidden.
        NoTeamsPanel.Visibility = hasTeams ? Visibility.Collapsed : Visibility.Visible;
        FundContent.Visibility = hasTeams ? Visibility.Visible : Visibility.Collapsed;
        ErrorBar.Message = ViewModel.ErrorMessage ?? string.Empty;
        ErrorBar.IsOpen = !string.IsNullOrEmpty(ViewModel.ErrorMessage);

        // The fund panels follow a sequence. The loading panel shows until HasLoadedConfig is set.
        // The setup panel shows once loading finished with no Config. The disabled or active panel
        // is picked from Config.Enabled.
        LoadingPanel.Visibility = ViewModel.HasLoadedConfig ? Visibility.Collapsed : Visibility.Visible;
        SetupPanel.Visibility = ViewModel.HasLoadedConfig && ViewModel.Config == null ? Visibility.Visible : Visibility.Collapsed;
        DisabledPanel.Visibility = ViewModel.Config is { Enabled: false } ? Visibility.Visible : Visibility.Collapsed;
        ActivePanel.Visibility = ViewModel.Config is { Enabled: true } ? Visibility.Visible : Visibility.Collapsed;
        SetupDescription.Text = ViewModel.MayConfigure
            ? "Indtast holdets nuværende saldo, så regnskabet starter korrekt."
            : "En træner, holdleder, holdkasserer eller administrator skal sætte den op første gang.";
        SetupButton.Visibility = ViewModel.MayConfigure ? Visibility.Visible : Visibility.Collapsed;
        ActivateButton.Visibility = ViewModel.MayConfigure ? Visibility.Visible : Visibility.Collapsed;

        var config = ViewModel.Config;
        // Totals fall back to 0 minor units while Config is null, so the text fields never show
        // stale values from a previous team.
        BalanceText.Text = TeamFundFormatting.Money(config?.BalanceMinor ?? 0);
        PaidText.Text = TeamFundFormatting.Money(config?.TotalPaidMinor ?? 0);
        OutstandingText.Text = TeamFundFormatting.Money(config?.OutstandingMinor ?? 0);
        // The MobilePay panel is hidden when the box id is null, empty or whitespace. Its text is
        // still set, but it is not seen.
        MobilePayPanel.Visibility = string.IsNullOrWhiteSpace(config?.MobilePayBoxId)
            ? Visibility.Collapsed : Visibility.Visible;
        MobilePayText.Text = "Betal til MobilePay Box " + config?.MobilePayBoxId;
        CreateFineButton.Visibility = ViewModel.MayCreateFines ? Visibility.Visible : Visibility.Collapsed;
        NewEntryButton.Visibility = ViewModel.MayManageMoney ? Visibility.Visible : Visibility.Collapsed;
        SettingsButton.Visibility = ViewModel.MayConfigure ? Visibility.Visible : Visibility.Collapsed;

        FinesList.ItemsSource = ViewModel.Fines;
        EntriesList.ItemsSource = ViewModel.Entries;
        // Lives in its own method so a fine selection can update just these three buttons without
        // a full refresh.
        RefreshFineActions();
    }

    private void RefreshFineActions()
    {
        ClaimButton.Visibility = ViewModel.MayClaimSelected ? Visibility.Visible : Visibility.Collapsed;
        ConfirmButton.Visibility = ViewModel.MayConfirmSelected ? Visibility.Visible : Visibility.Collapsed;
        CancelFineButton.Visibility = ViewModel.MayCancelSelected ? Visibility.Visible : Visibility.Collapsed;
    }

    private void TeamPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ViewModel.SelectedTeam = TeamPicker.SelectedItem as Team;
    }

    private void FinesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A selection that is not a TeamFine (for example, none) sets SelectedFine to null, which
        // the view model's MayXSelected flags then reflect.
        ViewModel.SelectedFine = FinesList.SelectedItem as TeamFine;
        RefreshFineActions();
    }

    private async void SetupButton_Click(object sender, RoutedEventArgs e)
    {
        var enabled = new CheckBox { Content = Localize.Get("AutoCs_Views_TeamFund_TeamFundPage_xaml_cs_spmh0k", "Fælleskassen er aktiv"), IsChecked = true };
        var balance = new TextBox { Header = Localize.Get("AutoCs_Views_TeamFund_TeamFundPage_xaml_cs_a3sydw", "Hvad er saldoen lige nu?"), Text = "0" };
        var box = new TextBox { Header = Localize.Get("AutoCs_Views_TeamFund_TeamFundPage_xaml_cs_1nn2i4", "MobilePay Box-ID (valgfrit)") };
        var keeper = new TextBox { Header = Localize.Get("AutoCs_Views_TeamFund_TeamFundPage_xaml_cs_1i5a9nu", "Ansvarlig (valgfrit)") };
        // Returns without saving if the dialog is cancelled or the balance cannot be parsed. A
        // negative starting balance is accepted.
        if (!await ShowEditor(
                "Opsæt Fælleskassen",
                enabled, balance, box, keeper) ||
            !TryMinor(balance.Text, true, out var minor)) return;
        await TryAction(() => ViewModel.SetupAsync(enabled.IsChecked == true, minor, box.Text, keeper.Text));
    }

    private async void SettingsButton_Click(object sender, RoutedEventArgs e)
    {
        // Fields are prefilled from the current Config, and the checkbox defaults to enabled when
        // there is none.
        var enabled = new CheckBox { Content = Localize.Get("AutoCs_Views_TeamFund_TeamFundPage_xaml_cs_spmh0k", "Fælleskassen er aktiv"),
            IsChecked = ViewModel.Config?.Enabled ?? true };
        var box = new TextBox { Header = Localize.Get("AutoCs_Views_TeamFund_TeamFundPage_xaml_cs_1nn2i4", "MobilePay Box-ID (valgfrit)"),
            Text = ViewModel.Config?.MobilePayBoxId ?? "" };
        var keeper = new TextBox { Header = Localize.Get("AutoCs_Views_TeamFund_TeamFundPage_xaml_cs_1i5a9nu", "Ansvarlig (valgfrit)"),
            Text = ViewModel.Config?.KeeperName ?? "" };
        if (!await ShowEditor("Indstillinger", enabled, box, keeper)) return;
        await TryAction(() => ViewModel.UpdateSettingsAsync(enabled.IsChecked == true, box.Text, keeper.Text));
    }

    private async void CreateFineButton_Click(object sender, RoutedEventArgs e)
    {
        var member = new ComboBox { Header = Localize.Get("AutoCs_Views_TeamFund_TeamFundPage_xaml_cs_17s0otp", "Medlem"),
            ItemsSource = ViewModel.TeamMembers, DisplayMemberPath = nameof(Member.Name),
            HorizontalAlignment = HorizontalAlignment.Stretch };
        var reason = new TextBox { Header = Localize.Get("AutoCs_Views_TeamFund_TeamFundPage_xaml_cs_tg8cn", "Årsag") };
        var amount = new TextBox { Header = Localize.Get("AutoCs_Views_TeamFund_TeamFundPage_xaml_cs_m0txca", "Beløb i kr.") };
        // The fine is created only if a member is picked, the reason is not blank and the amount
        // parses to zero or more. If any check fails, the dialog input is dropped without a
        // message.
        if (!await ShowEditor("Opret bøde", member, reason, amount) || member.SelectedItem is not Member selected ||
            string.IsNullOrWhiteSpace(reason.Text) || !TryMinor(amount.Text, false, out var minor)) return;
        await TryAction(() => ViewModel.CreateFineAsync(selected.Uid, reason.Text.Trim(), minor));
    }

    private async void NewEntryButton_Click(object sender, RoutedEventArgs e)
    {
        var type = new ComboBox { Header = Localize.Get("AutoCs_Views_TeamFund_TeamFundPage_xaml_cs_yjwvwd", "Type"),
            ItemsSource = new[] { "Udgift", "Korrektion" },
            SelectedIndex = 0, HorizontalAlignment = HorizontalAlignment.Stretch };
        var note = new TextBox { Header = Localize.Get("AutoCs_Views_TeamFund_TeamFundPage_xaml_cs_3rlc6w", "Tekst") };
        var amount = new TextBox { Header = Localize.Get("AutoCs_Views_TeamFund_TeamFundPage_xaml_cs_m0txca", "Beløb i kr.") };
        // Index 0 of the type list maps to "withdrawal" and any other index to "adjustment".
        // Negative amounts are allowed here, for corrections.
        if (await ShowEditor("Ny postering", type, note, amount) &&
            !string.IsNullOrWhiteSpace(note.Text) && TryMinor(amount.Text, true, out var minor))
        {
            await TryAction(() => ViewModel.RecordEntryAsync(
                type.SelectedIndex == 0 ? "withdrawal" : "adjustment",
                note.Text.Trim(), minor));
        }
    }

    private async void ClaimButton_Click(object sender, RoutedEventArgs e)
    {
        // Acts on the fine selected at click time. Nothing happens when no fine is selected.
        if (ViewModel.SelectedFine is { } fine) await TryAction(() => ViewModel.ClaimPaidAsync(fine.Id));
    }

    private async void ConfirmButton_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedFine is { } fine) await TryAction(() => ViewModel.ConfirmPaidAsync(fine.Id));
    }

    private async void CancelFineButton_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedFine is { } fine) await TryAction(() => ViewModel.CancelFineAsync(fine.Id));
    }

    /// <summary>
    /// Places the given controls in a new StackPanel inside a ContentDialog. XamlRoot is taken from
    /// the page because WinUI 3 dialogs need it to be shown. The result is true only when the
    /// primary "Gem" button closes the dialog.
    /// </summary>
    private async Task<bool> ShowEditor(string title, params FrameworkElement[] controls)
    {
        var panel = new StackPanel { Spacing = 12 };
        foreach (var control in controls) panel.Children.Add(control);
        var dialog = new ContentDialog { XamlRoot = XamlRoot, Title = title, Content = panel,
            PrimaryButtonText = Localize.Get("AutoCs_Views_TeamFund_TeamFundPage_xaml_cs_3766ve", "Gem"),
            CloseButtonText = Localize.Get("AutoCs_Views_TeamFund_TeamFundPage_xaml_cs_g688h6", "Annullér"), DefaultButton = ContentDialogButton.Primary };
        return await dialog.ShowAsync() == ContentDialogResult.Primary;
    }

    /// <summary>
    /// Any exception from the action is ignored, and RefreshAll runs afterwards either way. The
    /// page then shows whatever state and ErrorMessage the view model holds.
    /// </summary>
    private async Task TryAction(Func<Task> action)
    {
        try { await action(); } catch { }
        RefreshAll();
    }

    /// <summary>
    /// Reads amounts written with '.' as thousands separator and ',' as decimal mark. For example,
    /// "1.234,50" becomes "1234.50", which gives 123450 minor units.
    /// </summary>
    private static bool TryMinor(string text, bool allowNegative, out long minor)
    {
        var normalized = text.Replace(".", "").Replace(',', '.');
        var valid = decimal.TryParse(normalized, System.Globalization.NumberStyles.Number,
            System.Globalization.CultureInfo.InvariantCulture, out var max);
        // Halves round away from zero, so "0,005" becomes 0.5 and then 1. When parsing fails, the
        // parsed value is 0, so minor is 0 and valid is false.
        minor = (long)Math.Round(max * 100, MidpointRounding.AwayFromZero);
        // When negatives are not allowed, zero still passes; only values below 0 are rejected.
        return valid && (allowNegative || minor >= 0);
    }
}
