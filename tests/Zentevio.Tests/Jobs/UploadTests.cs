/*
 * Starts a local backend for each test and checks that gallery photos, documents and product
 * images uploaded through their view models can be fetched over HTTP from the URL the app records.
 * It also checks that deleting a gallery item removes the stored file as well as its record.
 */
using Zentevio.Core.Models;
using Zentevio.Core.ViewModels.Documents;
using Zentevio.Core.ViewModels.Gallery;
using Zentevio.Core.ViewModels.Shop;
using Zentevio.Tests.Support;

namespace Zentevio.Tests.Jobs;

/// <summary>Files go to Storage (the backend stand-in) and come back through the download URL the app stores.</summary>
public class UploadTests
{
    /// <summary>
    /// One HttpClient is shared by every test in the class to fetch stored files.
    /// </summary>
    private static readonly HttpClient Http = new();

    [Fact]
    public async Task A_gallery_photo_uploads_serves_its_bytes_and_deleting_it_removes_file_and_record()
    {
        using var app = await TestApp.WithBackendAsync();
        await FunctionsJobTests.OpenGroupAsync(app, "pia@example.dk", new Member { Name = "Pia" });
        // The folder is written straight to the database and then selected, so the photo goes into
        // it.
        await app.Db.Document("groups/g1/galleryFolders/f1").SetAsync(new GalleryFolder { Name = "Sommer" });
        var gallery = app.Get<GalleryViewModel>();
        await TestApp.Until(() => gallery.SortedFolders.Count == 1);
        gallery.SelectedFolder = gallery.SortedFolders[0];

        await gallery.UploadPhotoCommand.ExecuteAsync(new PendingUpload([1, 2, 3], "image/png"));
        Assert.Null(gallery.ErrorMessage);
        await TestApp.Until(() => gallery.ItemsInSelectedFolder.Count == 1);
        var item = gallery.ItemsInSelectedFolder[0];
        // The bytes read back from the recorded ImageUrl must equal the three bytes uploaded.
        Assert.Equal([1, 2, 3], await Http.GetByteArrayAsync(item.ImageUrl));

        await gallery.DeleteItemCommand.ExecuteAsync(item);
        await TestApp.Until(() => gallery.ItemsInSelectedFolder.Count == 0);
        // Afterwards the same URL answers 404, so the file is gone as well as the record.
        Assert.Equal(System.Net.HttpStatusCode.NotFound, (await Http.GetAsync(item.ImageUrl)).StatusCode);
    }

    [Fact]
    public async Task A_document_and_a_product_image_upload_and_serve_their_bytes()
    {
        using var app = await TestApp.WithBackendAsync();
        await FunctionsJobTests.OpenGroupAsync(app, "leder@example.dk", new Member { Name = "Lea", IsAdmin = true });
        var documents = app.Get<DocumentsViewModel>();
        // The file name holds spaces and a non-ASCII letter, and the bytes must still come back
        // unchanged from the stored URL.
        await documents.UploadDocumentCommand.ExecuteAsync(new PendingDocumentUpload("Referat maj æ.pdf", [4, 5], "application/pdf"));
        var shop = app.Get<ShopViewModel>();
        await shop.CreateProductCommand.ExecuteAsync(new NewProductInput("Trøje", "Hjemmebane", 249, new PendingUpload([6], "image/jpeg")));

        // The session store is registered as a singleton, so it sees what both view models wrote.
        var session = app.Get<Zentevio.Core.Stores.GroupSessionStore>();
        await TestApp.Until(() => session.Documents.Count == 1 && session.Products.Count == 1);
        Assert.Equal([4, 5], await Http.GetByteArrayAsync(session.Documents[0].Url));
        Assert.Equal([6], await Http.GetByteArrayAsync(session.Products[0].CoverImageUri));
    }
}
