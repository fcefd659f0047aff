/*
 * Backs a group photo gallery by reading folders and items from the shared GroupSessionStore and
 * writing changes through the Firestore and storage services. The list properties are rebuilt from
 * Session on every read, so they reflect whatever the store holds at that moment. An upload first
 * stores the image bytes and then writes a Firestore record under the same generated id, which
 * lets deletion derive both paths from the item id. Most commands report failures through
 * ErrorMessage instead of throwing, while EnsureEventFolderAsync lets exceptions reach its caller.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Google.Cloud.Firestore;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;
using Zentevio.Core.Permissions;
using Zentevio.Core.Stores;

namespace Zentevio.Core.ViewModels.Gallery;

/// <summary>
/// Parameter for the upload command, carrying the raw image bytes and the content type that is
/// passed on to storage.
/// </summary>
public sealed record PendingUpload(byte[] Bytes, string ContentType);

public partial class GalleryViewModel : ObservableObject {
    private readonly IFirestoreService _firestore;
    private readonly IStorageService _storage;
    private readonly IAuthService _authService;
    public GroupSessionStore Session { get; }

    public GalleryViewModel(
        IFirestoreService firestore,
        IStorageService storage,
        IAuthService authService,
        GroupSessionStore session) {
        _firestore = firestore;
        _storage = storage;
        _authService = authService;
        Session = session;
    }

    /// <summary>
    /// Recomputed on each access from the current member list and the signed-in uid, which is null
    /// when nobody is signed in.
    /// </summary>
    public GroupPermissions Permissions =>
        GroupPermissions.For(Session.Members, _authService.CurrentUser?.Uid);

    [ObservableProperty]
    private GalleryFolder? _selectedFolder;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _isUploading;

    /// <summary>
    /// Produces a new list on each read, sorted case-insensitively, so "beach" sorts before "Camp".
    /// </summary>
    public IReadOnlyList<GalleryFolder> SortedFolders =>
        Session.GalleryFolders.OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>
    /// Empty when no folder is selected; otherwise lists that folder's items with the newest upload
    /// first.
    /// </summary>
    public IReadOnlyList<GalleryItem> ItemsInSelectedFolder {
        get {
            var folder = SelectedFolder;
            if (folder is null) {
                return [];
            }
            return Session.GalleryItems
                .Where(i => i.FolderId == folder.Id)
                .OrderByDescending(i => i.UploadedAt.ToDateTime())
                .ToList();
        }
    }

    public IReadOnlyList<GalleryItem> ItemsForActivity(string activityId) =>
        Session.GalleryItems
            .Where(i => i.ActivityId == activityId)
            .OrderByDescending(i => i.UploadedAt.ToDateTime())
            .ToList();

    /// <summary>
    /// Returns the folder already linked to the activity when Session holds one, so repeated calls
    /// do not add duplicates. A new folder's id is the last segment of the returned path, so
    /// "groups/g1/galleryFolders/abc" gives "abc". Exceptions propagate here because MutateAsync is
    /// not used.
    /// </summary>
    public async Task<GalleryFolder?> EnsureEventFolderAsync(Activity activity) {
        var group = Session.Group;
        var user = _authService.CurrentUser;
        if (group is null || user is null) {
            return null;
        }
        var existing = Session.GalleryFolders.FirstOrDefault(f => f.ActivityId == activity.Id);
        if (existing is not null) {
            SelectedFolder = existing;
            return existing;
        }
        var folder = new GalleryFolder {
            GroupId = group.Id,
            Name = activity.Title,
            CreatedBy = user.Uid,
            CreatedAt = Timestamp.FromDateTime(DateTime.UtcNow),
            ActivityId = activity.Id,
        };
        var path = await _firestore.AddDocumentAsync($"groups/{group.Id}/galleryFolders", folder);
        folder.Id = path[(path.LastIndexOf('/') + 1)..];
        SelectedFolder = folder;
        return folder;
    }

    /// <summary>
    /// Names that are blank or whitespace are ignored, and other names are trimmed. This code does
    /// not add the folder to Session, so it appears in SortedFolders once the store contains it.
    /// </summary>
    [RelayCommand]
    private Task CreateFolderAsync(string name) {
        var group = Session.Group;
        var user = _authService.CurrentUser;
        if (group is null || user is null || string.IsNullOrWhiteSpace(name)) {
            return Task.CompletedTask;
        }
        var folder = new GalleryFolder {
            GroupId = group.Id,
            Name = name.Trim(),
            CreatedBy = user.Uid,
            CreatedAt = Timestamp.FromDateTime(DateTime.UtcNow),
        };
        return MutateAsync(() =>
            _firestore.AddDocumentAsync($"groups/{group.Id}/galleryFolders", folder));
    }

    [RelayCommand]
    private async Task UploadPhotoAsync(PendingUpload? upload) {
        var folder = SelectedFolder;
        var group = Session.Group;
        var user = _authService.CurrentUser;
        if (folder is null || group is null || user is null) {
            return;
        }
        ErrorMessage = null;
        IsUploading = true;
        try {
            // The "N" format gives 32 hex digits with no hyphens. The same id names both the
            // storage object and the Firestore document.
            var itemId = Guid.NewGuid().ToString("N");
            await using var stream = new MemoryStream(upload!.Bytes);
            var url = await _storage.UploadAsync(
                $"groups/{group.Id}/gallery/{itemId}.jpg",
                stream,
                upload.ContentType,
                uploadedBy: user.Uid);
            var item = new GalleryItem {
                GroupId = group.Id,
                FolderId = folder.Id,
                ImageUrl = url,
                UploadedBy = user.Uid,
                UploadedAt = Timestamp.FromDateTime(DateTime.UtcNow),
                ActivityId = folder.ActivityId,
            };
            await _firestore.SetDocumentAsync($"groups/{group.Id}/gallery/{itemId}", item);
        } catch (Exception ex) {
            ErrorMessage = ex.Message;
        } finally {
            // Runs on success and on failure, so the busy flag never stays set.
            IsUploading = false;
        }
    }

    [RelayCommand]
    private Task DeleteItemAsync(GalleryItem? item) {
        var group = Session.Group;
        if (group is null) {
            return Task.CompletedTask;
        }
        return MutateAsync(async () => {
            try {
                // A storage failure is swallowed so that the Firestore record is still deleted.
                await _storage.DeleteAsync($"groups/{group.Id}/gallery/{item!.Id}.jpg");
            } catch {
                // The image may already be gone; removing the record matters most.
            }
            await _firestore.DeleteDocumentAsync($"groups/{group.Id}/gallery/{item!.Id}");
        });
    }

    [RelayCommand]
    private Task ToggleReactionAsync((GalleryItem Item, string Emoji) input) {
        var group = Session.Group;
        if (group is null || _authService.CurrentUser?.Uid is not { } uid) {
            return Task.CompletedTask;
        }
        var current = input.Item.EffectiveReactions.GetValueOrDefault(uid);
        // Tapping the emoji the user already chose removes their reaction, and any other emoji
        // replaces it. For example, with a current value of "👍", tapping "👍" deletes the field and
        // tapping "❤" overwrites it.
        object value = current == input.Emoji ? FieldValue.Delete : input.Emoji;
        return MutateAsync(() =>
            _firestore.UpdateAsync(
                $"groups/{group.Id}/gallery/{input.Item.Id}",
                new Dictionary<string, object?> { [$"reactions.{uid}"] = value }));
    }

    /// <summary>
    /// Clears any previous error before running, then stores the message of any exception instead
    /// of rethrowing it.
    /// </summary>
    private async Task MutateAsync(Func<Task> action) {
        ErrorMessage = null;
        try {
            await action();
        } catch (Exception ex) {
            ErrorMessage = ex.Message;
        }
    }
}
