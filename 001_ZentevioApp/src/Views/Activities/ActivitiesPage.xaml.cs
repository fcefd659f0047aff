/*
 * Shows a list of activities and an inspector for the selected one, including its duties and
 * rides, all read from an ActivitiesViewModel taken from the app's service provider. Change
 * notifications from the view model and its Session are queued onto the UI thread and routed to
 * RefreshList, RefreshInspector or RefreshDutiesAndRides, which rebuild control contents in code
 * from the current view model state. Two flags mark the moments when the page itself sets the list
 * selection or the event-hub toggle, so the change events those writes raise are not sent back to
 * the view model. User actions open dialogs built in code, check the entered values and pass input
 * records to view model commands; results come back as further property changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Zentevio.App.Localization;
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Activities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Zentevio.App.Views.Activities;

public sealed partial class ActivitiesPage : Page
{
    /// <summary>
    /// True while RefreshInspector sets EventHubToggle.IsOn, so the Toggled handler doesn't send
    /// that value back to the view model as if the user had flipped it.
    /// </summary>
    bool _isUpdatingInspector;

    /// <summary>True while RefreshList replaces the list, so clearing its selection doesn't close the open activity.</summary>
    bool _isRefreshingList;

    /// <summary>
    /// Set once in the constructor and never replaced, so the handlers attached there stay attached
    /// to this instance.
    /// </summary>
    public ActivitiesViewModel ViewModel { get; }

    public ActivitiesPage()
    {
        // Resolved before InitializeComponent so ViewModel is already set when the markup is
        // loaded.
        ViewModel = App.Current.Host.Services.GetRequiredService<ActivitiesViewModel>();
        InitializeComponent();

        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        // Every Session property change, whichever property it is, rebuilds the list; the
        // notification is queued onto the UI thread first.
        ViewModel.Session.PropertyChanged += (_, _) => DispatcherQueue.TryEnqueue(RefreshList);

        // Initial fill, since the handlers above only react to later changes.
        RefreshList();
        RefreshInspector();
    }

    void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Notifications may arrive off the UI thread, so all control updates are queued through
        // the DispatcherQueue.
        DispatcherQueue.TryEnqueue(() =>
        {
            // Property names not listed here cause no update on the page.
            switch (e.PropertyName)
            {
                case nameof(ActivitiesViewModel.VisibleActivities):
                    RefreshList();
                    break;
                case nameof(ActivitiesViewModel.SelectedActivity):
                case nameof(ActivitiesViewModel.Attendees):
                case nameof(ActivitiesViewModel.CanManage):
                    // RefreshInspector ends by calling RefreshDutiesAndRides, so these cases also
                    // rebuild the duty and ride rows.
                    RefreshInspector();
                    break;
                case nameof(ActivitiesViewModel.MySignedUpDutyIds):
                case nameof(ActivitiesViewModel.MyRideIds):
                case nameof(ActivitiesViewModel.Duties):
                case nameof(ActivitiesViewModel.Rides):
                    // Only the duty and ride rows depend on these, so the rest of the inspector is
                    // left as it is.
                    RefreshDutiesAndRides();
                    break;
                case nameof(ActivitiesViewModel.ErrorMessage):
                    // A null or empty message clears the text and hides it.
                    InspectorErrorText.Text = ViewModel.ErrorMessage ?? string.Empty;
                    InspectorErrorText.Visibility = string.IsNullOrEmpty(ViewModel.ErrorMessage)
                        ? Visibility.Collapsed
                        : Visibility.Visible;
                    break;
            }
        });
    }

    void RefreshList()
    {
        // Reassigned even when it is the same collection, so a replaced list is picked up. That
        // clears the selection, so the open activity is selected again.
        var activities = ViewModel.VisibleActivities;
        // The flag spans both assignments: setting ItemsSource raises SelectionChanged with no
        // selection, and the handler skips it instead of clearing SelectedActivity. If the open
        // activity's Id is missing from the new list, FirstOrDefault gives null, the list shows no
        // selection, and SelectedActivity keeps its value.
        _isRefreshingList = true;
        ActivitiesListView.ItemsSource = activities;
        ActivitiesListView.SelectedItem = activities.FirstOrDefault(a => a.Id == ViewModel.SelectedActivity?.Id);
        _isRefreshingList = false;

        // Shown on every refresh, whatever the user's role.
        CreateActivityButton.Visibility = Visibility.Visible;
    }

    void RefreshInspector()
    {
        // With no selection, the placeholder text is shown and the method returns before
        // RefreshDutiesAndRides, leaving the hidden inspector fields and rows as they were.
        var a = ViewModel.SelectedActivity;
        if (a is null)
        {
            EmptyInspectorText.Visibility = Visibility.Visible;
            InspectorContent.Visibility = Visibility.Collapsed;
            return;
        }

        EmptyInspectorText.Visibility = Visibility.Collapsed;
        InspectorContent.Visibility = Visibility.Visible;
        EventHubToggle.Visibility = ViewModel.CanManage ? Visibility.Visible : Visibility.Collapsed;

        // Flag set so the Toggled event raised by this assignment is ignored.
        _isUpdatingInspector = true;
        // Any value other than true shows the toggle as off.
        EventHubToggle.IsOn = a.EventHubEnabled == true;
        _isUpdatingInspector = false;

        InspectorTitleText.Text = a.Title;
        InspectorTypeText.Text = a.Type is { } t ? ActivityTypeDisplay.Name(t) : string.Empty;
        // Start and end are converted to local time; the end shows only hours and minutes, so an
        // end on a later day shows no date.
        InspectorDateText.Text = $"{a.StartDate.ToDateTime().ToLocalTime():dd. MMM yyyy HH:mm} - {a.EndDate.ToDateTime().ToLocalTime():HH:mm}";

        InspectorLocationText.Text = a.LocationName ?? string.Empty;
        InspectorLocationText.Visibility = string.IsNullOrEmpty(a.LocationName) ? Visibility.Collapsed : Visibility.Visible;

        InspectorNotesText.Text = a.Notes ?? string.Empty;
        InspectorNotesText.Visibility = string.IsNullOrEmpty(a.Notes) ? Visibility.Collapsed : Visibility.Visible;

        InspectorPendingText.Visibility = a.IsPendingApproval ? Visibility.Visible : Visibility.Collapsed;
        ApproveButton.Visibility = a.IsPendingApproval && ViewModel.CanManage ? Visibility.Visible : Visibility.Collapsed;

        var me = ViewModel.Permissions.CurrentMember;
        // With no current member, or when the activity doesn't show attendees to this member, a
        // fixed notice replaces the count.
        if (me is not null && a.ShowsAttendees(me))
        {
            // A count stored on the activity takes priority; otherwise attendees are counted only
            // when SeatCount is above zero. With seat counts 2, 0 and 1 the count is 2 and the
            // plural text is used.
            int count = a.AttendeeCount ?? ViewModel.Attendees.Count(x => x.SeatCount > 0);
            // Only a count of exactly 1 gets the singular text; 0 uses the plural form.
            InspectorAttendeeCountText.Text = count == 1 ? "1 tilmeldt" : $"{count} tilmeldte";
        }
        else
        {
            InspectorAttendeeCountText.Text = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_7cbygm", "Kun trænere og admins kan se hvem der er tilmeldt.");
        }

        // Null when there is no attendee record for the user or it has no effective response,
        // which selects the "not yet answered" text.
        var my = ViewModel.MyAttendee?.EffectiveResponse;
        MyResponseText.Text = my is AttendeeResponse resp
            ? "Du har svaret: " + AttendeeResponseDisplay.Name(resp)
            : "Du har endnu ikke svaret.";

        DeleteActivityButton.Visibility = ViewModel.CanManage ? Visibility.Visible : Visibility.Collapsed;

        RefreshDutiesAndRides();
    }

    void RefreshDutiesAndRides()
    {
        // With no selection, the lists keep their current rows.
        if (ViewModel.SelectedActivity is null) return;

        AddDutyButton.Visibility = ViewModel.CanManageDuty ? Visibility.Visible : Visibility.Collapsed;
        // Rows are snapshots: each one stores whether the user is signed up at the moment of
        // building, and a new list is assigned each time so the ItemsControl picks up the change.
        var dutyRows = ViewModel.Duties
            .Select(d => new DutyRow(d, ViewModel.MySignedUpDutyIds.Contains(d.Id), ViewModel.CanManageDuty))
            .ToList();
        DutiesList.ItemsSource = dutyRows;
        DutiesEmptyText.Visibility = dutyRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

        // Manage rights are checked per ride, while duties share one CanManageDuty value.
        var rideRows = ViewModel.Rides
            .Select(r => new RideRow(r, ViewModel.MyRideIds.Contains(r.Id), ViewModel.CanManageRide(r)))
            .ToList();
        RidesList.ItemsSource = rideRows;
        RidesEmptyText.Visibility = rideRows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    void ActivitiesListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignores the selection changes that RefreshList causes itself.
        if (_isRefreshingList) return;
        // Clearing the selection, or an item that is not an Activity, sets SelectedActivity to
        // null.
        ViewModel.SelectedActivity = ActivitiesListView.SelectedItem as Activity;
    }

    void RsvpGoingButton_Click(object sender, RoutedEventArgs e) => ViewModel.SetMyResponseCommand.Execute(AttendeeResponse.going);
    void RsvpMaybeButton_Click(object sender, RoutedEventArgs e) => ViewModel.SetMyResponseCommand.Execute(AttendeeResponse.maybe);
    void RsvpNotGoingButton_Click(object sender, RoutedEventArgs e) => ViewModel.SetMyResponseCommand.Execute(AttendeeResponse.notGoing);

    void ApproveButton_Click(object sender, RoutedEventArgs e) => ViewModel.ApproveActivityCommand.Execute(null);

    void EventHubToggle_Toggled(object sender, RoutedEventArgs e)
    {
        // Skips the Toggled event caused by RefreshInspector's own assignment.
        if (_isUpdatingInspector) return;
        ViewModel.SetEventHubEnabledCommand.Execute(EventHubToggle.IsOn);
    }

    async void DeleteActivityButton_Click(object sender, RoutedEventArgs e)
    {
        // The title is read from the activity at click time; the delete command itself receives no
        // parameter.
        if (ViewModel.SelectedActivity is not { } a) return;

        // Close is the default button, so pressing Enter cancels instead of deleting.
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = "Slet \"" + a.Title + "\"?",
            PrimaryButtonText = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_yjzo6j", "Slet"),
            CloseButtonText = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_g688h6", "Annullér"),
            DefaultButton = ContentDialogButton.Close,
        };
        // Only the primary button deletes; closing by Escape gives None and does nothing.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
            ViewModel.DeleteActivityCommand.Execute(null);
    }

    /// <summary>
    /// On cancel, a blank title or a missing date the method returns without a message and the
    /// entered values are lost.
    /// </summary>
    async void CreateActivityButton_Click(object sender, RoutedEventArgs e)
    {
        var title = new TextBox { PlaceholderText = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_3ro12d", "Titel") };
        var type = new ComboBox
        {
            PlaceholderText = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_yjwvwd", "Type"),
            HorizontalAlignment = HorizontalAlignment.Stretch,
        };
        // One item per enum value; the Tag carries the value read back when the input is built.
        foreach (var t in Enum.GetValues<ActivityType>())
            type.Items.Add(new ComboBoxItem { Content = ActivityTypeDisplay.Name(t), Tag = t });
        // Index 0 is preselected so a type is normally chosen. The ActivityType.other fallback
        // applies only when nothing is selected.
        type.SelectedIndex = 0;

        // Start defaults to the current date and time.
        var startDate = new CalendarDatePicker { Date = DateTimeOffset.Now, PlaceholderText = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_1pnlnsr", "Startdato") };
        var startTime = new TimePicker { Time = DateTime.Now.TimeOfDay };
        // The default end is an hour from now, on the next day after 23:00.
        var defaultEnd = DateTimeOffset.Now.AddHours(1);
        var endDate = new CalendarDatePicker { Date = defaultEnd, PlaceholderText = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_1n1j21x", "Slutdato") };
        var endTime = new TimePicker { Time = defaultEnd.TimeOfDay };

        var location = new TextBox { PlaceholderText = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_1io2j3r", "Sted (valgfrit)") };
        var notes = new TextBox { PlaceholderText = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_ff1upf", "Noter (valgfrit)"), AcceptsReturn = true, Height = 60 };

        // Modtagerkreds — kun de målgrupper man har adgang til at tildele.
        var audience = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        // Without a current group, the assignable audiences are taken as for the sports-club
        // category.
        foreach (var a in ActivityAudienceDisplay.AssignableFor(ViewModel.Session.Group?.Category ?? GroupCategory.sportsClub))
            audience.Items.Add(new ComboBoxItem { Content = ActivityAudienceDisplay.Name(a), Tag = a });
        // The first assignable audience is preselected; with no item selected,
        // default(ActivityAudience) is used when the input is built.
        audience.SelectedIndex = 0;

        var visibility = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        foreach (var v in Enum.GetValues<ActivityAttendeeVisibility>())
            visibility.Items.Add(new ComboBoxItem { Content = ActivityAttendeeVisibilityDisplay.Name(v), Tag = v });
        visibility.SelectedIndex = 0;

        var guests = new CheckBox { Content = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_16dy3cc", "Tillad gæster") };

        // Fixed width; the ScrollViewer below limits the height so the longer form scrolls.
        var panel = new StackPanel { Spacing = 8, Width = 320 };
        panel.Children.Add(title);
        panel.Children.Add(type);
        panel.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6,
        Children = { startDate, startTime } });
        panel.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6,
        Children = { endDate, endTime } });
        panel.Children.Add(location);
        panel.Children.Add(notes);
        panel.Children.Add(new TextBlock { Text = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_1okczmv", "Hvem kan se aktiviteten"), FontSize = 12 });
        panel.Children.Add(audience);
        panel.Children.Add(new TextBlock { Text = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_6gr4v7", "Tilmeldte kan ses af"), FontSize = 12 });
        panel.Children.Add(visibility);
        panel.Children.Add(guests);

        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_y3h8pg", "Opret aktivitet"),
            Content = new ScrollViewer { Content = panel, MaxHeight = 480 },
            PrimaryButtonText = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_3lny3d", "Opret"),
            CloseButtonText = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_g688h6", "Annullér"),
            DefaultButton = ContentDialogButton.Primary,
        };

        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
            return;

        // A title of only whitespace counts as blank.
        if (string.IsNullOrWhiteSpace(title.Text))
            return;

        // Either picker's Date is null when the user has cleared it.
        if (startDate.Date is not { } sd || endDate.Date is not { } ed)
            return;

        // Takes the midnight of the picked date and adds the picker's time, so a picked day with
        // 18:30 gives 18:30 on that day.
        var start = sd.Date.Add(startTime.Time);
        var end = ed.Date.Add(endTime.Time);

        // Each offset is looked up for its own moment, so across a daylight-saving change start
        // and end can carry offsets an hour apart.
        var input = new NewActivityInput(
            title.Text.Trim(),
            (type.SelectedItem as ComboBoxItem)?.Tag as ActivityType? ?? ActivityType.other,
            notes.Text,
            new DateTimeOffset(start, TimeZoneInfo.Local.GetUtcOffset(start)),
            new DateTimeOffset(end, TimeZoneInfo.Local.GetUtcOffset(end)),
            location.Text,
            (audience.SelectedItem as ComboBoxItem)?.Tag as ActivityAudience? ?? default,
            (visibility.SelectedItem as ComboBoxItem)?.Tag as ActivityAttendeeVisibility? ?? default,
            IsPaid: false, Price: null, MaxAttendees: null, AllowsGuests: guests.IsChecked == true);

        ViewModel.CreateActivityCommand.Execute(input);
    }

    void DutySignupButton_Click(object sender, RoutedEventArgs e)
    {
        // The button's Tag carries the DutyRow it was built for.
        if (sender is not Button btn || btn.Tag is not DutyRow row) return;
        // Direction comes from IsSignedUp as stored when the rows were last built, not from a
        // fresh lookup.
        if (row.IsSignedUp)
            ViewModel.CancelDutySignupCommand.Execute(row.Duty);
        else
            ViewModel.SignUpForDutyCommand.Execute(row.Duty);
    }

    void DeleteDutyButton_Click(object sender, RoutedEventArgs e)
    {
        // The delete button's Tag holds the ActivityDuty itself, not the row.
        if (sender is not Button btn || btn.Tag is not ActivityDuty duty) return;
        ViewModel.DeleteDutyCommand.Execute(duty);
    }

    /// <summary>
    /// Cancel or a blank title ends the method without creating a duty.
    /// </summary>
    async void AddDutyButton_Click(object sender, RoutedEventArgs e)
    {
        var title = new TextBox { PlaceholderText = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_u7jft5", "Titel (fx \"Kagebord\")") };
        var slots = new NumberBox
        {
            PlaceholderText = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_12p9xm6", "Antal pladser"),
            Value = 1,
            Minimum = 1,
            SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline,
        };
        var notes = new TextBox { PlaceholderText = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_ff1upf", "Noter (valgfrit)"), AcceptsReturn = true, Height = 60 };

        var panel = new StackPanel { Spacing = 8, Width = 300 };
        panel.Children.Add(title);
        panel.Children.Add(slots);
        panel.Children.Add(notes);

        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_1oybzpm", "Tilføj opgave"),
            Content = panel,
            PrimaryButtonText = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_1hc35gg", "Tilføj"),
            CloseButtonText = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_g688h6", "Annullér"),
            DefaultButton = ContentDialogButton.Primary,
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
        if (string.IsNullOrWhiteSpace(title.Text)) return;

        // NumberBox.Value is NaN when the field is emptied, which falls back to 1; otherwise the
        // cast drops the fraction, so 2.7 becomes 2.
        var slotCount = double.IsNaN(slots.Value) ? 1 : (int)slots.Value;
        ViewModel.CreateDutyCommand.Execute(new NewDutyInput(title.Text, notes.Text, slotCount));
    }

    /// <summary>
    /// Location and notes are optional, so after the primary button only the seat count is resolved
    /// before the command runs.
    /// </summary>
    async void AddRideButton_Click(object sender, RoutedEventArgs e)
    {
        var location = new TextBox { PlaceholderText = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_1rbd8ca", "Afhentningssted (valgfrit)") };
        var seats = new NumberBox
        {
            PlaceholderText = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_9ix8am", "Ledige pladser"),
            Value = 1,
            Minimum = 1,
            SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline,
        };
        var notes = new TextBox { PlaceholderText = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_ff1upf", "Noter (valgfrit)"), AcceptsReturn = true, Height = 60 };

        var panel = new StackPanel { Spacing = 8, Width = 300 };
        panel.Children.Add(location);
        panel.Children.Add(seats);
        panel.Children.Add(notes);

        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_1pt5opf", "Tilbyd en tur"),
            Content = panel,
            PrimaryButtonText = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_1hc35jf", "Tilbyd"),
            CloseButtonText = Localize.Get("AutoCs_Views_Activities_ActivitiesPage_xaml_cs_g688h6", "Annullér"),
            DefaultButton = ContentDialogButton.Primary,
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;

        // Same rule as for duty slots: NaN becomes 1 and fractions are cut off.
        var seatCount = double.IsNaN(seats.Value) ? 1 : (int)seats.Value;
        ViewModel.CreateRideCommand.Execute(new NewRideInput(location.Text, notes.Text, seatCount));
    }

    void RideJoinButton_Click(object sender, RoutedEventArgs e)
    {
        // The Tag carries the RideRow, and IsJoined from its last build decides whether to leave
        // or join.
        if (sender is not Button btn || btn.Tag is not RideRow row) return;
        if (row.IsJoined)
            ViewModel.LeaveRideCommand.Execute(row.Ride);
        else
            ViewModel.JoinRideCommand.Execute(row.Ride);
    }

    void DeleteRideButton_Click(object sender, RoutedEventArgs e)
    {
        // The delete button's Tag holds the RideOffer itself.
        if (sender is not Button btn || btn.Tag is not RideOffer offer) return;
        ViewModel.DeleteRideCommand.Execute(offer);
    }
}
