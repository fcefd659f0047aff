/*
 * Shows a list of events beside a detail pane with six sections: overview, program, media,
 * journal, practical and results. All data comes from view models resolved from the app's service
 * container. Property-change notifications from the events view model, its session and the gallery
 * view model are queued onto the UI thread, where they redraw only the affected parts: the list,
 * the detail pane, media, journal, or the busy and error indicators. RefreshDetail is the hub. It
 * redraws every section for the selected event and then re-applies the remembered tab, so
 * switching events keeps the same section visible. Media, journal and program actions go to
 * commands on the gallery, posts and events view models, and program items are added or edited
 * through a dialog built in code.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Zentevio.App.Localization;
using Zentevio.App.Controls;
using Zentevio.Core.Models;
using Microsoft.Extensions.DependencyInjection;
using Zentevio.Core.ViewModels.Events;
using Zentevio.Core.ViewModels.Gallery;
using Zentevio.Core.ViewModels.Posts;
using System.ComponentModel;
using Microsoft.UI.Xaml.Controls.Primitives;
using Zentevio.App;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.Storage;

namespace Zentevio.App.Views.Events;

public sealed partial class EventsPage : Page
{
    /// <summary>
    /// The six detail tabs; ShowSection maps each value to exactly one visible section panel.
    /// </summary>
    private enum Section { Overview, Program, Media, Journal, Practical, Results }
    /// <summary>
    /// Kept across event changes because RefreshDetail passes it back to ShowSection after
    /// redrawing; the page starts on the overview tab.
    /// </summary>
    private Section _selectedSection = Section.Overview;

    /// <summary>Set while the event list is rebuilt, so clearing its selection doesn't close the open event.</summary>
    private bool _isRefreshingList;

    /// <summary>
    /// Assigned once in the constructor from the host's service provider; the detail and list
    /// methods read all event data from it.
    /// </summary>
    public EventsViewModel ViewModel { get; }
    // Local consumers — MediaSection and JournalSection
    // read/write through these instead of carrying their own copies.
    private readonly GalleryViewModel _gallery = App.Current.Host.Services.GetRequiredService<GalleryViewModel>();
    /// <summary>
    /// The page does not listen to this view model's property changes, so the journal list is
    /// redrawn only on session changes or when RefreshDetail runs.
    /// </summary>
    private readonly PostsViewModel _posts = App.Current.Host.Services.GetRequiredService<PostsViewModel>();

    public EventsPage()
    {
        // Assigned before InitializeComponent, so the property is already set when the markup is
        // loaded.
        ViewModel = App.Current.Host.Services.GetRequiredService<EventsViewModel>();
        InitializeComponent();
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        // Any session property change redraws the list, media and journal together, whatever
        // property changed; TryEnqueue defers the work to the page's dispatcher thread.
        ViewModel.Session.PropertyChanged += (_, _) => DispatcherQueue.TryEnqueue(() => { RefreshList(); RefreshMedia(); RefreshJournal(); });
        _gallery.PropertyChanged += Gallery_PropertyChanged;
        // Initial draw; with no selected event, RefreshDetail only shows the empty-detail text.
        RefreshList();
        RefreshDetail();
    }

    private void Gallery_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The work is queued on the page's dispatcher because the controls below may only be
        // touched from the UI thread.
        DispatcherQueue.TryEnqueue(() =>
        {
            switch (e.PropertyName)
            {
                case nameof(GalleryViewModel.IsUploading):
                    MediaUploadingRing.IsActive = _gallery.IsUploading;
                    MediaUploadingRing.Visibility = _gallery.IsUploading ? Visibility.Visible : Visibility.Collapsed;
                    break;
                case nameof(GalleryViewModel.ErrorMessage):
                    // A null or empty gallery error leaves the current error text as it is; only
                    // the events view model's ErrorMessage path hides it again.
                    if (!string.IsNullOrEmpty(_gallery.ErrorMessage))
                    {
                        DetailErrorText.Text = _gallery.ErrorMessage;
                        DetailErrorText.Visibility = Visibility.Visible;
                    }
                    break;
            }
        });
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Every handled property is dispatched to the UI thread before any control is touched;
        // unlisted properties are ignored.
        DispatcherQueue.TryEnqueue(() =>
        {
            switch (e.PropertyName)
            {
                case nameof(EventsViewModel.Events):
                    RefreshList();
                    break;
                // Each of these feeds the detail pane, so a change to any one of them redraws all
                // six sections, not only the one that shows it.
                case nameof(EventsViewModel.SelectedEvent):
                case nameof(EventsViewModel.Attendees):
                case nameof(EventsViewModel.Duties):
                case nameof(EventsViewModel.Rides):
                case nameof(EventsViewModel.ProgramItems):
                case nameof(EventsViewModel.MyFee):
                case nameof(EventsViewModel.CanManage):
                    RefreshDetail();
                    break;
                case nameof(EventsViewModel.ErrorMessage):
                    // A null message becomes empty text and collapses the block, so clearing the
                    // view model's error hides it.
                    DetailErrorText.Text = ViewModel.ErrorMessage ?? string.Empty;
                    DetailErrorText.Visibility = string.IsNullOrEmpty(ViewModel.ErrorMessage)
                        ? Visibility.Collapsed : Visibility.Visible;
                    break;
            }
        });
    }

    private void RefreshList()
    {
        // A new source clears the selection; the open event is selected again.
        var events = ViewModel.Events;
        // Assigning ItemsSource clears the selection and raises SelectionChanged with no item.
        // Without this flag, that event would set SelectedEvent to null and close the open event.
        _isRefreshingList = true;
        EventsListView.ItemsSource = events;
        // The open event is matched by Id, so it is found again in a newly built list. If it is no
        // longer present, or none is open, the list ends with nothing selected. This assignment
        // also raises SelectionChanged while the flag is still set.
        EventsListView.SelectedItem = events.FirstOrDefault(a => a.Id == ViewModel.SelectedEvent?.Id);
        _isRefreshingList = false;
        // The empty-list text appears only when the view model's event list has zero entries.
        EmptyListText.Visibility = ViewModel.Events.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void EventsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selection changes caused by RefreshList are ignored; only user selection reaches the
        // view model.
        if (_isRefreshingList) return;
        // Anything that is not an Activity, including no selection, sets SelectedEvent to null,
        // which then clears the detail pane through the property-change handler.
        ViewModel.SelectedEvent = EventsListView.SelectedItem as Activity;
    }

    private void RefreshDetail()
    {
        var activity = ViewModel.SelectedEvent;
        // With no event, only the empty-detail text is shown and the sections keep their previous
        // contents behind the collapsed panel.
        if (activity is null)
        {
            EmptyDetailText.Visibility = Visibility.Visible;
            DetailContent.Visibility = Visibility.Collapsed;
            return;
        }
        EmptyDetailText.Visibility = Visibility.Collapsed;
        DetailContent.Visibility = Visibility.Visible;
        DetailTitleText.Text = activity.Title;
        // The status text is empty when the view model has no status for the selected event.
        DetailStatusText.Text = ViewModel.SelectedStatus is { } s ? EventHubStatusResolver.DisplayName(s) : string.Empty;

        // Every section is rebuilt, not just the visible one, so switching tabs later needs no
        // further refresh.
        RefreshOverview(activity);
        RefreshProgram();
        RefreshMedia();
        RefreshJournal();
        RefreshPractical(activity);
        RefreshResults();
        // Re-applies the remembered tab so a newly selected event opens on the same section.
        ShowSection(_selectedSection);
    }

    // Section 0: Oversigt
    private void RefreshOverview(Activity activity)
    {
        // Both start and end are converted to local time and formatted with the same pattern,
        // joined by a dash; month names follow the current culture.
        OverviewDateText.Text = $"{activity.StartDate.ToDateTime().ToLocalTime():dd. MMM yyyy HH:mm} - {activity.EndDate.ToDateTime().ToLocalTime():dd. MMM yyyy HH:mm}";
        OverviewLocationText.Text = activity.LocationName ?? string.Empty;
        OverviewLocationText.Visibility = string.IsNullOrEmpty(activity.LocationName) ? Visibility.Collapsed : Visibility.Visible;
        OverviewNotesText.Text = activity.Notes ?? string.Empty;
        OverviewNotesText.Visibility = string.IsNullOrEmpty(activity.Notes) ? Visibility.Collapsed : Visibility.Visible;
        // With no status, the enum default is passed so the summary still shows the confirmed
        // count.
        OverviewRsvpText.Text = EventHubStatusResolver.RsvpSummary(ViewModel.ConfirmedCount, ViewModel.SelectedStatus ?? default);
    }

    // Section 1: Program
    private void RefreshProgram()
    {
        // Only managers see the add button; the menu handler checks CanManage again.
        AddProgramItemButton.Visibility = ViewModel.CanManage ? Visibility.Visible : Visibility.Collapsed;
        ProgramItemsListView.ItemsSource = ViewModel.ProgramItems;
        ProgramEmptyText.Visibility = ViewModel.ProgramItems.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>The event's own gallery folder, or null when none exists yet.</summary>
    private GalleryFolder? CurrentEventFolder(Activity activity) =>
        _gallery.Session.GalleryFolders.FirstOrDefault(f => f.ActivityId == activity.Id);

    // Section 2: Medie (shared GalleryViewModel)
    private void RefreshMedia()
    {
        var activity = ViewModel.SelectedEvent;
        // With no event, every media control is hidden, including the empty text.
        if (activity is null)
        {
            AddMediaButton.Visibility = Visibility.Collapsed;
            CreateMediaFolderButton.Visibility = Visibility.Collapsed;
            MediaEmptyText.Visibility = Visibility.Collapsed;
            MediaGridView.Visibility = Visibility.Collapsed;
            return;
        }
        var folder = CurrentEventFolder(activity);
        // Without a folder, no items are looked up and an empty list is shown.
        var items = folder is null
            ? (IReadOnlyList<GalleryItem>)Array.Empty<GalleryItem>()
            : _gallery.ItemsForActivity(activity.Id);

        // Uploading needs an existing folder. Creating one is offered only to managers, so other
        // users without a folder see just the empty text.
        AddMediaButton.Visibility = folder is null ? Visibility.Collapsed : Visibility.Visible;
        CreateMediaFolderButton.Visibility = folder is null && ViewModel.CanManage ? Visibility.Visible : Visibility.Collapsed;
        // The grid and the empty text are mutually exclusive: zero items shows the text, one or
        // more shows the grid.
        MediaEmptyText.Visibility = items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        MediaGridView.Visibility = items.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        MediaGridView.ItemsSource = items;
    }

    // Section 3: Journal (shared PostsViewModel)
    private void RefreshJournal()
    {
        var activity = ViewModel.SelectedEvent;
        if (activity is null)
        {
            // Clearing the source leaves no stale posts from a previous event when none is
            // selected.
            JournalListView.ItemsSource = null;
            JournalEmptyText.Visibility = Visibility.Collapsed;
            return;
        }
        var posts = _posts.PostsForActivity(activity.Id);
        JournalListView.ItemsSource = posts;
        JournalEmptyText.Visibility = posts.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    // Section 4: Idræt praktisk
    private void RefreshPractical(Activity activity)
    {
        PracticalLocationText.Text = activity.LocationName ?? string.Empty;
        PracticalLocationText.Visibility = string.IsNullOrEmpty(activity.LocationName) ? Visibility.Collapsed : Visibility.Visible;
        PracticalRsvpText.Text = EventHubStatusResolver.RsvpSummary(ViewModel.ConfirmedCount, ViewModel.SelectedStatus ?? default);
        // The waitlist line appears only for a positive count and shows the number followed by a
        // fixed suffix.
        PracticalWaitlistText.Text = ViewModel.WaitlistCount > 0 ? $"{ViewModel.WaitlistCount} på venteliste" : string.Empty;
        PracticalWaitlistText.Visibility = ViewModel.WaitlistCount > 0 ? Visibility.Visible : Visibility.Collapsed;
        // IsPaid is compared with true, so a null value is treated like an unpaid event and hides
        // the payment line.
        if (activity.IsPaid == true)
        {
            // N0 drops decimals and adds group separators; in an English culture a price of 1250.5
            // gives "1,251 kr. · ". With no price the prefix is empty.
            var price = activity.Price is { } p ? $"{p:N0} kr. · " : string.Empty;
            // Three states: a fee record marked paid, a fee record not yet paid, or no fee record
            // at all.
            var state = ViewModel.MyFee is { } fee ? (fee.IsPaid ? "Betalt" : "Ikke betalt endnu") : "Ingen opkrævning fundet";
            PracticalPaymentText.Text = price + state;
            PracticalPaymentText.Visibility = Visibility.Visible;
        }
        else
        {
            PracticalPaymentText.Visibility = Visibility.Collapsed;
        }
        // Duties and rides sections are shown only when their lists have at least one entry.
        PracticalDutiesSection.Visibility = ViewModel.Duties.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        PracticalDutiesList.ItemsSource = ViewModel.Duties;
        PracticalRidesSection.Visibility = ViewModel.Rides.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        PracticalRidesList.ItemsSource = ViewModel.Rides;
    }

    // Section 5: Resultat
    private void RefreshResults()
    {
        ResultsListView.ItemsSource = ViewModel.ResultItems;
        ResultsEmptyText.Visibility = ViewModel.ResultItems.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void ShowSection(Section section)
    {
        // Stored so RefreshDetail can restore this tab after the next redraw.
        _selectedSection = section;
        OverviewSection.Visibility   = section == Section.Overview  ? Visibility.Visible : Visibility.Collapsed;
        ProgramSection.Visibility    = section == Section.Program   ? Visibility.Visible : Visibility.Collapsed;
        MediaSection.Visibility      = section == Section.Media     ? Visibility.Visible : Visibility.Collapsed;
        JournalSection.Visibility    = section == Section.Journal   ? Visibility.Visible : Visibility.Collapsed;
        PracticalSection.Visibility  = section == Section.Practical ? Visibility.Visible : Visibility.Collapsed;
        ResultsSection.Visibility    = section == Section.Results   ? Visibility.Visible : Visibility.Collapsed;
    }

    private void OverviewTabButton_Click(object sender, RoutedEventArgs e) => ShowSection(Section.Overview);
    private void ProgramTabButton_Click(object sender, RoutedEventArgs e) => ShowSection(Section.Program);
    private void MediaTabButton_Click(object sender, RoutedEventArgs e) => ShowSection(Section.Media);
    private void JournalTabButton_Click(object sender, RoutedEventArgs e) => ShowSection(Section.Journal);
    private void PracticalTabButton_Click(object sender, RoutedEventArgs e) => ShowSection(Section.Practical);
    private void ResultsTabButton_Click(object sender, RoutedEventArgs e) => ShowSection(Section.Results);

    // ---- Media handlers ---------------------------------------------------

    /// <summary>Ensures an event folder exists in the shared media library.</summary>
    private async void CreateMediaFolderButton_Click(object sender, RoutedEventArgs e)
    {
        // The event is captured before the await; RefreshMedia afterwards reads the current
        // selection, so it draws whatever event is open by then.
        if (ViewModel.SelectedEvent is not { } activity) return;
        await _gallery.EnsureEventFolderAsync(activity);
        RefreshMedia();
    }

    /// <summary>Picks an image and uploads it to the event's own folder.</summary>
    private async void AddMediaButton_Click(object sender, RoutedEventArgs e)
    {
        var activity = ViewModel.SelectedEvent;
        if (activity is null) return;
        var window = App.Current.CurrentWindow;
        if (window is null) return;
        // The folder is ensured before the picker opens, and nothing is picked when it cannot be
        // created.
        if (await _gallery.EnsureEventFolderAsync(activity) is null) return;
        var picker = new FileOpenPicker();
        // In a desktop WinUI app the picker must be tied to a window handle before it can be
        // shown.
        WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(window));
        picker.FileTypeFilter.Add(".jpg");
        picker.FileTypeFilter.Add(".jpeg");
        picker.FileTypeFilter.Add(".png");
        picker.ViewMode = PickerViewMode.Thumbnail;
        var file = await picker.PickSingleFileAsync();
        // A cancelled picker returns null and ends the handler with nothing uploaded.
        if (file is null) return;
        // The whole file is read into memory and passed to the upload command as a byte array.
        var buffer = await FileIO.ReadBufferAsync(file);
        var bytes = buffer.ToArray();
        // Files that report no content type are sent as JPEG.
        var contentType = string.IsNullOrEmpty(file.ContentType) ? "image/jpeg" : file.ContentType;
        await _gallery.UploadPhotoCommand.ExecuteAsync(new PendingUpload(bytes, contentType));
        RefreshMedia();
    }

    private void DeleteMediaItem_Click(object sender, RoutedEventArgs e)
    {
        // Each delete button carries its gallery item in Tag; anything else is ignored.
        if ((sender as FrameworkElement)?.Tag is not GalleryItem item) return;
        _gallery.DeleteItemCommand.Execute(item);
    }

    // ---- Journal handlers -------------------------------------------------

    private void PostJournalButton_Click(object sender, RoutedEventArgs e)
    {
        var activity = ViewModel.SelectedEvent;
        // Empty or whitespace-only text does nothing and leaves the box as typed.
        if (activity is null || string.IsNullOrWhiteSpace(JournalComposeBox.Text)) return;
        _posts.CreateJournalPostCommand.Execute(new PostsViewModel.NewJournalPostInput(activity.Id, JournalComposeBox.Text));
        // The box is cleared right after Execute returns, without waiting for the post to be
        // stored.
        JournalComposeBox.Text = string.Empty;
    }

    // ---- Program handlers -------------------------------------------------

    private void ProgramItemMenuButton_Click(object sender, RoutedEventArgs e)
    {
        // Non-managers get no menu, and the clicked element must be a Button whose Tag holds the
        // program item.
        if (!ViewModel.CanManage || sender is not Button { Tag: EventProgramItem item }) return;
        var flyout = new MenuFlyout();
        var edit = new MenuFlyoutItem { Text = Localize.Get("AutoCs_Views_Events_EventsPage_xaml_cs_lxl32n", "Rediger") };
        // Edit reopens the same dialog used for adding, pre-filled from the item.
        edit.Click += async (_, _) => await ShowProgramItemDialogAsync(item);
        flyout.Items.Add(edit);
        var delete = new MenuFlyoutItem { Text = Localize.Get("AutoCs_Views_Events_EventsPage_xaml_cs_yjzo6j", "Slet") };
        delete.Click += (_, _) => ViewModel.DeleteProgramItemCommand.Execute(item);
        flyout.Items.Add(delete);
        // The menu is anchored to the clicked button.
        flyout.ShowAt((FrameworkElement)sender);
    }

    private async void AddProgramItemButton_Click(object sender, RoutedEventArgs e) =>
        await ShowProgramItemDialogAsync(null);

    /// <summary>
    /// Builds the dialog controls in code, then creates a new item when existing is null or updates
    /// it otherwise; returns without change on cancel or invalid input.
    /// </summary>
    private async Task ShowProgramItemDialogAsync(EventProgramItem? existing)
    {
        var title = new TextBox { PlaceholderText = Localize.Get("AutoCs_Views_Events_EventsPage_xaml_cs_3ro12d", "Titel"), Text = existing?.Title ?? string.Empty };
        var typeBox = new ComboBox { PlaceholderText = Localize.Get("AutoCs_Views_Events_EventsPage_xaml_cs_yjwvwd", "Type"), HorizontalAlignment = HorizontalAlignment.Stretch };
        foreach (EventProgramItemType type in Enum.GetValues<EventProgramItemType>())
        {
            typeBox.Items.Add(new ComboBoxItem { Content = EventProgramItemTypeDisplay.Name(type), Tag = type });
        }
        // An existing item's type, cast to int, is used as the list index; new items start on
        // index 0, the first value from GetValues.
        typeBox.SelectedIndex = (int?)existing?.Type ?? 0;
        // Editing starts from the stored time converted to local; a new item starts from the
        // current local time.
        var dt = existing?.StartDateTime.ToDateTime().ToLocalTime() ?? DateTime.Now;
        var datePicker = new CalendarDatePicker { Date = dt, PlaceholderText = Localize.Get("AutoCs_Views_Events_EventsPage_xaml_cs_1pnlnsr", "Startdato") };
        var timePicker = new TimePicker { Time = dt.TimeOfDay };
        var location = new TextBox { PlaceholderText = Localize.Get("AutoCs_Views_Events_EventsPage_xaml_cs_1io2j3r", "Sted (valgfrit)"), Text = existing?.Location ?? string.Empty };
        var notes = new TextBox { PlaceholderText = Localize.Get("AutoCs_Views_Events_EventsPage_xaml_cs_ff1upf", "Noter (valgfrit)"), Text = existing?.Notes ?? string.Empty, AcceptsReturn = true, Height = 60 };
        // NaN leaves the NumberBox empty and is read back below as "no score".
        var homeScore = new NumberBox { PlaceholderText = Localize.Get("AutoCs_Views_Events_EventsPage_xaml_cs_x31llo", "Vores mål"), Value = existing?.HomeScore ?? double.NaN, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline };
        var awayScore = new NumberBox { PlaceholderText = Localize.Get("AutoCs_Views_Events_EventsPage_xaml_cs_1punlbj", "Modstanders mål"), Value = existing?.AwayScore ?? double.NaN, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline };

        var panel = new StackPanel { Spacing = 8, Width = 320 };
        panel.Children.Add(title);
        panel.Children.Add(typeBox);
        panel.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Children = { datePicker, timePicker } });
        panel.Children.Add(location);
        panel.Children.Add(notes);
        panel.Children.Add(new TextBlock { Text = Localize.Get("AutoCs_Views_Events_EventsPage_xaml_cs_1u9j1gh", "Resultat (kun for kampe)"), FontSize = 12 });
        panel.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Children = { homeScore, awayScore } });

        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = existing is null ? "Tilføj programpunkt" : "Rediger programpunkt",
            Content = new ScrollViewer { Content = panel, MaxHeight = 420 },
            PrimaryButtonText = existing is null ? "Tilføj" : "Gem",
            CloseButtonText = Localize.Get("AutoCs_Views_Events_EventsPage_xaml_cs_g688h6", "Annullér"),
            DefaultButton = ContentDialogButton.Primary,
        };
        var result = await dialog.ShowAsync();
        if (result != ContentDialogResult.Primary) return;
        // A blank title or a cleared date discards the input after the dialog has already closed.
        if (string.IsNullOrWhiteSpace(title.Text) || datePicker.Date is not { } d) return;
        var localDateTime = d.Date.Add(timePicker.Time);
        // The offset is taken for that local moment, so daylight saving is respected: a summer
        // time in a zone at UTC+1 with daylight saving gets +02:00.
        var utcOffset = TimeZoneInfo.Local.GetUtcOffset(localDateTime);
        // No selection, or a Tag that is not the enum, gives a null type.
        var selected = (typeBox.SelectedItem as ComboBoxItem)?.Tag as EventProgramItemType?;
        // The cast truncates, so 2.7 is stored as 2.
        var homeValue = double.IsNaN(homeScore.Value) ? (int?)null : (int)homeScore.Value;
        var awayValue = double.IsNaN(awayScore.Value) ? (int?)null : (int)awayScore.Value;
        if (existing is null)
        {
            ViewModel.CreateProgramItemCommand.Execute(new EventsViewModel.NewProgramItemInput(
                title.Text.Trim(),
                notes.Text,
                new DateTimeOffset(localDateTime, utcOffset),
                null,
                location.Text,
                selected));
        }
        else
        {
            // Updates reuse the existing item's Id and pass both scores, either of which may be
            // null.
            ViewModel.UpdateProgramItemCommand.Execute(new EventsViewModel.UpdateProgramItemInput(
                existing.Id,
                title.Text.Trim(),
                notes.Text,
                new DateTimeOffset(localDateTime, utcOffset),
                null,
                location.Text,
                selected,
                homeValue,
                awayValue));
        }
    }
}
