/*
 * View model for a group's activities. It filters the session's activities down to those the
 * current member may see and keeps them sorted. When an activity is selected, it opens Firestore
 * listeners on that activity's attendees, duties and rides. Commands write documents through
 * MutateAsync, which owns IsBusy and ErrorMessage. The user's own duty and ride sets are fed by
 * two sources: a refresh pass on every duties or rides snapshot, and the join and leave commands.
 * Both share a generation counter under _signupGate, so an older refresh never overwrites newer
 * data. Dispose detaches from the session and closes the listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Google.Cloud.Firestore;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Functions;
using Zentevio.Core.Models;
using Zentevio.Core.Permissions;
using Zentevio.Core.Stores;

namespace Zentevio.Core.ViewModels.Activities;

public partial class ActivitiesViewModel : ObservableObject, IDisposable
{
  private readonly IFirestoreService _firestore;
  private readonly IFunctionsService _functions;
  private readonly IAuthService _authService;
  /// <summary>
  /// Subscriptions for the selected activity's subcollections. They are replaced on each selection
  /// change in OnSelectedActivityChanged and released in Dispose.
  /// </summary>
  private IDisposable? _attendeesListener;
  private IDisposable? _dutiesListener;
  private IDisposable? _ridesListener;

  public GroupSessionStore Session { get; }

  /// <summary>
  /// Session activities the current member may see, newest start first. Rebuilt by RefreshVisible.
  /// </summary>
  [ObservableProperty] public partial IReadOnlyList<Activity> VisibleActivities { get; set; } = [];
  /// <summary>The activity whose detail should be shown.</summary>
  [ObservableProperty]
  public partial Activity? SelectedActivity { get; set; }
  /// <summary>
  /// Holds either every attendee document or only the current user's own, depending on whether the
  /// member may see attendees.
  /// </summary>
  [ObservableProperty] public partial IReadOnlyList<ActivityAttendee> Attendees { get; set; } = [];
  /// <summary>
  /// Sorted by title, ignoring case, on every duties snapshot.
  /// </summary>
  [ObservableProperty] public partial IReadOnlyList<ActivityDuty> Duties { get; set; } = [];
  /// <summary>
  /// Sorted by the offering member's name, ignoring case, on every rides snapshot.
  /// </summary>
  [ObservableProperty] public partial IReadOnlyList<RideOffer> Rides { get; set; } = [];
  /// <summary>Duty-slot ids the current user has a signup doc for. Refreshed on the same
  /// listener snapshots that drive the slot/ride lists.</summary>
  [ObservableProperty] public partial IReadOnlySet<string> MySignedUpDutyIds { get; set; } = new HashSet<string>();
  /// <summary>Ride offer ids the current user is passenger-in on.</summary>
  [ObservableProperty] public partial IReadOnlySet<string> MyRideIds { get; set; } = new HashSet<string>();
  /// <summary>
  /// Set by a failed command, a listener error or a failed signup refresh. Cleared when each
  /// command starts.
  /// </summary>
  [ObservableProperty] public partial string? ErrorMessage { get; set; }
  /// <summary>
  /// True only while a MutateAsync action is running.
  /// </summary>
  [ObservableProperty] public partial bool IsBusy { get; set; }

  public ActivitiesViewModel(
    IFirestoreService firestore,
    IFunctionsService functions,
    IAuthService authService,
    GroupSessionStore session)
  {
    _firestore = firestore;
    _functions = functions;
    _authService = authService;
    Session = session;
    // Any session property change triggers a full RefreshVisible. Dispose removes this handler.
    Session.PropertyChanged += Session_PropertyChanged;
    // Fills VisibleActivities right away, so the list is correct before any session change
    // arrives.
    RefreshVisible();
  }

  private void Session_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) => RefreshVisible();

  /// <summary>
  /// Null when no user is signed in; every command that needs a uid returns early in that case.
  /// </summary>
  public string? CurrentUserId => _authService.CurrentUser?.Uid;
  /// <summary>
  /// Built fresh on each read from the current member list, so role changes show up without any
  /// caching.
  /// </summary>
  public GroupPermissions Permissions => GroupPermissions.For(Session.Members, CurrentUserId);
  public bool CanManage => Permissions.IsModerator;
  /// <summary>
  /// Matches Uid against the loaded Attendees. When only the user's own document is listened to,
  /// this is that document or null.
  /// </summary>
  public ActivityAttendee? MyAttendee => Attendees.FirstOrDefault(a => a.Uid == CurrentUserId);

  /// <summary>Duty slots and ride offers can be managed by anyone who can manage the activity
  /// itself, plus the activity's creator (who may not be a moderator at all).</summary>
  public bool CanManageDuty =>
    CanManage || SelectedActivity?.CreatedBy == CurrentUserId;

  /// <summary>A ride offer can always be removed by the person who created it.</summary>
  public bool CanManageRide(RideOffer ride) =>
    CanManage || ride.CreatedBy == CurrentUserId;

  /// <summary>
  /// Generation counter for the signup sets. Each refresh pass and each command update increments
  /// it, and a refresh writes only if the counter still holds the value it took.
  /// </summary>
  private int _signupRefresh;
  /// <summary>
  /// Makes the generation check and the set assignment one step, so no command update can land
  /// between them.
  /// </summary>
  private readonly object _signupGate = new();

  /// <summary>
  /// A command's own change to the sets. It moves the generation, so a refresh that started before it
  /// is dropped instead of putting back what it read.
  /// </summary>
  private void UpdateMySignups(Action update)
  {
    lock (_signupGate)
    {
      // Incremented before the update runs and inside the lock, so any refresh that took an
      // earlier value sees a mismatch and drops its result.
      Interlocked.Increment(ref _signupRefresh);
      update();
    }
  }

  /// <summary>
  /// Recomputes both sets by reading the user's own signup or passenger document for each duty and
  /// ride in the current lists; an existing document means signed up. Returns without change when
  /// the group, the activity or the user is missing.
  /// </summary>
  private async Task RefreshMySignupsAsync()
  {
    if (Session.Group is not { } group
      || SelectedActivity is not { } activity
      || CurrentUserId is not { } uid)
    {
      return;
    }

    // The generation is taken before awaiting, so any later pass or command update raises the
    // counter past it.
    var refresh = Interlocked.Increment(ref _signupRefresh);
    // Captures the list references now, so all reads of this pass match one snapshot even if a
    // listener replaces the properties meanwhile.
    var dutyIds = Duties;
    var rides = Rides;

    // One read per slot, all started together; three duties mean three concurrent document reads.
    // Any failed read faults the whole pass, and the sets stay unchanged.
    var dutyChecks = await Task.WhenAll(dutyIds.Select(async d =>
      (Id: d.Id, Signed: await _firestore.GetDocumentAsync<DutySignup>(
        $"groups/{group.Id}/activities/{activity.Id}/duties/{d.Id}/signups/{uid}") is not null)));

    var rideChecks = await Task.WhenAll(rides.Select(async r =>
      (Id: r.Id, Signed: await _firestore.GetDocumentAsync<RidePassenger>(
        $"groups/{group.Id}/activities/{activity.Id}/rides/{r.Id}/passengers/{uid}") is not null)));

    // The duties and rides snapshots each start a pass; one that started earlier, on older lists,
    // must not overwrite a later pass or a command's own update when it finishes last.
    lock (_signupGate)
    {
      // Example: the duties snapshot starts pass 5 and the rides snapshot pass 6. If pass 5
      // finishes last, the counter is 6, so pass 5 returns without writing.
      if (refresh != Volatile.Read(ref _signupRefresh))
      {
        return;
      }

      MySignedUpDutyIds = dutyChecks.Where(c => c.Signed).Select(c => c.Id).ToHashSet();
      MyRideIds = rideChecks.Where(c => c.Signed).Select(c => c.Id).ToHashSet();
    }
  }

  /// <summary>
  /// Attached only with OnlyOnFaulted, so Exception is set. GetBaseException unwraps the aggregate
  /// to report the underlying failure's message.
  /// </summary>
  private void ShowRefreshError(Task refresh) => ErrorMessage = refresh.Exception!.GetBaseException().Message;

  private readonly object _visibleGate = new();

  /// <summary>
  /// Session changes arrive on several listener threads at once; one pass at a time, so a pass that read
  /// older activities cannot assign its list after a newer one.
  /// </summary>
  public void RefreshVisible()
  {
    lock (_visibleGate)
    {
      // A user with no member record sees no activities, not all of them.
      var member = Permissions.CurrentMember;
      var userId = CurrentUserId;
      var visible = member is null
        ? Enumerable.Empty<Activity>()
        : Session.Activities.Where(a => a.IsVisible(member, userId));
      // ToList materialises the filter inside the lock, so the assigned list cannot change later.
      VisibleActivities = visible.OrderByDescending(a => a.StartDate.ToDateTime()).ToList();
    }
    // Raised outside the lock, because a session change may have altered the member's role and
    // with it CanManage.
    OnPropertyChanged(nameof(CanManage));
  }

  [RelayCommand]
  private Task CreateActivityAsync(NewActivityInput input)
  {
    // With no group or no signed-in user, the command silently does nothing.
    if (Session.Group is not { } group || CurrentUserId is not { } uid)
    {
      return Task.CompletedTask;
    }

    // Blank notes and a blank location are stored as null, and Price is kept only when IsPaid is
    // set.
    var activity = new Activity
    {
      GroupId = group.Id,
      Title = input.Title,
      Type = input.Type,
      Notes = string.IsNullOrWhiteSpace(input.Notes) ? null : input.Notes,
      StartDate = Timestamp.FromDateTimeOffset(input.StartDate),
      EndDate = Timestamp.FromDateTimeOffset(input.EndDate),
      LocationName = string.IsNullOrWhiteSpace(input.LocationName) ? null : input.LocationName,
      CreatedBy = uid,
      CreatedAt = Timestamp.FromDateTime(DateTime.UtcNow),
      Audience = input.Audience,
      AttendeeVisibility = input.AttendeeVisibility,
      IsPaid = input.IsPaid,
      Price = input.IsPaid ? input.Price : null,
      MaxAttendees = input.MaxAttendees,
      AllowsGuests = input.AllowsGuests,
      // Moderators skip the review step; everyone else routes through approval
      ApprovalStatus = CanManage ? ActivityApprovalStatus.approved : ActivityApprovalStatus.pending
    };

    // AddDocumentAsync generates the document id. VisibleActivities is not updated locally here.
    return MutateAsync(() => _firestore.AddDocumentAsync($"groups/{group.Id}/activities", activity));
  }

  [RelayCommand]
  private async Task DeleteActivityAsync()
  {
    if (SelectedActivity is not { } activity
      || Session.Group is not { } group
      || !CanManage)
    {
      return;
    }

    // MutateAsync catches failures, so the selection is cleared after it returns whether or not
    // the delete succeeded. Clearing it also closes the activity's listeners.
    await MutateAsync(() => _firestore.DeleteDocumentAsync($"groups/{group.Id}/activities/{activity.Id}"));
    SelectedActivity = null;
  }

  [RelayCommand]
  private Task ApproveActivityAsync()
  {
    if (SelectedActivity is not { } activity
      || Session.Group is not { } group
      || !CanManage)
    {
      return Task.CompletedTask;
    }

    // Approval goes through the approveActivity callable function rather than a direct write. The
    // response is not read.
    return MutateAsync(() => _functions.CallAsync<ApproveActivityRequest, ApproveActivityResponse>(
      "approveActivity",
      new ApproveActivityRequest(group.Id, activity.Id)));
  }

  [RelayCommand]
  private Task SetEventHubEnabledAsync(bool enabled)
  {
    if (SelectedActivity is not { } activity
      || Session.Group is not { } group
      || !CanManage)
    {
      return Task.CompletedTask;
    }

    // Updates this one field only; the other activity fields stay as they are.
    return MutateAsync(() => _firestore.UpdateAsync(
      $"groups/{group.Id}/activities/{activity.Id}",
      new Dictionary<string, object?> { ["eventHubEnabled"] = enabled }));
  }

  // --- Attendance (own response) ---

  [RelayCommand]
  private Task SetMyResponseAsync(AttendeeResponse response)
  {
    if (SelectedActivity is not { } activity
      || Session.Group is not { } group
      || CurrentUserId is not { } uid)
    {
      return Task.CompletedTask;
    }

    // The member's name and avatar are copied into the attendee document; with no member record,
    // the name is empty.
    var member = Permissions.CurrentMember;
    var attendee = new ActivityAttendee
    {
      UserId = uid,
      UserName = member?.Name ?? string.Empty,
      AvatarUrl = member?.AvatarUrl,
      SignedUpAt = Timestamp.FromDateTime(DateTime.UtcNow),
      Response = response
    };

    // Doc ID equals the user UID so each member can only ever respond once.
    return MutateAsync(() => _firestore.SetDocumentAsync(
      $"groups/{group.Id}/activities/{activity.Id}/attendees/{uid}", attendee));
  }

  [RelayCommand]
  private Task CancelMyResponseAsync()
  {
    if (SelectedActivity is not { } activity
      || Session.Group is not { } group
      || CurrentUserId is not { } uid)
    {
      return Task.CompletedTask;
    }

    // Only the user's own attendee document is removed; the uid path means no one else's response
    // is touched.
    return MutateAsync(() => _firestore.DeleteDocumentAsync(
      $"groups/{group.Id}/activities/{activity.Id}/attendees/{uid}"));
  }

  // --- Duty board ---

  [RelayCommand]
  private Task CreateDutyAsync(NewDutyInput input)
  {
    // Blank titles are rejected here; the title is trimmed before it is stored.
    if (SelectedActivity is not { } activity
      || Session.Group is not { } group
      || CurrentUserId is not { } uid
      || !CanManageDuty
      || string.IsNullOrWhiteSpace(input.Title))
    {
      return Task.CompletedTask;
    }

    // Capacity below 1 is raised to 1, so an input of 0 or -3 is stored as 1.
    var duty = new ActivityDuty
    {
      GroupId = group.Id,
      ActivityId = activity.Id,
      Title = input.Title.Trim(),
      Notes = string.IsNullOrWhiteSpace(input.Notes) ? null : input.Notes,
      Capacity = Math.Max(1, input.Capacity),
      CreatedBy = uid,
      CreatedAt = Timestamp.FromDateTime(DateTime.UtcNow)
    };

    return MutateAsync(() => _firestore.AddDocumentAsync(
      $"groups/{group.Id}/activities/{activity.Id}/duties", duty));
  }

  [RelayCommand]
  private Task DeleteDutyAsync(ActivityDuty duty)
  {
    if (SelectedActivity is not { } activity
      || Session.Group is not { } group
      || !CanManageDuty)
    {
      return Task.CompletedTask;
    }

    // Requires CanManageDuty, which also lets the activity's creator delete slots.
    return MutateAsync(() => _firestore.DeleteDocumentAsync(
      $"groups/{group.Id}/activities/{activity.Id}/duties/{duty.Id}"));
  }

  [RelayCommand]
  private Task SignUpForDutyAsync(ActivityDuty duty)
  {
    if (SelectedActivity is not { } activity
      || Session.Group is not { } group
      || CurrentUserId is not { } uid)
    {
      return Task.CompletedTask;
    }

    var member = Permissions.CurrentMember;
    var signup = new DutySignup
    {
      UserId = uid,
      UserName = member?.Name ?? string.Empty,
      AvatarUrl = member?.AvatarUrl,
      SignedUpAt = Timestamp.FromDateTime(DateTime.UtcNow)
    };

    // Doc ID equals the user UID so each member can only ever sign up once per duty.
    return MutateAsync(async () =>
    {
      await _firestore.SetDocumentAsync(
        $"groups/{group.Id}/activities/{activity.Id}/duties/{duty.Id}/signups/{uid}", signup);
      // Runs only after the write succeeds. It builds a new set instead of changing the old one,
      // so the property change fires and the previous instance stays unchanged.
      UpdateMySignups(() => MySignedUpDutyIds = new HashSet<string>(MySignedUpDutyIds) { duty.Id });
    });
  }

  [RelayCommand]
  private Task CancelDutySignupAsync(ActivityDuty duty)
  {
    if (SelectedActivity is not { } activity
      || Session.Group is not { } group
      || CurrentUserId is not { } uid)
    {
      return Task.CompletedTask;
    }

    return MutateAsync(async () =>
    {
      await _firestore.DeleteDocumentAsync(
        $"groups/{group.Id}/activities/{activity.Id}/duties/{duty.Id}/signups/{uid}");
      UpdateMySignups(() =>
      {
        // Copy, remove, then assign. Example: {a, b} minus b becomes a new set {a}. Removing an id
        // that is absent leaves an equal copy.
        var updated = new HashSet<string>(MySignedUpDutyIds);
        updated.Remove(duty.Id);
        MySignedUpDutyIds = updated;
      });
    });
  }

  // --- Carpool board ---

  [RelayCommand]
  private Task CreateRideAsync(NewRideInput input)
  {
    if (SelectedActivity is not { } activity
      || Session.Group is not { } group
      || CurrentUserId is not { } uid)
    {
      return Task.CompletedTask;
    }

    var member = Permissions.CurrentMember;
    // Seats below 1 are raised to 1, and blank pickup and notes are stored as null.
    var ride = new RideOffer
    {
      GroupId = group.Id,
      ActivityId = activity.Id,
      CreatedBy = uid,
      CreatedByName = member?.Name ?? string.Empty,
      PickupLocationName = string.IsNullOrWhiteSpace(input.PickupLocationName) ? null : input.PickupLocationName,
      Notes = string.IsNullOrWhiteSpace(input.Notes) ? null : input.Notes,
      Seats = Math.Max(1, input.Seats),
      CreatedAt = Timestamp.FromDateTime(DateTime.UtcNow)
    };

    return MutateAsync(() => _firestore.AddDocumentAsync(
      $"groups/{group.Id}/activities/{activity.Id}/rides", ride));
  }

  [RelayCommand]
  private Task DeleteRideAsync(RideOffer ride)
  {
    // Creators may delete their own offers without moderator rights.
    if (SelectedActivity is not { } activity
      || Session.Group is not { } group
      || !CanManageRide(ride))
    {
      return Task.CompletedTask;
    }

    return MutateAsync(() => _firestore.DeleteDocumentAsync(
      $"groups/{group.Id}/activities/{activity.Id}/rides/{ride.Id}"));
  }

  [RelayCommand]
  private Task JoinRideAsync(RideOffer ride)
  {
    if (SelectedActivity is not { } activity
      || Session.Group is not { } group
      || CurrentUserId is not { } uid)
    {
      return Task.CompletedTask;
    }

    var member = Permissions.CurrentMember;
    var passenger = new RidePassenger
    {
      UserId = uid,
      UserName = member?.Name ?? string.Empty,
      AvatarUrl = member?.AvatarUrl,
      JoinedAt = Timestamp.FromDateTime(DateTime.UtcNow)
    };

    return MutateAsync(async () =>
    {
      await _firestore.SetDocumentAsync(
        $"groups/{group.Id}/activities/{activity.Id}/rides/{ride.Id}/passengers/{uid}", passenger);
      // MyRideIds is updated right after the write, without waiting for the next rides snapshot to
      // start a refresh pass.
      UpdateMySignups(() => MyRideIds = new HashSet<string>(MyRideIds) { ride.Id });
    });
  }

  [RelayCommand]
  private Task LeaveRideAsync(RideOffer ride)
  {
    if (SelectedActivity is not { } activity
      || Session.Group is not { } group
      || CurrentUserId is not { } uid)
    {
      return Task.CompletedTask;
    }

    return MutateAsync(async () =>
    {
      await _firestore.DeleteDocumentAsync(
        $"groups/{group.Id}/activities/{activity.Id}/rides/{ride.Id}/passengers/{uid}");
      UpdateMySignups(() =>
      {
        // Same copy-remove-assign pattern as for duty signups, so the property change always
        // fires.
        var updated = new HashSet<string>(MyRideIds);
        updated.Remove(ride.Id);
        MyRideIds = updated;
      });
    });
  }

  /// <summary>
  /// Runs one command's work. It clears the previous error, marks the view model busy, and turns
  /// any exception into ErrorMessage instead of letting it reach the caller. IsBusy is reset on
  /// both success and failure.
  /// </summary>
  private async Task MutateAsync(Func<Task> action)
  {
    ErrorMessage = null;
    IsBusy = true;
    try
    {
      await action();
    }
    catch (Exception ex)
    {
      ErrorMessage = ex.Message;
    }
    finally
    {
      IsBusy = false;
    }
  }

  /// <summary>
  /// Detaches from the session first, so session changes stop triggering RefreshVisible, then
  /// closes whichever listeners are open.
  /// </summary>
  public void Dispose()
  {
    Session.PropertyChanged -= Session_PropertyChanged;
    _attendeesListener?.Dispose();
    _dutiesListener?.Dispose();
    _ridesListener?.Dispose();
  }

  /// <summary>
  /// Called after SelectedActivity changes. It closes the previous activity's listeners and empties
  /// its lists before opening new ones, so old data is not shown for the new selection.
  /// </summary>
  partial void OnSelectedActivityChanged(Activity? value)
  {
    _attendeesListener?.Dispose();
    _attendeesListener = null;
    Attendees = [];
    _dutiesListener?.Dispose();
    _dutiesListener = null;
    Duties = [];
    _ridesListener?.Dispose();
    _ridesListener = null;
    Rides = [];
    // Through UpdateMySignups, so a check still running for the previous activity is dropped.
    UpdateMySignups(() =>
    {
      MySignedUpDutyIds = new HashSet<string>();
      MyRideIds = new HashSet<string>();
    });
    // A null selection, a missing group or an empty activity id leaves every list empty and no
    // listeners open.
    if (value is null || Session.Group is not { } group || string.IsNullOrEmpty(value.Id))
    {
      return;
    }

    var member = Permissions.CurrentMember;
    if (member is not null && value.ShowsAttendees(member))
    {
      // Full list when the member may see the attendees; otherwise only the member's own
      // document is listened to.
      _attendeesListener = _firestore.ListenCollection<ActivityAttendee>(
        $"groups/{group.Id}/activities/{value.Id}/attendees",
        attendees =>
        {
          Attendees = attendees;
          // MyAttendee is computed, so its change is raised by hand after each snapshot.
          OnPropertyChanged(nameof(MyAttendee));
        },
        error => ErrorMessage = error.Message);
    }
    else if (CurrentUserId is { Length: > 0 } uid)
    {
      // Opened only for a non-empty uid; otherwise no attendee listener exists and Attendees stays
      // empty.
      _attendeesListener = _firestore.ListenDocument<ActivityAttendee>(
        $"groups/{group.Id}/activities/{value.Id}/attendees/{uid}",
        attendee =>
        {
          // A missing document gives an empty list, so MyAttendee becomes null.
          Attendees = attendee is null ? [] : [attendee];
          OnPropertyChanged(nameof(MyAttendee));
        },
        error => ErrorMessage = error.Message);
    }

    _dutiesListener = _firestore.ListenCollection<ActivityDuty>(
      $"groups/{group.Id}/activities/{value.Id}/duties",
      duties =>
      {
        // Duties is set before the refresh starts, so that refresh reads the new slot list.
        Duties = duties.OrderBy(d => d.Title, StringComparer.OrdinalIgnoreCase).ToList();
        // The snapshot callback does not wait for the signup reads; a failed read is shown in
        // ErrorMessage. Duties is assigned first so the refresh reads the new slot list.
        RefreshMySignupsAsync().ContinueWith(ShowRefreshError, TaskContinuationOptions.OnlyOnFaulted);
      },
      error => ErrorMessage = error.Message);

    _ridesListener = _firestore.ListenCollection<RideOffer>(
      $"groups/{group.Id}/activities/{value.Id}/rides",
      rides =>
      {
        Rides = rides.OrderBy(r => r.CreatedByName, StringComparer.OrdinalIgnoreCase).ToList();
        // Same as for duties: each rides snapshot starts its own pass, and only the newest pass
        // writes the sets.
        RefreshMySignupsAsync().ContinueWith(ShowRefreshError, TaskContinuationOptions.OnlyOnFaulted);
      },
      error => ErrorMessage = error.Message);
  }
}
