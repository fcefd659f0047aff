/*
 * Mirrors one opened group's data into observable properties through a set of listeners started by
 * Start. Start detaches the previous listeners, resets load tracking, clears Group and Members,
 * then attaches one listener per path; each of these writes its snapshot to a property and marks
 * its load key on success or error. IsInitialLoadComplete becomes true once both the Group and
 * Members keys are marked. The activities feed starts unfiltered, and the local ApplyTeamScoping
 * may swap it, under a lock, for a feed limited to the current user's teams whenever a group or
 * members snapshot arrives.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;

namespace Zentevio.Core.Stores;

/// <summary>
/// State for a single opened group: the group itself, its members, teams and feed.
/// Listeners are started with <see cref="Start"/> and detached with
/// <see cref="ListenerLifecycleStoreBase{TKey}.Dispose"/>.
/// </summary>
public sealed partial class GroupSessionStore : ListenerLifecycleStoreBase<GroupSessionStore.InitialLoadKey>
{
    /// <summary>
    /// Supplies every listener this store attaches; each handle it returns is passed to
    /// RegisterListener.
    /// </summary>
    private readonly IFirestoreService _firestore;
    /// <summary>
    /// The activities listener currently in place: either the unfiltered one from Start or the
    /// latest team-scoped one. It is also held in the base list, so StopAllListeners detaches it.
    /// </summary>
    private IDisposable? _activitiesListener;
    /// <summary>
    /// Lock taken by ApplyTeamScoping so group and members snapshots arriving together cannot both
    /// replace the activities listener at once.
    /// </summary>
    private readonly object _activitiesGate = new();
    /// <summary>
    /// Set at the start of Start and read by ApplyTeamScoping; when null, team scoping is skipped
    /// and the unfiltered activities feed stays.
    /// </summary>
    private string? _currentUserId;

    public GroupSessionStore(IFirestoreService firestore)
    {
        _firestore = firestore;
    }

    /// <summary>
    /// Only Group and Members hold back IsInitialLoadComplete; the other eight keys are marked the
    /// same way but never block it.
    /// </summary>
    protected override IReadOnlySet<InitialLoadKey> CriticalInitialLoadKeys { get; } =
        new HashSet<InitialLoadKey>
        {
            InitialLoadKey.Group,
            InitialLoadKey.Members,
        };

    [ObservableProperty]
    private Group? _group;

    [ObservableProperty]
    private IReadOnlyList<Member> _members = [];

    [ObservableProperty]
    private IReadOnlyList<Team> _teams = [];

    /// <summary>
    /// Written by whichever activities listener is attached at the time, so its contents are
    /// filtered or unfiltered depending on the current team scoping.
    /// </summary>
    [ObservableProperty]
    private IReadOnlyList<Activity> _activities = [];

    [ObservableProperty]
    private IReadOnlyList<Post> _posts = [];

    [ObservableProperty]
    private IReadOnlyList<GalleryFolder> _galleryFolders = [];

    [ObservableProperty]
    private IReadOnlyList<GalleryItem> _galleryItems = [];

    [ObservableProperty]
    private IReadOnlyList<ShopProduct> _products = [];

    [ObservableProperty]
    private IReadOnlyList<DocumentFolder> _documentFolders = [];

    [ObservableProperty]
    private IReadOnlyList<GroupDocument> _documents = [];

    /// <summary>
    /// Can be called again to switch groups: everything from the previous call is detached before
    /// the new listeners attach. Omitting currentUserId disables team scoping.
    /// </summary>
    public void Start(string groupId, string? currentUserId = null)
    {
        _currentUserId = currentUserId;
        StopAllListeners();
        // Enrolls all ten keys as pending again and sets IsInitialLoadComplete to false, so
        // readiness is recomputed for the new group.
        ResetInitialLoadState();
        // The previous group is forgotten before the new one's listeners report, so team scoping is
        // never checked against the old group's setting or members.
        Group = null;
        Members = [];

        // This unfiltered feed is attached before the group and members listeners, so the team-scoped
        // feed that either of their snapshots sets up always replaces it.
        _activitiesListener = _firestore.ListenCollection<Activity>(
            $"groups/{groupId}/activities",
            activities =>
            {
                Activities = activities;
                MarkInitialLoadCompleted(InitialLoadKey.Activities);
            },
            error =>
            {
                ReportListenerError(error);
                // Marking on error too keeps a failed feed from leaving its key pending for good.
                MarkInitialLoadCompleted(InitialLoadKey.Activities);
            });
        RegisterListener(_activitiesListener);

        RegisterListener(_firestore.ListenDocument<Group>(
            $"groups/{groupId}",
            group =>
            {
                Group = group;
                // Runs after Group is assigned so the scoping check sees the new setting.
                ApplyTeamScoping();
                MarkInitialLoadCompleted(InitialLoadKey.Group);
            },
            error =>
            {
                ReportListenerError(error);
                MarkInitialLoadCompleted(InitialLoadKey.Group);
            }));

        RegisterListener(_firestore.ListenCollection<Member>(
            $"groups/{groupId}/members",
            members =>
            {
                Members = members;
                // Runs after Members is assigned so the current user's team memberships come from
                // this snapshot.
                ApplyTeamScoping();
                MarkInitialLoadCompleted(InitialLoadKey.Members);
            },
            error =>
            {
                ReportListenerError(error);
                MarkInitialLoadCompleted(InitialLoadKey.Members);
            }));

        RegisterListener(_firestore.ListenCollection<Team>(
            $"groups/{groupId}/teams",
            teams =>
            {
                Teams = teams;
                MarkInitialLoadCompleted(InitialLoadKey.Teams);
            },
            error =>
            {
                ReportListenerError(error);
                MarkInitialLoadCompleted(InitialLoadKey.Teams);
            }));

        RegisterListener(_firestore.ListenCollection<Post>(
            $"groups/{groupId}/posts",
            posts =>
            {
                Posts = posts;
                MarkInitialLoadCompleted(InitialLoadKey.Posts);
            },
            error =>
            {
                ReportListenerError(error);
                MarkInitialLoadCompleted(InitialLoadKey.Posts);
            }));

        RegisterListener(_firestore.ListenCollection<GalleryFolder>(
            $"groups/{groupId}/galleryFolders",
            folders =>
            {
                GalleryFolders = folders;
                MarkInitialLoadCompleted(InitialLoadKey.GalleryFolders);
            },
            error =>
            {
                ReportListenerError(error);
                MarkInitialLoadCompleted(InitialLoadKey.GalleryFolders);
            }));

        RegisterListener(_firestore.ListenCollection<GalleryItem>(
            $"groups/{groupId}/gallery",
            items =>
            {
                GalleryItems = items;
                MarkInitialLoadCompleted(InitialLoadKey.GalleryItems);
            },
            error =>
            {
                ReportListenerError(error);
                MarkInitialLoadCompleted(InitialLoadKey.GalleryItems);
            }));

        // Only products whose "active" field equals true are delivered.
        RegisterListener(_firestore.ListenCollectionWhereEqualTo<ShopProduct>(
            $"groups/{groupId}/products",
            "active",
            true,
            products =>
            {
                Products = products;
                MarkInitialLoadCompleted(InitialLoadKey.Products);
            },
            error =>
            {
                ReportListenerError(error);
                MarkInitialLoadCompleted(InitialLoadKey.Products);
            }));

        RegisterListener(_firestore.ListenCollection<DocumentFolder>(
            $"groups/{groupId}/documentFolders",
            folders =>
            {
                DocumentFolders = folders;
                MarkInitialLoadCompleted(InitialLoadKey.DocumentFolders);
            },
            error =>
            {
                ReportListenerError(error);
                MarkInitialLoadCompleted(InitialLoadKey.DocumentFolders);
            }));

        RegisterListener(_firestore.ListenCollection<GroupDocument>(
            $"groups/{groupId}/documents",
            documents =>
            {
                Documents = documents;
                MarkInitialLoadCompleted(InitialLoadKey.Documents);
            },
            error =>
            {
                ReportListenerError(error);
                MarkInitialLoadCompleted(InitialLoadKey.Documents);
            }));

        // Team scoping is checked against the latest group and member list whenever either of them
        // arrives, one check at a time, as their listeners report on different threads. Until both
        // are in, the unfiltered activities feed stays in place.
        void ApplyTeamScoping()
        {
            lock (_activitiesGate)
            {
                // Scoping needs both the group setting and a known user id.
                if (Group is { TeamScopedVisibilityEnabled: true } &&
                    _currentUserId is { } uid)
                {
                    // The current user is matched on either UserId or Uid, so a member record
                    // carrying the id in either field is found.
                    var self = Members.FirstOrDefault(m => m.UserId == uid || m.Uid == uid);
                    // Collects the member's team ids plus its root TeamId. For example,
                    // memberships A and B with TeamId B give A, B, B, which Distinct reduces to A,
                    // B. Take(9) caps the ids at nine, so the query list with the added null holds
                    // at most ten values.
                    var ids = (self?.TeamMemberships ?? []).Select(g => g.TeamId)
                        .Concat(self?.TeamId is { } root
                            ? new[] { root }
                            : Enumerable.Empty<string>())
                        .Distinct()
                        .Take(9)
                        .Cast<object?>()
                        .ToList();

                    // With no team ids the current activities feed is kept, whether it is the
                    // unfiltered one or an earlier team-scoped one.
                    if (ids.Count > 0)
                    {
                        // Detaches the previous activities listener before replacing it, so each
                        // group or members snapshot leaves only one activities feed writing to
                        // Activities.
                        _activitiesListener?.Dispose();
                        // Prepending null also keeps activities whose teamId is null. For example,
                        // ids A and B give the list null, A, B.
                        _activitiesListener = _firestore.ListenCollectionWhereIn<Activity>(
                            $"groups/{groupId}/activities",
                            "teamId",
                            [null, .. ids],
                            activities =>
                            {
                                Activities = activities;
                                MarkInitialLoadCompleted(InitialLoadKey.Activities);
                            },
                            ReportListenerError);
                        // Registered so StopAllListeners and Dispose detach the replacement too.
                        RegisterListener(_activitiesListener);
                    }
                }
            }
        }
    }

    /// <summary>
    /// ResetInitialLoadState enrolls every value as pending, so a new key needs a listener that
    /// marks it. If it is added to CriticalInitialLoadKeys without one, IsInitialLoadComplete never
    /// turns true.
    /// </summary>
    public enum InitialLoadKey
    {
        Group,
        Members,
        Teams,
        Activities,
        Posts,
        GalleryFolders,
        GalleryItems,
        Products,
        DocumentFolders,
        Documents,
    }
}
