/*
 * Covers the documents and gallery screens for a signed-in member: creating folders, refusing an
 * oversized upload, deleting a document, creating albums, reusing an event's album and toggling a
 * photo reaction. Each step is checked against the group session after waiting for the change to
 * arrive.
 */
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Documents;
using Zentevio.Core.ViewModels.Gallery;
using Zentevio.Tests.Support;

namespace Zentevio.Tests.Jobs;

public class FilesTests
{
    [Fact]
    public async Task A_moderator_creates_a_document_folder_is_refused_a_file_over_100_KB_and_deletes_a_record()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        var session = await app.OpenGroupAsync(uid, new Member { Name = "Anna", Title = "leader" });
        await app.Seed("documents/old", new GroupDocument { FileName = "gammel.pdf" });
        var documents = app.Get<DocumentsViewModel>();
        // The folder name is trimmed to Referater and records the creator's uid.
        await documents.CreateFolderCommand.ExecuteAsync(" Referater ");
        await TestApp.Until(() => session.DocumentFolders.Count == 1 && session.Documents.Count == 1);
        documents.SelectedFolder = documents.SortedFolders.Single();
        Assert.Equal(("Referater", uid), (documents.SelectedFolder.Name, documents.SelectedFolder.CreatedBy));

        // At 100_001 bytes the upload is refused with a message and nothing joins the folder.
        await documents.UploadDocumentCommand.ExecuteAsync(new PendingDocumentUpload("stor.pdf", new byte[100_001], "application/pdf"));
        Assert.Equal("stor.pdf er for stor (maks 100 KB).", documents.ErrorMessage);
        Assert.Empty(documents.DocumentsInSelectedFolder);

        // With no folder selected the list shows the document without a folder, old.
        documents.SelectedFolder = null;
        await documents.DeleteDocumentCommand.ExecuteAsync(documents.DocumentsInSelectedFolder.Single());
        await TestApp.Until(() => session.Documents.Count == 0);
        Assert.Null(documents.ErrorMessage);
    }

    [Fact]
    public async Task Members_create_albums_get_an_events_own_album_and_react_to_a_photo()
    {
        using var app = new TestApp();
        var uid = await app.SignUpAsync();
        var session = await app.OpenGroupAsync(uid, new Member { Name = "Bo" });
        // The photo starts with a heart from another user, x.
        await app.Seed("gallery/p1", new GalleryItem { FolderId = "f", Reactions = new() { ["x"] = "❤️" } });
        var gallery = app.Get<GalleryViewModel>();
        await gallery.CreateFolderCommand.ExecuteAsync("Sommer");
        var cup = new Activity { Id = "cup", Title = "Cup 2026" };
        // The album is named after the activity title, linked by ActivityId and selected; asking
        // again returns the same album without adding a folder.
        var album = await gallery.EnsureEventFolderAsync(cup);
        await TestApp.Until(() => session.GalleryFolders.Count == 2 && session.GalleryItems.Count == 1);
        Assert.Equal(["Cup 2026", "Sommer"], gallery.SortedFolders.Select(f => f.Name));
        Assert.Equal(("cup", album!.Id), (session.GalleryFolders.Single(f => f.Name == "Cup 2026").ActivityId, gallery.SelectedFolder!.Id));
        Assert.Equal(album.Id, (await gallery.EnsureEventFolderAsync(cup))!.Id);

        // The same emoji again takes the reaction back; another one replaces it.
        foreach (var (emoji, mine) in new (string, string?)[] { ("👍", "👍"), ("❤️", "❤️"), ("❤️", null) })
        {
            // Trace: thumbs-up sets the user's reaction, a heart replaces it, a second heart
            // removes it.
            await gallery.ToggleReactionCommand.ExecuteAsync((session.GalleryItems.Single(), emoji));
            await TestApp.Until(() => session.GalleryItems.Single().EffectiveReactions.GetValueOrDefault(uid) == mine);
        }

        // Only x's heart is left in the summary.
        Assert.Equal("❤️ 1", session.GalleryItems.Single().ReactionSummaryDisplay);
        Assert.Equal(2, session.GalleryFolders.Count);
    }
}
