using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Google.Cloud.Firestore;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;
using Zentevio.Core.Permissions;
using Zentevio.Core.Stores;

namespace Zentevio.Core.ViewModels.Events;

/// <summary>
/// Viewmodell för Arrangemangshub-vyn tillståndshanteringen kring ett
/// arrangemang med hubs-flaggan på (PRD-5 milstolpe 1 fas C). Håller reda
/// på arrangemangslistan, deltagarlistan för valt arrangemang, programpunkter,
/// det egna medlemsavgiftsdokumentet, uppdragen och samåkningserbjudandena
/// för valt arrangemang (PRD-5 milstolpe 3 fas C)
/// och skrivåtgärderna för programpunkterna.
/// </summary>
public partial class EventsViewModel : ObservableObject, System.IDisposable
{
    private readonly IFirestoreService _firestore;
    private readonly IAuthService _authService;
    private System.IDisposable? _attendeesListener;
    private System.IDisposable? _programItemsListener;
    private System.IDisposable? _myFeeListener;
    private System.IDisposable? _dutiesListener;
    private System.IDisposable? _ridesListener;

    /// <summary>Delad sammanläggningspunkt för grupp/medlemmar/arrangemang så att vyn alltid ser den senaste listan.</summary>
    public GroupSessionStore Session { get; }

    /// <summary>
    /// Arrangemang i gruppen som har hubs-flaggan på och som den inloggade
    /// medlemmen ser (publicerings- och målgruppsfiltret kollat mot
    /// medlemmen). Sorteras efter startdatum, nyaste först.
    /// </summary>
    [ObservableProperty]
    private IReadOnlyList<Activity> _events = System.Array.Empty<Activity>();

    /// <summary>Valt arrangemang vars deltagare och programpunkter visas.</summary>
    [ObservableProperty]
    private Activity? _selectedEvent;

    /// <summary>Deltagarna i det valda arrangemanget.</summary>
    [ObservableProperty]
    private IReadOnlyList<ActivityAttendee> _attendees = System.Array.Empty<ActivityAttendee>();

    /// <summary>Programpunkterna i det valda arrangemanget, efter tid.</summary>
    [ObservableProperty]
    private IReadOnlyList<EventProgramItem> _programItems = System.Array.Empty<EventProgramItem>();

    /// <summary>
    /// Det egna medlemsavgiftsdokumentet för det valda arrangemanget om arrangemanget
    /// har medlemsavgiftsflödet på, annars null (PRD-5 F-5.6).
    /// </summary>
    [ObservableProperty]
    private MembershipFee? _myFee;

    /// <summary>
    /// Uppdragen i valt arrangemang, sorterade efter titel (PRD-5 milstolpe 3 fas C).
    /// Spegling via <c>activities/{id}/duties</c>.
    /// </summary>
    [ObservableProperty]
    private IReadOnlyList<ActivityDuty> _duties = System.Array.Empty<ActivityDuty>();

    /// <summary>
    /// Samåkningserbjudandena i valt arrangemang, sorterade efter skaparens
    /// namn (PRD-5 milstolpe 3 fas C).
    /// </summary>
    [ObservableProperty]
    private IReadOnlyList<RideOffer> _rides = System.Array.Empty<RideOffer>();

    /// <summary>Senaste felmeddelandet från en skrivåtgärd, eller null när allt är bra.</summary>
    [ObservableProperty]
    private string? _errorMessage;

    /// <summary>Skapar viewmodellen med de tjänster och den session som används.</summary>
    /// <param name="firestore">Tjänsten som Zentevio.Core når Firestore genom.</param>
    /// <param name="authService">Inloggningstjänsten, för den egna medlemsavgiften och skrivbehörigheten.</param>
    /// <param name="session">Appens centrala tillstånd för grupp/medlemmar/arrangemang.</param>
    public EventsViewModel(IFirestoreService firestore, IAuthService authService, GroupSessionStore session)
    {
        _firestore = firestore;
        _authService = authService;
        Session = session;

        // Arrangemangslistan räknas om vid varje ändring i sessionen.
        Session.PropertyChanged += Session_PropertyChanged;
        // The session may already hold data when the view model is created, so the list is filled
        // once up front.
        RefreshVisible();
    }

    /// <summary>UID:t på den inloggade användaren, eller null utloggad.</summary>
    public string? CurrentUserId => _authService.CurrentUser?.Uid;

    /// <summary>Medlemsrollen som bestämmer vad den inloggade medlemen får göra med arrangerandet.</summary>
    public GroupPermissions Permissions => GroupPermissions.For(Session.Members, CurrentUserId);

    /// <summary>Om den inloggade medlemen är moderator och alltså får redigera programpunkterna.</summary>
    public bool CanManage => Permissions.IsModerator;

    /// <summary>
    /// Den härledda hubben-statusen (<see cref="EventHubStatus"/>) på det
    /// valda arrangemanget, för statusmärket i detaljvyn. Null utan valt
    /// arrangemang.
    /// </summary>
    public EventHubStatus? SelectedStatus =>
        SelectedEvent is { } a ? EventHubStatusResolver.Status(a, System.DateTime.UtcNow) : (EventHubStatus?)null;

    /// <summary>Antalet konfirmerade deltagare i det valda arrangemanget.</summary>
    public int ConfirmedCount => Attendees.Count(a => a.SeatCount > 0 && a.IsConfirmed && !a.IsOnWaitlist);

    /// <summary>Antalet på väntelistan i det valda arrangemanget.</summary>
    public int WaitlistCount => Attendees.Count(a => a.IsOnWaitlist);

    /// <summary>
    /// Programpunkterna i det valda arrangemanget som har resultatet
    /// inlagt (F-5.9, PRD-5 milstolpe 3 fas B).
    /// Tom lista utan valt arrangemang.
    /// </summary>
    public IReadOnlyList<EventProgramItem> ResultItems =>
        ProgramItems.Where(i => i.HasResult).ToList();

    private readonly object _visibleGate = new();

    private void Session_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) => RefreshVisible();

    /// <summary>
    /// Räknar om arrangemangslistan och meddelar att <see cref="CanManage"/>
    /// kan ha ändrats. Listan filtreras efter hubs-flagga, publicering och
    /// målgrupp. Anropas vid varje ändring i <see cref="GroupSessionStore"/>
    /// (grupp, medlemmar, arrangemang).
    /// </summary>
    public void RefreshVisible()
    {
        // Session changes arrive on several listener threads at once; one pass at a time, so a pass
        // that read older activities cannot assign its list after a newer one.
        lock (_visibleGate)
        {
            // Visibility depends on the current member record. Without one (logged out, or not in
            // Members), the list is empty.
            var member = Permissions.CurrentMember;
            var uid = CurrentUserId;
            var visible = member is null
                ? (IEnumerable<Activity>)System.Array.Empty<Activity>()
                : Session.Activities.Where(a => a.EventHubEnabled == true && a.IsVisible(member, uid));
            // Newest start date comes first. Assigning a new list on every refresh raises Events
            // changed each time.
            Events = visible.OrderByDescending(a => a.StartDate.ToDateTime()).ToList();
        }

        // CanManage is computed from Session.Members, which can change with any session update, so
        // the view is told to re-read it.
        OnPropertyChanged(nameof(CanManage));
    }

    /// <summary>Datan för att skapa en programpunkt i det valda arrangemanget.</summary>
    /// <param name="Title">Programpunktens titel, krävd.</param>
    /// <param name="Notes">Anteckningar eller null.</param>
    /// <param name="StartDateTime">När programpunkten börjar.</param>
    /// <param name="EndDateTime">När programpunkten slutar eller null om bara en starttid.</param>
    /// <param name="Location">Plats eller null.</param>
    /// <param name="Type">Programpunktens typ eller null.</param>
    public record NewProgramItemInput(
        string Title,
        string? Notes,
        System.DateTimeOffset StartDateTime,
        System.DateTimeOffset? EndDateTime,
        string? Location,
        EventProgramItemType? Type);

    /// <summary>
    /// Skapar en programpunkt i det valda arrangemanget med CreatedAt satt till nu
    /// och sorteringsordningen efter den sista. Skrivs enbart av moderatorer.
    /// </summary>
    [RelayCommand]
    private Task CreateProgramItemAsync(NewProgramItemInput input)
    {
        var activity = SelectedEvent;
        var group = Session.Group;
        // A missing event, group or user, or a non-moderator, makes this a silent no-op. No error
        // message is set.
        if (activity is null || group is null || CurrentUserId is not { } uid || !CanManage)
        {
            return Task.CompletedTask;
        }

        // The new item goes after the highest SortOrder in the loaded list, not after the count.
        // Loaded orders 0 and 3 give 4, and an empty list gives 0.
        var nextSortOrder = ProgramItems.Count == 0 ? 0 : ProgramItems.Max(i => i.SortOrder) + 1;
        var item = new EventProgramItem
        {
            GroupId = group.Id!,
            ActivityId = activity.Id!,
            Title = input.Title,
            Notes = string.IsNullOrWhiteSpace(input.Notes) ? null : input.Notes,
            StartDateTime = Timestamp.FromDateTimeOffset(input.StartDateTime),
            EndDateTime = input.EndDateTime is { } e ? Timestamp.FromDateTimeOffset(e) : null,
            Location = string.IsNullOrWhiteSpace(input.Location) ? null : input.Location,
            Type = input.Type,
            SortOrder = nextSortOrder,
            CreatedBy = uid,
            CreatedAt = Timestamp.FromDateTime(System.DateTime.UtcNow),
        };

        var path = $"groups/{group.Id}/activities/{activity.Id}/eventProgramItems";
        return MutateAsync(() => _firestore.AddDocumentAsync(path, item));
    }

    /// <summary>
    /// Datan för att uppdatera en programpunkt. Valfria fält som är null
    /// (eller tomma textfält) skrivs som FieldValue.Delete så att fälten
    /// tas bort i Firestore.
    /// </summary>
    /// <param name="ItemId">Id:t på den programpunkten som uppdateras.</param>
    /// <param name="Title">Nya titeln, krävd.</param>
    /// <param name="Notes">Nya anteckningarna eller null.</param>
    /// <param name="StartDateTime">Ny starttid.</param>
    /// <param name="EndDateTime">Ny sluttid eller null.</param>
    /// <param name="Location">Ny platsen eller null.</param>
    /// <param name="Type">Ny typen eller null.</param>
    /// <param name="HomeScore">Hemmapoäng eller null om resultatet inte fylls in.</param>
    /// <param name="AwayScore">Bortapoäng eller null om resultatet inte fylls in.</param>
    public record UpdateProgramItemInput(
        string ItemId,
        string Title,
        string? Notes,
        System.DateTimeOffset StartDateTime,
        System.DateTimeOffset? EndDateTime,
        string? Location,
        EventProgramItemType? Type,
        int? HomeScore,
        int? AwayScore);

    /// <summary>Uppdaterar programpunkten med de ändrade fälten. Skrivs enbart av moderatorer.</summary>
    [RelayCommand]
    private Task UpdateProgramItemAsync(UpdateProgramItemInput input)
    {
        var activity = SelectedEvent;
        var group = Session.Group;
        if (activity is null || group is null || !CanManage)
        {
            return Task.CompletedTask;
        }

        var fields = new Dictionary<string, object?>
        {
            ["title"] = input.Title,
            ["notes"] = string.IsNullOrWhiteSpace(input.Notes) ? FieldValue.Delete : input.Notes,
            ["startDateTime"] = Timestamp.FromDateTimeOffset(input.StartDateTime),
            ["endDateTime"] = input.EndDateTime is { } e ? Timestamp.FromDateTimeOffset(e) : FieldValue.Delete,
            ["location"] = string.IsNullOrWhiteSpace(input.Location) ? FieldValue.Delete : input.Location,
            ["type"] = input.Type is { } t ? t.ToString() : FieldValue.Delete,
            ["homeScore"] = input.HomeScore is { } h ? h : FieldValue.Delete,
            ["awayScore"] = input.AwayScore is { } a ? a : FieldValue.Delete,
            ["updatedAt"] = Timestamp.FromDateTime(System.DateTime.UtcNow),
        };

        // The item id from the input is put straight into the document path under the selected
        // event.
        var path = $"groups/{group.Id}/activities/{activity.Id}/eventProgramItems/{input.ItemId}";
        return MutateAsync(() => _firestore.UpdateAsync(path, fields));
    }

    /// <summary>Raderar programpunkten. Skrivs enbart av moderatorer.</summary>
    [RelayCommand]
    private Task DeleteProgramItemAsync(EventProgramItem item)
    {
        var activity = SelectedEvent;
        var group = Session.Group;
        if (activity is null || group is null || !CanManage)
        {
            return Task.CompletedTask;
        }

        var path = $"groups/{group.Id}/activities/{activity.Id}/eventProgramItems/{item.Id}";
        return MutateAsync(() => _firestore.DeleteDocumentAsync(path));
    }

    // Fångar skrivfel (t.ex. nekade säkerhetsregler på servern) som ett meddelande i ErrorMessage i stället för ett ohanterat undantag.
    private async Task MutateAsync(System.Func<Task> action)
    {
        // The previous message is cleared before each attempt so that a success does not leave an
        // old error showing.
        ErrorMessage = null;
        try
        {
            await action();
        }
        catch (System.Exception error)
        {
            // Only the message is kept and the exception is not rethrown, so the command always
            // completes without a fault. A listener error writes to the same property.
            ErrorMessage = error.Message;
        }
    }

    /// <summary>Stänger av eventuell fortsatt läsning mot Firestore (anropas när vyn stängs).</summary>
    public void Dispose()
    {
        // The listeners are only stopped here and are not set to null. Selection changes after
        // Dispose would start new ones. The session is no longer followed.
        Session.PropertyChanged -= Session_PropertyChanged;
        _attendeesListener?.Dispose();
        _programItemsListener?.Dispose();
        _myFeeListener?.Dispose();
        _dutiesListener?.Dispose();
        _ridesListener?.Dispose();
    }

    partial void OnSelectedEventChanged(Activity? value)
    {
        // Dispose every listener from the previous selection before starting new ones. Otherwise a
        // late snapshot from the old event could overwrite the lists for the new one. Each field
        // is set to null so Dispose and the next change never dispose a listener twice.
        _attendeesListener?.Dispose();
        _attendeesListener = null;
        _programItemsListener?.Dispose();
        _programItemsListener = null;
        _myFeeListener?.Dispose();
        _myFeeListener = null;
        _dutiesListener?.Dispose();
        _dutiesListener = null;
        _ridesListener?.Dispose();
        _ridesListener = null;
        // Clear the lists right away so the view never shows the previous event's attendees,
        // items, fee, duties or rides while the new snapshots are still on the way.
        Attendees = System.Array.Empty<ActivityAttendee>();
        ProgramItems = System.Array.Empty<EventProgramItem>();
        MyFee = null;
        Duties = System.Array.Empty<ActivityDuty>();
        Rides = System.Array.Empty<RideOffer>();
        // The status and the counts and results derived from the cleared lists belong to the new
        // selection, so the view re-reads them too.
        OnPropertyChanged(nameof(SelectedStatus));
        OnPropertyChanged(nameof(ConfirmedCount));
        OnPropertyChanged(nameof(WaitlistCount));
        OnPropertyChanged(nameof(ResultItems));

        // Without a group or an event id there is no path to listen to, so the lists stay empty
        // and no listener is kept.
        if (value is null || Session.Group is not { } group || string.IsNullOrEmpty(value.Id))
        {
            return;
        }

        var groupId = group.Id!;
        _attendeesListener = _firestore.ListenCollection<ActivityAttendee>(
            $"groups/{groupId}/activities/{value.Id}/attendees",
            attendees =>
            {
                Attendees = attendees;
                // Confirmed means an approved answer that holds a seat off the waitlist; the
                // waitlist is counted separately.
                OnPropertyChanged(nameof(ConfirmedCount));
                OnPropertyChanged(nameof(WaitlistCount));
            },
            error => ErrorMessage = error.Message);

        _programItemsListener = _firestore.ListenCollection<EventProgramItem>(
            $"groups/{groupId}/activities/{value.Id}/eventProgramItems",
            items =>
            {
                // Items are ordered by start time first. SortOrder only breaks ties between items
                // that share a start time.
                ProgramItems = items.OrderBy(i => i.StartDateTime.ToDateTime()).ThenBy(i => i.SortOrder).ToList();
                // ResultItems, ConfirmedCount and WaitlistCount are computed properties that the
                // generator does not notify, so they are raised by hand whenever their source list
                // changes.
                OnPropertyChanged(nameof(ResultItems));
            },
            error => ErrorMessage = error.Message);

        // Uppdragen och samåkningserbjudandena för arrangemanget, sorterade
        // efter titel respektive skaparens namn så att ordningen är stabil.
        _dutiesListener = _firestore.ListenCollection<ActivityDuty>(
            $"groups/{groupId}/activities/{value.Id}/duties",
            duties =>
            {
                Duties = duties.OrderBy(d => d.Title, System.StringComparer.OrdinalIgnoreCase).ToList();
            },
            error => ErrorMessage = error.Message);

        _ridesListener = _firestore.ListenCollection<RideOffer>(
            $"groups/{groupId}/activities/{value.Id}/rides",
            rides =>
            {
                Rides = rides.OrderBy(r => r.CreatedByName, System.StringComparer.OrdinalIgnoreCase).ToList();
            },
            error => ErrorMessage = error.Message);

        // Bara det egna avgiftsdokumentet (en enda where-fråga på memberId i stället för en lista av gruppens alla medlemsavgifter).
        if (value.IsPaid == true && CurrentUserId is { } uid)
        {
            _myFeeListener = _firestore.ListenCollectionWhereEqualTo<MembershipFee>(
                "groups/" + groupId + "/membershipFees",
                "memberId",
                uid,
                fees =>
                {
                    // The query filters only on memberId, so it returns this member's fees for
                    // every event in the group. The match on the captured event id picks this
                    // event's fee, and MyFee is null when there is none.
                    MyFee = fees.FirstOrDefault(f => f.ActivityId == value.Id);
                },
                error => ErrorMessage = error.Message);
        }
    }
}
