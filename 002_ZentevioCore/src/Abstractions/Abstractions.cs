/*
 * Declares the service contracts the core code depends on: sign-in and tokens, a Google ID token
 * broker, Firestore reads, writes and live queries, callable functions, file storage, an image
 * byte cache and push registration. Nothing here has behavior, since each member fixes only a
 * signature, including which results may be null.
 */
using Zentevio.Core.Models;

namespace Zentevio.Core.Abstractions;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public interface IAuthService
{
    /// <summary>
    /// Typed as nullable, so readers must handle a null user.
    /// </summary>
    AuthUser? CurrentUser { get; }
    bool IsSignedIn { get; }
    Task<AuthUser> SignInWithEmailPasswordAsync(string email, string password);
    Task<AuthUser> SignUpWithEmailPasswordAsync(string email, string password);
    Task<AuthUser> SignInWithGoogleAsync();
    Task SignOutAsync();
    /// <summary>
    /// The token may come back null, and forceRefresh defaults to false, so a plain call asks for
    /// no refresh.
    /// </summary>
    Task<string?> GetIdTokenAsync(bool forceRefresh = false);
}

public interface IGoogleAuthBroker
{
    Task<string?> GetGoogleIdTokenAsync();
}

public interface IFirestoreService
{
    /// <summary>
    /// The result is nullable, so callers must allow for a null document.
    /// </summary>
    Task<T?> GetDocumentAsync<T>(string path) where T : class;
    Task SetDocumentAsync<T>(string path, T value) where T : class;
    Task DeleteDocumentAsync(string path);
    /// <summary>
    /// Takes field names mapped to values, and any value may be null.
    /// </summary>
    Task UpdateAsync(string path, IReadOnlyDictionary<string, object?> fields);
    Task<string> AddDocumentAsync<T>(string collectionPath, T value) where T : class;
    Task<IReadOnlyList<T>> GetCollectionAsync<T>(string collectionPath) where T : class;
    Task<IReadOnlyList<T>> GetCollectionWhereArrayContains<T>(string collectionPath, string fieldPath, string value) where T : class;

    /// <summary>
    /// Each Listen member hands back an IDisposable that the caller owns, and onError is optional
    /// with a null default.
    /// </summary>
    System.IDisposable ListenDocument<T>(string path, System.Action<T?> onChanged, System.Action<System.Exception>? onError = null) where T : class;
    System.IDisposable ListenCollection<T>(string collectionPath, System.Action<IReadOnlyList<T>> onChanged, System.Action<System.Exception>? onError = null) where T : class;
    System.IDisposable ListenCollectionWhereArrayContains<T>(string collectionPath, string fieldPath, string value, System.Action<IReadOnlyList<T>> onChanged, System.Action<System.Exception>? onError = null) where T : class;
    System.IDisposable ListenCollectionWhereEqualTo<T>(string collectionPath, string fieldPath, object value, System.Action<IReadOnlyList<T>> onChanged, System.Action<System.Exception>? onError = null) where T : class;
    /// <summary>
    /// Matches against a list of object values, unlike the single string of the array-contains
    /// variants.
    /// </summary>
    System.IDisposable ListenCollectionWhereIn<T>(string collectionPath, string fieldPath, IReadOnlyList<object> values, System.Action<IReadOnlyList<T>> onChanged, System.Action<System.Exception>? onError = null) where T : class;
}

public interface IFunctionsService
{
    Task<TResponse> CallAsync<TRequest, TResponse>(string name, TRequest request);
}

public interface IStorageService
{
    Task<string> UploadAsync(string storagePath, System.IO.Stream content, string contentType, string uploadedBy, CancellationToken ct = default);
    Task DeleteAsync(string storagePath, CancellationToken ct = default);
}

public interface IImageCache
{
    /// <summary>
    /// Returns nullable bytes, so a lookup can yield null.
    /// </summary>
    byte[]? GetBytes(string key);
    void Store(string key, byte[] data);
    void Prefetch(IReadOnlyList<string> keys);
}

public interface IPushService
{
    Task RegisterForPushAsync();
    event EventHandler<string?> DeepLinkReceived;
}
