/*
 * Shows and edits the signed-in user's profile through a ProfileViewModel resolved from the app's
 * service container. The constructor subscribes to the view model's PropertyChanged and starts a
 * load without awaiting it. Each change notification is moved onto the UI thread and updates the
 * loading ring, error text or button state. When loading ends, RefreshFields copies the values
 * into the text boxes and the language combo by hand, because the controls are not bound. Save
 * copies the edited text back into the view model before running its command, and a language
 * choice runs SetLanguageCommand directly.
 */
using System.Linq;
using Zentevio.Core.ViewModels.Profile;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Zentevio.App.Views.Profile;

public sealed partial class ProfilePage : Page
{
    public ProfileViewModel ViewModel { get; }
    /// <summary>
    /// True only while RefreshFields selects a combo item itself, so LanguageCombo_SelectionChanged
    /// can ignore that selection.
    /// </summary>
    private bool _isUpdatingLanguageCombo;

    public ProfilePage()
    {
        ViewModel = App.Current.Host.Services.GetRequiredService<ProfileViewModel>();
        InitializeComponent();
        // Subscribed before LoadAsync starts, so the page sees the IsLoading change that triggers
        // RefreshFields.
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        _ = ViewModel.LoadAsync();
    }

    private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Notifications may arrive off the UI thread, so all control updates are queued on the
        // page's dispatcher.
        DispatcherQueue.TryEnqueue(() =>
        {
            switch (e.PropertyName)
            {
                case nameof(ProfileViewModel.IsLoading):
                    LoadingRing.IsActive = ViewModel.IsLoading;
                    LoadingRing.Visibility = ViewModel.IsLoading ? Visibility.Visible : Visibility.Collapsed;
                    // A load that ends copies the freshly loaded values into the controls,
                    // overwriting anything typed so far.
                    if (!ViewModel.IsLoading) RefreshFields();
                    break;
                case nameof(ProfileViewModel.ErrorMessage):
                    ErrorText.Text = ViewModel.ErrorMessage ?? string.Empty;
                    ErrorText.Visibility = string.IsNullOrEmpty(ViewModel.ErrorMessage)
                        ? Visibility.Collapsed
                        : Visibility.Visible;
                    break;
                case nameof(ProfileViewModel.IsBusy):
                    // Both buttons stay disabled while a command runs, so a second save or
                    // sign-out cannot start on top of it.
                    SaveButton.IsEnabled = !ViewModel.IsBusy;
                    SignOutButton.IsEnabled = !ViewModel.IsBusy;
                    break;
            }
        });
    }

    private void RefreshFields()
    {
        NameBox.Text = ViewModel.Name;
        NicknameBox.Text = ViewModel.Nickname;
        PhoneBox.Text = ViewModel.PhoneNumber;
        EmailBox.Text = ViewModel.Email;

        _isUpdatingLanguageCombo = true;
        // The item whose Tag equals LanguageTag is selected; if no tag matches, the previous
        // selection stays.
        foreach (var item in LanguageCombo.Items.OfType<ComboBoxItem>())
        {
            if (item.Tag as string == ViewModel.LanguageTag)
            {
                LanguageCombo.SelectedItem = item;
                break;
            }
        }
        _isUpdatingLanguageCombo = false;
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        // Email is shown but not copied back here; only name, nickname and phone reach the view
        // model.
        ViewModel.Name = NameBox.Text;
        ViewModel.Nickname = NicknameBox.Text;
        ViewModel.PhoneNumber = PhoneBox.Text;
        ViewModel.SaveCommand.Execute(null);
    }

    private void LanguageCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isUpdatingLanguageCombo) return;
        if (LanguageCombo.SelectedItem is ComboBoxItem { Tag: string tag })
        {
            ViewModel.SetLanguageCommand.Execute(tag);
        }
    }

    private void SignOutButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.SignOutCommand.Execute(null);
    }
}
