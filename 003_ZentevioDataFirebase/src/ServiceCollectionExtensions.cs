/*
 * Registers the Firebase-backed implementations and the local helpers as singletons that share one
 * FirebaseOptions instance. Each service is built on its first resolution. The Firestore client,
 * Functions client and Storage service all resolve IAuthService, so the auth service sits at the
 * root of that chain.
 */
using Google.Cloud.Firestore;
using Zentevio.Core.Abstractions;
using Zentevio.Data.Firebase.Auth;
using Zentevio.Data.Firebase.Config;
using Zentevio.Data.Firebase.Firestore;
using Zentevio.Data.Firebase.Functions;
using Zentevio.Data.Firebase.Local;
using Zentevio.Data.Firebase.Media;
using Zentevio.Data.Firebase.Push;
using Zentevio.Data.Firebase.Storage;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;

namespace Zentevio.Data.Firebase;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers all Firebase implementations (auth, Firestore, Functions, Storage, Push)
    /// plus the local image cache and onboarding state.
    /// </summary>
    public static IServiceCollection AddZentevioFirebaseServices(this IServiceCollection services, FirebaseOptions options)
    {
        // Registering the options instance lets other services, such as the app's Google sign-in
        // broker, resolve it from DI.
        services.AddSingleton(options);
        services.AddHttpClient();

        // Resolving IAuthService requires an IGoogleAuthBroker registered in the same container.
        // Each HTTP-using service takes its own client from the factory added above.
        services.AddSingleton<IAuthService>(sp => new FirebaseAuthService(
            options,
            sp.GetRequiredService<IGoogleAuthBroker>(),
            sp.GetRequiredService<IHttpClientFactory>().CreateClient()));

        // The Firestore client is created from the options and the auth service, and the container
        // then builds FirestoreService itself.
        services.AddSingleton(sp => FirestoreClientFactory.Create(options, sp.GetRequiredService<IAuthService>()));
        services.AddSingleton<IFirestoreService, FirestoreService>();

        services.AddSingleton<IFunctionsService>(sp => new CallableFunctionsClient(
            sp.GetRequiredService<IHttpClientFactory>().CreateClient(),
            sp.GetRequiredService<IAuthService>(),
            options));

        services.AddSingleton<IStorageService>(sp => new FirebaseStorageService(
            sp.GetRequiredService<IHttpClientFactory>().CreateClient(),
            sp.GetRequiredService<IAuthService>(),
            options));

        services.AddSingleton<IPushService, WnsPushService>();

        // SizeLimit is 300 and ImageCache gives every entry a size of 1, so the memory tier holds
        // at most 300 items.
        services.AddSingleton<IMemoryCache>(new MemoryCache(new MemoryCacheOptions { SizeLimit = 300 }));
        services.AddSingleton<IImageCache, ImageCache>();
        // Because these are singletons, ImageCache creates its directory and OnboardingLocalState
        // reads its file on first resolution, not at registration.
        services.AddSingleton<IOnboardingLocalState, OnboardingLocalState>();

        return services;
    }
}
