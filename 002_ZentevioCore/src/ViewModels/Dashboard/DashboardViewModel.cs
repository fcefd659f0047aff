/*
 * Builds the dashboard's greeting and activity and post feed from the shared group session store.
 * The constructor subscribes to the store's property changes and fills the feed once straight
 * away, so the feed follows the store without any call from outside. The greeting is set only by
 * LoadAsync, which the owner has to call; it reads the user's profile from Firestore. Permissions
 * are rebuilt on every read from the store's members and the signed-in uid.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;
using Zentevio.Core.Permissions;
using Zentevio.Core.Stores;

namespace Zentevio.Core.ViewModels.Dashboard;

public partial class DashboardViewModel : ObservableObject
{
    private readonly IFirestoreService _firestore;
    private readonly IAuthService _authService;

    public GroupSessionStore Session { get; }

    [ObservableProperty]
    private string _greeting = string.Empty;

    [ObservableProperty]
    private Activity? _nextActivity;

    [ObservableProperty]
    private IReadOnlyList<Activity> _laterActivities = [];

    [ObservableProperty]
    private IReadOnlyList<Post> _recentPosts = [];

    public DashboardViewModel(IFirestoreService firestore, IAuthService authService, GroupSessionStore session)
    {
        _firestore = firestore;
        _authService = authService;
        Session = session;

        // Any property change on the store reruns the whole feed, whichever property changed.
        Session.PropertyChanged += (_, _) => RefreshFeed();
        RefreshFeed();
    }

    public GroupPermissions Permissions =>
        GroupPermissions.For(Session.Members, _authService.CurrentUser?.Uid);

    public async Task LoadAsync()
    {
        var userId = _authService.CurrentUser?.Uid;
        var user = userId is null ? null : await _firestore.GetDocumentAsync<AppUser>($"users/{userId}");
        // A nickname wins only when it is non-empty; otherwise Name is used, and an empty string
        // if there is no user.
        var displayName = user?.Nickname is { Length: > 0 } nick ? nick : user?.Name ?? string.Empty;
        // For "Anna Marie Holm" this gives "Anna". If the split has no entries, it falls back to
        // displayName.
        var firstName = displayName.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? displayName;

        // Uses local time: hours 5–11 give morning, 12–17 afternoon, and everything else gives
        // evening, so 04:00 also gives "Godaften".
        var hour = DateTime.Now.Hour;
        var timeGreeting = hour switch
        {
            >= 5 and < 12 => "Godmorgen",
            >= 12 and < 18 => "God eftermiddag",
            _ => "Godaften"
        };
        Greeting = string.IsNullOrEmpty(firstName) ? timeGreeting : $"{timeGreeting}, {firstName}";
    }

    private void RefreshFeed()
    {
        var member = Permissions.CurrentMember;
        var userId = _authService.CurrentUser?.Uid;
        var now = DateTime.UtcNow;

        // With no current member there are no activities, though posts are still listed. Start
        // times are compared in UTC, so an activity starting exactly now still counts as upcoming.
        var upcoming = member is null
            ? []
            : Session.Activities
                .Where(a => a.IsVisible(member, userId))
                .Where(a => a.StartDate.ToDateTime() >= now)
                .OrderBy(a => a.StartDate.ToDateTime())
                .ToList();

        // With seven upcoming activities, the first is next and items two to five fill
        // LaterActivities.
        NextActivity = upcoming.Count > 0 ? upcoming[0] : null;
        LaterActivities = upcoming.Skip(1).Take(4).ToList();
        // Posts are not filtered by visibility or membership; the newest four are taken by
        // creation time.
        RecentPosts = Session.Posts
            .OrderByDescending(p => p.CreatedAt.ToDateTime())
            .Take(4)
            .ToList();
    }
}
