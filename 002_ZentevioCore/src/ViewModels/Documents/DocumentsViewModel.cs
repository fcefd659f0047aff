/*
 * Lets moderators create folders and upload or delete group documents. Folder and document lists
 * are computed afresh on each read from the session store. Commands write only to Firestore and
 * storage and never change the store themselves. Each command returns quietly when there is no
 * group, user or moderator right, and it puts failures into ErrorMessage instead of throwing. An
 * upload stores the bytes first and then writes a metadata document that shares the same generated
 * id.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Google.Cloud.Firestore;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;
using Zentevio.Core.Permissions;
using Zentevio.Core.Stores;

namespace Zentevio.Core.ViewModels.Documents;

public partial class DocumentsViewModel(
    IFirestoreService firestore,
    IStorageService storage,
    IAuthService authService,
    GroupSessionStore session
) : ObservableObject
{
    /// <summary>
    /// The limit is in bytes, so a file of 100,000 bytes passes and one of 100,001 bytes is
    /// rejected.
    /// </summary>
    private const int MaxDocumentBytes = 100_000;

    public GroupSessionStore Session { get; } = session;

    public GroupPermissions Permissions =>
        GroupPermissions.For(Session.Members, authService.CurrentUser?.Uid);

    public bool CanManage => Permissions.IsModerator;
    /// <summary>
    /// Sorts case-insensitively and builds a new list on each read.
    /// </summary>
    public IReadOnlyList<DocumentFolder> SortedFolders => Session.DocumentFolders.OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>
    /// When no folder is selected, this matches documents whose FolderId is null, listed newest
    /// first.
    /// </summary>
    public IReadOnlyList<GroupDocument> DocumentsInSelectedFolder => Session.Documents
        .Where(d => d.FolderId == SelectedFolder?.Id).OrderByDescending(d => d.UploadedAt.ToDateTime()).ToList();

    [ObservableProperty]
    DocumentFolder? _selectedFolder;

    [ObservableProperty]
    string? _errorMessage;

    [ObservableProperty]
    bool _isUploading;

    [RelayCommand]
    Task CreateFolderAsync(string name)
    {
        // A blank name is ignored without an error message. The path is the collection, so no
        // document id is chosen here.
        if (Session.Group is not { } group || authService.CurrentUser is not { } user || !CanManage || string.IsNullOrWhiteSpace(name)) return Task.CompletedTask;
        var folder = new DocumentFolder { GroupId = group.Id, Name = name.Trim(), CreatedBy = user.Uid, CreatedAt = Timestamp.FromDateTime(DateTime.UtcNow) };
        return MutateAsync(() => firestore.AddDocumentAsync($"groups/{group.Id}/documentFolders", folder));
    }

    [RelayCommand]
    async Task UploadDocumentAsync(PendingDocumentUpload upload)
    {
        if (Session.Group is not { } group || authService.CurrentUser is not { } user || !CanManage) return;
        // Checked before any network call, so an oversized file never reaches storage.
        if (upload.Bytes.Length > MaxDocumentBytes)
        {
            ErrorMessage = $"{upload.FileName} er for stor (maks 100 KB).";
            return;
        }
        ErrorMessage = null;
        // Stays true until the finally block, whether the upload succeeds or fails.
        IsUploading = true;
        try
        {
            // Format "N" gives 32 hex digits with no hyphens. The same id prefixes the storage
            // file name and keys the metadata document, so two uploads with the same file name
            // don't collide.
            var docId = Guid.NewGuid().ToString("N");
            using var stream = new MemoryStream(upload.Bytes);
            var url = await storage.UploadAsync($"groups/{group.Id}/documents/{docId}-{upload.FileName}",
                stream, upload.ContentType, user.Uid);
            // The name is copied at upload time; it is empty if the uploader is not found among
            // the members.
            var uploaderName = Permissions.CurrentMember?.Name ?? string.Empty;
            var document = new GroupDocument
            {
                GroupId = group.Id,
                FileName = upload.FileName,
                Url = url,
                ContentType = upload.ContentType,
                SizeBytes = upload.Bytes.Length,
                UploadedBy = user.Uid,
                UploadedByName = uploaderName,
                UploadedAt = Timestamp.FromDateTime(DateTime.UtcNow),
                FolderId = SelectedFolder?.Id
            };
            // Runs only once storage has returned the URL. An exception from either step ends up
            // in ErrorMessage.
            await firestore.SetDocumentAsync($"groups/{group.Id}/documents/{docId}", document);
        }
        catch (Exception ex) { ErrorMessage = ex.Message; }
        finally { IsUploading = false; }
    }

    [RelayCommand]
    Task DeleteDocumentAsync(GroupDocument document)
    {
        // Removes only the Firestore metadata document; the stored file is not touched here.
        if (Session.Group is not { } group || !CanManage) return Task.CompletedTask;
        return MutateAsync(() => firestore.DeleteDocumentAsync($"groups/{group.Id}/documents/{document.Id}"));
    }

    /// <summary>
    /// Clears the previous error, then turns any exception into ErrorMessage, so the commands that
    /// use it never fault.
    /// </summary>
    private async Task MutateAsync(Func<Task> action)
    {
        ErrorMessage = null;
        try { await action(); } catch (Exception ex) { ErrorMessage = ex.Message; }
    }
}

/// <summary>
/// Holds the whole file in memory; its length is what UploadDocumentAsync checks against
/// MaxDocumentBytes.
/// </summary>
public sealed record PendingDocumentUpload(string FileName, byte[] Bytes, string ContentType);
