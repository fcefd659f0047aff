/*
 * Exercises the Firestore-backed services through TestApp and its raw Db handle. It covers reads
 * and listens on missing documents, how listener failures reach the caller, listener disposal, and
 * update and add paths. The first test instead checks that the DI registrations build from the
 * placeholder options.
 */
using System.Collections.Concurrent;
using Grpc.Core;
using Microsoft.Extensions.DependencyInjection;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Models;
using Zentevio.Data.Firebase;
using Zentevio.Data.Firebase.Config;
using Zentevio.Tests.Support;

namespace Zentevio.Tests.Data;

public class DataServicesTests
{
    /// <summary>
    /// Keyed services and open generic definitions are skipped, because GetService can resolve
    /// neither by its plain service type. Every other registration must yield an instance.
    /// </summary>
    [Fact]
    public void Every_registered_service_resolves_from_the_placeholder_settings()
    {
        var services = new ServiceCollection().AddSingleton<IGoogleAuthBroker>(new FakeGoogleBroker());
        services.AddZentevioFirebaseServices(FirebaseOptions.Windows);
        using var provider = services.BuildServiceProvider();
        foreach (var descriptor in services.Where(d => !d.IsKeyedService && !d.ServiceType.IsGenericTypeDefinition))
        {
            Assert.NotNull(provider.GetService(descriptor.ServiceType));
        }
    }

    [Fact]
    public async Task A_missing_document_reads_and_listens_as_null()
    {
        using var app = new TestApp();
        await app.SignUpAsync();
        var firestore = app.Get<IFirestoreService>();
        // A missing document reads as null rather than throwing.
        Assert.Null(await firestore.GetDocumentAsync<Group>("groups/none"));

        var seen = new ConcurrentQueue<Group?>();
        using var listener = firestore.ListenDocument<Group>("groups/none", seen.Enqueue);
        // The listener's first callback reports the absent document as null, and the later write
        // arrives as a second callback.
        await TestApp.Until(() => seen.Count == 1);
        Assert.Null(seen.Single());
        await firestore.SetDocumentAsync("groups/none", new Group { Name = "Ny" });
        await TestApp.Until(() => seen.Count == 2);
        Assert.Equal("Ny", seen.Last()!.Name);
    }

    [Fact]
    public async Task Listener_errors_reach_onError_unwrapped_and_a_bad_document_does_not_end_the_feed()
    {
        using var app = new TestApp();
        var firestore = app.Get<IFirestoreService>();
        var errors = new ConcurrentQueue<Exception>();
        // Signed out, the listen is refused.
        using (firestore.ListenCollection<Group>("groups", _ => { }, errors.Enqueue))
        {
            // Waiting inside the using keeps the listener alive until the refusal arrives. The
            // RpcException reaches onError as it is, not wrapped.
            await TestApp.Until(() => errors.Count == 1);
        }
        Assert.Equal(StatusCode.Unauthenticated, Assert.IsType<RpcException>(errors.Single()).StatusCode);

        await app.SignUpAsync();
        var feed = new ConcurrentQueue<IReadOnlyList<Group>>();
        using var listener = firestore.ListenCollection<Group>("groups", feed.Enqueue, errors.Enqueue);
        // A category string that matches no enum member makes the document fail to convert. That
        // failure goes to onError, and the listener keeps running.
        await app.Db.Document("groups/bad").SetAsync(new Dictionary<string, object> { ["category"] = "noSuchCategory" });
        await TestApp.Until(() => errors.Count == 2);
        await app.Db.Document("groups/bad").DeleteAsync();
        await app.Db.Document("groups/good").SetAsync(new Group { Name = "OK" });
        // The bad document is deleted first, so the feed can settle on exactly one group named OK,
        // showing that snapshots still arrive after the error.
        await TestApp.Until(() => feed.LastOrDefault() is [{ Name: "OK" }]);
    }

    [Fact]
    public async Task A_disposed_listener_takes_no_more_snapshots_and_a_second_dispose_is_harmless()
    {
        using var app = new TestApp();
        await app.SignUpAsync();
        var calls = 0;
        var listener = app.Get<IFirestoreService>().ListenCollection<Group>("groups", _ => Interlocked.Increment(ref calls));
        await TestApp.Until(() => calls == 1);
        listener.Dispose();
        listener.Dispose();
        await app.Db.Document("groups/g1").SetAsync(new Group());
        // The fixed pause gives any late snapshot time to arrive before the count is checked.
        await Task.Delay(200);
        Assert.Equal(1, calls);
    }

    [Fact]
    public async Task Update_needs_an_existing_document_and_add_returns_the_path_from_the_root()
    {
        using var app = new TestApp();
        await app.SignUpAsync();
        var firestore = app.Get<IFirestoreService>();
        var refused = await Assert.ThrowsAsync<RpcException>(() =>
            firestore.UpdateAsync("users/none", new Dictionary<string, object?> { ["name"] = "X" }));
        // UpdateAsync does not create a missing document, and Firestore's NotFound comes through
        // as an RpcException.
        Assert.Equal(StatusCode.NotFound, refused.StatusCode);

        var path = await firestore.AddDocumentAsync("groups/g1/galleryFolders", new GalleryFolder { Name = "Sommer" });
        // The returned path runs from the root to the generated id, so it can go straight back
        // into GetDocumentAsync.
        Assert.Matches("^groups/g1/galleryFolders/[^/]+$", path);
        Assert.Equal("Sommer", (await firestore.GetDocumentAsync<GalleryFolder>(path))!.Name);
    }
}
