/*
 * Code-behind that mirrors a conversations view model into a conversation list, a thread pane and
 * two pop-up dialogs, and sends user actions back to it. The constructor takes the view model from
 * the app's service container and subscribes to its PropertyChanged event and to its session's.
 * Each change is queued onto the page's dispatcher and sent to one of three refresh methods, or to
 * the error text. Selecting a conversation sets a view model property, while sending, starting a
 * conversation and creating a room run its commands. A flag stops the list rebuild from feeding a
 * cleared selection back into the view model.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Zentevio.App.Localization;
using Zentevio.Core.ViewModels.Communication;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System;
using System.Linq;

namespace Zentevio.App.Views.Communication;

public sealed partial class MessagesPage : Page
{
    public ConversationsViewModel ViewModel { get; }

    /// <summary>Set while the list is rebuilt, so clearing its selection doesn't close the open conversation.</summary>
    private bool _isRefreshingConversations;

    public MessagesPage()
    {
        ViewModel = App.Current.Host.Services.GetRequiredService<ConversationsViewModel>();
        InitializeComponent();

        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        // Any session change rebuilds the list and re-checks the new-room button, whichever
        // session property changed.
        ViewModel.Session.PropertyChanged +=
            (_, _) => DispatcherQueue.TryEnqueue(() => { RefreshConversations(); RefreshNewRoomButton(); });

        // The handlers react only to later changes, so the page renders the view model's current
        // state once here.
        RefreshConversations();
        RefreshThread();
        RefreshNewRoomButton();
    }

    private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // The event may be raised off the UI thread, so the work is queued on the page's
        // dispatcher. Property names not matched below are ignored.
        DispatcherQueue.TryEnqueue(() =>
        {
            switch (e.PropertyName)
            {
                case nameof(ConversationsViewModel.Conversations):
                    RefreshConversations();
                    break;
                case nameof(ConversationsViewModel.SelectedConversation):
                // A pending recipient or a new message collection changes the thread pane just as
                // a new selection does.
                case nameof(ConversationsViewModel.ComposeRecipient):
                case nameof(ConversationsViewModel.Messages):
                    RefreshThread();
                    break;
                case nameof(ConversationsViewModel.CanCreateRoom):
                    RefreshNewRoomButton();
                    break;
                case nameof(ConversationsViewModel.ErrorMessage):
                    ErrorText.Text = ViewModel.ErrorMessage ?? string.Empty;
                    ErrorText.Visibility = string.IsNullOrEmpty(ViewModel.ErrorMessage)
                        ? Visibility.Collapsed : Visibility.Visible;
                    break;
            }
        });
    }

    private void RefreshNewRoomButton()
    {
        NewRoomButton.Visibility = ViewModel.CanCreateRoom ? Visibility.Visible : Visibility.Collapsed;
    }

    private void RefreshConversations()
    {
        var rows = ViewModel.Conversations
            .Select(c => new ConversationRow(c, ViewModel.DisplayName(c))).ToList();
        // New rows replace the source, which clears the selection; the open conversation's row is
        // selected again.
        _isRefreshingConversations = true;
        ConversationsListView.ItemsSource = rows;
        // If the open conversation has id 7 and a row with id 7 exists, that row is selected
        // again. If no row matches, or nothing is open, SelectedItem becomes null, but the flag
        // keeps this from clearing the view model's selection.
        ConversationsListView.SelectedItem = rows.FirstOrDefault(r => r.Conversation.Id == ViewModel.SelectedConversation?.Id);
        _isRefreshingConversations = false;
    }

    private void RefreshThread()
    {
        // The thread pane appears when a conversation is open or a new message is being written to
        // a chosen recipient. The title prefers the open conversation's display name.
        bool any = ViewModel.SelectedConversation is not null || ViewModel.ComposeRecipient is not null;
        EmptyThreadText.Visibility = any ? Visibility.Collapsed : Visibility.Visible;
        MessagesListView.Visibility = any ? Visibility.Visible : Visibility.Collapsed;
        ComposeArea.Visibility = any ? Visibility.Visible : Visibility.Collapsed;

        ThreadTitleText.Text = ViewModel.SelectedConversation is { } c
            ? ViewModel.DisplayName(c)
            : ViewModel.ComposeRecipient is { } recipient ? "Ny besked til " + recipient.Name : string.Empty;

        // The source is reassigned on each refresh, so a replaced Messages collection is also
        // shown.
        MessagesListView.ItemsSource = ViewModel.Messages;
    }

    private void ConversationsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isRefreshingConversations) return;
        // Only user-driven changes get here. Deselecting every row sets the view model's selection
        // to null.
        ViewModel.SelectedConversation = (ConversationsListView.SelectedItem as ConversationRow)?.Conversation;
    }

    private void SendButton_Click(object sender, RoutedEventArgs e) => SendCurrentMessage();

    private void MessageBox_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Only Enter sends. The key is not marked handled, and other keys reach the text box as
        // usual.
        if (e.Key == Windows.System.VirtualKey.Enter) SendCurrentMessage();
    }

    private void SendCurrentMessage()
    {
        string text = MessageBox.Text;
        // Blank or whitespace-only text is neither sent nor cleared from the box.
        if (string.IsNullOrWhiteSpace(text)) return;
        ViewModel.SendMessageCommand.Execute(text);
        MessageBox.Text = string.Empty;
    }

    private async void NewMessageButton_Click(object sender, RoutedEventArgs e)
    {
        string currentUserId = ViewModel.CurrentUserId;
        // Every session member except the current user, matched by Uid, can be chosen.
        var candidates = ViewModel.Session.Members
            .Where(m => m.Uid != currentUserId).ToList();

        var list = new ListView { SelectionMode = ListViewSelectionMode.Single };
        foreach (var m in candidates)
        {
            list.Items.Add(new ListViewItem { Content = m.Name, Tag = m });
        }

        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = Localize.Get("AutoCs_Views_Communication_MessagesPage_xaml_cs_1ueeeq4", "Ny besked"),
            Content = new ScrollViewer { Content = list, MaxHeight = 400 },
            PrimaryButtonText = Localize.Get("AutoCs_Views_Communication_MessagesPage_xaml_cs_3tdqcl", "Start"),
            CloseButtonText = Localize.Get("AutoCs_Views_Communication_MessagesPage_xaml_cs_g688h6", "Annullér"),
            DefaultButton = ContentDialogButton.Primary
        };
        // A conversation starts only if Start was pressed and a row is selected. The row's Tag
        // carries the Member it was built from.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary
            && list.SelectedItem is ListViewItem { Tag: Zentevio.Core.Models.Member selected })
        {
            ViewModel.StartConversationCommand.Execute(selected);
        }
    }

    private async void NewRoomButton_Click(object sender, RoutedEventArgs e)
    {
        string currentUserId = ViewModel.CurrentUserId;
        var candidates = ViewModel.Session.Members
            .Where(m => m.Uid != currentUserId).ToList();

        var nameBox = new TextBox { PlaceholderText = Localize.Get("AutoCs_Views_Communication_MessagesPage_xaml_cs_162hvo7", "Rummets navn") };

        var participantList = new ListView { SelectionMode = ListViewSelectionMode.Multiple };
        foreach (var m in candidates)
        {
            participantList.Items.Add(new ListViewItem { Content = m.Name, Tag = m });
        }

        var panel = new StackPanel { Spacing = 8 };
        panel.Children.Add(nameBox);
        panel.Children.Add(new TextBlock { Text = Localize.Get("AutoCs_Views_Communication_MessagesPage_xaml_cs_1xknbu0", "Deltagere"), FontSize = 12 });
        panel.Children.Add(new ScrollViewer { Content = participantList, MaxHeight = 320 });

        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = Localize.Get("AutoCs_Views_Communication_MessagesPage_xaml_cs_1l8lzxo", "Nyt rum"),
            Content = panel,
            PrimaryButtonText = Localize.Get("AutoCs_Views_Communication_MessagesPage_xaml_cs_3lny3d", "Opret"),
            CloseButtonText = Localize.Get("AutoCs_Views_Communication_MessagesPage_xaml_cs_g688h6", "Annullér"),
            DefaultButton = ContentDialogButton.Primary
        };

        // Cancelling, or leaving the name blank, closes the dialog without creating anything or
        // giving feedback.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
        if (string.IsNullOrWhiteSpace(nameBox.Text)) return;

        // Gathers the Uids of the checked members and drops any that are null.
        var selectedUids = participantList.SelectedItems
            .OfType<ListViewItem>()
            .Select(i => (i.Tag as Zentevio.Core.Models.Member)?.Uid)
            .Where(uid => uid is not null)
            .Cast<string>()
            .ToList();
        // A room needs at least one participant besides the current user. With none checked,
        // nothing happens.
        if (selectedUids.Count == 0) return;

        // The name is passed exactly as typed, without trimming.
        ViewModel.CreateRoomCommand.Execute(new NewRoomInput(nameBox.Text, selectedUids));
    }
}
