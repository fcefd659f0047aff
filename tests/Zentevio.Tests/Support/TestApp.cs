using System.Runtime.CompilerServices;
using FirebaseBackend;
using Google.Cloud.Firestore;
using Microsoft.Extensions.DependencyInjection;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Coordination;
using Zentevio.Core.Navigation;
using Zentevio.Core.Stores;
using Zentevio.Data.Firebase;
using Zentevio.Data.Firebase.Config;

namespace Zentevio.Tests.Support;

/// <summary>
/// The program's services joined as App joins them, on the real Data services and the stand-ins;
/// only the Windows-bound services are test doubles. Each instance has its own Firestore project and
/// account store.
/// </summary>
public sealed class TestApp : IDisposable
{
    /// <summary>The collection of tests that use the onboarding file every instance shares.</summary>
    public const string Onboarding = "Onboarding";

    private readonly ServiceProvider _services;
    private BackendServer? _backend;

    public TestApp()
        : this(NewProject($"test-{Guid.NewGuid():N}"[..17]))
    {
    }

    /// <summary>An app whose functions, Storage and Identity Toolkit are the backend stand-in, started on this machine for its project.</summary>
    public static async Task<TestApp> WithBackendAsync()
    {
        var projectId = $"test-{Guid.NewGuid():N}"[..17];
        var backend = await BackendServer.StartAsync(projectId);
        return new TestApp(NewProject(projectId, backend)) { _backend = backend };
    }

    /// <summary>A second device on the same project: the same database and accounts, its own signed-in user.</summary>
    public TestApp(TestApp sameProject)
        : this(sameProject.Options)
    {
    }

    private TestApp(FirebaseOptions options)
    {
        Options = options;

        var services = new ServiceCollection();
        services.AddSingleton<IGoogleAuthBroker>(Google);
        services.AddZentevioFirebaseServices(Options);
        services.AddSingleton<INavigationService>(Navigation);
        services.AddSingleton<ILocalizationService, DefaultTextLocalization>();
        services.AddSingleton<IAppFlowCoordinator, AppFlowCoordinator>();
        services.AddSingleton<GroupSessionStore>();
        foreach (var viewModel in typeof(AppFlowCoordinator).Assembly.GetTypes()
                     .Where(t => t.IsClass && !t.IsAbstract && t.Name.EndsWith("ViewModel", StringComparison.Ordinal)))
        {
            services.AddTransient(viewModel);
        }

        _services = services.BuildServiceProvider();
        Db = FirestoreDb.Create(Options.ProjectId);
    }

    public FirebaseOptions Options { get; }

    private static FirebaseOptions NewProject(string projectId, BackendServer? backend = null)
    {
        // Nothing listens on port 0, so a call that reaches for a server fails at once, on this machine.
        return new FirebaseOptions
        {
            ProjectId = projectId,
            WebApiKey = $"key-{projectId}",
            AuthDomain = "127.0.0.1",
            StorageBucket = $"{projectId}.appspot.com",
            FunctionsBaseUrl = backend?.FunctionsBaseUrl ?? "http://127.0.0.1:0",
            StorageBaseUrl = backend?.StorageBaseUrl ?? "http://127.0.0.1:0",
            IdentityToolkitBaseUrl = backend?.IdentityToolkitBaseUrl ?? "http://127.0.0.1:0",
            WnsRemoteId = Guid.NewGuid(),
        };
    }

    public RecordingNavigation Navigation { get; } = new();

    public FakeGoogleBroker Google { get; } = new();

    /// <summary>The project's database without a signed-in user, for seeding what the program has no writer for.</summary>
    public FirestoreDb Db { get; }

    public IAuthService Auth => Get<IAuthService>();

    public T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    /// <summary>Creates an account through the auth service and stays signed in; returns its uid.</summary>
    public async Task<string> SignUpAsync(string email = "anna@example.dk") =>
        (await Auth.SignUpWithEmailPasswordAsync(email, "hemmelig1")).Uid;

    public void Dispose()
    {
        _services.Dispose();
        _backend?.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Waits for a condition that listeners fulfil on thread-pool threads. A condition that throws (a list not
    /// filled yet) is not met yet.
    /// </summary>
    public static async Task Until(Func<bool> condition, int timeoutMs = 5000)
    {
        var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        Exception? notYet = null;
        while (!Holds())
        {
            if (DateTime.UtcNow > deadline)
            {
                throw new TimeoutException("The condition was not met in time.", notYet);
            }

            await Task.Delay(10);
        }

        bool Holds()
        {
            try
            {
                return condition();
            }
            catch (Exception error)
            {
                notYet = error;
                return false;
            }
        }
    }

    /// <summary>Forgets the onboarding state (welcome seen, pending invite) of every instance.</summary>
    public static void ResetOnboarding() => File.Delete(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zentevio", "onboarding.json"));

    /// <summary>Local files (onboarding state, image cache) go to a temporary folder, not the home folder.</summary>
    [ModuleInitializer]
    internal static void UseTemporaryLocalData()
    {
        var folder = Directory.CreateTempSubdirectory("zentevio-tests-").FullName;
        Directory.CreateDirectory(Path.Combine(folder, "Zentevio"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
    }
}
